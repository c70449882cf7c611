// Stand-in for SharpKml.Dom styles (subset): Style with IconStyle, LabelStyle and LineStyle, and StyleMap pairs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SharpKml.Base;

namespace SharpKml.Dom
{
    public abstract class StyleSelector : Element
    {
        public string Id { get; set; }

        internal override void Read(XElement x, Element[] children, KmlReadContext r) => Id = (string)x.Attribute("id");

        internal override void Write(XElement x)
        {
            if (Id != null) x.SetAttributeValue("id", Id);
        }
    }

    public class Style : StyleSelector
    {
        public IconStyle Icon { get; set; }
        public LabelStyle Label { get; set; }
        public LineStyle Line { get; set; }
        internal override string Tag => "Style";
        internal override IEnumerable<Element> Children => new Element[] { Icon, Label, Line }.Where(e => e != null);

        /// <summary>
        /// Only IconStyle, LabelStyle and LineStyle are kept in this stub. A PolyStyle,
        /// BalloonStyle or ListStyle inside the Style is dropped when it is parsed, so it is gone
        /// after a save. SharpKml's Style holds all of these.
        /// </summary>
        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            base.Read(x, children, r);
            Icon = children.OfType<IconStyle>().FirstOrDefault();
            Label = children.OfType<LabelStyle>().FirstOrDefault();
            Line = children.OfType<LineStyle>().FirstOrDefault();
        }

        internal override void Write(XElement x)
        {
            base.Write(x);
            Add(x, Icon);
            Add(x, Label);
            Add(x, Line);
        }
    }

    public class LineStyle : Element
    {
        public Color32? Color { get; set; }
        public double? Width { get; set; }
        internal override string Tag => "LineStyle";

        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            Color = Color32.Parse(r.Text(x, "color"));
            Width = r.Double(x, "width");
        }

        internal override void Write(XElement x)
        {
            KmlReadContext.Add(x, "color", Color);
            KmlReadContext.Add(x, "width", Width);
        }
    }

    public class LabelStyle : Element
    {
        public double? Scale { get; set; }
        internal override string Tag => "LabelStyle";
        /// <summary>
        /// Only scale is read and written here, so a label colour is dropped. In SharpKml,
        /// LabelStyle is a ColorStyle and also has Color.
        /// </summary>
        internal override void Read(XElement x, Element[] children, KmlReadContext r) => Scale = r.Double(x, "scale");
        internal override void Write(XElement x) => KmlReadContext.Add(x, "scale", Scale);
    }

    public class IconStyle : Element
    {
        public IconLink Icon { get; set; }
        public Hotspot Hotspot { get; set; }
        internal override string Tag => "IconStyle";
        internal override IEnumerable<Element> Children => new Element[] { Icon, Hotspot }.Where(e => e != null);

        /// <summary>
        /// The icon's color, scale and heading are not read or written in this stub. SharpKml's
        /// IconStyle has all three.
        /// </summary>
        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            Icon = children.OfType<IconLink>().FirstOrDefault();
            Hotspot = children.OfType<Hotspot>().FirstOrDefault();
        }

        internal override void Write(XElement x)
        {
            Add(x, Icon);
            Add(x, Hotspot);
        }

        /// <summary>The Icon element of an IconStyle: the image's href.</summary>
        public class IconLink : Element
        {
            public IconLink(Uri href) { Href = href; }
            public Uri Href { get; set; }
            internal override string Tag => "Icon";
            internal override void Read(XElement x, Element[] children, KmlReadContext r) => Href = KmlReadContext.Uri(r.Text(x, "href"));
            internal override void Write(XElement x) => KmlReadContext.Add(x, "href", Href);
        }
    }

    /// <summary>The hotSpot of an icon: x and y with their units as attributes.</summary>
    public class Hotspot : Element
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Unit XUnits { get; set; }
        public Unit YUnits { get; set; }
        internal override string Tag => "hotSpot";

        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            X = double.TryParse((string)x.Attribute("x"), NumberStyles.Float, CultureInfo.InvariantCulture, out double hx) ? hx : 0;
            Y = double.TryParse((string)x.Attribute("y"), NumberStyles.Float, CultureInfo.InvariantCulture, out double hy) ? hy : 0;
            XUnits = KmlReadContext.Enum<Unit>((string)x.Attribute("xunits")) ?? Unit.Fraction;
            YUnits = KmlReadContext.Enum<Unit>((string)x.Attribute("yunits")) ?? Unit.Fraction;
        }

        internal override void Write(XElement x)
        {
            x.SetAttributeValue("x", KmlReadContext.ToText(X));
            x.SetAttributeValue("y", KmlReadContext.ToText(Y));
            x.SetAttributeValue("xunits", KmlReadContext.ToText(XUnits));
            x.SetAttributeValue("yunits", KmlReadContext.ToText(YUnits));
        }
    }

    /// <summary>A StyleMap: the pairs mapping a style state to a style URL.</summary>
    public class StyleMapCollection : StyleSelector, IEnumerable<Pair>
    {
        private readonly List<Pair> _pairs = new List<Pair>();
        internal override string Tag => "StyleMap";
        internal override IEnumerable<Element> Children => _pairs;
        public IEnumerator<Pair> GetEnumerator() => _pairs.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            base.Read(x, children, r);
            _pairs.AddRange(children.OfType<Pair>());
        }

        internal override void Write(XElement x)
        {
            base.Write(x);
            foreach (Pair pair in _pairs) Add(x, pair);
        }
    }

    public class Pair : Element
    {
        public StyleState State { get; set; }
        public Uri StyleUrl { get; set; }
        internal override string Tag => "Pair";

        internal override void Read(XElement x, Element[] children, KmlReadContext r)
        {
            State = KmlReadContext.Enum<StyleState>(r.Text(x, "key")) ?? StyleState.Normal;
            StyleUrl = KmlReadContext.Uri(r.Text(x, "styleUrl"));
        }

        internal override void Write(XElement x)
        {
            KmlReadContext.Add(x, "key", State);
            KmlReadContext.Add(x, "styleUrl", StyleUrl);
        }
    }
}
