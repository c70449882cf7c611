/*
 * Samples the mouse position over a FrameworkElement every 20 ms while the left button stays down,
 * keeping only the last two samples. last_movement therefore gives the movement during the most
 * recent tick.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace GalteZo.GeoPlotter
{
    public class MomentumPan
    {
        private readonly FrameworkElement _element;
        private Point _end_position;
        private DispatcherTimer _mouse_position_observer_timer;
        private Point _start_position;

        internal MomentumPan(FrameworkElement element)
        {
            _element = element;
            _start_position = Mouse.GetPosition(element);
            _end_position = _start_position;

            // This DispatcherTimer constructor starts the timer at once. It ticks on the element's
            // dispatcher, so Mouse.GetPosition runs on that element's thread.
            _mouse_position_observer_timer =
                new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Normal, on_mouse_position_observer_timer, element.Dispatcher);
        }

        /// <summary>
        /// Example: samples (100, 50) then (112, 46) give (12, -4). Before the first tick the value
        /// is zero.
        /// </summary>
        internal Vector last_movement => _end_position - _start_position;

        private void on_mouse_position_observer_timer(object sender, EventArgs args)
        {
            // The drag (left button) is over: the timer stops, so one is not left running per drag.
            if (Mouse.LeftButton == MouseButtonState.Released) { _mouse_position_observer_timer.Stop(); return; }
            // Shifting the window limits last_movement to one tick rather than the whole drag.
            _start_position = _end_position;
            _end_position = Mouse.GetPosition(_element);
        }

    }
}
