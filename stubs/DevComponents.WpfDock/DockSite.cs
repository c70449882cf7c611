// Stand-in for DevComponents.WpfDock (DockSite, SplitPanel): docked panels laid out like a DockPanel, resized by a grip on the inner edge.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WpfDock
{
    /// <summary>
    /// Lays out its SplitPanels as a DockPanel: each docks to its DockPanel.Dock side (Left when
    /// unset) and the last one fills the rest. A docked panel without a size starts 250 wide
    /// (Left/Right) or 200 high (Top/Bottom).
    /// </summary>
    public class DockSite : DockPanel
    {
        public DockSite()
        {
            LastChildFill = true;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i] is SplitPanel panel) panel.SetDocked(i < Children.Count - 1 ? GetDock(panel) : (Dock?)null);
            }
            return base.MeasureOverride(constraint);
        }
    }

    /// <summary>
    /// Stacks its DockWindowGroups top to bottom; a group that shows only its headers takes only
    /// their height. When docked, a grip on the edge facing the rest of the site resizes it.
    /// </summary>
    public class SplitPanel : Grid
    {
        private readonly Thumb _grip = new Thumb { Background = Brushes.Transparent, Opacity = 0 };
        private Dock? _dock;

        public SplitPanel()
        {
            Panel.SetZIndex(_grip, 1);
            Grid.SetRowSpan(_grip, int.MaxValue);
            _grip.DragDelta += OnGripDragDelta;
            Children.Add(_grip);
        }

        internal void SetDocked(Dock? dock)
        {
            if (_dock == dock) return;
            _dock = dock;
            bool vertical = dock == Dock.Left || dock == Dock.Right;
            _grip.Visibility = dock == null ? Visibility.Collapsed : Visibility.Visible;
            _grip.Width = vertical ? 5 : double.NaN;
            _grip.Height = vertical ? double.NaN : 5;
            _grip.Cursor = vertical ? Cursors.SizeWE : Cursors.SizeNS;
            _grip.HorizontalAlignment = dock == Dock.Left ? HorizontalAlignment.Right : dock == Dock.Right ? HorizontalAlignment.Left : HorizontalAlignment.Stretch;
            _grip.VerticalAlignment = dock == Dock.Top ? VerticalAlignment.Bottom : dock == Dock.Bottom ? VerticalAlignment.Top : VerticalAlignment.Stretch;
            if (vertical && double.IsNaN(Width)) Width = 250;
            if (dock != null && !vertical && double.IsNaN(Height)) Height = 200;
        }

        private void OnGripDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_dock == Dock.Left) Width = Math.Max(40, ActualWidth + e.HorizontalChange);
            else if (_dock == Dock.Right) Width = Math.Max(40, ActualWidth - e.HorizontalChange);
            else if (_dock == Dock.Top) Height = Math.Max(40, ActualHeight + e.VerticalChange);
            else if (_dock == Dock.Bottom) Height = Math.Max(40, ActualHeight - e.VerticalChange);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            int row = 0;
            foreach (UIElement child in Children)
            {
                if (child == _grip) continue;
                if (RowDefinitions.Count <= row) RowDefinitions.Add(new RowDefinition());
                Grid.SetRow(child, row);
                var height = child.Visibility == Visibility.Collapsed ? new GridLength(0)
                    : child is DockWindowGroup group && group.ShowsHeadersOnly ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
                if (RowDefinitions[row].Height != height) RowDefinitions[row].Height = height;
                row++;
            }
            return base.MeasureOverride(constraint);
        }
    }
}
