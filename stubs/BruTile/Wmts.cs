// Stand-in for BruTile.Wmts (WmtsParser, WmtsTileSchema, CrsIdentifier, BoundingBoxAxisOrderInterpretation): reads WMTS 1.0.0 GetCapabilities into HTTP tile sources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using BruTile.Web;

namespace BruTile.Wmts
{
    /// <summary>How coordinate pairs (TopLeftCorner) are read: as written x y, as y x, or in the CRS's own axis order.</summary>
    public enum BoundingBoxAxisOrderInterpretation { Natural, Geographic, CRS }

    /// <summary>A CRS name split into authority, version and code: "EPSG:3857", "urn:ogc:def:crs:EPSG:6.18.3:3857", "http://www.opengis.net/def/crs/EPSG/0/3857".</summary>
    public struct CrsIdentifier
    {
        public CrsIdentifier(string authority, string version, string identifier)
        {
            Authority = authority; Version = version; Identifier = identifier;
        }

        public string Authority { get; }
        public string Version { get; }
        public string Identifier { get; }

        public static bool TryParse(string text, out CrsIdentifier crs)
        {
            crs = default(CrsIdentifier);
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();
            string[] parts;
            var http = Regex.Match(text, @"^https?://www\.opengis\.net/def/crs/(.+)$", RegexOptions.IgnoreCase);
            var urn = Regex.Match(text, @"^urn:(?:x-)?ogc:def:crs:(.+)$", RegexOptions.IgnoreCase);
            if (http.Success) parts = http.Groups[1].Value.Trim('/').Split('/');
            else if (urn.Success) parts = urn.Groups[1].Value.Split(':');
            else parts = text.Split(':');

            if (parts.Length == 2) crs = new CrsIdentifier(parts[0], "", parts[1]);
            else if (parts.Length == 3) crs = new CrsIdentifier(parts[0], parts[1], parts[2]);
            else return false;
            return crs.Authority.Length > 0 && crs.Identifier.Length > 0;
        }
    }

    public class WmtsTileSchema : TileSchema
    {
        public string Abstract { get; set; }
        /// <summary>Identifier of the layer.</summary>
        public string Layer { get; set; }
        public string Style { get; set; }
        /// <summary>Identifier of the tile matrix set (also the schema's Name).</summary>
        public string TileMatrixSet { get; set; }
        /// <summary>TileMatrix identifier of each level, as the server names it in requests.</summary>
        public IDictionary<int, string> TileMatrixIds { get; } = new Dictionary<int, string>();
    }

    public static class WmtsParser
    {
        private const double PixelSize = 0.00028; // metres per pixel in the WMTS scale denominator
        private const double MetersPerDegree = 6378137 * 2 * Math.PI / 360;

        /// <summary>One tile source per layer and linked tile matrix set, using the layer's default style.</summary>
        public static IEnumerable<ITileSource> Parse(Stream source,
            BoundingBoxAxisOrderInterpretation bbaoi = BoundingBoxAxisOrderInterpretation.Natural)
        {
            var root = XDocument.Load(source).Root;
            var contents = Child(root, "Contents") ?? throw new FormatException("Not a WMTS capabilities document: no Contents element.");
            var kvpUrl = GetTileKvpUrl(root);
            var sets = Children(contents, "TileMatrixSet").Where(s => Text(s, "Identifier") != null)
                .GroupBy(s => Text(s, "Identifier")).ToDictionary(g => g.Key, g => g.First());
            var result = new List<ITileSource>();

            foreach (var layer in Children(contents, "Layer"))
            {
                var layerId = Text(layer, "Identifier");
                var styles = Children(layer, "Style").ToList();
                // This stub keeps only the default style (else the first style, else "default")
                // and a single format. BruTile's WmtsParser instead builds a tile source for each
                // style and each format of the layer, for every linked tile matrix set.
                var style = Text(styles.FirstOrDefault(s => (string)s.Attribute("isDefault") == "true") ?? styles.FirstOrDefault(), "Identifier") ?? "default";
                var resource = Children(layer, "ResourceURL").FirstOrDefault(r => ((string)r.Attribute("resourceType") ?? "tile") == "tile");
                var format = (string)resource?.Attribute("format") ?? Children(layer, "Format").Select(f => f.Value.Trim()).FirstOrDefault() ?? "image/png";
                var dimensions = Children(layer, "Dimension").Where(d => Text(d, "Identifier") != null)
                    .ToDictionary(d => Text(d, "Identifier"), d => Text(d, "Default") ?? Text(d, "Value") ?? "");

                foreach (var link in Children(layer, "TileMatrixSetLink"))
                {
                    var setId = Text(link, "TileMatrixSet");
                    if (setId == null || !sets.TryGetValue(setId, out var set)) continue;
                    var schema = CreateSchema(set, bbaoi);
                    schema.Abstract = Text(layer, "Abstract");
                    schema.Layer = layerId;
                    schema.Style = style;
                    schema.Format = format;

                    Func<TileInfo, Uri> request;
                    if (resource?.Attribute("template") != null)
                        request = TemplateRequest((string)resource.Attribute("template"), schema, dimensions);
                    else if (kvpUrl != null)
                        request = KvpRequest(kvpUrl, schema, dimensions);
                    else continue;
                    result.Add(new HttpTileSource(schema, request, layerId));
                }
            }
            return result;
        }

        private static WmtsTileSchema CreateSchema(XElement set, BoundingBoxAxisOrderInterpretation bbaoi)
        {
            var crs = Text(set, "SupportedCRS");
            var geographic = IsGeographic(crs);
            var swap = bbaoi == BoundingBoxAxisOrderInterpretation.Geographic ||
                       bbaoi == BoundingBoxAxisOrderInterpretation.CRS && geographic && crs.IndexOf("CRS84", StringComparison.OrdinalIgnoreCase) < 0;
            var unitsPerMeter = geographic ? 1 / MetersPerDegree : 1;
            var schema = new WmtsTileSchema { Name = Text(set, "Identifier"), TileMatrixSet = Text(set, "Identifier"), Srs = crs, YAxis = YAxis.OSM };

            // Levels run from the coarsest (largest scale denominator) to the finest.
            var matrices = Children(set, "TileMatrix").OrderByDescending(m => Number(Text(m, "ScaleDenominator"))).ToList();
            for (var level = 0; level < matrices.Count; level++)
            {
                var m = matrices[level];
                var scale = Number(Text(m, "ScaleDenominator"));
                var corner = Text(m, "TopLeftCorner").Split(new[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
                double left = swap ? corner[1] : corner[0], top = swap ? corner[0] : corner[1];
                var resolution = new Resolution(level, scale * PixelSize * unitsPerMeter,
                    (int)Number(Text(m, "TileWidth")), (int)Number(Text(m, "TileHeight")), left, top,
                    (long)Number(Text(m, "MatrixWidth")), (long)Number(Text(m, "MatrixHeight")));
                schema.Resolutions[level] = resolution;
                schema.TileMatrixIds[level] = Text(m, "Identifier");
            }

            if (matrices.Count > 0)
            {
                var r = schema.Resolutions[0];
                schema.Extent = new Extent(r.Left, r.Top - r.MatrixHeight * r.TileHeight * r.UnitsPerPixel,
                    r.Left + r.MatrixWidth * r.TileWidth * r.UnitsPerPixel, r.Top);
            }
            return schema;
        }

        /// <summary>Geographic (degree) CRSs: CRS84 and the EPSG geographic codes 4000-4999.</summary>
        private static bool IsGeographic(string crs)
        {
            if (crs == null) return false;
            if (crs.IndexOf("CRS84", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return CrsIdentifier.TryParse(crs, out var id) && int.TryParse(id.Identifier, out var code) &&
                   code >= 4000 && code < 5000 && id.Authority.Equals("EPSG", StringComparison.OrdinalIgnoreCase);
        }

        private static Dictionary<string, string> RequestValues(WmtsTileSchema schema, TileInfo info, Dictionary<string, string> dimensions)
        {
            var values = new Dictionary<string, string>(dimensions, StringComparer.OrdinalIgnoreCase)
            {
                ["TileMatrixSet"] = schema.TileMatrixSet,
                ["TileMatrix"] = schema.TileMatrixIds[info.Index.Level],
                ["TileRow"] = info.Index.Row.ToString(CultureInfo.InvariantCulture),
                ["TileCol"] = info.Index.Col.ToString(CultureInfo.InvariantCulture),
                ["Style"] = schema.Style
            };
            return values;
        }

        /// <summary>RESTful: fills {TileMatrixSet}, {TileMatrix}, {TileRow}, {TileCol}, {Style} and dimension names in the template.</summary>
        private static Func<TileInfo, Uri> TemplateRequest(string template, WmtsTileSchema schema, Dictionary<string, string> dimensions)
        {
            return info =>
            {
                var values = RequestValues(schema, info, dimensions);
                return new Uri(Regex.Replace(template, @"\{([^}]+)\}",
                    m => values.TryGetValue(m.Groups[1].Value, out var v) ? v : m.Value));
            };
        }

        /// <summary>KVP: the GetTile operation's URL with SERVICE/REQUEST/VERSION/LAYER/STYLE/FORMAT/TILEMATRIXSET/TILEMATRIX/TILEROW/TILECOL.</summary>
        private static Func<TileInfo, Uri> KvpRequest(string baseUrl, WmtsTileSchema schema, Dictionary<string, string> dimensions)
        {
            var start = baseUrl + (baseUrl.Contains("?") ? (baseUrl.EndsWith("?") || baseUrl.EndsWith("&") ? "" : "&") : "?") +
                        "SERVICE=WMTS&REQUEST=GetTile&VERSION=1.0.0&LAYER=" + Uri.EscapeDataString(schema.Layer ?? "") +
                        "&FORMAT=" + Uri.EscapeDataString(schema.Format);
            return info => new Uri(start + string.Concat(RequestValues(schema, info, dimensions)
                .Select(p => "&" + p.Key.ToUpperInvariant() + "=" + Uri.EscapeDataString(p.Value ?? ""))));
        }

        /// <summary>The GetTile HTTP GET address, preferring one whose GetEncoding constraint allows KVP.</summary>
        private static string GetTileKvpUrl(XElement root)
        {
            var gets = root.Descendants().Where(e => e.Name.LocalName == "Operation" && (string)e.Attribute("name") == "GetTile")
                .SelectMany(o => o.Descendants().Where(e => e.Name.LocalName == "Get")).ToList();
            var get = gets.FirstOrDefault(g => g.Descendants().Any(v => v.Name.LocalName == "Value" && v.Value.Trim() == "KVP"))
                      ?? gets.FirstOrDefault(g => !g.Descendants().Any(v => v.Name.LocalName == "Constraint"));
            return get?.Attributes().FirstOrDefault(a => a.Name.LocalName == "href")?.Value;
        }

        private static XElement Child(XElement e, string name) => e?.Elements().FirstOrDefault(c => c.Name.LocalName == name);
        private static IEnumerable<XElement> Children(XElement e, string name) => e.Elements().Where(c => c.Name.LocalName == name);
        private static string Text(XElement e, string name) => Child(e, name)?.Value.Trim();
        private static double Number(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
