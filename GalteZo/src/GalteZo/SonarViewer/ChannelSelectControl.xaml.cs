/*
 * Code-behind for a WPF user control. InitializeComponent must run first so the named border and
 * control_panel_slider elements exist. They are then passed, with the PartiallyCollapsed state, to
 * a PanelCloser that the control keeps in a field.
 */
using System.Windows.Controls;
using GalteZo.Controls;
using DevComponents.WPF.Controls;

namespace GalteZo.SonarViewer
{
    /// <summary>
    /// Interaction logic for ChannelSelectControl.xaml
    /// </summary>
    public partial class ChannelSelectControl : UserControl
    {
        private PanelCloser _panelCloser;

        public ChannelSelectControl()
        {
            InitializeComponent();
            _panelCloser = new PanelCloser(border, control_panel_slider, SlidingContentControlState.PartiallyCollapsed);

        }
    }
}
