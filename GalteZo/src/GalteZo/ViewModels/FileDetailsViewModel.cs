/*
 * Builds the tiles for the recent-files list, choosing a tile by file type. The tile for a sonar
 * log checks that the file exists, then reads channel data from its index file on a background
 * task. When that task ends, it fills in the log's duration and the names of its channels. The
 * tile for a waypoints file builds its summary text from counts already stored in the recent-file
 * details, without opening the file. The factory maps each supported file type to its tile and
 * rejects any other type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using GalteZo.UserSettings;

namespace GalteZo.ViewModels
{
    public class RecentSonarLogDetailsViewModel : RecentFileDetailsViewModel
    {
        private TimeSpan _duration;

        public RecentSonarLogDetailsViewModel(RecentFileDetails details, Action<string> selectAction) : base(details, selectAction)
        {
            ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/ToolbarImages/SonarViewer50.png"));
            IsAvailable = File.Exists(details.FileName);
            LoadChannelInfo();
        }

        private void LoadChannelInfo()
        {
            if (IsAvailable)
            {
                // The index file is the log's own name when it already ends in .idx, whatever the
                // case, and otherwise that name with ".idx" appended, e.g. "trip.sl2" becomes
                // "trip.sl2.idx".
                var idxFilename = FileDetails.FileName;
                if(Path.GetExtension(idxFilename)?.ToLower() != ".idx")
                    idxFilename += ".idx";

                if(File.Exists(idxFilename))
                {
                    List<LorroZo.FileHandling.SonarDB.SonarDBSerializer.ChannelInfo> channelInfo = null;
                    var minStartTime = 0L;
                    var maxEndTime = 0L;
                    // The continuation runs whether the load succeeded or failed. If loading
                    // throws, channelInfo stays null and nothing is shown. If the list is empty,
                    // Min throws only after channelInfo has been assigned, so the tile gets a zero
                    // Duration and an empty channel list.
                    Task.Factory.StartNew(() =>
                    {
                        channelInfo = new LorroZo.FileHandling.SonarDB.SonarDBSerializer(idxFilename, false).LoadChannels();
                        minStartTime = channelInfo.Min(p => p.StartTimeMs);
                        maxEndTime = channelInfo.Max(p => p.EndTimeMs);
                    }).ContinueWith(c =>
                    {
                        if (channelInfo != null)
                        {
                            // Duration spans from the earliest channel start to the latest channel
                            // end, e.g. a start of 1000 ms and an end of 61000 ms give 60 seconds.
                            Duration = TimeSpan.FromMilliseconds(maxEndTime - minStartTime);
                            // Channels are sorted by number before being turned into names, and
                            // Distinct drops repeated names, so a channel listed more than once
                            // appears only once.
                            DetailsText = $"Available channels: {string.Join(", ", channelInfo.OrderBy(p => p.Channel).Select(p => GalteZo.SonarViewer.SonarChannelListItem.NameForChannel(p.Channel)).Distinct())}";
                        }
                    });
                }
            }
        }
        public TimeSpan Duration
        {
            get{ return _duration;}
            private set
            {
                _duration = value; 
                NotifyPropertyChanged("Duration");
            }
        }
    }

    public class RecentWaypointsFileDetailsViewModel : RecentFileDetailsViewModel
    {
        public RecentWaypointsFileDetailsViewModel(RecentFileDetails details, Action<string> selectAction) : base(details, selectAction)
        {
            ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Pin50.png"));
            IsAvailable = File.Exists(details.FileName);
            // Each noun is singular only for a count of exactly 1, e.g. "1 Waypoint, 0 Routes, 2
            // Trails".
            DetailsText = $"{NumWaypoints} Waypoint{(NumWaypoints == 1?"":"s")}, {NumRoutes} Route{(NumRoutes == 1?"":"s")}, {NumTrails} Trail{(NumTrails == 1 ? "":"s")}";
        }

        public int NumWaypoints => FileDetails.NumWaypoints;
        public int NumTrails => FileDetails.NumTrails;
        public int NumRoutes => FileDetails.NumRoutes;

    }
    public class RecentFileDetailsViewModelFactory
    {
        public static RecentFileDetailsViewModel ViewModelForFileDetails(RecentFileDetails details, Action<string> selectAction)
        {
            switch (details.FileType)
            {
                case eFileType.SonarLog:
                    return new RecentSonarLogDetailsViewModel(details, selectAction);
                case eFileType.WaypointsFile:
                    return new RecentWaypointsFileDetailsViewModel(details, selectAction);
                case eFileType.Folder:
                    return new RecentFolderDetailsViewModel(details, selectAction);
                default:
                    // Any file type without a tile of its own, including new enum values, ends up
                    // here.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
