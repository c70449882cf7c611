/*
 * Arranges the displays of a SonarChannelList in a two-by-two layout: positions 0 and 2 are the
 * top and bottom of the left column, and positions 1 and 3 are the top and bottom of the right
 * column. On a data context change it unsubscribes from the old list, builds one display per
 * available channel and hooks the new list. The layout is rebuilt whenever the list reports a
 * position change or an item's Visible changes. Each rebuild zeroes every column width and row
 * height, then star-sizes only the cells that hold visible channels and adds splitters between
 * shown neighbours.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalteZo.ViewModels;
using GalteZo.Core;
using LorroZo.Core;
using LorroZo.Core.Geo.Geometry;
using System.Windows.Media;
using System.ComponentModel;

namespace GalteZo.SonarViewer
{
    /// <summary>
    /// Interaction logic for SonarViewerChannelGrid.xaml
    /// </summary>
    public partial class SonarViewerChannelGrid : UserControl
    {
        /// <summary>
        /// Keyed by channel, filled by create_channel_displays and cleared on a data context
        /// change; layout rebuilds reuse these displays instead of creating new ones.
        /// </summary>
        private Dictionary<eSonarChannel, SonarViewerChannelDisplay> _channel_displays;
        private SonarChannelList _channel_list;
        private GridSplitter _left_grid_splitter;
        private GridSplitter _right_grid_splitter;

        public SonarViewerChannelGrid()
        {
            InitializeComponent();
            this.Loaded += SonarViewerChannelGrid_Loaded;
        }

		private Dictionary<eSonarChannel, SonarViewerChannelDisplay> ChannelDisplays { get { if (_channel_displays == null) _channel_displays = new Dictionary<eSonarChannel, SonarViewerChannelDisplay>(); return _channel_displays; } }

        private void SonarViewerChannelGrid_Loaded(object sender, RoutedEventArgs e)
        {
	        reset_grid();
	        // Loaded comes after the data context placed the channels (and again on each reload),
	        // so they are placed again.
	        if (_channel_list != null)
		        update_grid_layout();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handlers come off the old list before the new one is taken, so a replaced list no
            // longer drives the layout.
            if(_channel_list != null)
            {
                _channel_list.SonarChannelListPositionChanged -= on_sonar_channel_list_position_changed;
                _channel_list.Channels.ItemPropertyChanged -= on_sonar_channel_visiblity_changed;
	            ChannelDisplays.Clear();
				reset_grid();
            }

            _channel_list = e.NewValue as SonarChannelList;
			create_channel_displays();

			if (_channel_list != null)
            {
				update_grid_layout();
                _channel_list.SonarChannelListPositionChanged += on_sonar_channel_list_position_changed;
                _channel_list.Channels.ItemPropertyChanged += on_sonar_channel_visiblity_changed;
            }
        }

        private void reset_grid()
        {
	        left_grid.Children.Clear();
	        right_grid.Children.Clear();
	        main_grid.ColumnDefinitions[0].Width = new GridLength(0);
	        main_grid.ColumnDefinitions[1].Width = new GridLength(0);
	        left_grid.RowDefinitions[0].Height = new GridLength(0);
	        left_grid.RowDefinitions[1].Height = new GridLength(0);
	        right_grid.RowDefinitions[0].Height = new GridLength(0);
	        right_grid.RowDefinitions[1].Height = new GridLength(0);
	        vertical_splitter.Visibility = Visibility.Hidden;
	        // New splitters are created on each reset. Each sits at the bottom of row 0, the
	        // default row, is 15 high and transparent, and resizes that row against the next one.
	        _left_grid_splitter = new GridSplitter()
	        {
		        HorizontalAlignment = HorizontalAlignment.Stretch,
		        ResizeBehavior = GridResizeBehavior.CurrentAndNext,
		        VerticalAlignment = VerticalAlignment.Bottom,
		        Height = 15,
		        Background = Brushes.Transparent
	        };
	        _right_grid_splitter = new GridSplitter()
	        {
		        HorizontalAlignment = HorizontalAlignment.Stretch,
		        ResizeBehavior = GridResizeBehavior.CurrentAndNext,
		        VerticalAlignment = VerticalAlignment.Bottom,
		        Height = 15,
		        Background = Brushes.Transparent
	        };
        }

        private void on_sonar_channel_visiblity_changed(object sender, PropertyChangedEventArgs args)
        {
        	if (args.PropertyName == "Visible")
        	{
				// channels can only reside within columns if it is both visible and available
			    update_grid_layout();
        	}
        }

        private void on_sonar_channel_list_position_changed(object sender, EventArgs args)
        {
	        update_grid_layout();
        }

	    private void remove_displayed_channel(int index)
	    {
	    }

	    /// <summary>
	    /// True when the other row of the same column is not displayed, for example index 0 with
	    /// index 2 hidden; any index above 3 yields false.
	    /// </summary>
	    private bool only_channel_for_column(int index)
	    {
		    if (index == 0 && index_is_displayed(2))
			    return false;
		    if (index == 2 && index_is_displayed(0))
			    return false;
		    if (index == 1 && index_is_displayed(3))
			    return false;

		    return index < 3 || index == 3 && !index_is_displayed(1);
	    }

	    /// <summary>
	    /// Checks Visible only, not Available, and reads the list by position, so Channels needs at
	    /// least four entries for the layout methods.
	    /// </summary>
	    private bool index_is_displayed(int index)
	    {
		    return _channel_list.Channels[index] != null && _channel_list.Channels[index].Visible;
	    }

	    /// <summary>
	    /// Cells are filled in position order, which add_displayed_index relies on: the first
	    /// channel placed in a column takes the whole column until a second one gives both rows
	    /// equal stars.
	    /// </summary>
	    private void update_grid_layout()
	    {
		    reset_grid();
		    for (int position = 0; position < _channel_list.Channels.Count; position++)
		    {
			    var channel = _channel_list.Channels[position];
				if (channel != null && channel.Available && channel.Visible)
			    {
				    add_channel_to_grid(channel, position);
			    }
		    }

		    // A row splitter is added only when both rows of a column are shown; the vertical
		    // splitter appears when each column has at least one shown channel.
		    if (index_is_displayed(0) && index_is_displayed(2))
		    {
				left_grid.Children.Add(_left_grid_splitter);
		    }

		    if (index_is_displayed(1) && index_is_displayed(3))
		    {
			    right_grid.Children.Add(_right_grid_splitter);
		    }

		    if ((index_is_displayed(1) || index_is_displayed(3)) && (index_is_displayed(0) || index_is_displayed(2)))
		    {
			    vertical_splitter.Visibility = Visibility.Visible;
		    }
	    }

	    /// <summary>
	    /// Each available item gets a display bound to its ChannelViewModel, and that display is
	    /// also painted into the item's Background through a VisualBrush.
	    /// </summary>
	    private void create_channel_displays()
	    {
		    if (_channel_list == null)
			    return;

		    foreach (var item in _channel_list.Channels)
		    {
			    if (item != null && item.Available)
			    {
				    ChannelDisplays[item.Channel] = new SonarViewerChannelDisplay()
				    {
					    DataContext = item.ChannelViewModel,
				    };

					item.Background = new VisualBrush(ChannelDisplays[item.Channel]);
			    }
		    }
	    }

        /// <summary>
        /// Positions 0 and 2 go to rows 0 and 1 of left_grid, and positions 1 and 3 to rows 0 and 1
        /// of right_grid; other positions are not placed. The display must already be in
        /// ChannelDisplays, which holds for channels that were available when the data context was
        /// set.
        /// </summary>
        private void add_channel_to_grid(SonarChannelListItem channel, int index)
        {
            var channel_display = ChannelDisplays[channel.Channel];

            switch(index)
            {
                case 0:
                    {
                        Grid.SetColumn(channel_display, 0);
                        Grid.SetRow(channel_display, 0);
                        left_grid.Children.Add(channel_display);
                        break;
                    }
                case 1:
                    {
                        Grid.SetColumn(channel_display, 0);
                        Grid.SetRow(channel_display, 0);
                        right_grid.Children.Add(channel_display);
                        break;
                    }
                case 2:
                    {
                        Grid.SetColumn(channel_display, 0);
                        Grid.SetRow(channel_display, 1);
                        left_grid.Children.Add(channel_display);
                        break;
                    }
                case 3:
                    {
                        Grid.SetColumn(channel_display, 0);
                        Grid.SetRow(channel_display, 1);
                        right_grid.Children.Add(channel_display);
                        break;
                    }
            }

            add_displayed_index(index);
        }

        private void add_displayed_index(int index)
        {
	        switch (index)
	        {
		        case 0:
		        case 2:
			        {
						// Example with positions 0 and 2 visible: adding 0 finds the left column
						// at width 0, so row 0 and the column get one star; adding 2 finds the
						// column already sized, so both rows get one star and share the height.
						// With only 2 visible, row 1 gets the star and row 0 stays 0 high.
						if (only_channel_for_column(index) || main_grid.ColumnDefinitions[0].Width.Value == 0)
				        {
					        int row = (index == 0 ? 0 : 1);
					        left_grid.RowDefinitions[row].Height = new GridLength(1, GridUnitType.Star);
					        main_grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);

					        // The opposite column is widened here too when it holds a visible
					        // channel, so the two columns share the width equally.
					        if (index_is_displayed(1) || index_is_displayed(3))
						        main_grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
				        }
				        else
				        {
					        left_grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
					        left_grid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
						}

				        break;
			        }
		        case 1:
		        case 3:
			        {
				        if (only_channel_for_column(index) || main_grid.ColumnDefinitions[1].Width.Value == 0)
				        {
					        int row = (index == 1 ? 0 : 1);
					        right_grid.RowDefinitions[row].Height = new GridLength(1, GridUnitType.Star);
					        main_grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

					        if (index_is_displayed(0) || index_is_displayed(2))
						        main_grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
				        }
				        else
				        {
					        right_grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
					        right_grid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
						}

				        break;
			        }
	        }
        }
	}
}
