using System.Windows.Controls;
using DevComponents.WPF.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Slides a panel open while the mouse is over its border and back to the given state when the
    /// mouse leaves.
    /// </summary>
    public class PanelCloser
    {
        private readonly SlidingContentControl _slider;
        private readonly SlidingContentControlState _closedState;

        public PanelCloser(Border border, SlidingContentControl slider, SlidingContentControlState closedState)
        {
            _slider = slider;
            _closedState = closedState;
            _slider.State = closedState;
            border.MouseEnter += (s, e) => _slider.State = SlidingContentControlState.Expanded;
            border.MouseLeave += (s, e) => _slider.State = _closedState;
        }
    }
}
