/*
 * Backs the toolbar for the selected routes, showing a shared visibility that is null when the
 * routes differ. It listens to the Visible changes of the routes selected when it was built and
 * recomputes the shared value on each change. Setting a value sends one undoable command for all
 * selected routes.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalteZo.Core;
using GalteZo.ViewModels.Commands;
using GalteZo.WeakEventListeners;

namespace GalteZo.ViewModels;

public class RoutesToolBarEditControlViewModel : ObservableObject
{
    private readonly RouteCollectionViewModel _viewModel;
    private readonly WeakEventListener<PropertyChangedEventArgs> _routeViewModelPropertyEventListener;

    private bool? _visible;

    public RoutesToolBarEditControlViewModel(RouteCollectionViewModel collectionViewModel)
    {
        _viewModel = collectionViewModel;
        _routeViewModelPropertyEventListener = new WeakEventListener<PropertyChangedEventArgs>((sender, args) =>
        {
            PopulateFields();
        });
        foreach (var route in _viewModel.SelectedAssets)
        {
            PropertyChangedEventManager.AddListener(route, _routeViewModelPropertyEventListener, nameof(RouteViewModel.Visible));
        }

        PopulateFields();
    }

    public bool? Visible
    {
        get => _visible;
        set
        {
            _visible = value;
            // Null stands for a mixed selection, so it is stored but sends no command.
            if (!_visible.HasValue)
            {
                return;
            }

            UndoManager.Instance.ExecuteCommand(new UpdateRoutesVisibilityCommand(WorkspaceViewModel.Instance.RouteCollectionViewModel, _viewModel.SelectedAssets.Select(p => p.Model).ToList(), _visible.Value));
        }
    }

    public ICommand ReverseRoutesCommand => new DelegateCommand(p =>
    {
        _viewModel.ReverseSelectedRoutes();
    });

    private void PopulateFields()
    {
        // An empty selection gives a count of 0 and so null; index 0 is read only when exactly one
        // distinct value exists.
        if (_viewModel.SelectedAssets.Select(p => p.Visible).Distinct().Count() == 1)
        {
            _visible = _viewModel.SelectedAssets[0].Visible;
        }
        else
        {
            _visible = null;
        }

        NotifyPropertyChanged(nameof(Visible));
    }
}
