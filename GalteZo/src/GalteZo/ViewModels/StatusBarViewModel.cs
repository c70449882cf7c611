/*
 * Provides one shared status-bar view model that holds the status text, the file-load progress and
 * the mouse coordinates. Each setter stores its value and raises a change notification, and a
 * setter also notifies any properties derived from it. SetMousePosition stores the point and
 * notifies the latitude and longitude strings, which are formatted when they are read.
 */
using LorroZo.Core.Geo.Display;
using LorroZo.Core.Geo.Geometry;
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    public class StatusBarViewModel : ObservableObject
    {
        private static StatusBarViewModel _instance;

        private string _statusText;
        private int _fileLoadProgressTaskPercent;
        private bool _showProgress;
        private Point _mousePosition;

        public static StatusBarViewModel Instance
        {
            // Created on the first access, and the same object is returned after that.
            get { return _instance ?? (_instance = new StatusBarViewModel()); }
        }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                NotifyPropertyChanged(nameof(StatusText));
            }
        }

        public string FileLoadProgressTaskPercentString
        {
            get { return string.Format("{0}%", FileLoadProgressTaskPercent); }
        }

        public int FileLoadProgressTaskPercent
        {
            get { return _fileLoadProgressTaskPercent; }
            set
            {
                _fileLoadProgressTaskPercent = value;
                NotifyPropertyChanged(nameof(FileLoadProgressTaskPercent));
                // The percentage string is derived from this value, so it is notified as well. For
                // example, a value of 42 reads as "42%".
                NotifyPropertyChanged(nameof(FileLoadProgressTaskPercentString));
            }
        }

        public bool ShowProgress
        {
            get { return _showProgress; }
            set
            {
                _showProgress = value;
                NotifyPropertyChanged(nameof(ShowProgress));
            }
        }

        public void SetMousePosition(Point position)
        {
            _mousePosition = position;

            NotifyPropertyChanged(nameof(MouseLatitudeString));
            NotifyPropertyChanged(nameof(MouseLongitudeString));
        }

        /// <summary>
        /// Both coordinate strings are null until SetMousePosition receives a non-null point. The
        /// GPS display setting is read each time a string is read, so a changed setting shows on
        /// the next read or the next mouse move.
        /// </summary>
        public string MouseLatitudeString => _mousePosition != null ? GPSCoordinateConverter.DecimalLatitudeToString(_mousePosition.Latitude, ApplicationSettingsViewModel.Instance.GPSDisplaySetting) : null;
        public string MouseLongitudeString => _mousePosition != null ? GPSCoordinateConverter.DecimalLongitudeToString(_mousePosition.Longitude, ApplicationSettingsViewModel.Instance.GPSDisplaySetting) : null;
    }
}
