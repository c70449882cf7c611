// Stand-in for DevComponents.WPF.Controls.SlidingContentControl: content that slides sideways between states.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DevComponents.WPF.Controls
{
    public enum SlidingContentControlState
    {
        /// <summary>The content is shown in full.</summary>
        Expanded,
        /// <summary>The content is slid out to the left, leaving a strip of VisibleStripWidth at the right edge.</summary>
        PartiallyCollapsed,
        /// <summary>The content is slid out to the right, leaving a strip of VisibleStripWidth at the left edge.</summary>
        Right
    }

    /// <summary>Changing State slides the content (clipped to the control) to the new place in 0.2 s.</summary>
    public class SlidingContentControl : ContentControl
    {
        private const double VisibleStripWidth = 16;
        private readonly TranslateTransform _slide = new TranslateTransform();

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State", typeof(SlidingContentControlState), typeof(SlidingContentControl),
            new PropertyMetadata(SlidingContentControlState.Expanded, (d, e) => ((SlidingContentControl)d).Slide(true)));

        public SlidingContentControlState State
        {
            get => (SlidingContentControlState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public SlidingContentControl()
        {
            ClipToBounds = true;
            SizeChanged += (s, e) => Slide(false);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (VisualTreeHelper.GetChildrenCount(this) > 0 && VisualTreeHelper.GetChild(this, 0) is UIElement root)
                root.RenderTransform = _slide;
        }

        private void Slide(bool animate)
        {
            double hidden = Math.Max(0, ActualWidth - VisibleStripWidth);
            double to = State == SlidingContentControlState.PartiallyCollapsed ? -hidden : State == SlidingContentControlState.Right ? hidden : 0;
            _slide.BeginAnimation(TranslateTransform.XProperty,
                animate ? new DoubleAnimation(to, new Duration(TimeSpan.FromSeconds(0.2))) : new DoubleAnimation(to, new Duration(TimeSpan.Zero)));
        }
    }
}
