/*
 * Mirrors a settings-backed list of recently opened files as an observable collection of row view
 * models. The constructor fills the collection from the settings list, and each row is built by a
 * factory that is given the stored select action. add_file then changes both lists together: it
 * drops any entry with the same name, puts the new entry at the front of each list, and trims the
 * settings list to 25 entries. EnableFiles switches every row on or off at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    public class RecentFileListViewModel : ObservableObject
    {
        private readonly Action<string> _selectAction;
        private RecentFileDetailsViewModel _selectedFileDetails;

        public RecentFileListViewModel(string header, UserSettings.RecentFileList fileList, Action<string> selectAction)
        {
            Header = header;
            FileList = fileList;
            _selectAction = selectAction;
            RecentFileDetails = new ObservableCollection<RecentFileDetailsViewModel>();

            RefreshFileList(fileList);
        }

        /// <summary>
        /// A null list leaves the current rows as they are. Otherwise every row is cleared and the
        /// rows are rebuilt in the order of the settings list.
        /// </summary>
        public void RefreshFileList(UserSettings.RecentFileList fileList)
        {
            if (fileList == null)
            {
                return;
            }

            // The ToList snapshot is needed because removing items from an ObservableCollection
            // while enumerating it throws.
            foreach (var details in RecentFileDetails.ToList())
            {
                RecentFileDetails.Remove(details);
            }

            foreach (var fileDetails in fileList.RecentFiles)
            {
                RecentFileDetails.Add(RecentFileDetailsViewModelFactory.ViewModelForFileDetails(fileDetails, _selectAction));
            }
        }

        public UserSettings.RecentFileList FileList { get; private set; }

        public string Header { get; private set; }

        public ObservableCollection<RecentFileDetailsViewModel> RecentFileDetails { get; set; }

        public void EnableFiles(bool enable)
        {
            foreach (var details in RecentFileDetails)
            {
                details.IsEnabled = enable;
            }
        }


        /// <summary>
        /// Removes the entry from the settings list and also removes the first displayed row whose
        /// FullFilename equals the entry's FileName exactly.
        /// </summary>
        private void remove_file(UserSettings.RecentFileDetails details)
        {
            FileList.RecentFiles.Remove(details);

            var matchingFile = RecentFileDetails.FirstOrDefault(p => p.FullFilename == details.FileName);
            if (matchingFile != null)
            {
                RecentFileDetails.Remove(matchingFile);
            }
        }

        public void add_file(
            string filename,
            UserSettings.eFileType fileType,
            List<GPSAsset> loadedAssets = null)
        {
            // Both names are lowercased, so "Track.GPX" and "track.gpx" count as the same file and
            // the older entry is replaced.
            var matchingFile =
                FileList.RecentFiles.FirstOrDefault(
                    p => p.FileName.ToLower() == filename.ToLower());
            if (matchingFile != null)
            {
                remove_file(matchingFile);
            }

            var details = new UserSettings.RecentFileDetails
            {
                FileName = filename,
                FileType = fileType
            };

            if (loadedAssets != null)
            {
                // Waypoints flagged IsRoutePointOnly are left out of the count. Routes and trails
                // are counted by their type alone.
                details.NumWaypoints = loadedAssets.Count(p => p is Waypoint waypoint && !waypoint.IsRoutePointOnly);
                details.NumRoutes = loadedAssets.Count(p => p is Route);
                details.NumTrails = loadedAssets.Count(p => p is Trail);
            }

            // The entry is inserted at index 0 of both lists, so the newest file comes first.
            FileList.RecentFiles.Insert(0, details);
            RecentFileDetails.Insert(0, RecentFileDetailsViewModelFactory.ViewModelForFileDetails(details, _selectAction));

            var toRemove = new List<UserSettings.RecentFileDetails>();
            // Entries from index 25 onward are collected first and removed afterwards. For
            // example, 27 entries lead to removal of indices 25 and 26, leaving 25. Only the
            // settings list is trimmed here.
            for (int i=25;i<FileList.RecentFiles.Count;i++)
            {
                toRemove.Add(FileList.RecentFiles[i]);
            }

            foreach (var details1 in toRemove)
            {
                FileList.RecentFiles.Remove(details1);
            }
        }
    }
}
