/*
 * XmlSerializer types for Raymarine's waypoint and track-point extension elements, each holding a
 * single water depth.
 */
using System.Xml.Serialization;

namespace LorroZo.FileHandling.GPX.Raymarine
{
    // Raymarine GPX extension elements, only the water depth (metres) that GPXImporter reads.
    [XmlType(Namespace = "http://www.raymarine.com")]
    [XmlRoot("WaypointExtension", Namespace = "http://www.raymarine.com", IsNullable = false)]
    public class WaypointExtension_t
    {
        public double WaterDepth { get; set; }

        /// <summary>
        /// XmlSerializer sets this only when WaterDepth was present, so a missing depth differs
        /// from 0. When writing, WaterDepth is emitted only if this is true.
        /// </summary>
        [XmlIgnore]
        public bool WaterDepthSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.raymarine.com")]
    [XmlRoot("TrackPointExtension", Namespace = "http://www.raymarine.com", IsNullable = false)]
    public class TrackPointExtension_t
    {
        public double WaterDepth { get; set; }

        [XmlIgnore]
        public bool WaterDepthSpecified { get; set; }
    }
}
