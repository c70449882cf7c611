/*
 * Reads KML text, .kml files or .kmz archives with SharpKml and turns their placemarks into GPS
 * assets. Each entry point first gets a Kml root, then walks every element in its tree. Placemarks
 * with a Point geometry become waypoints, and those with a LineString become trails, each given a
 * new Guid. File input chooses a loader by extension and throws when no Kml root results, while
 * bad string input returns null. Style helpers build "#id" lookups and resolve style-map aliases
 * to their normal style.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;
using SharpKml.Engine;

namespace LorroZo.FileHandling.GoogleEarth.LorroZo.FileHandling.GoogleEarth {
    public class KmlReader {

        /// <summary>
        /// Second loader for .kml files: reads the whole file as text, parses it, and wraps the
        /// parsed root in a KmlFile.
        /// </summary>
        private static KmlFile OpenKmlFile(string fileName) {
            StreamReader sr = new StreamReader(fileName);
            var parser = new SharpKml.Base.Parser();
            parser.ParseString(sr.ReadToEnd(), false);
            return KmlFile.Create(parser.Root, true);
        }

        /// <summary>
        /// Returns null when parsing throws or yields no root. If the root is not a Kml element,
        /// dom is null and both extractors return empty lists, so the result is an empty list
        /// rather than null.
        /// </summary>
        public static List<GPSAsset> ImportComponentsFromString(string kmlString) {
            var parser = new SharpKml.Base.Parser();
            try {
                parser.ParseString(kmlString, false);
            } catch (Exception) {
                return null;
            }

            if (parser.Root == null) {
                return null;
            }


            var kmlFile = KmlFile.Create(parser.Root, true);
            var dom = kmlFile?.Root as SharpKml.Dom.Kml;
            var r = new List<GPSAsset>();
            r.AddRange(ExtractTrails(dom));
            r.AddRange(ExtractWaypoints(dom));
            return r;

        }

        /// <summary>
        /// Merges the trail and waypoint groups into one list and passes on any exception from
        /// loading.
        /// </summary>
        public static List<GPSAsset> ImportAssetsFromKMLFile(string filename) {
            var results = ImportComponentsFromKMLFile(filename);
            List<GPSAsset> r = new List<GPSAsset>();
            foreach (var item in results) {
                r.AddRange(item.Value);
            }

            return r;
        }
        /// <summary>
        /// The extension check ignores case. For .kmz, the archive's default KML file is read. Any
        /// other extension leaves dom null and reaches the exception below.
        /// </summary>
        public static Dictionary<Type, IEnumerable<GPSAsset>> ImportComponentsFromKMLFile(string filename) {
            SharpKml.Dom.Kml dom = null;

            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                if (Path.GetExtension(filename)?.ToLower() == ".kml") {
                    var kmlFile = KmlFile.Load(stream);

                    dom = kmlFile.Root as SharpKml.Dom.Kml;

                    if (dom == null) {
                        // Retried through the text-parsing loader when the stream loader's root is
                        // not a Kml element.
                        dom = OpenKmlFile(filename)?.Root as SharpKml.Dom.Kml;
                    }
                } else if (Path.GetExtension(filename)?.ToLower() == ".kmz") {
                    var kmzFile = SharpKml.Engine.KmzFile.Open(stream);
                    var kmlFile = kmzFile.GetDefaultKmlFile();
                    dom = kmlFile?.Root as SharpKml.Dom.Kml;
                }
            }

            if (dom == null) {
                throw new Exception("Could not load file: " + Path.GetFileName(filename) + "\n" +
                                    "Please try saving the KML as a different file format");
            }

            return new Dictionary<Type, IEnumerable<GPSAsset>> {
                [typeof(Trail)] = ExtractTrails(dom),
                [typeof(Waypoint)] = ExtractWaypoints(dom)
            };
        }

        private static IEnumerable<GPSAsset> ExtractWaypoints(SharpKml.Dom.Kml dom) {
            var placemarks = new List<Waypoint>();
            if (dom == null) return placemarks;
            foreach (var placemark in ElementExtensions
                .Flatten(dom)
                .OfType<SharpKml.Dom.Placemark>()
                .Where(x => x.Geometry is SharpKml.Dom.Point)) {
                var point = (placemark.Geometry as SharpKml.Dom.Point)?.Coordinate;
                // Placemarks whose point has no coordinate are skipped. A missing name or
                // description becomes an empty string.
                if (point != null)
                    placemarks.Add(new Waypoint(
                        placemark.Name ?? string.Empty,
                        Guid.NewGuid()) {
                            Latitude = point.Latitude,
                            Longitude = point.Longitude,
                            Description = placemark.Description?.Text ?? string.Empty
                        }
                    );
            }
            return placemarks;
        }

        private static IEnumerable<GPSAsset> ExtractTrails(SharpKml.Dom.Kml dom) {
            var trails = new List<Trail>();
            if (dom == null) return trails;
            foreach (var placemark in ElementExtensions
                .Flatten(dom)
                .OfType<SharpKml.Dom.Placemark>()
                .Where(x => x.Geometry is SharpKml.Dom.LineString)) {
                // Each coordinate collection found under the placemark becomes its own
                // single-segment trail.
                foreach (var coordinates in ElementExtensions
                    .Flatten(placemark)
                    .OfType<SharpKml.Dom.CoordinateCollection>()) {
                    // Null coordinates are dropped, and only latitude and longitude are kept.
                    var points = coordinates
                        .Where(x => x != null)
                        .Select(x => new Point { Lat = x.Latitude, Lon = x.Longitude })
                        .ToList();
                    // Collections with no usable points produce no trail.
                    if (points.Count > 0)
                        trails.Add(new Trail(placemark.Name ?? string.Empty,
                            Guid.NewGuid(),
                            new List<List<TrailPoint>> { points.Select(x => new TrailPoint { Lat = x.Lat, Lon = x.Lon }).ToList() })
                        { Visible = true });
                }
            }
            return trails;
        }

        /// <summary>
        /// extracts a dictionary of style ids with their corresponding "normal" style ids
        /// </summary>
        private static Dictionary<string, string> ExtractStyleMapDictionary(SharpKml.Dom.Kml dom) {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var map in ElementExtensions
                .Flatten(dom)
                .OfType<SharpKml.Dom.StyleMapCollection>()) {
                foreach (var pair in map) {
                    // Only the Normal pair is kept. If a map has more than one, the last one wins.
                    // The "#" prefix matches the form a styleUrl uses.
                    if (pair.State == SharpKml.Dom.StyleState.Normal) {
                        result["#" + map.Id] = pair.StyleUrl.ToString();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps "#id" to Style. Each style-map id then points to the Style its normal URL names,
        /// but only when that style exists; for example, map "m1" with normal "#s1" gives
        /// result["#m1"] = result["#s1"].
        /// </summary>
        private static Dictionary<string, SharpKml.Dom.Style> ExtractStylesDictionary(SharpKml.Dom.Kml dom) {
            var aliases = ExtractStyleMapDictionary(dom);
            Dictionary<string, SharpKml.Dom.Style> result = new Dictionary<string, SharpKml.Dom.Style>();
            foreach (var style in ElementExtensions
                .Flatten(dom)
                .OfType<SharpKml.Dom.Style>()) {
                // A later style with the same id overwrites an earlier one.
                result["#" + style.Id] = style;
            }

            foreach (var kvp in aliases) {
                if (result.ContainsKey(kvp.Value)) {
                    result[kvp.Key] = result[kvp.Value];
                }
            }

            return result;
        }

    }
}
