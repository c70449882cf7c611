/*
 * Holds the name, the route points and the visibility flag that the new-route confirmation dialog
 * edits. The caller reads them back after the dialog closes. Only Name raises a change
 * notification, and the constructor writes the field directly, so setting the first value raises
 * no notification.
 */
using System.Collections.Generic;

namespace GalteZo.ViewModels
{
    public class NewRouteConfirmationViewModel : DialogPopupViewModel
    {
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }
        public List<RoutePointViewModel> RoutePoints { get; }
        public bool Visible { get; set; }
        public NewRouteConfirmationViewModel(string name, List<RoutePointViewModel> routePoints, bool visible = true)
        {
            _name = name;
            RoutePoints = routePoints;
            Visible = visible;
        }
    }
}
