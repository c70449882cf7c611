using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace GalteZo.Controls.TouchEvents
{
    /// <summary>
    /// Raises TouchAndHold when a finger stays down on the element, without moving far, for the
    /// hold time.
    /// </summary>
    public class TouchAndHoldEvent
    {
        private static readonly TimeSpan HoldTime = TimeSpan.FromMilliseconds(800);
        private const double MoveTolerance = 10;
        private readonly UIElement _element;
        private readonly DispatcherTimer _timer;
        private Point _downPosition;
        private TouchEventArgs _down;

        public event EventHandler TouchAndHold;

        public TouchAndHoldEvent(UIElement element)
        {
            _element = element;
            _timer = new DispatcherTimer { Interval = HoldTime };
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                // The handler reads the touch position from the pressing touch's arguments.
                TouchAndHold?.Invoke(_element, _down);
            };
            element.TouchDown += (s, e) =>
            {
                _down = e;
                _downPosition = e.GetTouchPoint(_element).Position;
                _timer.Start();
            };
            element.TouchMove += (s, e) =>
            {
                var p = e.GetTouchPoint(_element).Position;
                if ((p - _downPosition).Length > MoveTolerance)
                    _timer.Stop();
            };
            element.TouchUp += (s, e) => _timer.Stop();
            element.LostTouchCapture += (s, e) => _timer.Stop();
        }
    }
}
