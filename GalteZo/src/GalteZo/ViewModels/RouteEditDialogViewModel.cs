/*
 * Keeps the route view models it is given in a private list and adds no public members of its own.
 */
using System.Collections.Generic;

namespace GalteZo.ViewModels
{
    public class RouteEditDialogViewModel : DialogPopupViewModel
    {
        private readonly List<RouteViewModel> _routes;

        public RouteEditDialogViewModel(List<RouteViewModel> routes)
        {
            _routes = routes;
        }
    }
}
