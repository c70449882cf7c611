/*
 * Reads a GPX file into the program's waypoint, route and trail models. ReadFile deserializes the
 * whole document with XmlSerializer, then converts waypoints first, then routes, then tracks,
 * because route points are matched against the waypoint list already built. Each point's depth in
 * centimetres comes from the standard GPX depth field or, failing that, from the first recognised
 * vendor extension, through DepthCmFromWptType and DepthCmFromExtension. Missing names,
 * descriptions and times fall back to empty strings and the current time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.GPX;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;

namespace LorroZo.FileHandling.GPX
{
    public class GPXImporter
    {
        /// <summary>
        /// These are compared with a lower-cased NamespaceURI, so they must stay all lower case to
        /// match.
        /// </summary>
        private const string Humminbird = "http://www.humminbird.com";
        private const string Garmin = "http://www.garmin.com/xmlschemas/gpxextensions/v3";
        private const string Raymarine = "http://www.raymarine.com";

        /// <summary>
        /// Deserializes one extension element into extensionType and reads a depth property by
        /// reflection, using the serializer's "&lt;field&gt;Specified" flag to tell an absent value
        /// from zero. For example, WaterDepth 4.5 with WaterDepthSpecified true returns 450.
        /// </summary>
        private static double DepthCmFromExtension(XmlElement element, Type extensionType, string depthFieldName)
        {
            var serializer = new XmlSerializer(extensionType);
            dynamic extension = serializer.Deserialize(new XmlNodeReader(element));
            // A null result from Deserialize also lands here, since null?.GetType() is not
            // extensionType.
            if (extension?.GetType() != extensionType)
                return 0;

            // Check if the depth is specified
            dynamic isDepthSpecified = extensionType.GetProperty(depthFieldName + "Specified")?.GetValue(extension, null);
            if (isDepthSpecified == null || !(bool)isDepthSpecified)
                return 0;

            // Retrieve the value of the specified depth field
            dynamic depthFieldValue = extensionType.GetProperty(depthFieldName)?.GetValue(extension, null);
            // Only a double counts; a property of any other numeric type gives 0.
            if (depthFieldValue != null && depthFieldValue is double)
            {
                return (double)depthFieldValue * 100;
            }

            return 0;
        }

        /// <summary>
        /// The standard depth field wins. Otherwise extensions are scanned in document order, and
        /// the first recognised element returns its value, even 0, without looking further. Unknown
        /// namespaces and names are skipped.
        /// </summary>
        private static double DepthCmFromWptType(wptType waypoint)
        {
            if (waypoint.depthSpecified)
            {
                // GPX depth is in metres, so 2.5 becomes 250 cm.
                return ((double)waypoint.depth * 100);
            }

            // No extensions means no depth, reported as 0.
            if (waypoint.extensions?.Any == null || !waypoint.extensions.Any.Any()) return 0;


            // Handle Humminbird special case
            foreach (var xmlElement in waypoint.extensions.Any)
            {
                // Lower-casing lets namespace URIs written with capitals still match the
                // constants.
                switch (xmlElement.NamespaceURI.ToLower())
                {
                    case Humminbird:
                        if (xmlElement.LocalName == "depth" && xmlElement.HasChildNodes)
                        {
                            // The text is metres, so 3.2 becomes 320 cm. It throws if the text
                            // is not a number.
                            return double.Parse(xmlElement.ChildNodes[0].Value, System.Globalization.CultureInfo.InvariantCulture) * 100;
                        }
                        break;

                    case Raymarine:
                        switch (xmlElement.LocalName)
                        {
                            case "WaypointExtension":
                                return DepthCmFromExtension(xmlElement, typeof(LorroZo.FileHandling.GPX.Raymarine.WaypointExtension_t), "WaterDepth");
                            case "TrackPointExtension":
                                return DepthCmFromExtension(xmlElement, typeof(LorroZo.FileHandling.GPX.Raymarine.TrackPointExtension_t), "WaterDepth");
                        }
                        break;

                    case Garmin:
                        switch (xmlElement.LocalName)
                        {
                            case "WaypointExtension":
                                return DepthCmFromExtension(xmlElement, typeof(LorroZo.FileHandling.GPX.Garmin.WaypointExtension_t), "Depth");
                            case "TrackPointExtension":
                                return DepthCmFromExtension(xmlElement, typeof(LorroZo.FileHandling.GPX.Garmin.TrackPointExtension_t), "Depth");
                        }
                        break;
                }
            }
            
            return 0;
        }

        private static Waypoint CreateWaypoint(wptType gpxWaypoint)
        {
            // Each call makes a new Guid, so the same GPX point converted twice gives two distinct
            // objects. That is why ReadFile matches route points by name and position. Symbol and
            // colour are both derived from the one sym string.
            var waypoint = new Waypoint(gpxWaypoint.name ?? string.Empty, Guid.NewGuid(), null)
            {
                Latitude = (double)gpxWaypoint.lat,
                Longitude = (double)gpxWaypoint.lon,
                Symbol = (eLowranceWaypointSymbol)LowranceGpxWaypointSymbolConverter.GpxStringToInt(gpxWaypoint.sym),
                Colour = LowranceGpxWaypointSymbolConverter.GpxStringToColourId(gpxWaypoint.sym),
                Description = gpxWaypoint.desc ?? string.Empty,
                DisplayStatus = Waypoint.WaypointDisplayStatus.ShowNameOnly,
                DepthCm = DepthCmFromWptType(gpxWaypoint),
                Time = gpxWaypoint.timeSpecified ? gpxWaypoint.time : DateTimeOffset.Now,
            };
            
            return waypoint;
        }

        /// <summary>
        /// Depth is narrowed to float here, while waypoints keep it as double.
        /// </summary>
        private static TrailPoint CreateTrailPoint(wptType trailPoint)
        {
            return new TrailPoint(trailPoint.timeSpecified ? trailPoint.time : DateTimeOffset.Now, 
                (double)trailPoint.lat,
                (double)trailPoint.lon,
                (float)DepthCmFromWptType(trailPoint), 
                null
            );
        }

        /// <summary>
        /// Exceptions from opening the file or from malformed XML are not caught and reach the
        /// caller. A root that does not deserialize to gpxType gives an empty list.
        /// </summary>
        public static List<GPSAsset> ReadFile(string fullFilename)
        {
            var gpsElements = new List<GPSAsset>();

            var serializer = new XmlSerializer(typeof(gpxType));
            using (Stream reader = new FileStream(fullFilename, FileMode.Open, FileAccess.Read))
            {
                using (var xmlTextReader = new XmlTextReader(reader))
                {
                    // With no resolver, external resources referenced by the document are not
                    // fetched while parsing.
                    xmlTextReader.XmlResolver = null;

                    var gpxObject = serializer.Deserialize(xmlTextReader) as gpxType;
                    if (gpxObject == null)
                        return gpsElements;

                    var waypoints = new List<Waypoint>();
                    //Turn gpx waypoints into our waypoints
                    if (gpxObject.wpt != null)
                        waypoints.AddRange(gpxObject.wpt.Select(CreateWaypoint));

                    var routes = new List<Route>();
                    if (gpxObject.rte != null)
                    {
                        foreach (var gpxRoute in gpxObject.rte)
                        {
                            var routeWaypoints = new List<Waypoint>();
                            if (gpxRoute.rtept != null)
                            {
                                foreach (var waypoint in gpxRoute.rtept.Select(CreateWaypoint).ToList())
                                {
                                    // Names must be equal and coordinates within 1e-7 degrees. A
                                    // match reuses the existing object, so the route and the
                                    // waypoint list share it.
                                    var existingWpt = waypoints.FirstOrDefault(p =>
                                        p.Name == waypoint.Name &&
                                        MathUtils.within_epsilon(p.Latitude, waypoint.Latitude, 0.0000001) &&
                                        MathUtils.within_epsilon(p.Longitude, waypoint.Longitude, 0.0000001));
                                    if (existingWpt != null)
                                    {
                                        routeWaypoints.Add(existingWpt);
                                    }
                                    else
                                    {
                                        //This is a route point
                                        waypoint.IsRoutePointOnly = true;
                                        // Route-only points are added to the waypoint list too, so
                                        // a later route passing through the same named point
                                        // reuses this object instead of creating another.
                                        waypoints.Add(waypoint);
                                        routeWaypoints.Add(waypoint);
                                    }
                                }
                            }
                            
                            // A null route name is passed on as is, unlike waypoints and trails,
                            // which use an empty string.
                            var route = new Route(gpxRoute.name, Guid.NewGuid(), routeWaypoints, null) 
                            { 
                                // HACK: We are using Visible == true to indicate a normal fluid nav route.
                                Visible = true, 
                            };

                            routes.Add(route);
                        }
                    }

                    var trails = new List<Trail>();
                    if (gpxObject.trk != null) 
                    {
                        foreach (var gpxTrk in gpxObject.trk)
                        {
                            // If any segment or point in a track throws, the whole track is
                            // dropped and the remaining tracks are still read. A null trkseg
                            // also ends up here; a segment without points is skipped.
                            try
                            {
                                // Each segment becomes its own list of trail points, keeping
                                // segment breaks. For example, two segments of 3 and 5 points give
                                // two lists.
                                var trackPoints = gpxTrk.trkseg.Where(segment => segment.trkpt != null).Select(segment => segment.trkpt.Select(CreateTrailPoint).ToList()).ToList();

                                var trail = new Trail(gpxTrk.name ?? string.Empty, Guid.NewGuid(), trackPoints, null) 
                                { 
                                    // HACK: We are using Visible == true to indicate a normal fluid nav track.
                                    Visible = true,
                                };

                                trails.Add(trail);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // The result holds every waypoint, route-only ones included, then the routes,
                    // then the trails.
                    gpsElements.AddRange(waypoints);
                    gpsElements.AddRange(routes);
                    gpsElements.AddRange(trails);
                }
            }

            return gpsElements;
        }
    }
}
