using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GalteZo.ViewModels;

namespace Views
{
    public sealed partial class TrailListView : UserControl
    {
        /// <summary>
        /// Null when the DataContext is not a TrailCollectionViewModel; list selection changes are
        /// then not forwarded anywhere.
        /// </summary>
        private TrailCollectionViewModel? trails;
        /// <summary>
        /// True only while the list is being set from the view model, so the list's
        /// SelectionChanged does not send that same selection back.
        /// </summary>
        private bool updatingSelection;

        public TrailListView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }
        private void RefreshView()
        {
            CollectionViewSource.GetDefaultView(TrailList.ItemsSource).Refresh();
        }

        /// <summary>
        /// Filter for the default view. Selector index 0 matches name, 1 description, 2 either; any
        /// other index, including -1, shows everything. Matching is a case-insensitive substring
        /// test, and a null Name or Description hides the item because null &gt;= 0 is false.
        /// </summary>
        private bool FilterTrail(object item)
        {
            // Check if the search text is empty or null
            if (string.IsNullOrEmpty(FilterPanel.SearchBox.Text))
            {
                return true; // If no search text is provided, show all items
            }

            int selectedIndex = FilterPanel.PropertySelector.SelectedIndex;

            switch (selectedIndex)
            {
                case 0: // Name
                    if (item is not TrailViewModel nameTrail)
                    {
                        return false; // If the item is not a trail, exclude it from the view
                    }
                    return nameTrail.Name?.IndexOf(FilterPanel.SearchBox.Text, StringComparison.OrdinalIgnoreCase) >= 0;

                case 1: // Description
                    if (item is not TrailViewModel descriptionTrail)
                    {
                        return false; // If the item is not a trail, exclude it from the view
                    }
                    return descriptionTrail.Description?.IndexOf(FilterPanel.SearchBox.Text, StringComparison.OrdinalIgnoreCase) >= 0;

                case 2: // Name|Description
                    // A name match is enough; otherwise the description test below decides.
                    if (item is TrailViewModel nameMatchTrail && nameMatchTrail.Name?.IndexOf(FilterPanel.SearchBox.Text, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                    if (item is not TrailViewModel descriptionMatchTrail)
                    {
                        return false; // If the item is not a trail, exclude it from the view
                    }
                    return descriptionMatchTrail.Description?.IndexOf(FilterPanel.SearchBox.Text, StringComparison.OrdinalIgnoreCase) >= 0;

                default:
                    return true; // Default to showing all items if no valid selection is made
            }
        }

        private void OnDataContextChanged(object? sender, DependencyPropertyChangedEventArgs e)
        {
            trails = e.NewValue as TrailCollectionViewModel;
            if (trails != null)
            {
                trails.AssetSelectionChanged += OnAssetSelectionChanged;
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
            TrailList.SelectItems(e.GetSelectedItems());

            updatingSelection = false;
        }

        /// <summary>
        /// Passes this view as the source so that OnAssetSelectionChanged ignores the echo of this
        /// change.
        /// </summary>
        private void ListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (updatingSelection)
            {
                // Prevent re-triggering the change when it's being updated from the view model
                return;
            }

            // Update the view model's selected items only if the selection comes from this view
            trails?.SetSelectedItems(this, TrailList.SelectedItems.Cast<AssetItem>());
        }

        /// <summary>
        /// Acts only when SelectedItem is a TrailViewModel; with several items selected,
        /// SelectedItem is the first one.
        /// </summary>
        private void ListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (TrailList.SelectedItem is TrailViewModel trail) trail.Edit();
        }

        /// <summary>
        /// The filter goes on the default view, which every control bound to the same collection
        /// shares.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(TrailList.ItemsSource).Filter = FilterTrail;
            FilterPanel.SearchBox.TextChanged += OnSearchTextChanged;
            FilterPanel.PropertySelector.SelectionChanged += OnPropertySelectionChanged;
        }

        /// <summary>
        /// Refresh runs the filter again over every item on each keystroke.
        /// </summary>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshView();
        }

        private void OnPropertySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshView();
        }
    }
}
