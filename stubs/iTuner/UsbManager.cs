// Stand-in for iTuner.UsbManager: reports added or removed drives by polling System.IO.DriveInfo on the creating thread's dispatcher.
using System;
using System.Linq;
using System.Windows.Threading;

namespace iTuner
{
    public delegate void UsbStateChangedEventHandler(UsbStateChangedEventArgs e);

    public class UsbStateChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raises StateChanged, on the thread that created it, when the set of ready drives changes.
    /// A thread whose dispatcher never runs simply never sees the event; nothing here throws.
    /// </summary>
    public class UsbManager : IDisposable
    {
        private readonly DispatcherTimer _timer;
        private string _drives;

        public event UsbStateChangedEventHandler StateChanged;

        public UsbManager()
        {
            _drives = ReadyDrives();
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            _timer.Tick += (s, e) =>
            {
                var now = ReadyDrives();
                if (now == _drives) return;
                _drives = now;
                StateChanged?.Invoke(new UsbStateChangedEventArgs());
            };
            _timer.Start();
        }

        private static string ReadyDrives()
        {
            try
            {
                return string.Join("|", System.IO.DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => d.Name));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public void Dispose()
        {
            _timer.Stop();
        }
    }
}
