/*
 * View models for selectable path entries: an abstract base wraps a RecentFileDetails path and a
 * selection callback, and the drive and folder subclasses pick an icon and set IsAvailable once in
 * their constructors. That availability snapshot feeds IsEnabled, which in turn gates the
 * selection command, and choosing an entry passes its full path to the callback.
 */
using GalteZo.Core;
using GalteZo.UserSettings;
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalteZo.ViewModels
{
    public abstract class RecentFileDetailsViewModel : ObservableObject
    {
        protected readonly RecentFileDetails FileDetails;
        private readonly Action<string> _selectAction;
        private string _detailsText;
        private bool _isAvailable;
        public ImageSource ImageSource { get; protected set; }
        private bool _isEnabled = true;

        /// <summary>
        /// If reading the last write time throws, LastModifiedTime becomes DateTime.MinValue
        /// instead of failing construction.
        /// </summary>
        protected RecentFileDetailsViewModel(RecentFileDetails fileDetails, Action<string> selectAction)
        {
            FileDetails = fileDetails;
            _selectAction = selectAction;

            try
            {
                LastModifiedTime = File.GetLastWriteTime(FileDetails.FileName);
            }
            catch
            {
                LastModifiedTime = DateTime.MinValue;
            }
        }
        public string FullFilename => FileDetails.FileName;

        /// <summary>
        /// Path.GetFileName is empty for a path ending in a separator, so a drive root such as C:\
        /// is shown whole, while C:\Maps\a.txt shows as a.txt.
        /// </summary>
        public string Filename
        {
            get {
                if(!string.IsNullOrEmpty(Path.GetFileName(FileDetails.FileName)))
                {
                    return Path.GetFileName(FileDetails.FileName);
                }
                return FileDetails.FileName;
            }
        }

        /// <summary>
        /// Null for a drive root, since Path.GetDirectoryName returns null for a root path.
        /// </summary>
        public string FileLocation => Path.GetDirectoryName(FileDetails.FileName);

        public DateTime LastModifiedTime { get; }
        public string DetailsText
        {
            get => _detailsText;
            protected set
            {
                _detailsText = value;
                NotifyPropertyChanged("DetailsText");
            }
        }

        /// <summary>
        /// Also notifies IsEnabled, which is derived from this value.
        /// </summary>
        public bool IsAvailable
        {
            get => _isAvailable;
            protected set
            {
                _isAvailable = value;
                NotifyPropertyChanged("IsAvailable");
                NotifyPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// True only when the caller has not disabled the entry and it is available; setting it
        /// true on an unavailable entry still reads false.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled && IsAvailable;
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// A new command is built on each read; it runs the callback with FullFilename and uses
        /// IsEnabled as its can-execute condition.
        /// </summary>
        public ICommand FileSelectedCommand => new DelegateCommand(p =>
        {
            _selectAction.Invoke(FullFilename);
        }, p => IsEnabled);
    }

    public class DriveDetailsViewModel : RecentFileDetailsViewModel
    {
        private readonly DriveInfo _drive;
        public bool IsRemovable { get; }

        /// <summary>
        /// The drive name serves as the file name, so FullFilename is the root path; IsReady is
        /// sampled once here and not refreshed.
        /// </summary>
        public DriveDetailsViewModel(DriveInfo drive, Action<string> selectAction) : base(new RecentFileDetails() { FileName = drive.Name, FileType = eFileType.Drive }, selectAction)
        {
            _drive = drive;
            IsAvailable = drive.IsReady;

            if (_drive.DriveType == DriveType.Removable)
            {
                ImageSource =
                    new BitmapImage(new Uri("pack://application:,,,/Resources/Images/USBDrive.png"));
                DetailsText = "Removable drive";
                IsRemovable = true;
            }
            else if (_drive.DriveType == DriveType.CDRom)
            {
                ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/CDRom.png"));
                DetailsText = "CD ROM";
            }
            else
            {
                // Fixed, network and any other drive types get this icon and leave DetailsText
                // null.
                ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/HardDrive.png"));
            }
        }

        /// <summary>
        /// Checks IsReady live, because reading VolumeLabel on a drive that is not ready throws.
        /// </summary>
        public string Volume
        {
            get
            {
                if (!_drive.IsReady) return "[Not Available]";
                return _drive.VolumeLabel;
            }
        }

        /// <summary>
        /// Divides free bytes by 1024 three times and picks a unit: t = 2048 gives 2.00 TB, t = 500
        /// gives 500.00 GB, t = 0.5 gives 512.00 MB. It is gated on the construction-time
        /// IsAvailable and is otherwise empty.
        /// </summary>
        public string SpaceAvailable
        {
            get
            {
                if (IsAvailable)
                {
                    var t = _drive.AvailableFreeSpace / 1024d / 1024d / 1024d;
                    if (t > 1024)
                    {
                        return $"{t / 1024:F2} TB";
                    }
                    else if (t > 1)
                    {
                        return $"{t:F2} GB";
                    }
                    else
                    {
                        return $"{t * 1024:F2} MB";
                    }
                }
                return string.Empty;
            }
        }

    }

    public class RecentFolderDetailsViewModel : RecentFileDetailsViewModel
    {

        /// <summary>
        /// Available only if the directory exists at construction.
        /// </summary>
        public RecentFolderDetailsViewModel(RecentFileDetails details, Action<string> selectAction) : base(details, selectAction)
        {
            ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Folder25.png"));
                
            IsAvailable = Directory.Exists(details.FileName);
        }
    }

}
