using System;

namespace LorroZo.FileHandling.GoogleEarth
{
    namespace LorroZo.FileHandling.GoogleEarth
    {
        /// <summary>
        /// Types of Google Earth objects that can be imported
        /// </summary>
        [Flags]
        public enum eImportObjectType
        {
            /// <summary>
            /// Powers of two, so values combine, e.g. Lines | Waypoints = 5. There is no named
            /// zero, so 0 selects nothing.
            /// </summary>
            Lines = 1,
            Polygons = 2,
            Waypoints = 4
        }
    }
}
