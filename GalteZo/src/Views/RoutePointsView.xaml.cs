/*
 * Keeps the route point list's selection in step with the editing route view model in both
 * directions. Picks the user makes in the list go to the model, selection events from elsewhere
 * are copied into the list, and double-clicking a point opens it for editing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalteZo.ViewModels;

namespace Views;

#nullable disable
public sealed partial class RoutePointsView : UserControl
{
    /// <summary>
    /// Kept so the selection handler can be removed from the old view model when the data context
    /// changes.
    /// </summary>
    private EditingRouteViewModel _viewModel2;
    /// <summary>
    /// True while the list is being refilled from a model event, so the SelectionChanged calls that
    /// this causes are not sent back to the model.
    /// </summary>
    private bool _suppressTreeViewSelectionChanged;

    public RoutePointsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Moves the selection subscription from the old context to the new one; a context that is not
    /// an EditingRouteViewModel leaves no subscription.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_viewModel2 != null)
            _viewModel2.AssetSelectionChanged -= OnAssetSelectionChanged;
        _viewModel2 = e.NewValue as EditingRouteViewModel;
        if (_viewModel2 != null)
            _viewModel2.AssetSelectionChanged += OnAssetSelectionChanged;
    }

    private void RoutesList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_suppressTreeViewSelectionChanged)
            return;
        // Passes this control as the originator so that OnAssetSelectionChanged ignores the echo
        // of its own change.
        _viewModel2?.SetSelectedItems(this, PointsListView.SelectedItems.Cast<GalteZo.GeoPlotter.VisualAsset>());
    }

    private void OnRouteItemDoubleClick(object sender, MouseButtonEventArgs e)
    {
        (PointsListView.SelectedItem as EditingRoutePointViewModel)?.Edit();
    }

    private void OnAssetSelectionChanged(object sender, GalteZo.GeoPlotter.AssetSelectionChangedEventArgs e)
    {
        if (e.Originator == (object)this)
            return;
        _suppressTreeViewSelectionChanged = true;
        PointsListView.SelectedItem = null;
        // Clears the list, then adds each item from the event, so the list ends up holding exactly
        // the model's selection.
        PointsListView.SelectedItems.Clear();
        foreach (object selectedRoutePoint in e.SelectedItems)
            PointsListView.SelectedItems.Add(selectedRoutePoint);
        _suppressTreeViewSelectionChanged = false;
    }
}
