/*
 * A grid-specific cell type. It registers its own default style and makes editing start on a
 * double click or a key press by default. It publishes component resource keys for its theme
 * brushes, padding, foreground and error template. An internal InnerOffsetWidth property is
 * cleared and set by AdvGridCellPanel during measure to indent the first cell while grouping.
 * Whether the cell can be selected depends on the grid's SelectionUnit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Primitives;


namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a cell in an AdvGrid control.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class AdvGridCell : AdvCellControl
    {
        #region Contructor

        /// <summary>
        /// Runs once for the type. Default styles are looked up under the AdvGridCell type key, and
        /// BeginEditTriggerMode defaults to DoubleClickOrKeyDown for this type only, leaving the
        /// base default for other cell types.
        /// </summary>
        static AdvGridCell()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvGridCell), new FrameworkPropertyMetadata(typeof(AdvGridCell)));
            AdvCellControl.BeginEditTriggerModeProperty.OverrideMetadata(typeof(AdvGridCell), new FrameworkPropertyMetadata(BeginEditTriggerMode.DoubleClickOrKeyDown));
        }
        #endregion
            
        #region ResourceKeys

        /// <summary>
        /// Identifies the Palette.PaddingKey dependency property.
        /// </summary>
        public static readonly ComponentResourceKey PaddingKey = new ComponentResourceKey(typeof(AdvGridCell), "PaddingKey");
        /// <summary>
        /// Identifies the Palette.Foreground dependency property.
        /// </summary>
        public static readonly ComponentResourceKey ForegroundKey = new ComponentResourceKey(typeof(AdvGridCell), "ForegroundKey");
        /// <summary>
        /// Identifies the Palette.IsSelectedBorderBrushKey dependency property.
        /// </summary>
        public static readonly ComponentResourceKey IsSelectedBorderBrushKey = new ComponentResourceKey(typeof(AdvGridCell), "IsSelectedBorderBrushKey");
        /// <summary>
        /// Identifies the Palette.IsSelectedBackgroundKey dependency property.
        /// </summary>
        public static readonly ComponentResourceKey IsSelectedBackgroundKey = new ComponentResourceKey(typeof(AdvGridCell), "IsSelectedBackgroundKey");
        /// <summary>
        /// Identifies the Palette.IsHighlightedBorderBrushKey dependency property.
        /// </summary>
        public static readonly ComponentResourceKey IsHighlightedBorderBrushKey = new ComponentResourceKey(typeof(AdvGridCell), "IsHighlightedBorderBrushKey");
        /// <summary>
        /// Identifies the Palette.IsHighlightedBackgroundKey dependency property.
        /// </summary>
        public static readonly ComponentResourceKey IsHighlightedBackgroundKey = new ComponentResourceKey(typeof(AdvGridCell), "IsHighlightedBackgroundKey");
        /// <summary>
        /// Identifies the Palette.SelectedForegroundKey dependency property.
        /// </summary>
        public static readonly ComponentResourceKey SelectedForegroundKey = new ComponentResourceKey(typeof(AdvGridCell), "SelectedForegroundKey");
        /// <summary>
        /// Identifies the Palette.IsHighlightedForegroundKey dependency property.
        /// </summary>
        public static readonly ComponentResourceKey HighlightForegroundKey = new ComponentResourceKey(typeof(AdvGridCell), "SelectedInactiveForegroundKey");
        /// <summary>
        /// Identifies the Palette.SelectedInactiveBackgroundKey dependency property.
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveBackgroundKey = new ComponentResourceKey(typeof(AdvGridCell), "SelectedInactiveBackgroundKey");
        /// <summary>
        /// Identifies the Palette.SelectedInactiveBorderBrushKey dependency property.
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveBorderBrushKey = new ComponentResourceKey(typeof(AdvGridCell), "InactiveSelectionBoxBorderBrushKey");
        /// <summary>
        /// Identifies the Palette.ErrorTemplateKey dependency property.
        /// </summary>
        public static readonly ComponentResourceKey ErrorTemplateKey = new ComponentResourceKey(typeof(AdvGridCell), "ErrorTemplateKey");
        #endregion

        /// <summary>
        /// Defaults to 0.0. AdvGridCellPanel clears it before each measure and sets it only for the
        /// first cell while grouping without row headers.
        /// </summary>
        internal static readonly DependencyProperty InnerOffsetWidthProperty = DependencyProperty.Register("InnerOffsetWidth", typeof(double), typeof(AdvGridCell), new UIPropertyMetadata(0.0));
        
        /// <summary>
        /// The setter uses SetCurrentValue, which changes the effective value without replacing a
        /// binding or other value source on the property.
        /// </summary>
        internal double InnerOffsetWidth
        {
            get { return (double)GetValue(InnerOffsetWidthProperty); }
            set { SetCurrentValue(InnerOffsetWidthProperty, value); }
        }

        /// <summary>
        /// Cells cannot be selected when the grid's SelectionUnit is Row or None. Any other unit,
        /// or a missing row, defers to the base rule. The parent table is cast to AdvGrid, so it
        /// must be one.
        /// </summary>
        protected internal override bool IsSelectableInternal
        {
            get
            {
                if (ParentRow != null)
                {
                    AdvGridSelectionUnit selectionUnit = ((AdvGrid)ParentRow.ParentTable).SelectionUnit;
                    if (selectionUnit == AdvGridSelectionUnit.Row || selectionUnit == AdvGridSelectionUnit.None)
                        return false;
                }
                return base.IsSelectableInternal;
            }
        }
    }
}
