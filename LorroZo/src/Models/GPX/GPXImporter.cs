/*
 * Reads a GPX file into a flat list of GPSAsset objects: waypoints, then routes, then trails.
 * ReadFile deserialises the whole document with XmlSerializer and converts each standalone
 * waypoint. It then builds routes whose points are matched by position against the waypoints
 * already collected, and finally turns each track into a trail. Route points with no matching
 * waypoint are added to the shared waypoint list and flagged as route-only, so the result contains
 * every waypoint a route refers to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using System.IO;

namespace LorroZo.Models.GPX
{
    public class GPXImporter
    {
        public GPXImporter()
        {
        }

        private static Waypoint CreateWaypoint(wptType gpxWptType)
        {
            // The symbol and the colour both come from the same sym string through the converter.
            // Each call creates a new Guid, so importing the same file twice gives different ids.
            var newWaypoint = new Waypoint(name: gpxWptType.name ?? string.Empty,
                uid: System.Guid.NewGuid(), sourceInformation: null)
            {
                Latitude = (double)gpxWptType.lat,
                Longitude = (double)gpxWptType.lon,
                Symbol = (WaypointSymbols.eLowranceWaypointSymbol)LowranceGpxWaypointSymbolConverter.GpxStringToInt(gpxWptType.sym),
                Colour = LowranceGpxWaypointSymbolConverter.GpxStringToColourId(gpxWptType.sym),
                Description = gpxWptType.desc ?? string.Empty,
                DisplayStatus = Waypoint.WaypointDisplayStatus.ShowIconAndName,
            };
            try
            {
                newWaypoint.Time = gpxWptType.time;
            }
            catch (System.Exception)
            {
                // If reading or setting the time throws, the waypoint gets the current local time
                // instead of failing the whole import.
                newWaypoint.Time = System.DateTimeOffset.Now;
            }

            return newWaypoint;
        }

        private static TrailPoint CreateTrailPoint(wptType gpxWptType)
        {
            // Depth is always 0 for points read here.
            var newTrailPoint = new TrailPoint(time: gpxWptType.time, lat: (double)gpxWptType.lat, lon: (double)gpxWptType.lon, deptb: 0.0F, sourceInformation: null);
            try
            {
                newTrailPoint.Time = gpxWptType.time;
            }
            catch (System.Exception)
            {
                newTrailPoint.Time = System.DateTimeOffset.Now;
            }

            return newTrailPoint;
        }

        /// <summary>
        /// Throws if the file cannot be opened or the XML cannot be deserialised. Errors inside a
        /// single track are swallowed further down instead.
        /// </summary>
        public static List<GPSAsset> ReadFile(string fullFilename)
        {
            var newAssetList = new List<GPSAsset>();
            var serializer = new XmlSerializer(typeof(gpxType));
            using (FileStream fileStream = new FileStream(fullFilename, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new System.Xml.XmlTextReader(fileStream))
                {
                    // Stops the reader from resolving external DTDs or entities while parsing.
                    reader.XmlResolver = null;
                    var thisGPX = serializer.Deserialize(reader) as gpxType;
                    // A result that is not a gpxType yields an empty list.
                    if (thisGPX == null)
                    {
                        return newAssetList;
                    }

                    List<Waypoint> waypointsList = new List<Waypoint>();
                    if (thisGPX.wpt != null)
                    {
                        waypointsList.AddRange(thisGPX.wpt.Select(CreateWaypoint));
                    }

                    var routes = new List<Route>();
                    if (thisGPX.rte != null)
                    {
                        foreach (var route in thisGPX.rte)
                        {
                            var newWaypointsList = new List<Waypoint>();
                            if (route.rtept != null)
                            {
                                foreach (var waypoint in route.rtept.Select(CreateWaypoint).ToList())
                                {
                                    // The first waypoint that LatLongEquals treats as the same
                                    // position wins. The route point's own name, symbol and
                                    // description are then dropped in favour of that waypoint.
                                    // Example: a wpt A at (10, 20) and a route through (10, 20)
                                    // and (11, 21) yields A plus one new route-only waypoint.
                                    var fExistingWaypoint = waypointsList.FirstOrDefault(item => item.LatLongEquals(waypoint));
                                    if (fExistingWaypoint != null)
                                    {
                                        newWaypointsList.Add(fExistingWaypoint);
                                    }
                                    else
                                    {
                                        waypoint.IsRoutePointOnly = true;
                                        // Adding the waypoint here lets a later point at the same
                                        // position, in this route or another, reuse this same
                                        // object.
                                        waypointsList.Add(waypoint);
                                        newWaypointsList.Add(waypoint);
                                    }
                                }
                            }

                            // Each route gets a new Guid and starts visible.
                            routes.Add(new Route(name: route.name, uid: System.Guid.NewGuid(),
                                    waypoints: newWaypointsList, sourceInformation: null) { Visible = true });
                        }
                    }


                    var trails = new List<Trail>();

                    if (thisGPX.trk != null)
                    {
                        foreach (var trk in thisGPX.trk)
                        {
                            try
                            {
                                // Each track segment becomes its own list, which keeps breaks
                                // between segments. A segment without points is skipped; a null
                                // trkseg throws and is caught below, so that whole track is
                                // skipped silently while the other tracks still load.
                                var trialPointList = trk.trkseg.Where(item => item.trkpt != null).Select(item => item.trkpt.Select(CreateTrailPoint).ToList()).ToList();
                                trails.Add(new Trail(trk.name ?? string.Empty, System.Guid.NewGuid(), trialPointList, sourceInformation: null) { Visible = true });
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }

                    // Add items to new list
                    newAssetList.AddRange(waypointsList);
                    // Routes follow all the waypoints they reference, including route-only ones,
                    // and trails come last.
                    newAssetList.AddRange(routes);
                    newAssetList.AddRange(trails);
                }
            }

            return newAssetList;
        }
    }
}
