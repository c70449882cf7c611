[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public class boundsType {

    private decimal minlatField;

    private decimal minlonField;

    private decimal maxlatField;

    private decimal maxlonField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal minlat {
        get {
            return this.minlatField;
        }
        set {
            this.minlatField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal minlon {
        get {
            return this.minlonField;
        }
        set {
            this.minlonField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal maxlat {
        get {
            return this.maxlatField;
        }
        set {
            this.maxlatField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal maxlon {
        get {
            return this.maxlonField;
        }
        set {
            this.maxlonField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public class copyrightType {

    private string yearField;

    private string licenseField;

    private string authorField;

    [System.Xml.Serialization.XmlElementAttribute(DataType="gYear")]
    public string year {
        get {
            return this.yearField;
        }
        set {
            this.yearField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
    public string license {
        get {
            return this.licenseField;
        }
        set {
            this.licenseField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string author {
        get {
            return this.authorField;
        }
        set {
            this.authorField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public class extensionsType {
    private System.Xml.XmlElement[] anyField;

    [System.Xml.Serialization.XmlAnyElementAttribute()]
    public System.Xml.XmlElement[] Any {
        get {
            return this.anyField;
        }
        set {
            this.anyField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public class linkType {

    private string textField;

    private string typeField;

    private string hrefField;

    public string text {
        get {
            return this.textField;
        }
        set {
            this.textField = value;
        }
    }

    public string type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
    public string href {
        get {
            return this.hrefField;
        }
        set {
            this.hrefField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public class trksegType {

    private wptType[] trkptField;

    private extensionsType extensionsField;

    [System.Xml.Serialization.XmlElementAttribute("trkpt")]
    public wptType[] trkpt {
        get {
            return this.trkptField;
        }
        set {
            this.trkptField = value;
        }
    }

    public extensionsType extensions {
        get {
            return this.extensionsField;
        }
        set {
            this.extensionsField = value;
        }
    }
}
