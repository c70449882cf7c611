// Stand-in for SharpKml.Dom (subset): the KML elements read and written by the program, each reading and writing its own XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public enum AltitudeMode { ClampToGround, RelativeToGround, Absolute }
    public enum Unit { Fraction, Pixels, InsetPixels }
    public enum StyleState { Normal, Highlight }

    public abstract class Element
    {
        internal abstract string Tag { get; }
        internal virtual IEnumerable<Element> Children => Enumerable.Empty<Element>();
        internal abstract void Read(XElement x, Element[] children, KmlReadContext r);
        internal abstract void Write(XElement x);

        internal XElement ToXml()
        {
            var x = new XElement(KmlReadContext.Ns + Tag);
            Write(x);
            return x;
        }

        internal static void Add(XElement x, Element child)
        {
            if (child != null) x.Add(child.ToXml());
        }
    }

    public class Kml : Element
    {
        public Feature Feature { get; set; }
        internal override string Tag => "kml";
        internal override IEnumerable<Element> Children => new Element[] { Feature }.Where(e => e != null);
        internal override void Read(XElement x, Element[] children, KmlReadContext r) => Feature = children.OfType<Feature>().FirstOrDefault();
        internal override void Write(XElement x) => Add(x, Feature);
    }

    public class Description : Element
    {
        public string Text { get; set; }
        internal override string Tag => "description";
        internal override void Read(XElement x, Element[] children, KmlReadContext r) => Text = x.Value;
        internal override void Write(XElement x) => x.Value = Text ?? string.Empty;
    }

    /// <summary>
    /// No id attribute is read or written for features or geometries in this stub. In SharpKml
    /// every KmlObject, features and geometries included, carries an Id.
    /// </summary>
    public abstract class Feature : Element
    {
        private readonly List<StyleSelector> _styles = new List<StyleSelector>();
        public string Name { get; set; }
        public bool? Visibility { get; set; }
        public Description Description { get; set; }
        public Uri StyleUrl { get; set; }

        internal override IEnumerable<Element> Children => new Element[] { Description }.Where(e => e != null).Concat(_styles);

        internal void AddStyleSelector(StyleSelector style) => _styles.Add(style);

        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            Name = r.Text(x, "name");
            Visibility = r.Bool(x, "visibility");
            StyleUrl = KmlReadContext.Uri(r.Text(x, "styleUrl"));
            Description = children.OfType<Description>().FirstOrDefault();
            _styles.AddRange(children.OfType<StyleSelector>());
        }

        internal override void Write(XElement x)
        {
            KmlReadContext.Add(x, "name", Name);
            KmlReadContext.Add(x, "visibility", Visibility);
            Add(x, Description);
            KmlReadContext.Add(x, "styleUrl", StyleUrl);
            foreach (StyleSelector style in _styles) Add(x, style);
        }
    }

    public abstract class Container : Feature
    {
        private readonly List<Feature> _features = new List<Feature>();
        public void AddFeature(Feature feature) => _features.Add(feature);
        internal override IEnumerable<Element> Children => base.Children.Concat(_features);

        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            base.Read(x, children, r);
            _features.AddRange(children.OfType<Feature>());
        }

        internal override void Write(XElement x)
        {
            base.Write(x);
            foreach (Feature feature in _features) Add(x, feature);
        }
    }

    public class Document : Container
    {
        internal override string Tag => "Document";
        public void AddStyle(StyleSelector style) => AddStyleSelector(style);
    }

    public class Folder : Container
    {
        internal override string Tag => "Folder";
    }

    public class Placemark : Feature
    {
        public Geometry Geometry { get; set; }
        internal override string Tag => "Placemark";
        internal override IEnumerable<Element> Children => base.Children.Concat(new Element[] { Geometry }.Where(e => e != null));

        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            base.Read(x, children, r);
            Geometry = children.OfType<Geometry>().FirstOrDefault();
        }

        internal override void Write(XElement x)
        {
            base.Write(x);
            Add(x, Geometry);
        }
    }

    /// <summary>The text of a coordinates element: whitespace-separated "lon,lat[,alt]" tuples.</summary>
    public class CoordinateCollection : Element, IEnumerable<Vector>
    {
        private readonly List<Vector> _points = new List<Vector>();
        public CoordinateCollection() { }
        public CoordinateCollection(IEnumerable<Vector> points) { _points.AddRange(points); }
        internal override string Tag => "coordinates";
        public IEnumerator<Vector> GetEnumerator() => _points.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            // Spaces around the commas are tolerated, so "1, 2" is one tuple.
            foreach (string tuple in Regex.Replace(x.Value, @"\s*,\s*", ",").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                double[] values = tuple.Split(',').Select(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN).ToArray();
                if (values.Length >= 2 && !double.IsNaN(values[0]) && !double.IsNaN(values[1]))
                    _points.Add(new Vector(values[1], values[0], values.Length > 2 && !double.IsNaN(values[2]) ? values[2] : (double?)null));
            }
        }

        internal override void Write(XElement x) =>
            x.Value = string.Join(" ", _points.Select(p => string.Join(",",
                new[] { p.Longitude, p.Latitude, p.Altitude ?? double.NaN }.Where(d => !double.IsNaN(d)).Select(d => d.ToString("R", CultureInfo.InvariantCulture)))));
    }

    public abstract class Geometry : Element { }

    public class Point : Geometry
    {
        public Vector Coordinate { get; set; }
        internal override string Tag => "Point";
        internal override void Read(XElement x, Element[] children, KmlReadContext r) => Coordinate = children.OfType<CoordinateCollection>().FirstOrDefault()?.FirstOrDefault();
        internal override void Write(XElement x) => Add(x, Coordinate == null ? null : new CoordinateCollection(new[] { Coordinate }));
    }

    /// <summary>Base of LineString and LinearRing: tessellate, altitudeMode, coordinates.</summary>
    public abstract class LineGeometry : Geometry
    {
        public bool? Tessellate { get; set; }
        public AltitudeMode? AltitudeMode { get; set; }
        public CoordinateCollection Coordinates { get; set; }
        internal override IEnumerable<Element> Children => new Element[] { Coordinates }.Where(e => e != null);

        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            Tessellate = r.Bool(x, "tessellate");
            AltitudeMode = KmlReadContext.Enum<AltitudeMode>(r.Text(x, "altitudeMode"));
            Coordinates = children.OfType<CoordinateCollection>().FirstOrDefault();
        }

        internal override void Write(XElement x)
        {
            KmlReadContext.Add(x, "tessellate", Tessellate);
            KmlReadContext.Add(x, "altitudeMode", AltitudeMode);
            Add(x, Coordinates);
        }
    }

    public class LineString : LineGeometry
    {
        internal override string Tag => "LineString";
    }

    public class LinearRing : LineGeometry
    {
        internal override string Tag => "LinearRing";
    }

    public abstract class Boundary : Element
    {
        public LinearRing LinearRing { get; set; }
        internal override IEnumerable<Element> Children => new Element[] { LinearRing }.Where(e => e != null);
        internal override void Read(XElement x, Element[] children, KmlReadContext r) => LinearRing = children.OfType<LinearRing>().FirstOrDefault();
        internal override void Write(XElement x) => Add(x, LinearRing);
    }

    public class OuterBoundary : Boundary
    {
        internal override string Tag => "outerBoundaryIs";
    }

    public class InnerBoundary : Boundary
    {
        internal override string Tag => "innerBoundaryIs";
    }

    public class Polygon : Geometry
    {
        private readonly List<InnerBoundary> _inner = new List<InnerBoundary>();
        public bool? Tessellate { get; set; }
        public AltitudeMode? AltitudeMode { get; set; }
        public OuterBoundary OuterBoundary { get; set; }
        public void AddInnerBoundary(InnerBoundary boundary) => _inner.Add(boundary);
        internal override string Tag => "Polygon";
        internal override IEnumerable<Element> Children => new Element[] { OuterBoundary }.Where(e => e != null).Concat(_inner);

        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            Tessellate = r.Bool(x, "tessellate");
            AltitudeMode = KmlReadContext.Enum<AltitudeMode>(r.Text(x, "altitudeMode"));
            OuterBoundary = children.OfType<OuterBoundary>().FirstOrDefault();
            _inner.AddRange(children.OfType<InnerBoundary>());
        }

        internal override void Write(XElement x)
        {
            KmlReadContext.Add(x, "tessellate", Tessellate);
            KmlReadContext.Add(x, "altitudeMode", AltitudeMode);
            Add(x, OuterBoundary);
            foreach (InnerBoundary boundary in _inner) Add(x, boundary);
        }
    }
}
