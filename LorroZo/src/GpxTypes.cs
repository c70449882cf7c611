// GPX 1.1 document types in the style of xsd.exe output (see Gpx.cs), cut to the members the GPX
// importer and exporter use; wptType also reads the non-standard <depth> element.

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
[System.Xml.Serialization.XmlRootAttribute("gpx", Namespace="http://www.topografix.com/GPX/1/1", IsNullable=false)]
public class gpxType {

    public gpxType() {
        this.version = "1.1";
    }

    [System.Xml.Serialization.XmlElementAttribute("wpt")]
    public wptType[] wpt { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("rte")]
    public rteType[] rte { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("trk")]
    public trkType[] trk { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string version { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public class wptType {

    // Element order follows the GPX 1.1 sequence: time, name, desc, sym, then extensions.
    public System.DateTime time { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool timeSpecified { get; set; }

    public string name { get; set; }

    public string desc { get; set; }

    public string sym { get; set; }

    /// <summary>Not in GPX 1.1: some plotters write the water depth in metres here.</summary>
    public decimal depth { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool depthSpecified { get; set; }

    public extensionsType extensions { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal lat { get; set; }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal lon { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public class rteType {

    public string name { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("rtept")]
    public wptType[] rtept { get; set; }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public class trkType {

    public string name { get; set; }

    public string desc { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("trkseg")]
    public trksegType[] trkseg { get; set; }
}
