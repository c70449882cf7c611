/*
 * Writes waypoints, routes and trails to a GPX file by mapping each model object onto the
 * serializable gpxType classes and handing the finished tree to XmlSerializer. WriteFile drives
 * the conversion. Standalone waypoints become wpt entries, and routes become rte entries whose
 * points are built by the same waypoint mapping as rtept. Trails become trk entries, with one
 * trkseg per trail segment. The target file is created or overwritten and written as UTF-16, and
 * each helper returns a fresh array with no state kept between calls.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using LorroZo.Models.GPSAssets.Waypoints;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets;
using System.Xml.Serialization;
using System.Xml;
using System.Text;

namespace LorroZo.FileHandling.GPX
{
    public class GpxExporter
    {
        public static void WriteFile(string fullFilename, IEnumerable<Waypoint> waypoints, IEnumerable<Route> routes, IEnumerable<Trail> trails)
        {
            // FileMode.Create truncates an existing file as soon as it is opened, before any of
            // the conversions below run.
            using (var fileStream = new FileStream(fullFilename, FileMode.Create))
            {
                // Encoding.Unicode is UTF-16 little-endian, and the XML declaration written by the
                // serializer names that encoding.
                using (var xmlWriter = new XmlTextWriter(fileStream, Encoding.Unicode))
                {
                    var xmlSerializer = new XmlSerializer(typeof(gpxType));

                    // Points flagged IsRoutePointOnly are left out of the top-level wpt list, but
                    // they still appear inside any route that lists them, because CreateGpxRoutes
                    // does not filter.
                    var gpxWaypoints = CreateGpxWaypoints(waypoints.Where(p => !p.IsRoutePointOnly));
                    var gpxRoutes = CreateGpxRoutes(routes);
                    var gpxTracks = CreateGpxTracks(trails);

                    var gpxInstance = new gpxType()
                    {
                        wpt = gpxWaypoints,
                        rte = gpxRoutes,
                        trk = gpxTracks
                    };

                    xmlSerializer.Serialize(xmlWriter, gpxInstance);
                }
            }
        }

        /// <summary>
        /// Coordinates are cast to decimal to fit the lat and lon fields. timeSpecified must be
        /// true or XmlSerializer omits the time element, and the sym string is built from the
        /// numeric Symbol together with Colour.
        /// </summary>
        static wptType[] CreateGpxWaypoints(IEnumerable<Waypoint> waypoints)
        {
            return waypoints.Select(
                (Waypoint waypoint) =>
                {
                    var wpt = new wptType
                    {
                        lat = (decimal)waypoint.Latitude,
                        lon = (decimal)waypoint.Longitude,
                        name = waypoint.Name,
                        desc = waypoint.Description,
                        timeSpecified = true,
                        time = waypoint.Time.UtcDateTime,
                        sym = LowranceGpxWaypointSymbolConverter.UsrIdColourIdToGpxString((int)waypoint.Symbol, waypoint.Colour)
                    };

                    return wpt;
                }
                ).ToArray();
        }

        /// <summary>
        /// Route points reuse CreateGpxWaypoints, so each rtept carries name, description, time and
        /// symbol exactly like a standalone waypoint.
        /// </summary>
        static rteType[] CreateGpxRoutes(IEnumerable<Route> routes)
        {
            return routes.Select(
                (Route route) =>
                {
                    var rte = new rteType
                    {
                        name = route.Name,
                        rtept = CreateGpxWaypoints(route.Waypoints)
                    };

                    return rte;
                }
                ).ToArray();
        }

        static trkType[] CreateGpxTracks(IEnumerable<Trail> tracks)
        {
            return tracks.Select(
                (Trail track) =>
                {
                    var trk = new trkType
                    {
                        name = track.Name,
                        desc = track.Description,

                        trkseg = CreateGpxTrackSegments(track)
                    };

                    return trk;
                }
                ).ToArray();
        }

        /// <summary>
        /// Each entry of TrailSegments becomes one trkseg. Track points carry only position and UTC
        /// time, so depth and sensor values are not written.
        /// </summary>
        static trksegType[] CreateGpxTrackSegments(Trail track)
        {
            return track.TrailSegments.Select(
                (segment) =>
                {
                    return new trksegType
                    {
                        trkpt = segment.Select(
                        (TrailPoint p) =>
                        {
                            return new wptType
                            {
                                lat = (decimal)p.Latitude,
                                lon = (decimal)p.Longitude,

                                time = p.Time.UtcDateTime,
                                timeSpecified = true
                            };
                        }).ToArray()
                    };
                }).ToArray();
        }
    }
}
