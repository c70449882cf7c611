/*
 * Inserts one route point at a fixed index and, on undo, deletes that same point object by
 * reference rather than by index.
 */
using System.Collections.Generic;

namespace GalteZo.ViewModels.Commands
{
    public class InsertRouteNodeCommand : ModelCommand
    {
        public InsertRouteNodeCommand(EditingRouteViewModel route, EditingRoutePointViewModel node, int index)
        {
            Execute = () => route.InsertRoutePoint(node,index);
            Restore = () => route.DeleteRoutePoints(new List<EditingRoutePointViewModel>{node});
        }
    }
}
