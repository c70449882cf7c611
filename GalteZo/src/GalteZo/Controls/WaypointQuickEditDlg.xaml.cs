using System;
using System.Linq;
using System.Windows;
using LorroZo.Models.GPSAssets.Waypoints;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    /// <summary>
    /// Edits one or more waypoints or route points; DataContext is a WaypointEditDialogViewModel (or NewWaypointViewModel, NewRoutePointViewModel, RoutePointEditViewModel).
    /// </summary>
    public partial class WaypointQuickEditDlg : Window
    {
        public WaypointQuickEditDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The choices of the display-status box.
        /// </summary>
        public static Array DisplayStatuses => Enum.GetValues(typeof(Waypoint.WaypointDisplayStatus)).Cast<Waypoint.WaypointDisplayStatus>().Distinct().ToArray();
    }
}
