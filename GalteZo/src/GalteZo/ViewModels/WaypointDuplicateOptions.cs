/*
 * Holds the duplicate-waypoint matching settings as serializable properties: exact or range match,
 * range in metres, and whether name and time are compared.
 */
using System;

namespace GalteZo.ViewModels
{
    [Serializable]
    public class WaypointDuplicateOptions
    {
        public DuplicateWaypointManagerWindowViewModel.eDuplicateRange RangeOrExact { get; set; }

        public double WaypointRangeMetres { get; set; }

        public bool UseName { get; set; }
        
        public bool UseTime { get; set; }
    }
}
