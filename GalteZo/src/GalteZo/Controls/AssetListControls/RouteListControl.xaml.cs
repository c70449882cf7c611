/*
 * Shows the routes of a RouteCollectionViewModel, narrows them by the quick-search text, and keeps
 * the list's selection in step with the view model's shared selection. Selection flows both ways.
 * A user's pick goes to SetSelectedItems with this control as originator, and a selection raised
 * elsewhere is pushed into the ListView while suspendNotify keeps it from being sent back.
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
    public partial class RouteListControl : UserControl
    {
        private RouteCollectionViewModel _routeCollectionViewModel;
        /// <summary>
        /// True only while an outside selection is applied, so the SelectionChanged that this
        /// causes is not reported back to the view model.
        /// </summary>
        bool suspendNotify;

        public RouteListControl()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                // The filter sits on the collection's default view, so each Refresh runs
                // UserFilter again over every route.
                CollectionViewSource.GetDefaultView(ListView.ItemsSource).Filter = UserFilter;
                QuickSearch.FilterTextBox.TextChanged += (o, eventArgs) =>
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
            // Empty text shows every route, whatever the picker index.
            if (string.IsNullOrEmpty(QuickSearch.FilterTextBox.Text))
                return true;

            switch (QuickSearch.SearchTypeComboBox.SelectedIndex)
            {
                case -1 : // no search-type picker on this list: names only
                case 0 :
                    // Case-insensitive substring test: "ridge" matches "North Ridge Loop". While
                    // text is entered, a route with a null Name is hidden.
                    return (item is RouteViewModel { Name: { } } assetVM &&
                            assetVM.Name.IndexOf(QuickSearch.FilterTextBox.Text, System.StringComparison.OrdinalIgnoreCase) >=
                            0);
                default :
                    return true;
            }
        }

        private void ListControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a RouteCollectionViewModel leaves this null, and selection
            // is then no longer forwarded.
            _routeCollectionViewModel = e.NewValue as RouteCollectionViewModel;

            if (_routeCollectionViewModel != null)
            {
                _routeCollectionViewModel.AssetSelectionChanged += RouteCollectionViewModelOnAssetSelectionChanged;
            }
        }

        private void RouteCollectionViewModelOnAssetSelectionChanged(object sender,
            AssetSelectionChangedEventArgs assetSelectionChangedEventArgs)
        {
            // Ignores the event this list raised itself through SetSelectedItems.
            if (assetSelectionChangedEventArgs.Originator == this)
                return;

            suspendNotify = true;
            ListView.SetSelectedItems(assetSelectionChangedEventArgs.SelectedItems);
            suspendNotify = false;
        }

        private void ListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var routes = ListView.SelectedItems.Cast<RouteViewModel>().ToList();
            foreach (var route in routes)
            {
            }

            if (suspendNotify)
                return;

            // Sends the whole current selection, not just the change, tagged with this control.
            _routeCollectionViewModel?.SetSelectedItems(this, ListView.SelectedItems.Cast<VisualAsset>());
        }

        /// <summary>
        /// SelectedItem is the first selected route; if none is selected, nothing is edited.
        /// </summary>
        private void ListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (ListView.SelectedItem as RouteViewModel)?.Edit();
        }
    }
}
