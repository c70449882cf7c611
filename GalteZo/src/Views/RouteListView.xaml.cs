using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalteZo.ViewModels;

namespace Views
{
    public sealed partial class RouteListView : UserControl
    {
        /// <summary>
        /// Null when the DataContext is not a RouteCollectionViewModel; selection changes are then
        /// not forwarded.
        /// </summary>
        private RouteCollectionViewModel? routes;
        /// <summary>
        /// Set while the view model drives the list, so the list's SelectionChanged does not push
        /// the same selection back.
        /// </summary>
        private bool updatingSelection;

        public RouteListView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }
        private void RefreshView()
        {
            CollectionViewSource.GetDefaultView(RouteList.ItemsSource).Refresh();
        }

        /// <summary>
        /// Only selector index 0 filters, by case-insensitive name substring, and a null Name hides
        /// the route. Every other index, including -1, shows all items.
        /// </summary>
        private bool FilterRoute(object item)
        {
            // Check if the search text is empty or null
            if (string.IsNullOrEmpty(FilterPanel.SearchBox.Text))
            {
                return true; // If no search text is provided, show all items
            }

            switch (FilterPanel.PropertySelector.SelectedIndex)
            {
                case 0: // Name
                    if (item is not RouteViewModel nameRoute)
                    {
                        return false; // If the item is not a route, exclude it from the view
                    }
                    return nameRoute.Name?.IndexOf(FilterPanel.SearchBox.Text, StringComparison.OrdinalIgnoreCase) >= 0;
                default:
                    return true; // Default to showing all items if no valid selection is made
            }
        }

        private void OnDataContextChanged(object? sender, DependencyPropertyChangedEventArgs e)
        {
            routes = e.NewValue as RouteCollectionViewModel;
            if (routes != null)
            {
                routes.AssetSelectionChanged += OnAssetSelectionChanged;
            }
        }

        private void OnAssetSelectionChanged(object? sender, AssetSelectionEventArgs e)
        {
            // Skipping the change this view raised itself stops the list from re-selecting the
            // items the user just picked.
            if (e.GetSource() == this)
            {
                // This change originated from this view, no need to update
                return;
            }

            updatingSelection = true;
            // Update the selection in the list based on the changed selection of the view model
            RouteList.SelectItems(e.GetSelectedItems());
            updatingSelection = false;
        }

        /// <summary>
        /// Passes this view as the source so that OnAssetSelectionChanged ignores this change when
        /// it comes back.
        /// </summary>
        private void ListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (updatingSelection)
            {
                // Prevent re-triggering the change when it's being updated from the view model
                return;
            }

            // Update the view model's selected items only if the selection comes from this view
            routes?.SetSelectedItems(this, RouteList.SelectedItems.Cast<AssetItem>());
        }

        /// <summary>
        /// Acts only when SelectedItem is a RouteViewModel; with several selected, that is the
        /// first one.
        /// </summary>
        private void ListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (RouteList.SelectedItem is RouteViewModel route) route.Edit();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only changes to the search text refresh the view here; the property selector has no
            // listener.
            CollectionViewSource.GetDefaultView(RouteList.ItemsSource).Filter = FilterRoute;
            FilterPanel.SearchBox.TextChanged += OnSearchTextChanged;
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshView();
        }
    }
}
