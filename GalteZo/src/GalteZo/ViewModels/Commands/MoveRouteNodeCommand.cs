/*
 * Records the route point's current coordinates as the new position, so the command is built after
 * the point has moved. Execute re-applies those coordinates, and Restore writes back the given
 * original position.
 */
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.ViewModels.Commands
{
    public class MoveRouteNodeCommand: ModelCommand
    {
        public MoveRouteNodeCommand(EditingRouteViewModel route, EditingRoutePointViewModel node, IPoint originalPosition )
        {
            var newPosition = new Point(node.Latitude, node.Longitude);

            Execute = () =>
            {
                node.Latitude = newPosition.Latitude;
                node.Longitude = newPosition.Longitude;
            };
            Restore = () =>
            {
                node.Latitude = originalPosition.Latitude;
                node.Longitude = originalPosition.Longitude;
            };
        }
    }
}
