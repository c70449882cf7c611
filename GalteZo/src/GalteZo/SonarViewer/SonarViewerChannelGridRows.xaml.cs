/*
 * Lays out up to four sonar channel views in a two-row grid, with list positions 0 and 1 in the
 * top row and 2 and 3 in the bottom row, and defines the drop highlight and the list items the
 * layout reads. When the data context becomes a SonarChannelList, one display control is built for
 * each available channel, and that item's Background is pointed at a VisualBrush of its display.
 * Then update_grid_layout clears the grid, re-adds each visible, available channel and sizes rows
 * and columns by which positions are shown. The whole layout is rebuilt whenever the list reports
 * a position change or any item's Visible property changes.
 */
using GongSolutions.Wpf.DragDrop;
using LorroZo.Core;
using GalteZo.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalteZo.SonarViewer
{
    public partial class SonarViewerChannelGridRows : UserControl
    {
        /// <summary>
        /// The currently bound list, kept so its events can be unsubscribed when the data context
        /// changes.
        /// </summary>
        private SonarChannelList _channel_list;
        /// <summary>
        /// Column splitters for the two rows; reset_grid replaces them with fresh instances, and
        /// they are added only when both cells of their row are displayed.
        /// </summary>
        private GridSplitter _top_grid_splitter;
        private GridSplitter _bottom_grid_splitter;
        /// <summary>
        /// One display per channel value, keyed by channel rather than list position, so a
        /// reordered list reuses the same controls.
        /// </summary>
        private Dictionary<eSonarChannel, SonarViewerChannelDisplay> _channel_displays;

        public SonarViewerChannelGridRows()
        {
            InitializeComponent();
            Loaded += SonarViewerChannelGrid_Loaded;
        }

        private void SonarViewerChannelGrid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooks and clears before switching lists, so the old list can no longer trigger
            // layout rebuilds on this control.
            if (_channel_list != null)
            {
                _channel_list.SonarChannelListPositionChanged -= on_sonar_channel_list_position_changed;
                _channel_list.Channels.ItemPropertyChanged -= on_sonar_channel_visiblity_changed;
                ChannelDisplays.Clear();
                reset_grid();
            }
            _channel_list = e.NewValue as SonarChannelList;

            // A data context that is not a SonarChannelList leaves the control empty with no
            // handlers attached.
            if (_channel_list == null)
            {
                return;
            }
            // Displays must exist before the layout runs, because add_channel_to_grid looks them
            // up by channel.
            create_channel_displays();
            if (_channel_list != null)
            {
                update_grid_layout();
                _channel_list.SonarChannelListPositionChanged += on_sonar_channel_list_position_changed;
                _channel_list.Channels.ItemPropertyChanged += on_sonar_channel_visiblity_changed;
            }
        }

        /// <summary>
        /// Returns both rows and all four columns to zero size so that an empty cell takes no
        /// space; add_displayed_index then enlarges only the ones in use.
        /// </summary>
        private void reset_grid()
        {
            top_grid.Children.Clear();
            bottom_grid.Children.Clear();
            main_grid.RowDefinitions[0].Height = new GridLength(0);
            main_grid.RowDefinitions[1].Height = new GridLength(0);
            top_grid.ColumnDefinitions[0].Width = new GridLength(0);
            top_grid.ColumnDefinitions[1].Width = new GridLength(0);
            bottom_grid.ColumnDefinitions[0].Width = new GridLength(0);
            bottom_grid.ColumnDefinitions[1].Width = new GridLength(0);
            horizontal_splitter.Visibility = Visibility.Collapsed;
            _top_grid_splitter = new GridSplitter
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                ResizeBehavior = GridResizeBehavior.CurrentAndNext,
                HorizontalAlignment = HorizontalAlignment.Right,
                Width = 15,
                Background = Brushes.Transparent
            };
            _bottom_grid_splitter = new GridSplitter
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                ResizeBehavior = GridResizeBehavior.CurrentAndNext,
                HorizontalAlignment = HorizontalAlignment.Right,
                Width = 15,
                Background = Brushes.Transparent
            };
        }

        private void on_sonar_channel_visiblity_changed(object sender, PropertyChangedEventArgs args)
        {
            // Other item property changes, such as IsSelected or Background, do not rebuild the
            // layout.
            if (args.PropertyName == "Visible")
            {
                update_grid_layout();
            }
        }

        private void on_sonar_channel_list_position_changed(object sender, EventArgs args)
        {
            update_grid_layout();
        }

        /// <summary>
        /// True when the other position in the same row (0 with 1, 2 with 3) is not displayed;
        /// positions above 3 give false.
        /// </summary>
        private bool only_channel_for_row(int index)
        {
            if (index == 0)
            {
                return !index_is_displayed(1);
            }
            if (index == 1)
            {
                return !index_is_displayed(0);
            }
            if (index == 2)
            {
                return !index_is_displayed(3);
            }
            if (index == 3)
            {
                return !index_is_displayed(2);
            }
            return false;
        }

        private bool index_is_displayed(int index)
        {
            // Checks Visible only, not Available; a null entry counts as not displayed.
            return _channel_list.Channels[index] != null && _channel_list.Channels[index].Visible;
        }

        private void update_grid_layout()
        {
            // Positions 0 through 3 are read unconditionally below, so the list is expected to
            // hold at least four entries.
            reset_grid();
            for (int i = 0; i < _channel_list.Channels.Count; i++)
            {
                SonarChannelListItem channel = _channel_list.Channels[i];
                if (channel != null && channel.Available && channel.Visible)
                {
                    add_channel_to_grid(channel, i);
                }
            }

            // A column splitter goes in only when both cells of that row show a channel.
            if (index_is_displayed(0) && index_is_displayed(1))
            {
                top_grid.Children.Add(_top_grid_splitter);
            }
            if (index_is_displayed(2) && index_is_displayed(3))
            {
                bottom_grid.Children.Add(_bottom_grid_splitter);
            }
            // The row splitter shows only when each row holds at least one channel.
            if ((index_is_displayed(0) || index_is_displayed(1)) && (index_is_displayed(2) || index_is_displayed(3)))
            {
                horizontal_splitter.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Created lazily on first access; cleared but not replaced when the list changes.
        /// </summary>
        private Dictionary<eSonarChannel, SonarViewerChannelDisplay> ChannelDisplays =>
            _channel_displays ?? (_channel_displays = new Dictionary<eSonarChannel, SonarViewerChannelDisplay>());

        private void create_channel_displays()
        {
            foreach (SonarChannelListItem channel in _channel_list.Channels)
            {
                // Only available items get a display; an unavailable item keeps its default brush.
                // A second item with the same Channel value replaces the earlier display.
                if (channel != null && channel.Available)
                {
                    ChannelDisplays[channel.Channel] =
                        new SonarViewerChannelDisplay { DataContext = channel.ChannelViewModel };
                    // The VisualBrush paints from the live display, so the item's Background
                    // mirrors whatever the display renders.
                    channel.Background = new VisualBrush(ChannelDisplays[channel.Channel]);
                }
            }
        }

        private void add_channel_to_grid(SonarChannelListItem channel, int index)
        {
            SonarViewerChannelDisplay channel_display = ChannelDisplays[channel.Channel];
            // Maps position to cell; positions above 3 match no case, are added to no grid and are
            // ignored by add_displayed_index.
            switch (index)
            {
                case 0:
                    Grid.SetColumn(channel_display, 0);
                    Grid.SetRow(channel_display, 0);
                    top_grid.Children.Add(channel_display);
                    break;
                case 1:
                    Grid.SetColumn(channel_display, 1);
                    Grid.SetRow(channel_display, 0);
                    top_grid.Children.Add(channel_display);
                    break;
                case 2:
                    Grid.SetColumn(channel_display, 0);
                    Grid.SetRow(channel_display, 1);
                    bottom_grid.Children.Add(channel_display);
                    break;
                case 3:
                    Grid.SetColumn(channel_display, 1);
                    Grid.SetRow(channel_display, 1);
                    bottom_grid.Children.Add(channel_display);
                    break;
            }
            add_displayed_index(index);
        }

        private void add_displayed_index(int index)
        {
            if (index == 0 || index == 1)
            {
                // Example with positions 0 and 1 both shown: at 0 the partner is displayed, but
                // row 0 still has height 0, so this branch gives column 0 and row 0 one star each.
                // At 1 the row already has height and the partner is shown, so the else branch
                // stars both columns and splits the row evenly. With only 0 shown, column 1 stays
                // at zero width and column 0 fills the row.
                if (only_channel_for_row(index) || main_grid.RowDefinitions[0].Height.Value == 0)
                {
                    int column = (index == 0) ? 0 : 1;
                    top_grid.ColumnDefinitions[column].Width = new GridLength(1, GridUnitType.Star);
                    main_grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    // Gives the bottom row an equal share when it will also hold a channel.
                    // Example with positions 0 and 2 shown: both rows end at one star each, each
                    // row with a single filled column.
                    if (index_is_displayed(2) || index_is_displayed(3))
                    {
                        main_grid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                    }
                }
                else
                {
                    top_grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    top_grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                }
            }
            if (index == 2 || index == 3)
            {
                // Mirrors the top-row logic for the bottom row and its columns.
                if (only_channel_for_row(index) || main_grid.RowDefinitions[1].Height.Value == 0)
                {
                    int column = (index == 2) ? 0 : 1;
                    bottom_grid.ColumnDefinitions[column].Width = new GridLength(1, GridUnitType.Star);
                    main_grid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                    if (index_is_displayed(0) || index_is_displayed(1))
                    {
                        main_grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    }
                }
                else
                {
                    bottom_grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    bottom_grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                }
            }
        }
    }

    /// <summary>
    /// Draws the drop target highlight as a 2-pixel white outline at 70% opacity around the current
    /// drop target item.
    /// </summary>
    public class MyDropTargetHighlightAdorner : DropTargetAdorner
    {
        public MyDropTargetHighlightAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            UIElement visualTargetItem = DropInfo.VisualTargetItem;
            // With no target item nothing is drawn.
            if (visualTargetItem != null)
            {
                // The size comes from the item's descendant bounds, and its origin is translated
                // into the adorned element's coordinates so the outline lands on the item.
                Size descendantBounds = VisualTreeHelper.GetDescendantBounds(visualTargetItem).Size;
                Rect pen_rect = new Rect(
                    visualTargetItem.TranslatePoint(new Point(0, 0), AdornedElement),descendantBounds);
                Pen pen = new Pen
                    {
                        Brush = new SolidColorBrush { Color = Colors.White, Opacity = .7 },
                        Thickness = 2
                    };
                drawingContext.DrawRectangle(null, pen, pen_rect);

            }
        }
    }

    /// <summary>
    /// Per-position channel state; its Visible setter asks the owning list before hiding.
    /// </summary>
    public class SonarChannelListItem : ObservableObject
    {
        /// <summary>
        /// The owning list, consulted by Visible before a channel may be hidden.
        /// </summary>
        private readonly SonarChannelList _channel_list;
        protected bool _visible;
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Notifies only on an actual change.
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Light gray until create_channel_displays assigns a VisualBrush for an available channel.
        /// </summary>
        private Brush _background = Brushes.LightGray;
        public SonarChannelListItem(eSonarChannel channel, SonarChannelList channel_list, SonarViewerChannelDisplayViewModel vm = null)
        {
            Channel = channel;
            ChannelViewModel = vm;
            _visible = true;
            _channel_list = channel_list;
        }

        public Brush Background
        {
            get => _background;

            set
            {
                // Unlike IsSelected, this notifies on every assignment, even of the same brush.
                _background = value;
                NotifyPropertyChanged("Background");
            }
        }

        public eSonarChannel Channel { get; private set; }

        public string ChannelName => NameForChannel(Channel);

        internal static string NameForChannel(eSonarChannel channel)
        {
            // The three sidescan values share one name; unlisted values give an empty string.
            switch (channel)
            {
                case eSonarChannel.Primary:
                    return "Primary";
                case eSonarChannel.Secondary:
                    return "Secondary";
                case eSonarChannel.Downscan:
                    return "Downscan";
                case eSonarChannel.SidescanLeft:
                case eSonarChannel.SidescanRight:
                case eSonarChannel.Sidescan:
                    return "Sidescan";
                default:
                    return string.Empty;
            }
        }

        public SonarViewerChannelDisplayViewModel ChannelViewModel { get; set; }

        public bool Visible
        {
            get => _visible;
            set
            {
                // Showing is always allowed; hiding only when at_least_one_other_channel_selected
                // allows it. A refused change is dropped with no notification.
                if (value || _channel_list.at_least_one_other_channel_selected(Channel))
                {
                    _visible = value;
                    NotifyPropertyChanged("Visible");
                }
            }
        }

        /// <summary>
        /// Depends only on whether a view model was supplied; it decides whether a display is
        /// created and whether the channel is laid out.
        /// </summary>
        public bool Available => ChannelViewModel != null;
    }

    /// <summary>
    /// An item for a channel with no view model, so Available is false.
    /// </summary>
    public class NotAvailableSonarChannelListItem : SonarChannelListItem
    {
        public NotAvailableSonarChannelListItem(eSonarChannel channel, SonarChannelList channel_list) : base(channel, channel_list)
        {
            // Overrides the base constructor's true so the item starts hidden. Writing the field
            // bypasses the setter, so no list check or notification happens.
            _visible = false;
        }
    }
}
