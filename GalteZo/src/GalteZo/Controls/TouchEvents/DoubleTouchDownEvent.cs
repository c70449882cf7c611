/*
 * Detects a double tap from raw TouchDown events by comparing each touch with the last remembered
 * one, by time and by distance in the element's coordinates. A match raises the event, and a miss
 * makes the new touch the one to compare against.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace GalteZo.Controls.TouchEvents
{
    /// <summary>
    /// Raises DoubleTouchDown when a second touch comes down near the first within the system
    /// double-click time.
    /// </summary>
    public class DoubleTouchDownEvent
    {
        private const double DistanceTolerance = 20;
        private readonly UIElement _element;
        private DateTime _lastDown = DateTime.MinValue;
        private Point _lastPosition;

        public event EventHandler DoubleTouchDown;

        public DoubleTouchDownEvent(UIElement element)
        {
            _element = element;
            element.TouchDown += OnTouchDown;
        }

        private void OnTouchDown(object sender, TouchEventArgs e)
        {
            var now = DateTime.Now;
            var position = e.GetTouchPoint(_element).Position;
            // Example: with a 500 ms system setting, touches 300 ms and 15 units apart count as a
            // double tap, but touches 25 units apart do not.
            if ((now - _lastDown).TotalMilliseconds <= System.Windows.Forms.SystemInformation.DoubleClickTime &&
                (position - _lastPosition).Length <= DistanceTolerance)
            {
                // Resetting keeps a quick third tap from pairing with the second one.
                _lastDown = DateTime.MinValue;
                DoubleTouchDown?.Invoke(_element, EventArgs.Empty);
                return;
            }
            _lastDown = now;
            _lastPosition = position;
        }
    }
}
