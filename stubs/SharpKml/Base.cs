// Stand-in for SharpKml.Base (Vector, Color32, Parser): the value types and the KML text parser.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SharpKml.Dom;

namespace SharpKml.Base
{
    /// <summary>A KML coordinate; written as "lon,lat[,alt]".</summary>
    public class Vector
    {
        public Vector() { }

        public Vector(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
    }

    /// <summary>A KML colour, held and written as aabbggrr hex.</summary>
    public struct Color32
    {
        public Color32(byte alpha, byte blue, byte green, byte red)
        {
            Abgr = (uint)(alpha << 24 | blue << 16 | green << 8 | red);
        }

        public uint Abgr { get; private set; }

        public override string ToString() => Abgr.ToString("x8");

        internal static Color32? Parse(string text)
        {
            if (!uint.TryParse(text?.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint abgr))
                return null;
            return new Color32 { Abgr = abgr };
        }
    }

    /// <summary>
    /// Parses KML text. With namespaces false every element is matched by its local name, so files
    /// without (or with an old) KML namespace are read too; with namespaces true only elements in a
    /// KML namespace are recognised. Root is null when the root element is not a known KML element.
    /// </summary>
    public class Parser
    {
        public Element Root { get; private set; }

        public void ParseString(string xml, bool namespaces)
        {
            Root = new KmlReadContext(namespaces).Parse(XDocument.Parse(xml).Root);
        }
    }

    /// <summary>Reading and writing helpers shared by the DOM classes.</summary>
    internal class KmlReadContext
    {
        internal static readonly XNamespace Ns = "http://www.opengis.net/kml/2.2";
        private readonly bool _namespaces;

        internal KmlReadContext(bool namespaces) { _namespaces = namespaces; }

        private bool IsKml(XElement x) =>
            !_namespaces || x.Name.Namespace == Ns || x.Name.NamespaceName.StartsWith("http://earth.google.com/kml/");

        internal Element Parse(XElement x)
        {
            if (x == null || !IsKml(x)) return null;
            Element element;
            switch (x.Name.LocalName)
            {
                case "kml": element = new Kml(); break;
                case "Document": element = new Document(); break;
                case "Folder": element = new Folder(); break;
                case "Placemark": element = new Placemark(); break;
                case "Point": element = new Point(); break;
                case "LineString": element = new LineString(); break;
                case "LinearRing": element = new LinearRing(); break;
                case "Polygon": element = new Polygon(); break;
                case "outerBoundaryIs": element = new OuterBoundary(); break;
                case "innerBoundaryIs": element = new InnerBoundary(); break;
                case "Style": element = new Style(); break;
                case "StyleMap": element = new StyleMapCollection(); break;
                case "Pair": element = new Pair(); break;
                case "IconStyle": element = new IconStyle(); break;
                case "LabelStyle": element = new LabelStyle(); break;
                case "LineStyle": element = new LineStyle(); break;
                case "Icon": element = new IconStyle.IconLink(null); break;
                case "hotSpot": element = new Hotspot(); break;
                case "description": element = new Description(); break;
                case "coordinates": element = new CoordinateCollection(); break;
                // Any tag not listed here, such as ExtendedData, gives null in this stub, so that
                // element and everything inside it are dropped and are missing when the tree is
                // saved again. SharpKml instead keeps unrecognised elements as UnknownElement.
                default: return null;
            }
            element.Read(x, x.Elements().Select(Parse).Where(e => e != null).ToArray(), this);
            return element;
        }

        internal string Text(XElement x, string name) =>
            x.Elements().FirstOrDefault(c => c.Name.LocalName == name && IsKml(c))?.Value.Trim();

        internal double? Double(XElement x, string name) =>
            double.TryParse(Text(x, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : (double?)null;

        internal bool? Bool(XElement x, string name)
        {
            string text = Text(x, name);
            return text == null ? (bool?)null : text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        internal static T? Enum<T>(string text) where T : struct =>
            System.Enum.TryParse(text, true, out T value) ? value : (T?)null;

        internal static Uri Uri(string text) => text == null ? null : new Uri(text, UriKind.RelativeOrAbsolute);

        /// <summary>Adds &lt;name&gt;value&lt;/name&gt; when value is not null, in KML's text forms.</summary>
        internal static void Add(XElement x, string name, object value)
        {
            if (value != null) x.Add(new XElement(Ns + name, ToText(value)));
        }

        internal static string ToText(object value)
        {
            if (value is bool b) return b ? "1" : "0";
            if (value is double d) return d.ToString("R", CultureInfo.InvariantCulture);
            if (value is Uri uri) return uri.OriginalString;
            if (value is System.Enum) return char.ToLowerInvariant(value.ToString()[0]) + value.ToString().Substring(1);
            return value.ToString();
        }
    }
}
