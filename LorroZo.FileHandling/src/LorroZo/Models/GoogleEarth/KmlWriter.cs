/*
 * Exports waypoints, coloured trails and routes to a Google Earth file using SharpKml, as plain
 * .kml or zipped .kmz depending on the file extension. WriteGoogleEarthFile assembles one
 * Document: styles first, then one folder each for trails, visible waypoints and routes, with each
 * folder built by a Write* helper. Placemarks find their styles through the names made by
 * TrailStyleName and WaypointStyleName, so the same name function must serve both the style and
 * the placemark. Waypoint icons are encoded as PNGs named after their style key; they are written
 * beside a .kml file or stored inside the .kmz archive, matching each style's relative icon link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using Polygon = LorroZo.Core.Geo.Geometry.Polygon;

namespace LorroZo.Models.GoogleEarth
{
    public class KmlWriter
    {
        /// <summary>
        /// Route and trail lines are drawn this far above the ground; KML altitudes are in metres
        /// and the line strings use RelativeToGround.
        /// </summary>
        private const int POLYLINE_ALTITUDE = 1; 
        private static string RootPathStyleName = "#style.route.path";

        /// <summary>
        /// waypointImages is iterated without a null check, so it must be a list, even an empty
        /// one; the other lists may be null. The return value is true on every path that does not
        /// throw, but output is produced only for a .kml or .kmz extension, in any letter case.
        /// </summary>
        public static bool WriteGoogleEarthFile(List<Waypoint> waypoints, List<Tuple<Trail, Color>> trails, List<Route> routes, List<Tuple<Waypoint, BitmapSource>> waypointImages, string fullFilename)
        {
            var fileName = Path.GetFileNameWithoutExtension(fullFilename);
            // The document is named after the file, so "C:\out\Trip.kmz" gives a document called
            // "Trip".
            var root = new Document() { Name = fileName };

            if (trails != null && trails.Any())
            {
                CreateTrailStyles(root, trails);
                root.AddFeature(WriteTrails(trails));
            }

            // Styles are built before the waypoint folder, but they are added to the document
            // further down, after the routes.
            var waypointStyles = CreateWaypointStyles(waypointImages);

            if (waypoints != null)
            {
                // Route-only points are left out here; they appear only inside their route's
                // folder via WriteKMLRoutes.
                if (waypoints.Where(p => p.IsRoutePointOnly == false).Any())
                    root.AddFeature(WriteKMLWaypoints(waypoints.Where(p => p.IsRoutePointOnly == false).ToList()));
            }
                

            if ((routes != null) && routes.Any())
            {
                // Color32 takes alpha, blue, green, red, KML's byte order, so (255, 0, 0, 255) is
                // opaque red.
                root.AddStyle(new Style()
                {
                    Id = RootPathStyleName,
                    Line = new LineStyle()
                    {
                        Color = new Color32(255, 0, 0, 255),
                        Width = 2
                    }
                });
                // Build the route folders and layers

                root.AddFeature(WriteKMLRoutes(routes));

            }



            // Every waypoint style is added, even when no waypoint uses it.
            foreach (var s in waypointStyles)
            {
                root.AddStyle(s.Value.Item1);
            }


            if (Path.GetExtension(fullFilename)?.ToLower() == ".kml")
            {

                using (var stream = new FileStream(fullFilename, FileMode.Create))
                {
                    var kml = new Kml()
                    {
                        Feature = root
                    };
                    var kmlFile = KmlFile.Create(kml, true);
                    kmlFile.Save(stream);
                }

                // Each icon goes next to the .kml as "<style key>.png", the relative name that the
                // style's IconLink points at.
                foreach (var s in waypointStyles)
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create( s.Value.Item2));
                    var memoryStream = new MemoryStream();
                    encoder.Save(memoryStream);
                    File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(fullFilename), s.Key + ".png"),memoryStream.ToArray());
                    memoryStream.Close();
                }

            }
            else if (Path.GetExtension(fullFilename)?.ToLower() == ".kmz") // google earth compressed file .kmz
            {
                // In a .kmz the icons travel inside the archive under the same relative names, so
                // the separate PNG files are not written.
                var kmz = KmzFile.Create(KmlFile.Create(new Kml()
                {
                    Feature = root
                },false));

                foreach (var s in waypointStyles)
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(s.Value.Item2));
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        encoder.Save(memoryStream);
                        kmz.AddFile(s.Key + ".png", memoryStream.ToArray());
                    }
                }


                using (FileStream stream = new FileStream(fullFilename, FileMode.Create, FileAccess.Write))
                {
                    
                    kmz.Save(stream);
                }
            }

            return true;

        }

        /// <summary>
        /// Colours are deduplicated by style name, so five trails sharing one colour produce a
        /// single style.
        /// </summary>
        private static void CreateTrailStyles(Document root, List<Tuple<Trail, Color>> trailsAndColours)
        {
            Dictionary<string, Style> definedStyles = new Dictionary<string, Style>();

            foreach (var trailAndColour in trailsAndColours)
            {
                var name = TrailStyleName(trailAndColour.Item2);
                if (!definedStyles.ContainsKey(name))
                {
                    var style = new Style()
                    {
                        Id = name,
                        Line = new LineStyle()
                        {
                            Color = new Color32(255,
                                trailAndColour.Item2.B, trailAndColour.Item2.G, trailAndColour.Item2.R),
                            Width = 2
                        }
                    };

                    definedStyles[name] = style;
                }
            }

            foreach (var definedStyle in definedStyles.Values)
            {
                root.AddStyle(definedStyle);
            }
        }
         
        /// <summary>
        /// Waypoints that map to the same style key share the first bitmap seen for that key; later
        /// bitmaps for that key are ignored. The returned map is keyed by style name and pairs each
        /// style with the image to save as its icon.
        /// </summary>
        private static Dictionary<string, Tuple<Style, BitmapSource>> CreateWaypointStyles(List<Tuple<Waypoint, BitmapSource>> waypointImages)
        {
        
            Dictionary<string, Tuple<Style, BitmapSource>> definedStyles = new Dictionary<string, Tuple<Style, BitmapSource>>();

            foreach (var waypointImage in waypointImages)
            {
                var name = WaypointStyleName(waypointImage.Item1);
                if (!definedStyles.ContainsKey(name))
                {
                    var style = new Style()
                    {
                        Id = name,
                        Icon = new IconStyle()
                        {
                            Icon = new IconStyle.IconLink(
                                new Uri(name +".png",UriKind.Relative)),
                            Hotspot = new Hotspot() { X = 0.5, Y = 0.5,XUnits = Unit.Fraction, YUnits = Unit.Fraction }
                        },
                        Label = new LabelStyle()
                        {
                            Scale = waypointImage.Item1.DisplayStatus == Waypoint.WaypointDisplayStatus.SymbolOnly || waypointImage.Item1.IsRoutePointOnly 
                                ? 0d // hide the waypoint name when only the symbol is shown
                                : 1d
                        }
                    };

                    definedStyles[name] = new Tuple<Style, BitmapSource>(style, waypointImage.Item2);
                }
            }

            return definedStyles;
        }

        /// <summary>
        /// Symbol, colour, display status and route-point flag together pick the style, so two
        /// waypoints differing in any of them get different icons or labels. A waypoint that is not
        /// route-point-only gets an empty last part, so the name ends with a dot.
        /// </summary>
        static string WaypointStyleName(Waypoint waypoint)
        {
           return $"style.{waypoint.Symbol}.{waypoint.Colour}.{waypoint.DisplayStatus}.{(waypoint.IsRoutePointOnly ? "RoutePoint" : "")}";
        }

        /// <summary>
        /// WPF's Color.ToString gives "#AARRGGBB", so opaque red becomes "style.#FFFF0000".
        /// </summary>
        static string TrailStyleName(Color colour)
        {
            return $"style.{colour}";
        }

        /// <summary>
        /// Each trail segment becomes its own placemark carrying the trail's colour style and
        /// visibility. A trail "Dive" with two segments gives "Dive_1" and "Dive_2", a
        /// single-segment trail keeps the plain name, and every unnamed trail is called "Trail"
        /// with no suffix.
        /// </summary>
        static Feature WriteTrails(List<Tuple<Trail, Color>> trailsAndColours)
        {
            var folder = new Folder()
            {
                Name = "Trails"
            };

            foreach (var trailAndColours in trailsAndColours)
            {
                var trail = trailAndColours.Item1;
                for (var i = 0; i < trail.TrailSegments.Count; i++)
                {
                    var trailSegment = trail.TrailSegments[i];
                    folder.AddFeature(new Placemark()
                    {
                        StyleUrl = new Uri($"#{TrailStyleName(trailAndColours.Item2)}", UriKind.Relative),
                        Geometry = CreatePolyLineGeometry(new PolyLine(trailSegment)),
                        Name = string.IsNullOrEmpty(trail.Name) ? 
                                    "Trail" 
                                    : trail.Name + (trail.TrailSegments.Count > 1 ? $"_{i+1}" : ""),
                        Visibility = trail.Visible
                    });
                }
            }
            

            return folder;
        }
        static Feature WriteKMLWaypoints(List<Waypoint> waypoints)
        {
            var folder = new Folder()
            {
                Name = "Waypoints"
            };

            foreach (var wpt in waypoints)
            {
                folder.AddFeature(CreateKMLWaypoint(wpt));
            }

            return folder;
        }

        

        /// <summary>
        /// Each route gets its own folder holding a path line through its waypoints and a "Points"
        /// subfolder with one placemark per waypoint. The route's Visible flag is set on the route
        /// folder, not on the placemarks.
        /// </summary>
        static Feature WriteKMLRoutes(List<Route> routes)
        {

            var folder = new Folder()
            {
                Name = "Routes"
            };

            foreach (var r in routes)
            {
                var routeFolder = new Folder()
                {
                    Name = r.Name,
                    Visibility = r.Visible
                };
                var wptFolder = new Folder()
                {
                    Name = "Points"
                };
                // First create the path
                routeFolder.AddFeature(new Placemark()
                {
                    StyleUrl = new Uri($"#{RootPathStyleName}", UriKind.Relative),
                    Geometry = CreatePolyLineGeometry(new PolyLine(r.Waypoints)),
                    Name = r.Name
                });
                
                // Now the waypoints
                foreach (var rWaypoint in r.Waypoints)
                {
                    wptFolder.AddFeature(CreateKMLWaypoint(rWaypoint));
                }
                routeFolder.AddFeature(wptFolder);
                folder.AddFeature(routeFolder);
            }

            return folder;
        }

        static Feature CreateKMLWaypoint(Waypoint waypoint)
        {
                        
            // The style is looked up by the same name that CreateWaypointStyles built, so a
            // waypoint gets an icon only if an entry with that key was passed in waypointImages.
            var styleName = WaypointStyleName(waypoint);
            
            var placemark = new Placemark()
            {
                Name = waypoint.Name,
                StyleUrl = new Uri($"#{styleName}",UriKind.Relative),
                Geometry = new SharpKml.Dom.Point()
                {
                    Coordinate = new Vector
                    {
                        Latitude = waypoint.Latitude,
                        Longitude = waypoint.Longitude
                    }
                },
                Visibility = waypoint.DisplayStatus != Waypoint.WaypointDisplayStatus.Hide
                
            };

            

            
            return placemark;
        }

        #region Geometry creation

        /// <summary>
        /// Tessellate lets Google Earth make long segments follow the terrain instead of cutting
        /// straight through it.
        /// </summary>
        static SharpKml.Dom.Geometry CreatePolyLineGeometry(PolyLine polyLine)
        {
            return new LineString()
            {
                Tessellate = true,
                Coordinates = polyLineToKMLCoordinates(polyLine, POLYLINE_ALTITUDE),
                AltitudeMode = AltitudeMode.RelativeToGround
                
            };
        }

        /// <summary>
        /// Shell and holes are force-closed and placed at altitude 0, with the polygon clamped to
        /// the ground.
        /// </summary>
        static SharpKml.Dom.Geometry CreatePolygonGeometry(Polygon polygon)
        {
            var outer = new SharpKml.Dom.Polygon()
            {
                Tessellate = true,
                OuterBoundary = new OuterBoundary()
                {
                    LinearRing = new LinearRing()
                    {
                        Coordinates = polyLineToKMLCoordinates(polygon.Shell, 0, true)
                    }
                },
                AltitudeMode = AltitudeMode.ClampToGround
                


            };

            foreach (var hole in polygon.Holes)
            {
                outer.AddInnerBoundary(new InnerBoundary()
                {
                    LinearRing = new LinearRing()
                    {
                        Coordinates = polyLineToKMLCoordinates(hole, 0, true)
                    },
                    
                    
                    

                });
            }

            


            return outer;
        }


        static CoordinateCollection polyLineToKMLCoordinates(PolyLine polyLine, double altitude, bool forceClose = false)
        {

            // Each point becomes a Vector of latitude, longitude and the given altitude.
            var coords = polyLine.Select(p => new Vector(p.Latitude, p.Longitude, altitude)).ToList();
            // Closing compares only latitude and longitude: points A, B, C become A, B, C, A,
            // while A, B, A is left as it is. An empty line stays empty.
            if (forceClose)
            {
                // ensure that polygons are closed - required for kml
                if (coords.Count > 0 &&
                    (coords[0].Latitude != coords[coords.Count - 1].Latitude ||
                     coords[0].Longitude != coords[coords.Count - 1].Longitude))
                {
                    coords.Add(new Vector(coords[0].Latitude, coords[0].Longitude, altitude ) );
                }
            }

            return new CoordinateCollection(coords);
        }
        #endregion
    }
}
