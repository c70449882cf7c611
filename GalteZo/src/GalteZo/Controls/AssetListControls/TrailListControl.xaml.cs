/*
 * Shows the trails of a TrailCollectionViewModel, filters them by name, description or both
 * according to the quick-search picker, and mirrors selection with the view model. The filter is
 * installed on Loaded, and both text edits and picker changes call Refresh to apply it again. A
 * user's selection is sent to SetSelectedItems with this control as originator. Selection events
 * from other sources are written into the ListView while suspendNotify is set, and the control
 * skips its own events, so a change does not loop back.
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
    public partial class TrailListControl : UserControl
    {
        private TrailCollectionViewModel _trailCollectionViewModel;
        /// <summary>
        /// Set only around ListView.SetSelectedItems in the event handler below, to mute the
        /// SelectionChanged that it triggers.
        /// </summary>
        bool suspendNotify;

        public TrailListControl()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                // The filter is installed on the collection's default view; Refresh runs it again
                // for each trail.
                CollectionViewSource.GetDefaultView(ListView.ItemsSource).Filter = UserFilter;
                QuickSearch.FilterTextBox.TextChanged += (o, eventArgs) =>
                {
                    UpdateSearchResults();
                };

                // Switching between name, comment and both searches applies the current text again
                // under the new mode.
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
            // No text means no filtering, so every trail is shown.
            if (string.IsNullOrEmpty(QuickSearch.FilterTextBox.Text))
                return true;

            // Each mode runs a case-insensitive substring test on the current text; a trail whose
            // tested property is null never matches.
            switch (QuickSearch.SearchTypeComboBox.SelectedIndex)
            {
                case 0: // Name search
                    return (item is TrailViewModel { Name: { } } assetVM &&
                            assetVM.Name.IndexOf(QuickSearch.FilterTextBox.Text, System.StringComparison.OrdinalIgnoreCase) >=
                            0);
                case 1: // Comment search
                    return (item is TrailViewModel { Description: { } } assetVM1 &&
                            assetVM1.Description.IndexOf(QuickSearch.FilterTextBox.Text, System.StringComparison.OrdinalIgnoreCase) >=
                            0);
                // Example: the text "lake" keeps a trail named "Summit" whose Description is "past
                // the lake", because either side may match.
                case 2 : // Both
                    return (item is TrailViewModel { Name: { } } assetVM2 &&
                            assetVM2.Name.IndexOf(QuickSearch.FilterTextBox.Text, System.StringComparison.OrdinalIgnoreCase) >=
                            0) ||
                           (item is TrailViewModel { Description: { } } assetVM4 &&
                            assetVM4.Description.IndexOf(QuickSearch.FilterTextBox.Text, System.StringComparison.OrdinalIgnoreCase) >=
                            0);
                // Index -1, when the picker is hidden or nothing is chosen, lands here and lets
                // every trail through.
                default :
                    return true;
            }
        }

        private void ListControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext type leaves this null, and selection changes are then kept
            // local.
            _trailCollectionViewModel = e.NewValue as TrailCollectionViewModel;

            if (_trailCollectionViewModel != null)
            {
                _trailCollectionViewModel.AssetSelectionChanged += TrailCollectionViewModelOnAssetSelectionChanged;
            }
        }

        private void TrailCollectionViewModelOnAssetSelectionChanged(object sender,
            AssetSelectionChangedEventArgs assetSelectionChangedEventArgs)
        {
            // The originator check drops the event this list raised itself.
            if (assetSelectionChangedEventArgs.Originator == this)
                return;

            suspendNotify = true;
            ListView.SetSelectedItems(assetSelectionChangedEventArgs.SelectedItems);
            suspendNotify = false;
        }

        private void ListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var trails = ListView.SelectedItems.Cast<TrailViewModel>().ToList();
            foreach (var trail in trails)
            {
            }

            if (suspendNotify)
                return;

            // Passes the full selection with this control as originator, which the handler above
            // uses to skip the echo.
            _trailCollectionViewModel?.SetSelectedItems(this, ListView.SelectedItems.Cast<VisualAsset>());
        }

        /// <summary>
        /// Opens the editor for the first selected trail; nothing happens when no trail is
        /// selected.
        /// </summary>
        private void ListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (ListView.SelectedItem as TrailViewModel)?.Edit();
        }
    }
}
