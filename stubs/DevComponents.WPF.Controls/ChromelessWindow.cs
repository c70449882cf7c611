// Stand-in for DevComponents.WPF.Controls.ChromelessWindow: a Window without the system title bar, moved by dragging its background.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>The content must offer its own way to close (a button); dragging any unhandled area moves the window.</summary>
    public class ChromelessWindow : Window
    {
        public ChromelessWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.Gray;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled && e.ButtonState == MouseButtonState.Pressed) DragMove();
        }
    }
}
