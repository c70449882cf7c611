// Stand-in for AvalonControlsLibrary (AC.AvalonControlsLibrary.Controls.RangeSlider): a horizontal two-thumb range slider over whole numbers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AC.AvalonControlsLibrary.Controls
{
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);

    public class RangeSelectionChangedEventArgs : RoutedEventArgs
    {
        public RangeSelectionChangedEventArgs(RoutedEvent routedEvent, long newRangeStart, long newRangeStop) : base(routedEvent)
        {
            NewRangeStart = newRangeStart;
            NewRangeStop = newRangeStop;
        }

        public long NewRangeStart { get; }
        public long NewRangeStop { get; }
    }

    /// <summary>
    /// The bounds are RangeStart..RangeStop; the selection RangeStartSelected..RangeStopSelected is
    /// kept inside them. Dragging a thumb or calling SetSelectedRange raises RangeSelectionChanged
    /// when the selection changes; changing the bounds only clips the selection, silently.
    /// </summary>
    public class RangeSlider : UserControl
    {
        private const double ThumbWidth = 10;
        private readonly Canvas _canvas = new Canvas { Background = Brushes.Transparent, ClipToBounds = true };
        private readonly Rectangle _track = new Rectangle { Height = 4, Fill = Brushes.LightGray };
        private readonly Rectangle _selection = new Rectangle { Height = 4, Fill = SystemColors.HighlightBrush };
        private readonly Thumb _startThumb = new Thumb { Width = ThumbWidth, Height = 18, Cursor = Cursors.SizeWE };
        private readonly Thumb _stopThumb = new Thumb { Width = ThumbWidth, Height = 18, Cursor = Cursors.SizeWE };
        private double _grabOffset;

        public static readonly RoutedEvent RangeSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "RangeSelectionChanged", RoutingStrategy.Bubble, typeof(RangeSelectionChangedEventHandler), typeof(RangeSlider));

        public event RangeSelectionChangedEventHandler RangeSelectionChanged
        {
            add { AddHandler(RangeSelectionChangedEvent, value); }
            remove { RemoveHandler(RangeSelectionChangedEvent, value); }
        }

        public static readonly DependencyProperty RangeStartProperty = DependencyProperty.Register(
            "RangeStart", typeof(long), typeof(RangeSlider), new PropertyMetadata(0L, OnBoundsChanged));
        public static readonly DependencyProperty RangeStopProperty = DependencyProperty.Register(
            "RangeStop", typeof(long), typeof(RangeSlider), new PropertyMetadata(1L, OnBoundsChanged));
        public static readonly DependencyProperty RangeStartSelectedProperty = DependencyProperty.Register(
            "RangeStartSelected", typeof(long), typeof(RangeSlider), new PropertyMetadata(0L, (d, e) => ((RangeSlider)d).PlaceParts()));
        public static readonly DependencyProperty RangeStopSelectedProperty = DependencyProperty.Register(
            "RangeStopSelected", typeof(long), typeof(RangeSlider), new PropertyMetadata(1L, (d, e) => ((RangeSlider)d).PlaceParts()));

        public long RangeStart { get => (long)GetValue(RangeStartProperty); set => SetValue(RangeStartProperty, value); }
        public long RangeStop { get => (long)GetValue(RangeStopProperty); set => SetValue(RangeStopProperty, value); }
        public long RangeStartSelected { get => (long)GetValue(RangeStartSelectedProperty); set => SetSelectedRange(value, RangeStopSelected); }
        public long RangeStopSelected { get => (long)GetValue(RangeStopSelectedProperty); set => SetSelectedRange(RangeStartSelected, value); }

        public RangeSlider()
        {
            MinHeight = 20;
            _canvas.Children.Add(_track);
            _canvas.Children.Add(_selection);
            _canvas.Children.Add(_startThumb);
            _canvas.Children.Add(_stopThumb);
            Content = _canvas;
            _canvas.SizeChanged += (s, e) => PlaceParts();
            foreach (var thumb in new[] { _startThumb, _stopThumb })
            {
                thumb.DragStarted += (s, e) => _grabOffset = e.HorizontalOffset;
                thumb.DragDelta += OnThumbDragDelta;
            }
        }

        /// <summary>Clips both ends to the bounds, start not past stop, and raises the event if anything changed.</summary>
        public void SetSelectedRange(long selectedRangeStart, long selectedRangeStop)
        {
            Select(selectedRangeStart, selectedRangeStop, true);
        }

        private void Select(long start, long stop, bool raise)
        {
            long lo = Math.Min(RangeStart, RangeStop), hi = Math.Max(RangeStart, RangeStop);
            start = Math.Max(lo, Math.Min(hi, start));
            stop = Math.Max(start, Math.Min(hi, stop));
            if (start == RangeStartSelected && stop == RangeStopSelected) return;
            SetValue(RangeStartSelectedProperty, start);
            SetValue(RangeStopSelectedProperty, stop);
            if (raise) RaiseEvent(new RangeSelectionChangedEventArgs(RangeSelectionChangedEvent, start, stop));
        }

        private static void OnBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (RangeSlider)d;
            slider.Select(slider.RangeStartSelected, slider.RangeStopSelected, false);
            slider.PlaceParts();
        }

        private double TrackWidth => Math.Max(1, _canvas.ActualWidth - 2 * ThumbWidth);
        private double Span => Math.Max(1, RangeStop - RangeStart);

        private double Position(long value) => (value - RangeStart) / Span * TrackWidth;

        private void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The value follows the mouse, not the summed deltas, so a thumb held at a limit picks
            // up again as soon as the mouse comes back.
            double left = Mouse.GetPosition(_canvas).X - _grabOffset - (sender == _stopThumb ? ThumbWidth : 0);
            long value = RangeStart + (long)Math.Round(left / TrackWidth * Span);
            if (sender == _startThumb) Select(Math.Min(value, RangeStopSelected), RangeStopSelected, true);
            else Select(RangeStartSelected, Math.Max(value, RangeStartSelected), true);
        }

        private void PlaceParts()
        {
            double h = _canvas.ActualHeight, start = Position(RangeStartSelected), stop = Position(RangeStopSelected);
            _track.Width = TrackWidth + 2 * ThumbWidth;
            Canvas.SetTop(_track, (h - _track.Height) / 2);
            Canvas.SetLeft(_selection, start + ThumbWidth);
            _selection.Width = Math.Max(0, stop - start);
            Canvas.SetTop(_selection, (h - _selection.Height) / 2);
            Canvas.SetLeft(_startThumb, start);
            Canvas.SetLeft(_stopThumb, stop + ThumbWidth);
            Canvas.SetTop(_startThumb, (h - _startThumb.Height) / 2);
            Canvas.SetTop(_stopThumb, (h - _stopThumb.Height) / 2);
        }
    }
}
