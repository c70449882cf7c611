/*
 * Removes route points and, on undo, puts each one back at the index it held when the command was
 * built, so the command must be created before the points are removed.
 */
using System.Collections.Generic;

namespace GalteZo.ViewModels.Commands
{
    public class DeleteRouteNodeCommand : ModelCommand
    {
        public DeleteRouteNodeCommand(EditingRouteViewModel route, IEnumerable<EditingRoutePointViewModel> nodes)
        {
            // A SortedDictionary yields its indices in ascending order, and a node listed twice
            // maps to a single entry.
            var indicesToNodes = new SortedDictionary<int, EditingRoutePointViewModel>();
            var nodesToDelete = new List<EditingRoutePointViewModel>(nodes);
            foreach (var nodeToDelete in nodesToDelete)
            {
                indicesToNodes[route.RoutePoints.IndexOf(nodeToDelete)] = nodeToDelete;
            }
            Execute = () => route.DeleteRoutePoints(nodesToDelete);
            Restore = () => route.AddItemsWithIndices(indicesToNodes);
        }
    }
}
