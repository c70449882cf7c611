/*
 * Reads KML or KMZ content through SharpKml and turns its placemarks into GPS assets: point
 * placemarks become waypoints and line-string placemarks become trails. File import picks a loader
 * by extension and, for a .kml that loads without a Kml root, retries with a plain text parse.
 * Both the file and string paths then run the trail and point extractors over the same root. The
 * style helpers build a lookup from "#id" URLs to styles, resolving style maps to their
 * normal-state style.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using LorroZo.Models.GPSAssets;

using SharpKml;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;
using GeoPoint = LorroZo.Core.Geo.Geometry.Point;

namespace LorroZo.FileHandling.GoogleEarth.LorroZo.FileHandling.GoogleEarth
{
    /// <summary>
    /// Values are distinct powers of two so they can be combined, e.g. Lines | Waypoints = 5.
    /// </summary>
    [Flags]
    public enum eImportObjectType
    {
        Lines = 1,
        Polygons = 2,
        Waypoints = 4
    }


    public class KmlReader
    {
        /// <summary>
        /// Fallback loader that reads the whole file as text and builds a KmlFile from the parser's
        /// root, used when KmlFile.Load gives no Kml root.
        /// </summary>
        private static KmlFile ParseLegacyFile(string filename)
        {
            using (StreamReader reader = new StreamReader(filename))
            {
                Parser parser = new Parser();
                parser.ParseString(reader.ReadToEnd(), false);
                return KmlFile.Create(parser.Root, true);
            }
        }

        /// <summary>
        /// Returns null when parsing throws or yields no root. If the root is not a Kml element,
        /// both extractors receive null and return empty lists, so the result is an empty list
        /// rather than null. Trails come first in the list, then waypoints.
        /// </summary>
        public static List<GPSAsset> ImportComponentsFromString(string kmlString)
        {
            Parser parser = new Parser();
            try
            {
                parser.ParseString(kmlString, false);
            }
            catch (Exception)
            {
                return null;
            }

            if (parser.Root == null)
                return null;

            Kml kml = KmlFile.Create(parser.Root, true)?.Root as Kml;
            List<GPSAsset> assets = new List<GPSAsset>();
            assets.AddRange(ImportTrailsFromKMLRoot(kml));
            assets.AddRange(ImportPointsFromKMLRoot(kml));
            return assets;
        }

        public static List<GPSAsset> ImportAssetsFromKMLFile(string filename)
        {
            Dictionary<Type, IEnumerable<GPSAsset>> components = ImportComponentsFromKMLFile(filename);
            List<GPSAsset> assets = new List<GPSAsset>();
            foreach (KeyValuePair<Type, IEnumerable<GPSAsset>> component in components)
            {
                assets.AddRange(component.Value);
            }
            return assets;
        }

        /// <summary>
        /// The extension check lower-cases first, so ".KMZ" also matches. Any other extension, or a
        /// load that still gives no Kml root, leaves kml null and reaches the throw below.
        /// </summary>
        public static Dictionary<Type, IEnumerable<GPSAsset>> ImportComponentsFromKMLFile(string filename)
        {
            Kml kml = null;
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                if (Path.GetExtension(filename)?.ToLower() == ".kml")
                {
                    kml = KmlFile.Load(stream).Root as Kml;
                    if (kml == null)
                    {
                        kml = ParseLegacyFile(filename)?.Root as Kml;
                    }
                }
                else if (Path.GetExtension(filename)?.ToLower() == ".kmz")
                {
                    kml = KmzFile.Open(stream).GetDefaultKmlFile()?.Root as Kml;
                }
            }

            if (kml == null)
            {
                throw new Exception("File " + Path.GetFileName(filename) + " was not recognized as a valid KMZ file.");
            }

            // Results are keyed by asset type, so callers can take trails and waypoints
            // separately.
            return new Dictionary<Type, IEnumerable<GPSAsset>>
            {
                [typeof(Trail)] = ImportTrailsFromKMLRoot(kml),
                [typeof(Waypoint)] = ImportPointsFromKMLRoot(kml)
            };
        }

        private static IEnumerable<GPSAsset> ImportPointsFromKMLRoot(Kml kml)
        {
            List<Waypoint> waypoints = new List<Waypoint>();
            if (kml == null)
                return waypoints;

            // Flatten walks nested containers such as folders, so placemarks at any depth are
            // found. A missing name or description becomes an empty string, and each waypoint gets
            // a fresh Guid, so importing the same file twice gives different ids.
            foreach (Placemark placemark in kml.Flatten().OfType<Placemark>().Where(p => p.Geometry is Point))
            {
                Vector coordinate = (placemark.Geometry as Point)?.Coordinate;
                if (coordinate != null)
                {
                    waypoints.Add(new Waypoint(placemark.Name ?? string.Empty, Guid.NewGuid(), null)
                    {
                        Latitude = coordinate.Latitude,
                        Longitude = coordinate.Longitude,
                        Description = placemark.Description?.Text ?? string.Empty
                    });
                }
            }
            return waypoints;
        }

        private static IEnumerable<GPSAsset> ImportTrailsFromKMLRoot(Kml kml)
        {
            List<Trail> trails = new List<Trail>();
            if (kml == null)
                return trails;

            // Each coordinate collection under a line-string placemark becomes its own trail with
            // a single segment.
            foreach (Placemark placemark in kml.Flatten().OfType<Placemark>().Where(p => p.Geometry is LineString))
            {
                foreach (CoordinateCollection coordinates in placemark.Flatten().OfType<CoordinateCollection>())
                {
                    // Points rejected by CoordinatesWithinRange are dropped, and a collection with
                    // none left produces no trail.
                    List<GeoPoint> points = coordinates
                        .Where(point => GeoPoint.CoordinatesWithinRange(point.Latitude, point.Longitude))
                        .Select(point => new GeoPoint(point.Latitude, point.Longitude))
                        .ToList();

                    if (points.Count > 0)
                    {
                        // Every point is stamped with the same import-time DateTimeOffset.Now,
                        // because no time is read from the KML here.
                        Trail trail = new Trail(placemark.Name ?? string.Empty, Guid.NewGuid(),
                            new List<List<TrailPoint>>
                            {
                                points.Select(p => new TrailPoint(DateTimeOffset.Now, p.Latitude, p.Longitude, 0f, null)).ToList()
                            },
                            null);
                        trail.Visible = true;
                        trails.Add(trail);
                    }
                }
            }
            return trails;
        }

        /// <summary>
        /// Maps "#mapId" to the style URL of the map's Normal pair; highlight pairs are ignored,
        /// and a later map with the same id overwrites an earlier one.
        /// </summary>
        private static Dictionary<string, string> LoadStyleMaps(Kml kml)
        {
            Dictionary<string, string> styleMaps = new Dictionary<string, string>();
            foreach (StyleMapCollection styleMap in kml.Flatten().OfType<StyleMapCollection>())
            {
                foreach (Pair pair in styleMap)
                {
                    if (pair.State == StyleState.Normal)
                    {
                        styleMaps["#" + styleMap.Id] = pair.StyleUrl.ToString();
                    }
                }
            }
            return styleMaps;
        }

        /// <summary>
        /// Styles are keyed "#id", the form a local style URL takes. Each style map key is then
        /// aliased to the style its normal URL names, but only if that URL is already a key. For
        /// example, map "#m1" pointing to "#s1" gives styles["#m1"] = styles["#s1"].
        /// </summary>
        private static Dictionary<string, Style> LoadStyles(Kml kml)
        {
            Dictionary<string, Style> styles = new Dictionary<string, Style>();
            foreach (Style style in kml.Flatten().OfType<Style>())
            {
                styles["#" + style.Id] = style;
            }

            foreach (KeyValuePair<string, string> styleMap in LoadStyleMaps(kml))
            {
                if (styles.ContainsKey(styleMap.Value))
                {
                    styles[styleMap.Key] = styles[styleMap.Value];
                }
            }
            return styles;
        }
    }
}
