/*
 * Lays out the cell controls of one grid row and keeps realized only the cells it needs. A nested
 * collection maps each column's position in pin order to a connected cell. It disconnects cells of
 * virtualized columns and moves them into a pool, reuses pooled cells before creating new ones,
 * and trims the pool. Connect subscribes to column render-data changes and to horizontal
 * scrolling, then runs the first update; Disconnect removes those subscriptions and pools every
 * connected cell. Measure sums the realized cell widths; arrange places right-pinned cells from
 * the right boundary, left-pinned cells from zero, then scrollable cells clipped between the two
 * pinned areas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;


namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a panel used to arrange cells in an AdvGrid.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class AdvCellPanel : Panel
    {
        /// <summary>
        /// Shared by every panel: the number of pooled cells left as children when the pool is
        /// trimmed with padding. Any pooled cells beyond this count are removed from the panel's
        /// children.
        /// </summary>
        public static int NumberVirtualizedCellsToKeep = 8;

        #region CellCollection class

        /// <summary>
        /// Holds the realized cells, keyed by column position, and the pool of disconnected cells
        /// that can be reused for any column.
        /// </summary>
        private class CellCollection
        {
            /// <summary>
            /// Yields cells in ascending key order, which is their position in PinOrderedColumns.
            /// Arrange relies on this order to find right-pinned cells at the end and left-pinned
            /// cells at the start.
            /// </summary>
            public IEnumerable<AdvCellControl> RealizedCells
            {
                get
                {
                    foreach (int key in _RealizedCells.Keys.OrderBy(k => k))
                        yield return _RealizedCells[key];
                }
            }

            public IEnumerable<AdvCellControl> VirtualizedCells
            {
                // Returns an empty sequence while the pool has never been created.
                get { return _VirtualizedCells ?? Enumerable.Empty<AdvCellControl>(); }
            }

            /// <summary>
            /// Update sets this to true, then clears it when a cell is virtualized before any
            /// realized, non-collapsed cell. The early return in Update leaves the previous value
            /// in place.
            /// </summary>
            public bool IsFirstVisibleColumnRealized
            {
                get;
                private set;
            }

            /// <summary>
            /// First pools the realized cells of columns that just became virtualized, looking them
            /// up by IndexInParent and keeping any that ShouldVirtualize refuses. It then runs the
            /// full update.
            /// </summary>
            public void Update(AdvCellPanel panel, IEnumerable<ColumnDefinition> virtualizedChangedColumns)
            {
                AdvCellControl cell;

                foreach (ColumnDefinition cellDefinition in virtualizedChangedColumns)
                {
                    if (cellDefinition.IsColumnVirtualized)
                    {
                        if (_RealizedCells.TryGetValue(cellDefinition.IndexInParent, out cell) && panel.ShouldVirtualize(cell))
                            VirtualizeCell(cell, cellDefinition.IndexInParent);
                    }
                }

                Update(panel);
            }

            /// <summary>
            /// Walks PinOrderedColumns and gives each column a position. It gets or creates cells
            /// for columns that are not virtualized, and pools cells that should be virtualized. It
            /// then pools cells keyed past the last position, trims the pool and requests a new
            /// measure.
            /// </summary>
            public void Update(AdvCellPanel panel)
            {
                // With no row or no column definitions, all connected cells are pooled and the
                // whole pool is emptied, because keepPadding is false, which removes those cells
                // from the panel's children.
                if (panel.ParentRow == null || panel.ParentRow.CellDefinitions == null)
                {
                    VirtualizeAllCells();
                    CleanUpVirtualizedCells(panel, false);
                    return;
                }

                IsFirstVisibleColumnRealized = true;

                int columnIndex = -1;
                int realizedCount = 0;
                int collapsedCount = 0;

                foreach (ColumnDefinition cellDefinition in panel.ParentRow.CellDefinitions.PinOrderedColumns)
                {
                    columnIndex++;
                    // Columns that are to be virtualized only look up an existing cell, because
                    // create is false; they never cause a new cell to be made.
                    bool shouldVirtualize = panel.IsVirtualizing && cellDefinition.IsColumnVirtualized;

                    AdvCellControl cell = GetCell(panel, cellDefinition, columnIndex, !shouldVirtualize);

                    if(cell == null)
                        continue;

                    // A cell in a virtualized column that is focused, selected, dirty or has a
                    // validation error stays realized and is counted as realized.
                    if (shouldVirtualize && panel.ShouldVirtualize(cell))
                    {
                        VirtualizeCell(cell, columnIndex);

                        // For example, with a collapsed column A realized and column B
                        // virtualized, realizedCount is 1 and collapsedCount is 1, so 1 - 1 = 0
                        // and the first visible column is treated as not realized.
                        if (realizedCount - collapsedCount <= 0)
                            IsFirstVisibleColumnRealized = false;
                    }
                    else
                    {
                        realizedCount++;

                        if (cellDefinition.Visibility == Visibility.Collapsed)
                            collapsedCount++;
                    }
                }

                // Pools cells left over from columns that no longer exist. For example, keys 0 to
                // 4 with only three columns now gives columnIndex 2, so keys 3 and 4 are pooled.
                // With no columns, columnIndex stays -1 and every key is pooled.
                if (_RealizedCells.Count > realizedCount)
                {
                    foreach (int key in _RealizedCells.Keys.Where(k => k > columnIndex).ToArray())
                        VirtualizeCell(_RealizedCells[key], key);
                }

                CleanUpVirtualizedCells(panel, true);

                panel.InvalidateMeasure();
            }

            /// <summary>
            /// Looks for a cell in this order. First the cell at this position. Next a realized
            /// cell bound to the column elsewhere, which is moved here. If this position holds
            /// another column's cell, it is swapped with the column's own cell, or pooled when the
            /// column has none. Last comes a recycled pooled cell or a new one. Returns null when
            /// nothing exists and create is false.
            /// </summary>
            public AdvCellControl GetCell(AdvCellPanel panel, ColumnDefinition column, int columnIndex, bool create)
            {
                AdvCellControl existingCell;

                if (!_RealizedCells.TryGetValue(columnIndex, out existingCell))
                {
                    int newIndex;
                    // The cell leaves its old key, so that position is empty until a later column
                    // claims it.
                    existingCell = FindExistingRealizedCell(column, out newIndex);
                    if (existingCell != null)
                    {
                        _RealizedCells.Remove(newIndex);
                        _RealizedCells[columnIndex] = existingCell;
                    }
                }
                else if(existingCell.CellDefinition != column)
                {
                    int index;
                    AdvCellControl reorderedCell = FindExistingRealizedCell(column, out index);
                    if (reorderedCell != null)
                    {
                        // For example, if position 2 holds column C's cell and column D's cell
                        // sits at position 5, they trade places: D's cell moves to position 2 and
                        // C's cell moves to position 5, where later lookups correct it again.
                        _RealizedCells[index] = existingCell;
                        _RealizedCells[columnIndex] = reorderedCell;
                        existingCell = reorderedCell;
                    }
                    else
                    {
                        // The column has no realized cell, so the occupant is pooled and the
                        // position is filled below by recycling or creating a cell.
                        VirtualizeCell(existingCell, columnIndex);
                        existingCell = null;
                    }
                }

                if (existingCell != null)
                    return existingCell;

                if (!create)
                    return null;

                return RecycleCell(panel.ParentRow, column, columnIndex) 
                    ?? CreateCell(panel, column, columnIndex);
            }

            /// <summary>
            /// A linear scan comparing CellDefinition by reference. Gives back null and index -1
            /// when no realized cell is bound to the column.
            /// </summary>
            private AdvCellControl FindExistingRealizedCell(ColumnDefinition column, out int index)
            {
                foreach (int key in _RealizedCells.Keys)
                {
                    AdvCellControl cell = _RealizedCells[key];
                    if (cell.CellDefinition == column)
                    {
                        index = key;
                        return cell;
                    }
                }

                index = -1;
                return null;
            }

            public void VirtualizeAllCells()
            {
                AdvCellControl cell;
                // Keys are copied with ToArray because VirtualizeCell removes entries, and
                // changing a Dictionary while enumerating it throws. Cells that are not connected
                // stay in the realized map.
                foreach (int columndIndex in _RealizedCells.Keys.ToArray())
                {
                    cell = _RealizedCells[columndIndex];
                    if (cell.IsConnected)
                        VirtualizeCell(cell, columndIndex);
                }
            }

            /// <summary>
            /// The cell is disconnected and moved to the pool, but it stays a child of the panel.
            /// Measuring it at zero size makes it take no space until it is recycled or removed.
            /// </summary>
            private void VirtualizeCell(AdvCellControl cell, int columnIndex)
            {
                if (_VirtualizedCells == null)
                    _VirtualizedCells = new List<AdvCellControl>();

                cell.Disconnect();

                _VirtualizedCells.Add(cell);
                _RealizedCells.Remove(columnIndex);

                cell.Measure(new Size(0, 0));

            }

            /// <summary>
            /// Walks the pool from newest to oldest. It keeps the newest
            /// NumberVirtualizedCellsToKeep cells when keepPadding is true, or none when it is
            /// false, and removes the rest from both the pool and the panel's children.
            /// </summary>
            private void CleanUpVirtualizedCells(AdvCellPanel panel, bool keepPadding)
            {
                if (_VirtualizedCells == null || _VirtualizedCells.Count == 0)
                    return;

                int cleanupIndex = keepPadding ? AdvCellPanel.NumberVirtualizedCellsToKeep : 0;
                for (int cellIndex = _VirtualizedCells.Count - 1; cellIndex >= 0; cellIndex--)
                {
                    // Example: with 10 pooled cells and 8 to keep, indices 9 down to 2 use up the
                    // counter. Indices 1 and 0 then see a counter of 0 or less and are removed.
                    if (cleanupIndex-- <= 0)
                    {
                        panel.InternalChildren.Remove(_VirtualizedCells[cellIndex]);
                        _VirtualizedCells.RemoveAt(cellIndex);
                    }
                }
            }

            private AdvCellControl CreateCell(AdvCellPanel panel, ColumnDefinition column, int columnIndex)
            {
                // The row builds the cell. It is added to the panel's children before Connect, and
                // then stored at its position.
                AdvCellControl cell = panel.ParentRow.CreateCell(column);
                panel.InternalChildren.Add(cell);
                cell.Connect(panel.ParentRow, column);
                _RealizedCells[columnIndex] = cell;
                return cell;
            }

            /// <summary>
            /// Returns null when the pool is empty. Otherwise it takes a pooled cell, reconnects it
            /// to the given column and stores it at its position.
            /// </summary>
            private AdvCellControl RecycleCell(AdvRowControl row, ColumnDefinition column, int columnIndex)
            {
                if (_VirtualizedCells == null || _VirtualizedCells.Count <= 0)
                    return null;
                
                int index = 0;
                var cell = _VirtualizedCells[0];
                // Stops at the first pooled cell already bound to this column, or at the last
                // pooled cell. For example, in a pool [A, B, C], column B picks index 1, and a
                // column matching none picks C at index 2.
                for (; cell.CellDefinition != column && index < _VirtualizedCells.Count - 1; index++, cell = _VirtualizedCells[index]) ;
                _VirtualizedCells.RemoveAt(index);
                _RealizedCells[columnIndex] = cell;
                cell.Connect(row, column);
                return cell;
            }

            /// <summary>
            /// Keys are column positions in PinOrderedColumns, as assigned by Update.
            /// </summary>
            private readonly Dictionary<int, AdvCellControl> _RealizedCells = new Dictionary<int, AdvCellControl>();
            /// <summary>
            /// Created on first use; its cells stay panel children until CleanUpVirtualizedCells
            /// removes them.
            /// </summary>
            private List<AdvCellControl> _VirtualizedCells;
        }
        #endregion

        private readonly CellCollection _CellCollection = new CellCollection();
        private AdvRowControl _ParentRow;
        /// <summary>
        /// Set while a deferred update is queued, so that repeated requests queue only one update.
        /// </summary>
        private bool _IsUpdateCellsPending = false;

        internal AdvRowControl ParentRow
        {
            // The visual ancestor AdvRowControl is looked up on first use and cached. A null
            // result is not kept, so the search runs again on the next access.
            get { return _ParentRow ?? (_ParentRow = this.GetVisualParent<AdvRowControl>(null, true, false)); }
            set { _ParentRow = value; }
        }

        protected bool IsVirtualizing
        {
            // Virtualization needs a row, a table, a VirtualizingMode other than None, and
            // SuppressCellVirtualization set to false.
            get { return ParentRow != null && ParentRow.ParentTable != null && ParentRow.ParentTable.VirtualizingMode != VirtualizingMode.None && ParentRow.ParentTable.SuppressCellVirtualization == false; }
        }

        protected bool IsFirstVisibleColumnRealized
        {
            get { return _CellCollection.IsFirstVisibleColumnRealized; }
        }

        internal bool IsConnected
        {
            get;
            private set;
        }

        /// <summary>
        /// Sums the widths of realized cells in position order and takes the tallest height. It
        /// adds both pin separator widths and caps the total at a finite available width. For
        /// example, cells 50 and 80 wide with separators of 2 and 2 give 134, which becomes 100
        /// when 100 is available.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // A disconnected panel takes no space.
            if (IsConnected == false)
                return new Size();

            if (InternalChildren.Count == 0)
                return base.MeasureOverride(availableSize);

            int visibleIndex = 0;
            double totalWidth = 0;
            double totalHeight = 0;
            Size cellSize;

            foreach (AdvCellControl cell in _CellCollection.RealizedCells)
            {
                // visibleIndex counts every realized cell, including collapsed ones.
                cellSize = MeasureCell(cell, availableSize.Height, visibleIndex++);
                totalWidth += cellSize.Width;
                totalHeight = Math.Max(totalHeight, cellSize.Height);
            }

            var cellsColumnsPresenter = ParentRow.CellsColumnsPresenter;
            if (cellsColumnsPresenter != null)
                totalWidth += cellsColumnsPresenter.RightPinSeparatorWidth + cellsColumnsPresenter.LeftPinSeparatorWidth;

            if (!double.IsInfinity(availableSize.Width) && totalWidth > availableSize.Width)
                totalWidth = availableSize.Width;

            return new Size(totalWidth, totalHeight);
        }

        /// <summary>
        /// Runs three passes over a snapshot of the realized cells: right-pinned cells from the
        /// end, left-pinned cells from the start, and then the scrollable cells between them.
        /// Pooled cells are given zero width.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (IsConnected == false)
                return new Size();

            if (InternalChildren.Count == 0)
                return base.ArrangeOverride(finalSize);

            Rect finalRect = new Rect(0, 0, 0, finalSize.Height);
            double leftPinBoundry = 0;
            double rightPinBoundry = double.PositiveInfinity;
            double rightPinningStartedAt = 0;
            int rightPinCount = 0;
            int leftPinCount = 0;

            bool useOffset = false;
            var tabularControlPanel = ParentRow.ParentTable.ItemsHost as AdvTabularControlPanel;
            // When the host panel reports that arrangement should not use the horizontal offset,
            // scrollable cells are shifted left by the rounded offset. Otherwise the right-pinned
            // start is moved right by the offset instead.
            if (tabularControlPanel != null)
                useOffset = !tabularControlPanel.ShouldArrangeUsingHorizontalOffset();

            double horizontalOffset = ParentRow.ParentTable.ScrollViewer != null ? ParentRow.ParentTable.ScrollViewer.HorizontalOffset : 0;

            AdvCellControl[] cells = _CellCollection.RealizedCells.ToArray();
            // Walks backward and stops at the first cell that is not right-pinned, so right-pinned
            // cells count only while they sit at the end of the order.
            for (int index = cells.Length - 1; index >= 0; index--)
            {
                AdvCellControl cell = cells[index];

                if (cell == null || cell.CellDefinition.Pin != ColumnPin.Right)
                    break;

                rightPinCount++;

                cell.ClearValue(UIElement.ClipProperty);

                // Zero marks that no right-pinned cell has been placed yet. The first one starts
                // at the right boundary.
                if (rightPinningStartedAt == 0)
                {
                    rightPinningStartedAt = GetRightBoundary();
                    finalRect.X = rightPinningStartedAt;

                    if (!useOffset)
                        finalRect.X += horizontalOffset;
                }

                finalRect.Width = GetArrangeWidth(cell, index);

                // Each cell goes to the left of the one placed before it. For example, with a
                // boundary of 500 and widths 60 and 40, the last cell starts at 440 and the one
                // before it at 400.
                finalRect.X -= finalRect.Width;

                cell.Arrange(finalRect);
            }

            // A non-zero X means right-pinned cells were placed. Their left edge, minus the
            // separator width, becomes the limit for scrollable cells, for example 400 - 2 = 398.
            // X is reset to 0 for the left pass.
            if (finalRect.X != 0)
            {
                rightPinBoundry = finalRect.X;

                var pinPanel = ParentRow.CellsColumnsPresenter;
                if (pinPanel != null)
                    rightPinBoundry -= pinPanel.RightPinSeparatorWidth;

                finalRect.X = 0;
            }

            // Places left-pinned cells from 0 rightward and stops at the first cell that is not
            // left-pinned.
            for (int index = 0; index < cells.Length; index++)
            {
                AdvCellControl cell = cells[index];
                if (cell != null && cell.CellDefinition.Pin == ColumnPin.Left)
                {
                    leftPinCount++;
                    cell.ClearValue(UIElement.ClipProperty);
                    finalRect.Width = GetArrangeWidth(cell, index);
                    cell.Arrange(finalRect);
                    finalRect.X += finalRect.Width;
                }
                else
                {
                    // When grid lines are shown, X steps back by the previous cell's grid line
                    // width.
                    if (index > 0 && ParentRow.CellDefinitions.ShowGridLines)
                        finalRect.X -= cells[index - 1].CellDefinition.GridLineWidth;
                    break;
                }
            }

            // After left-pinned cells, the separator width is added and the result marks where
            // scrollable content starts to be hidden. For example, widths 30 and 70 with a 1-pixel
            // grid line and a 2-pixel separator give 99 + 2 = 101.
            if (finalRect.X > 0)
            {
                var pinPanel = ParentRow.CellsColumnsPresenter;
                if (pinPanel != null)
                    finalRect.X += pinPanel.LeftPinSeparatorWidth;

                leftPinBoundry = finalRect.X;
            }

            // Adds the width of leading virtualized scrollable columns, so the first realized
            // scrollable cell lands where it would be if every cell were present.
            finalRect.X += GetStartingPositionAdjustmentForNonPinnedCells();

            if (useOffset)
                finalRect.X -= Math.Round(horizontalOffset);

            // Covers only the cells between the counted left-pinned and right-pinned cells.
            for (int index = leftPinCount; index < cells.Length - rightPinCount; index++)
            {
                AdvCellControl cell = cells[index];
                if (cell != null)
                {
                    finalRect.Width = GetArrangeWidth(cell, index);

                    // leftCrop is the part hidden behind the left-pinned area. rightCrop is the
                    // width still visible before the right-pinned limit, or the full width if the
                    // cell fits. For example, a limit of 398 and a cell at 370 that is 60 wide
                    // give rightCrop 28, so the clip shows 28 pixels.
                    var leftCrop = finalRect.X < leftPinBoundry ? leftPinBoundry - finalRect.Left : 0;
                    var rightBoundry = rightPinBoundry;
                    var rightCrop = (finalRect.X + finalRect.Width) > rightBoundry ? Math.Max(0, rightBoundry - finalRect.X) : finalRect.Width;

                    if (leftCrop > 0 || rightCrop < finalRect.Width)
                        cell.Clip = new RectangleGeometry(new Rect(leftCrop, 0, rightCrop, finalRect.Height));
                    else
                        cell.ClearValue(UIElement.ClipProperty);

                    cell.Arrange(finalRect);

                    finalRect.X += finalRect.Width;
                }
            }

            finalRect.Width = 0;
            // Pooled cells are arranged with zero width at the current X, so they are laid out but
            // show nothing.
            foreach (AdvCellControl cell in _CellCollection.VirtualizedCells)
            {
                cell.Arrange(finalRect);
            }

            return finalSize;
        }

        /// <summary>
        /// Returns 0 for a disconnected or collapsed cell and for a virtualized or collapsed
        /// column. Otherwise it uses the column's PixelWidth when it is set, or else the cell's
        /// desired width.
        /// </summary>
        protected virtual double GetArrangeWidth(AdvCellControl cell, int columnIndex)
        {
            if (cell.IsConnected == false || cell.Visibility == Visibility.Collapsed)
                return 0;

            if (cell.CellDefinition.IsColumnVirtualized || cell.CellDefinition.Visibility == Visibility.Collapsed)
                return 0;

            if (!double.IsNaN(cell.CellDefinition.PixelWidth))
                return cell.CellDefinition.PixelWidth;

            return cell.DesiredSize.Width;
        }

        /// <summary>
        /// A hook for subclasses. The default ignores visibleIndex and measures with no offset.
        /// </summary>
        protected virtual Size MeasureCell(AdvCellControl cell, double measureHeight, int visibleIndex)
        {
            return MeasureCell(cell, measureHeight, 0.0);
        }

        /// <summary>
        /// Disconnected cells are measured at zero size. A cell is measured with unlimited width
        /// while its column is autosizing or has no PixelWidth; otherwise it gets PixelWidth minus
        /// the offset, with a floor of 0. For example, PixelWidth 120 and offset 10 measure at 110
        /// and report a width of 110.
        /// </summary>
        internal Size MeasureCell(AdvCellControl cell, double measureHeight, double cellOffset = 0)
        {
            if (cell.IsConnected == false)
            {
                Size size = new Size(0, 0);
                cell.Measure(size);
                return size;
            }
            var def = cell.CellDefinition;
            var width = def.PixelWidth;
            var isAutosizing = def.IsAutoSizing;
            var availWidth = (isAutosizing || double.IsNaN(width)) ? double.PositiveInfinity : Math.Max(0, width - cellOffset);
            cell.Measure(new Size(availWidth, measureHeight));
            if (isAutosizing)
            {
                // Autosizing registers the desired width plus 2 plus the offset, for example 90 +
                // 2 + 10 = 102, and then reads back the column's resulting PixelWidth.
                def.RegisterWidthForAutoSize(cell.DesiredSize.Width + 2 + cellOffset, true);
                width = def.PixelWidth;
            }
            var size2 = cell.DesiredSize;
            if (!double.IsNaN(width) && cell.IsConnected)
                size2.Width = Math.Max(0, width - cellOffset);
            return size2;
        }

        /// <summary>
        /// Returns 0 unless the panel is virtualizing. Otherwise it sums the PixelWidth of visible
        /// columns that are not left-pinned, up to the first realized one. For example, virtualized
        /// columns 100 and 80 followed by a realized column give 180.
        /// </summary>
        protected virtual double GetStartingPositionAdjustmentForNonPinnedCells()
        {
            if (!IsVirtualizing || ParentRow.CellDefinitions == null)
                return 0;

            double startingPosition = 0;

            foreach (ColumnDefinition columnDefinition in ParentRow.CellDefinitions.PinOrderedVisibleColumns)
            {
                if (columnDefinition.Pin == ColumnPin.Left)
                    continue;

                if (columnDefinition.IsColumnVirtualized == false)
                    break;

                startingPosition += columnDefinition.PixelWidth;
            }

            return startingPosition;
        }

        /// <summary>
        /// A cell with a validation error is never virtualized. Otherwise a cell is virtualized
        /// only when virtualizing is on and the cell is not focused, selected or dirty.
        /// </summary>
        protected virtual bool ShouldVirtualize(AdvCellControl cell)
        {
            if (Validation.GetHasError(cell))
                return false;

            return IsVirtualizing && cell.IsFocused == false && cell.IsSelected == false && cell.IsDirty == false;
        }

        protected virtual void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only horizontal scrolling or a viewport width change re-arranges, because the
            // scrollable cell positions and clips depend on them.
            if (e.HorizontalChange != 0 || e.ViewportWidthChange != 0)
                InvalidateArrange();
        }

        protected virtual void HandleColumnRenderDataInvalidated(object sender, ColumnRenderDataInvidatedEventArgs e)
        {
            switch (e.Reason)
            {
                case ColumnRenderDataInvlidatedReason.ColumnIsVirtualizedChanged:
                    // Uses the list of changed columns when one is given, and otherwise wraps the
                    // single column.
                    _CellCollection.Update(this, e.Columns ?? new[] { e.Column });
                    break;

                case ColumnRenderDataInvlidatedReason.CollectionChanged:
                    _CellCollection.Update(this);
                    break;

                case ColumnRenderDataInvlidatedReason.ColumnPixelWidthChanged:
                    // The measure invalidation is queued on the dispatcher at Send priority
                    // instead of being called here.
                    this.Dispatcher.BeginInvoke(new Action(InvalidateMeasure), DispatcherPriority.Send);
                    break;

                default:
                    // All other reasons are merged into one deferred full update.
                    SchedualUpdateCells();
                    break;
            }
        }

        /// <summary>
        /// The default limit for right-pinned cells is the panel's own width; subclasses can supply
        /// another.
        /// </summary>
        internal virtual double GetRightBoundary()
        {
            return ActualWidth;
        }

        /// <summary>
        /// IsConnected is cleared first, so measure and arrange return empty. ParentRow and its
        /// ParentTable must be set. The pool is not trimmed here, so pooled cells remain children.
        /// </summary>
        internal void Disconnect(ColumnDefinitionCollection cellDefinitions)
        {
            this.IsConnected = false;

            if (cellDefinitions != null)
                cellDefinitions.RenderDataInvalidated -= HandleColumnRenderDataInvalidated;

            if (ParentRow.ParentTable.ScrollViewer != null)
                ParentRow.ParentTable.ScrollViewer.ScrollChanged -= HandleScrollChanged;

            _CellCollection.VirtualizeAllCells();
        }

        /// <summary>
        /// Subscribes handlers each time it is called, so it must be paired with Disconnect. It
        /// then fills the realized cells.
        /// </summary>
        internal virtual void Connect(ColumnDefinitionCollection cellDefinitions)
        {
            this.IsConnected = true;

            cellDefinitions.RenderDataInvalidated += HandleColumnRenderDataInvalidated;

            if (ParentRow.ParentTable.ScrollViewer != null)
                ParentRow.ParentTable.ScrollViewer.ScrollChanged += HandleScrollChanged;

            _CellCollection.Update(this);
        }


        /// <summary>
        /// Passes the arguments on in the collection's own order: panel, column, index, then
        /// create.
        /// </summary>
        internal AdvCellControl GetCell(ColumnDefinition cellDefinition, bool create, int index)
        {
            return _CellCollection.GetCell(this, cellDefinition, index, create);
        }

        /// <summary>
        /// Merges requests into a single update queued at Render priority. The flag is cleared
        /// before Update runs, so a request made during the update queues another.
        /// </summary>
        private void SchedualUpdateCells()
        {
            if (_IsUpdateCellsPending)
                return;

            _IsUpdateCellsPending = true;

            this.Dispatcher.BeginInvoke(new Action(() => 
            { 
                _IsUpdateCellsPending = false; 
                _CellCollection.Update(this); 
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
