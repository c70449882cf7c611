/*
 * XmlSerializer types for Garmin's waypoint and track-point extension elements, each holding a
 * single depth. Through the XSpecified convention, DepthSpecified is set only when the element is
 * present.
 */
using System.Xml.Serialization;

namespace LorroZo.FileHandling.GPX.Garmin
{
    // Garmin GpxExtensions v3 elements, only the depth (metres) that GPXImporter reads.
    [XmlType(Namespace = "http://www.garmin.com/xmlschemas/GpxExtensions/v3")]
    [XmlRoot("WaypointExtension", Namespace = "http://www.garmin.com/xmlschemas/GpxExtensions/v3", IsNullable = false)]
    public class WaypointExtension_t
    {
        public double Depth { get; set; }

        /// <summary>
        /// This lets a missing depth be told apart from 0. When writing, Depth is emitted only if
        /// this is true.
        /// </summary>
        [XmlIgnore]
        public bool DepthSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.garmin.com/xmlschemas/GpxExtensions/v3")]
    [XmlRoot("TrackPointExtension", Namespace = "http://www.garmin.com/xmlschemas/GpxExtensions/v3", IsNullable = false)]
    public class TrackPointExtension_t
    {
        public double Depth { get; set; }

        [XmlIgnore]
        public bool DepthSpecified { get; set; }
    }
}
