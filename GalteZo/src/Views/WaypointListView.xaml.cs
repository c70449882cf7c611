using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalteZo.ViewModels;

namespace Views
{
    /// <summary>
    ///     Interaction logic for WaypointListView.xaml
    /// </summary>
    public sealed partial class WaypointListView : UserControl
    {
        #region Private Members

        /// <summary>
        ///     Selection service we report our selection to.
        /// </summary>
        private SelectionService _viewModel;

        /// <summary>
        ///     Are we changing our selection in this view? If so, ignore external change notifications.
        /// </summary>
        private bool _isSelecting;

        #endregion

        #region Constructor

        /// <summary>
        ///     Constructor
        /// </summary>
        public WaypointListView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        #endregion

        #region Private Functions

        /// <summary>
        ///     Refresh the waypoint list.
        /// </summary>
        private void RefreshView()
        {
            // The filter reads the panel's controls directly, which the view does not watch, so it
            // is re-run over every item by hand.
            CollectionViewSource.GetDefaultView(waypointList.ItemsSource).Refresh();
        }

        /// <summary>
        ///     Our filter.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool FilterResults(object item)
        {
            // With no filter text every item is shown, whatever search type is chosen.
            if (string.IsNullOrEmpty(filterPanel.FilterBox.Text))
            {
                return true;
            }

            var index = filterPanel.FilterSelection.SelectedIndex;

            // Index 0 matches the name, 1 the description and 2 either one; any other index,
            // including -1 when nothing is chosen, shows everything.
            switch (index)
            {
                case 0:
                    // A null Name makes the comparison false, so that waypoint is hidden; items
                    // that are not waypoints are hidden while a filter is active.
                    return item is WaypointViewModel waypoint &&
                           (waypoint.Name?.IndexOf(filterPanel.FilterBox.Text, StringComparison.OrdinalIgnoreCase) >= 0);
                case 1:
                    return item is WaypointViewModel waypointComment
                           && (waypointComment.Description?.IndexOf(filterPanel.FilterBox.Text, StringComparison.OrdinalIgnoreCase) >=
                               0);
                case 2:
                    return item is WaypointViewModel waypoint1 && (waypoint1.Name?.IndexOf(filterPanel.FilterBox.Text, StringComparison.OrdinalIgnoreCase) >= 0) || item is WaypointViewModel waypoint2 &&
                           (waypoint2.Description?.IndexOf(filterPanel.FilterBox.Text, StringComparison.OrdinalIgnoreCase) >=
                            0);
                default:
                    return true;
            }
        }

        /// <summary>
        ///     Invoked when our data context changes. Listen for selection
        ///     changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other data context leaves _viewModel null, and selection is then no longer
            // reported.
            _viewModel = e.NewValue as SelectionService;

            if (_viewModel != null)
            {
                _viewModel.AssetSelectionChanged += ViewModel_AssetSelectionChanged;
            }
        }

        /// <summary>
        ///  Invoked when the selection changes in the model. Update display.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewModel_AssetSelectionChanged(object sender, AssetSelectionEventArgs e)
        {
            // Selection changes this view reported itself come back through the service, so they
            // are ignored here rather than applied a second time.
            if (e.Sender() == (object)this)
            {
                return;
            }

            // While the flag is set, ListView_SelectionChanged does not report back to the
            // service, so an outside change is not echoed out again as this view's own.
            _isSelecting = true;
            waypointList.SelectItems(e.Items());
            _isSelecting = false;
        }

        /// <summary>
        ///     Update selection when our selection changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isSelecting)
            {
                return;
            }

            // Every selected item must be an AssetItem, or Cast throws when the list is
            // enumerated.
            _viewModel?.SetSelectedItems(this, waypointList.SelectedItems.Cast<AssetItem>());
        }

        /// <summary>
        ///     Invoked when we receive a double click. Open waypoint editor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (waypointList.SelectedItem is WaypointViewModel waypoint)
            {
                // With several items selected, SelectedItem is the first one, so only that
                // waypoint is edited.
                waypoint.Edit();
            }
        }

        /// <summary>
        ///     Invoked when the control loads. Filter our list so we only show the correct waypoints
        ///     and attach our events to the filter controls.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ((CollectionView)CollectionViewSource.GetDefaultView(waypointList.ItemsSource)).Filter = FilterResults;
            filterPanel.FilterBox.TextChanged += OnSearchTextChanged;
            filterPanel.FilterSelection.SelectionChanged += OnSearchTypeChanged;
        }

        /// <summary>
        ///     Refresh list when our search filter changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshView();
        }

        /// <summary>
        ///     Refresh list when our search selection changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSearchTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshView();
        }

        #endregion
    }
}
