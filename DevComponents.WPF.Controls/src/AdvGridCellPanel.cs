/*
 * Grid version of the cell panel with a transparent background, so empty areas still take part in
 * hit testing. It widens the layout clip by one pixel, indents the first cell for grouping when
 * there are no row headers, and takes the right-pinned boundary from the grid's tabular host
 * panel, minus the row header width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;


namespace DevComponents.WPF.Controls
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class AdvGridCellPanel : AdvCellPanel
    {
        public AdvGridCellPanel()
        {
            Background = Brushes.Transparent;
        }

        /// <summary>
        /// The slot is inflated by 1 pixel on each side. Once scrolled right, the clip moves 1
        /// pixel right. For example, a 200 by 30 slot becomes (-1, -1, 202, 32), and then X 0 after
        /// scrolling.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            Rect rect = new Rect(layoutSlotSize);
            rect.Inflate(1, 1);

            double horizontalOffset = ParentRow.ParentTable.ScrollViewer != null ? ParentRow.ParentTable.ScrollViewer.HorizontalOffset : 0;

            if (horizontalOffset > 0)
                rect.X += 1;

            return new RectangleGeometry(rect);
        }

        /// <summary>
        /// For the first measured cell, when the first visible column is realized and the grid is
        /// grouping without row headers, it sets the indent to the grouping offset minus the left
        /// padding, with a floor of 0. The cell is then measured with no offset.
        /// </summary>
        protected override Size MeasureCell(AdvCellControl cell, double measureHeight, int columnIndex)
        {
            cell.ClearValue(AdvGridCell.InnerOffsetWidthProperty);

            if (columnIndex == 0 && IsFirstVisibleColumnRealized && ParentRow.ParentTable.IsGrouping)
            {
                AdvGridRow row = (AdvGridRow)ParentRow;
                if (row.ParentGrid.ShowRowHeaders == false)
                    cell.SetValue(AdvGridCell.InnerOffsetWidthProperty, Math.Max(0, row.InternalOffsetForGrouping - cell.Padding.Left));
            }

            return MeasureCell(cell, measureHeight);
        }

        /// <summary>
        /// Uses the host's available width plus its left margin, minus the row header width when
        /// headers are shown. Without a tabular host it falls back to ActualWidth.
        /// </summary>
        internal override double GetRightBoundary()
        {
            var panel = ParentRow.ParentTable.ItemsHost as AdvTabularControlPanel;
            if (panel == null)
                return base.GetRightBoundary();

            double boundry = panel.AvailableWidth + panel.Margin.Left;
            AdvGrid grid = (AdvGrid)ParentRow.ParentTable;
            if (grid.ShowRowHeaders)
                boundry -= grid.RowHeaderWidth;
            return boundry;
        }
    }
}
