/*
 * Shows the waypoints of a WaypointCollectionViewModel, filters them by name, description or both,
 * and keeps selection in step with the view model. The filter always hides route-point-only
 * waypoints, even when no text is entered. The filter is installed on Loaded and runs again on
 * text edits, picker changes and Header changes. Selection is sent to SetSelectedItems with this
 * control as originator, and selection from elsewhere is applied under suspendNotify so it is not
 * sent back.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalteZo.GeoPlotter;
using GalteZo.ViewModels;

namespace GalteZo.Controls.AssetListControls
{
    public partial class WaypointListControl : UserControl
    {
        private WaypointCollectionViewModel _waypointCollectionViewModel;
        /// <summary>
        /// True only while an outside selection is being written into the ListView, muting the
        /// SelectionChanged it raises.
        /// </summary>
        bool suspendNotify;

        public WaypointListControl()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                // Placed on the default view of the bound collection, so Refresh runs UserFilter
                // again for each waypoint.
                CollectionViewSource.GetDefaultView(ListView.ItemsSource).Filter = UserFilter;
                QuickSearch.FilterTextBox.TextChanged += (o, eventArgs) =>
                {
                    UpdateSearchResults();
                };

                // A picker change applies the same text again under the new search mode.
                QuickSearch.SearchTypeComboBox.SelectionChanged += (o, eventArgs) =>
                {
                    UpdateSearchResults();
                };
            };
        }

        void UpdateSearchResults()
        {
            CollectionViewSource.GetDefaultView(ListView.ItemsSource).Refresh();
        }

        bool UserFilter(object item)
        {
            // Route-point-only waypoints belong to their routes; they are neither counted in the
            // header nor selectable here, so they are not listed either.
            if ((item as WaypointViewModel)?.IsRoutePointOnly == true)
                return false;

            // The route-point check above runs first, so an empty search still hides those
            // waypoints.
            if (string.IsNullOrEmpty(QuickSearch.FilterTextBox.Text))
                return true;

            // Every mode is a case-insensitive substring test; a null Name or Description never
            // matches.
            switch (QuickSearch.SearchTypeComboBox.SelectedIndex)
            {
                case 0: // Name search
                    return (item is WaypointViewModel { Name: { } } assetVM &&
                            assetVM.Name.IndexOf(QuickSearch.FilterTextBox.Text, System.StringComparison.OrdinalIgnoreCase) >=
                            0);
                case 1: // Comment search
                    return (item is WaypointViewModel { Description: { } } assetVM1 &&
                            assetVM1.Description.IndexOf(QuickSearch.FilterTextBox.Text, System.StringComparison.OrdinalIgnoreCase) >=
                            0);
                // Example: the text "well" keeps a waypoint named "Camp" whose Description is
                // "near the well".
                case 2 : // Both
                    return (item is WaypointViewModel { Name: { } } assetVM2 &&
                            assetVM2.Name.IndexOf(QuickSearch.FilterTextBox.Text, System.StringComparison.OrdinalIgnoreCase) >=
                            0) ||
                           (item is WaypointViewModel { Description: { } } assetVM4 &&
                            assetVM4.Description.IndexOf(QuickSearch.FilterTextBox.Text, System.StringComparison.OrdinalIgnoreCase) >=
                            0);
                // Index -1 falls through to here and passes every remaining waypoint.
                default :
                    return true;
            }
        }

        private void WaypointListControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of any other type leaves this null and stops forwarding selection.
            _waypointCollectionViewModel = e.NewValue as WaypointCollectionViewModel;

            if (_waypointCollectionViewModel != null)
            {
                _waypointCollectionViewModel.AssetSelectionChanged += WaypointCollectionViewModelOnAssetSelectionChanged;
                // Header is raised after waypoints are added, deleted or modified (e.g. a route
                // point converted to a waypoint), which may change what the filter lets through.
                _waypointCollectionViewModel.PropertyChanged += (o, args) =>
                {
                    // Refresh waits for IsLoaded, since the filter is only installed in the Loaded
                    // handler.
                    if (args.PropertyName == nameof(WaypointCollectionViewModel.Header) && IsLoaded)
                        UpdateSearchResults();
                };
            }
        }

        private void WaypointCollectionViewModelOnAssetSelectionChanged(object sender,
            AssetSelectionChangedEventArgs assetSelectionChangedEventArgs)
        {
            // Skips the event that this list's own SetSelectedItems call raised.
            if (assetSelectionChangedEventArgs.Originator == this)
                return;

            suspendNotify = true;
            ListView.SetSelectedItems(assetSelectionChangedEventArgs.SelectedItems);
            suspendNotify = false;
        }

        private void ListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suspendNotify)
                return;

            // Sends the whole current selection, tagged with this control as originator.
            _waypointCollectionViewModel?.SetSelectedItems(this, ListView.SelectedItems.Cast<VisualAsset>());
        }

        /// <summary>
        /// Edits the first selected waypoint, if there is one.
        /// </summary>
        private void ListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (ListView.SelectedItem as WaypointViewModel)?.Edit();
        }
    }
}
