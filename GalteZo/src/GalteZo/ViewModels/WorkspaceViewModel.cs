/*
 * Holds the single workspace: the three asset collection view models over the shared model, the
 * title bar text, and the flags that show or hide editing controls. Asset changes run as commands
 * through the undo manager, and its unsaved-changes state drives the " *" mark in the header.
 * Selection changes, both in the collections and in the route being edited, only raise change
 * notifications, so bindings re-read the computed Show properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LorroZo.Models.GPSAssets;
using GalteZo.Core;
using GalteZo.GeoPlotter;
using GalteZo.Models;
using GalteZo.Properties;
using GalteZo.WeakEventListeners;
using VMCommanding;

namespace GalteZo.ViewModels
{
    public class WorkspaceViewModel : ObservableObject
    {
        private static WorkspaceViewModel _instance;

        /// <summary>
        /// Kept in a field so the listener stays referenced for as long as the workspace exists.
        /// </summary>
        private readonly WeakEventListener<AssetSelectionChangedEventArgs> _assetSelectionChangedlistener;
        private LowranceUsrFile _lowranceUsrFile;
        private const string ApplicationTitle = "LorroZo Waypoint Manager For Lowrance";

        /// <summary>
        /// Created on first read. The constructor is private, so this is the only way to get an
        /// instance.
        /// </summary>
        public static WorkspaceViewModel Instance => _instance ?? (_instance = new WorkspaceViewModel());
        public ImportAssetsViewModel ImportAssetsViewModel { get; }
        public ExportAssetsViewModel ExportAssetsViewModel { get; }
        public WaypointCollectionViewModel WaypointCollectionViewModel { get; }
         
        public TrailCollectionViewModel TrailCollectionViewModel { get; }
        public RouteCollectionViewModel RouteCollectionViewModel { get; }

        /// <summary>
        /// Setting the file raises a change for ApplicationHeader only, not for this property
        /// itself.
        /// </summary>
        public LowranceUsrFile LowranceUsrFile
        {
            get { return _lowranceUsrFile; }
            set
            {
                _lowranceUsrFile = value;
                NotifyPropertyChanged("ApplicationHeader");
            }
        }

        /// <summary>
        /// Starts as the application title, so the header shows that title until LastUsedFile is
        /// set.
        /// </summary>
        private string _lastUsedFile = ApplicationTitle;

        public string LastUsedFile
        {
            get { return _lastUsedFile; }
            set
            {
                _lastUsedFile = value;
                NotifyPropertyChanged("ApplicationHeader");
            }
        }
        public string ApplicationHeader
        {
            get
            {
                // Example: LastUsedFile "Trip" with unsaved changes gives "Trip *".
                var title = LastUsedFile;
                if (UnsavedChanges())
                {
                    // show modification state
                    title += " *";
                }
                return title;
            }
        }

        /// <summary>
        /// The save flag is set first, so when the LastUsedFile setter raises the header change,
        /// the header already reads as saved.
        /// </summary>
        public void WorkspaceSaved(string filename)
        {

            ViewModels.Commands.UndoManager.Instance.SetSaveFlag();
            LastUsedFile = filename;
        }

        public bool UnsavedChanges()
        {
            return ViewModels.Commands.UndoManager.Instance.HasUnsavedChanges;
        }

        public CommandSink CommandSink { get; }
        public bool SelectionEnabled { get; set; } = true;

        WorkspaceViewModel()
        {
            ImportAssetsViewModel = new ImportAssetsViewModel(this);
            ExportAssetsViewModel = new ExportAssetsViewModel();

            WaypointCollectionViewModel = new WaypointCollectionViewModel(WorkspaceModel.Instance.Waypoints);
            TrailCollectionViewModel = new TrailCollectionViewModel(WorkspaceModel.Instance.Trails);
            RouteCollectionViewModel = new RouteCollectionViewModel(WorkspaceModel.Instance.Routes);

            _assetSelectionChangedlistener = new WeakEventListener<AssetSelectionChangedEventArgs>(OnAssetSelectionChanged);
            AssetSelectionChangedEventManager.AddListener(WaypointCollectionViewModel, _assetSelectionChangedlistener);
            AssetSelectionChangedEventManager.AddListener(TrailCollectionViewModel, _assetSelectionChangedlistener);
            AssetSelectionChangedEventManager.AddListener(RouteCollectionViewModel, _assetSelectionChangedlistener);
            // Only HasUnsavedChanges matters here. It refreshes the header so the " *" mark
            // appears or disappears.
            ViewModels.Commands.UndoManager.Instance.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "HasUnsavedChanges")
                {
                    NotifyPropertyChanged("ApplicationHeader");
                }
            };
            CommandSink = new VMCommanding.CommandSink();
            // Open and Save are always enabled, and each opens a backstage tab on the main window.
            CommandSink.RegisterCommand(ApplicationCommands.Open,
                p => true,
                p =>
                {
                    (Application.Current.MainWindow as MainWindow).OpenImportBackstageTab();
                });
            CommandSink.RegisterCommand(ApplicationCommands.Save,
                p => true,
                p => {
                    (Application.Current.MainWindow as MainWindow).OpenExportBackstageTab();

                });
            CommandSink.RegisterCommand(ApplicationCommands.Help,
                p => true,
                p => ShowHelpTableOfContents());
        }

        /// <summary>
        /// All assets from the three collections go into one command, so a single undo brings them
        /// all back. When there are none, no command is queued.
        /// </summary>
        public void DeleteAll()
        {
            List<VisualAsset> assetsToDelete = new List<VisualAsset>();
            assetsToDelete.AddRange(WaypointCollectionViewModel.Assets);
            assetsToDelete.AddRange(TrailCollectionViewModel.Assets);
            assetsToDelete.AddRange(RouteCollectionViewModel.Assets);

            if (assetsToDelete.Any())
            {
                ViewModels.Commands.UndoManager.Instance.ExecuteCommand(new ViewModels.Commands.DeleteAssetsModelCommand(assetsToDelete));
            }
        }

        private List<VisualAsset> AllAssets()
        {
            var result= new List<VisualAsset>();
            result.AddRange(WaypointCollectionViewModel.Assets);
            result.AddRange(TrailCollectionViewModel.Assets);
            result.AddRange(RouteCollectionViewModel.Assets);
            return result;
        }

        /// <summary>
        /// With replace set, the old assets are deleted and the new ones added as two separate undo
        /// steps.
        /// </summary>
        public void AddAssets( List<GPSAsset> assets, bool replace)
        {
            if (replace)
            {
                var assetsToDelete = AllAssets();

                if (assetsToDelete.Any())
                {
                    ViewModels.Commands.UndoManager.Instance.ExecuteCommand(new ViewModels.Commands.DeleteAssetsModelCommand(assetsToDelete));
                }
            }

            // This is read after any replacing delete, so it is true when no assets remain at that
            // point. In that case the save flag is set after the add, and the loaded assets count
            // as the saved state. Example: adding to a workspace with three waypoints and replace
            // false leaves the flag alone, so the header gains " *".
            var noAssets = !AllAssets().Any();

            if (assets.Any())
            {
                ViewModels.Commands.UndoManager.Instance.ExecuteCommand(new ViewModels.Commands.AddAssetsModelCommand(assets));
            }

            if (noAssets)
            {
                ViewModels.Commands.UndoManager.Instance.SetSaveFlag();
            }
        }


        /// <summary>
        /// These properties are computed, so they raise no change on their own. SuspendSelection
        /// and the selection handlers raise their changes by name.
        /// </summary>
        public bool ShowAddAssetControls => SelectionEnabled;

        public bool ShowTrailEditMenuControl => TrailCollectionViewModel.AssetsSelected && SelectionEnabled;
        public bool ShowRouteEditMenuControl => RouteCollectionViewModel.AssetsSelected && SelectionEnabled;
        public bool ShowWaypointEditMenuControl => WaypointCollectionViewModel.AssetsSelected && SelectionEnabled;
        /// <summary>
        /// This is a plain property. SetCreatingRouteFromTrail raises its change after setting it.
        /// </summary>
        public bool ShowTrailToRouteControl { get; set; }

        public bool ShowEditingRouteControl { get; set; }
        /// <summary>
        /// Both an active route edit and at least one selected point in it are required. With no
        /// editing route, the null check yields false.
        /// </summary>
        public bool ShowRouteNodeEditControl => ShowEditingRouteControl && _editingRouteViewModel?.AssetsSelected()==true;

        private EditingRouteViewModel _editingRouteViewModel;

        /// <summary>
        /// Selection is turned off while a route is being created from a trail and turned back on
        /// when that ends.
        /// </summary>
        public void SetCreatingRouteFromTrail(bool creatingRouteFromTrail)
        {
            ShowTrailToRouteControl = creatingRouteFromTrail;
            SuspendSelection(!creatingRouteFromTrail);
            NotifyPropertyChanged(nameof(ShowTrailToRouteControl));
        }

        public void SetEditingRoute(EditingRouteViewModel editingRoute)
        {
            // The previous route is unsubscribed first, so after being replaced it no longer
            // raises changes for the node edit control.
            if (_editingRouteViewModel != null)
            {
                _editingRouteViewModel.AssetSelectionChanged -= RoutePoints_AssetSelectionChanged;
            }
            _editingRouteViewModel = editingRoute;
            if (_editingRouteViewModel != null)
            {
                _editingRouteViewModel.AssetSelectionChanged += RoutePoints_AssetSelectionChanged;
            }
            // Passing null ends editing: the editing control hides and selection is turned back
            // on.
            ShowEditingRouteControl =editingRoute!=null;
            SuspendSelection(editingRoute==null);
            NotifyPropertyChanged(nameof(ShowEditingRouteControl));
            NotifyPropertyChanged(nameof(ShowRouteNodeEditControl));
        }

        private void RoutePoints_AssetSelectionChanged(object sender, AssetSelectionChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(ShowRouteNodeEditControl));
        }

        /// <summary>
        /// The argument is stored in SelectionEnabled unchanged, so true turns selection on. The
        /// Set methods pass true only when leaving their mode. All dependent Show properties are
        /// then re-announced.
        /// </summary>
        public void SuspendSelection(bool suspend)
        {
            SelectionEnabled = suspend;
            NotifyPropertyChanged(nameof(SelectionEnabled));
            NotifyPropertyChanged(nameof(ShowAddAssetControls));
            NotifyPropertyChanged(nameof(ShowTrailEditMenuControl));
            NotifyPropertyChanged(nameof(ShowRouteEditMenuControl));
            NotifyPropertyChanged(nameof(ShowWaypointEditMenuControl));
        }

        private void OnAssetSelectionChanged(object sender,
            AssetSelectionChangedEventArgs assetSelectionChangedEventArgs)
        {
            // ShowAddAssetControls is not raised here because it depends only on SelectionEnabled.
            NotifyPropertyChanged(nameof(ShowTrailEditMenuControl));
            NotifyPropertyChanged(nameof(ShowRouteEditMenuControl));
            NotifyPropertyChanged(nameof(ShowWaypointEditMenuControl));
        }

        public void SaveSonarLogfileSettings()
        {
            // Channel settings are saved only when a sonar viewer exists; otherwise nothing
            // happens.
            if (MainDisplayViewModel.Instance.SonarViewerViewModel!=null)
            {
                MainDisplayViewModel.Instance.SonarViewerViewModel.SaveSonarChannelSettings();
            }
        }

        #region Help Menu

        public static void ShowHelpTableOfContents()
        {
            // A new Form, never shown, serves as the parent control for the help call.
            var form = new System.Windows.Forms.Form();
            System.Windows.Forms.Help.ShowHelp(form, "waypointmanager.chm", System.Windows.Forms.HelpNavigator.TableOfContents);
        }

        #endregion
    }
}
