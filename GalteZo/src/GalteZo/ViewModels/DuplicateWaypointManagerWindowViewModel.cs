/*
 * Finds duplicate waypoints for a dialog, lets the user mark which copies to keep, and deletes the
 * rest when OK is chosen. Changing any matching option (exact location or range, name, date, range
 * distance) reruns ProcessDuplicateWaypoints, which rebuilds WaypointDuplicatesList from the
 * workspace waypoints and any imported ones. Each row view model reports changes to its Retain
 * flag through a weak event listener. UpdatePendingDeletions then recounts the unretained rows,
 * which drives the counters, the labels and whether OK is enabled. OK gathers the same unretained
 * rows into one delete command and stores the options back into user settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using LorroZo.Core.Geo.Display;
using LorroZo.Core.Utils;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Core;
using GalteZo.UserSettings;
using GalteZo.ViewModels.Commands;
using GalteZo.WeakEventListeners;

namespace GalteZo.ViewModels
{
    public class DuplicateWaypointManagerWindowViewModel : DialogPopupViewModel
    {
        #region Public Properties

        private int _numberOfDuplicates;

        public int NumberOfDuplicates
        {
            get => _numberOfDuplicates;
            set
            {
                _numberOfDuplicates = value;
                NotifyPropertyChanged("NumberOfDuplicates");
            }
        }

        private int _numberOfPendingDeletions;

        public int NumberOfPendingDeletions
        {
            get => _numberOfPendingDeletions;
            set
            {
                _numberOfPendingDeletions = value;
                NotifyPropertyChanged("NumberOfPendingDeletions");
            }
        }

        /// <summary>
        /// Options object read from user settings in the constructor and written back in OK; the
        /// matching properties below read and write it directly.
        /// </summary>
        private WaypointDuplicateOptions WaypointDuplicateOptions { get; }

        public enum eDuplicateRange
        {
            SameLocation,
            WithinRange
        }

        /// <summary>
        /// Switching mode also tells the view that EnableRangeField changed, since that value
        /// depends on it, and then reruns matching.
        /// </summary>
        public eDuplicateRange DuplicateRange
        {
            get => WaypointDuplicateOptions.RangeOrExact;
            set
            {
                WaypointDuplicateOptions.RangeOrExact = value;
                NotifyPropertyChanged("EnableRangeField");
                ProcessDuplicateWaypoints();
            }
        }

        /// <summary>
        /// The range is held in metres but the unit conversion works in centimetres, hence the
        /// factor of 100: 5 m becomes 500 cm before conversion to the display depth unit, and a
        /// typed value goes back through centimetres and is divided by 100. Setting it goes through
        /// WaypointRange, so it reruns matching.
        /// </summary>
        public double WaypointRangeInUnits
        {
            get => UnitsConversion.depth_in_unit(WaypointRange * 100, UserSettingsSerializer.DepthDisplaySetting);
            set => WaypointRange = UnitsConversion.depth_in_units_to_depth_cm(value, UserSettingsSerializer.DepthDisplaySetting) / 100;
        }

        public string WaypointRangeUnitsString => UnitsFormatter.long_depth_suffix(UserSettingsSerializer.DepthDisplaySetting);

        public bool EnableRangeField => DuplicateRange == eDuplicateRange.WithinRange;

        public bool UseWaypointName
        {
            get => WaypointDuplicateOptions.UseName;
            set
            {
                WaypointDuplicateOptions.UseName = value;
                ProcessDuplicateWaypoints();
            }
        }

        public bool UseWaypointDate
        {
            get => WaypointDuplicateOptions.UseTime; 
            set
            {
                WaypointDuplicateOptions.UseTime = value;
                ProcessDuplicateWaypoints();
            }
        }

        public double WaypointRange
        {
            get => WaypointDuplicateOptions.WaypointRangeMetres;
            set
            {
                WaypointDuplicateOptions.WaypointRangeMetres = value;
                ProcessDuplicateWaypoints();
            }
        }

        /// <summary>
        /// The plural suffix is dropped only for a count of exactly 1, so 1 gives "1 Duplicate
        /// Waypoint Found" and 0 gives "0 Duplicate Waypoints Found". These strings raise no change
        /// notice of their own; ProcessDuplicateWaypoints and UpdatePendingDeletions raise it for
        /// them.
        /// </summary>
        public string InformationString => $"{NumberOfDuplicates} Duplicate Waypoint{(NumberOfDuplicates == 1 ? "" : "s")} Found";
        public string PendingDeletionString => $"{NumberOfPendingDeletions} Waypoint{(NumberOfPendingDeletions == 1 ? "" : "s")} Selected for Deletion";
        public string DeleteButtonString => $"Delete {NumberOfPendingDeletions} Waypoint{(NumberOfPendingDeletions == 1 ? "" : "s")}";

        #endregion

        private readonly List<Waypoint> _importedWaypoints;

        /// <summary>
        /// The listener must exist before ProcessDuplicateWaypoints runs, because that call
        /// registers it on every row view model, and the options must be loaded first because the
        /// matching properties read them.
        /// </summary>
        public DuplicateWaypointManagerWindowViewModel(List<Waypoint> importedWaypoints = null)
        {
            WaypointDuplicateOptions = UserSettingsSerializer.WaypointDuplicateOptions;
            // Route-only points are dropped from the imports; a null argument stays null, which
            // makes matching run over the whole workspace list instead of just the imports.
            _importedWaypoints = importedWaypoints?.Where(p => !p.IsRoutePointOnly).ToList();

            DuplicateWaypointEventListener = new WeakEventListener<PropertyChangedEventArgs>((p, q) => UpdatePendingDeletions());

            ProcessDuplicateWaypoints();
        }

        private void ProcessDuplicateWaypoints()
        {
            // Route-only waypoints are left out, as they are from the imports.
            var sourceWaypointList = WorkspaceViewModel.Instance.WaypointCollectionViewModel.Assets.Select(p => p.Model).Where(p => !p.IsRoutePointOnly).ToList();
            var waypointsInRoutes = new List<Waypoint>();

            foreach (var route in WorkspaceViewModel.Instance.RouteCollectionViewModel.Assets)
            {
                waypointsInRoutes.AddRange(route.Model.Waypoints);
            }

            // Waypoints used by any route, imported ones included, are never offered as duplicates,
            // so deleting one cannot break a route.
            sourceWaypointList.RemoveAll(p => waypointsInRoutes.Contains(p));
            var importedWaypoints = _importedWaypoints?.Where(p => !waypointsInRoutes.Contains(p)).ToList();

            if (importedWaypoints != null)
            {
                sourceWaypointList.AddRange(importedWaypoints);
            }

            // With imports, the imported waypoints are the first argument and the combined list is
            // the second; without imports, the combined list is passed as both.
            var duplicates = WaypointDuplicates.CreateDuplicatesDictionary(importedWaypoints ?? sourceWaypointList, sourceWaypointList, DuplicateRange == eDuplicateRange.SameLocation, UseWaypointName, UseWaypointDate, WaypointRange);
            var collatedDuplicates = WaypointDuplicates.CollateDuplicatesFromDictionary(duplicates);
            
            // The count shown comes from the collated result, not from the dictionary entries used
            // to build the rows below.
            NumberOfDuplicates = collatedDuplicates.Count;

            // Rows are rebuilt from scratch on every run, so Retain choices made before an option
            // change are not carried over.
            WaypointDuplicatesList.Clear();

            foreach (var waypoint in duplicates)
            {
                // Each dictionary key becomes a group row created with true, and its matches
                // become child rows created with false; a change to Retain on either kind triggers
                // a recount.
                var viewModel = new WaypointDuplicateInformationViewModel(waypoint.Key, true);
                PropertyChangedEventManager.AddListener(viewModel, DuplicateWaypointEventListener, "Retain");

                foreach (var duplicate in waypoint.Value)
                {
                    var duplicateViewModel = new WaypointDuplicateInformationViewModel(duplicate, false);
                    viewModel.Duplicates.Add(duplicateViewModel);
                    PropertyChangedEventManager.AddListener(duplicateViewModel, DuplicateWaypointEventListener, "Retain");
                }

                WaypointDuplicatesList.Add(viewModel);
            }

            NotifyPropertyChanged("InformationString");
            // The recount runs after the rebuild because the new rows start with their own Retain
            // values.
            UpdatePendingDeletions();
        }

        private void UpdatePendingDeletions()
        {
            var totalPendingDeletions = 0;

            // Counts the group's own waypoint when it is unretained, plus every unretained child:
            // a retained group with 3 children, 2 of them unretained, adds 2.
            foreach (var duplicateGroup in WaypointDuplicatesList)
            {
                if (!duplicateGroup.Retain)
                {
                    totalPendingDeletions++;
                }

                totalPendingDeletions += duplicateGroup.Duplicates.Count(child => !child.Retain);
            }

            NumberOfPendingDeletions = totalPendingDeletions;
            NotifyPropertyChanged("PendingDeletionString");
            NotifyPropertyChanged("DeleteButtonString");
        }

        private ObservableNotifiableCollection<WaypointDuplicateInformationViewModel> _waypointDuplicatesList;
        public ObservableNotifiableCollection<WaypointDuplicateInformationViewModel> WaypointDuplicatesList
        {
            // The list is created on first read, so the Clear call during construction has a list
            // to work on.
            get => _waypointDuplicatesList ?? (_waypointDuplicatesList = new ObservableNotifiableCollection<WaypointDuplicateInformationViewModel>());
            set
            {
                _waypointDuplicatesList = value;
                NotifyPropertyChanged("WaypointDuplicatesList");
            }
        }

        /// <summary>
        /// OK stays disabled until at least one waypoint is marked for deletion.
        /// </summary>
        protected override bool CanExecuteOK()
        {
            return NumberOfPendingDeletions > 0;
        }

        protected override void OK()
        {
            // Walks the rows the same way UpdatePendingDeletions counts them: the group waypoint
            // when unretained, then its unretained children.
            var deleteWaypoints = new List<Waypoint>();

            foreach (var waypointVM in WaypointDuplicatesList)
            {
                if (!waypointVM.Retain)
                {
                    deleteWaypoints.Add(waypointVM.Waypoint.Model);
                }

                deleteWaypoints.AddRange(waypointVM.Duplicates.Where(p => !p.Retain).Select(p => p.Waypoint.Model));
            }

            if (deleteWaypoints.Count > 0)
            {
                // All chosen waypoints go into one DeleteWaypointsCommand, run through UndoManager
                // against the workspace waypoint collection.
                UndoManager.Instance.ExecuteCommand(new DeleteWaypointsCommand(WorkspaceViewModel.Instance.WaypointCollectionViewModel, deleteWaypoints));
                StatusBarViewModel.Instance.StatusText = $"{NumberOfPendingDeletions} Waypoint{(NumberOfPendingDeletions == 1 ? "" : "s")} Deleted";
            }

            // Options are saved even when nothing was deleted.
            UserSettingsSerializer.WaypointDuplicateOptions = WaypointDuplicateOptions;
            base.OK();
        }

        /// <summary>
        /// Held in a field because PropertyChangedEventManager keeps only weak references to
        /// listeners; without it the listener could be collected and Retain changes would stop
        /// updating the counts.
        /// </summary>
        private readonly WeakEventListener<PropertyChangedEventArgs> DuplicateWaypointEventListener;
    }
}
