namespace LorroZo.FileHandling.GPX.Garmin {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.garmin.com/xmlschemas/GpxExtensions/v3")]
    public enum DisplayMode_t {
        
        /// <remarks/>
        SymbolOnly,
        
        /// <remarks/>
        SymbolAndName,
        
        /// <remarks/>
        SymbolAndDescription,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.garmin.com/xmlschemas/GpxExtensions/v3")]
    public enum DisplayColor_t {
        
        /// <remarks/>
        Black,
        
        /// <remarks/>
        DarkRed,
        
        /// <remarks/>
        DarkGreen,
        
        /// <remarks/>
        DarkYellow,
        
        /// <remarks/>
        DarkBlue,
        
        /// <remarks/>
        DarkMagenta,
        
        /// <remarks/>
        DarkCyan,
        
        /// <remarks/>
        LightGray,
        
        /// <remarks/>
        DarkGray,
        
        /// <remarks/>
        Red,
        
        /// <remarks/>
        Green,
        
        /// <remarks/>
        Yellow,
        
        /// <remarks/>
        Blue,
        
        /// <remarks/>
        Magenta,
        
        /// <remarks/>
        Cyan,
        
        /// <remarks/>
        White,
        
        /// <remarks/>
        Transparent,
    }
}
