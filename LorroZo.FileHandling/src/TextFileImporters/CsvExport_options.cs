/*
 * Holds the settings for writing GPS assets to a CSV file: which optional columns to include,
 * their column indexes, depth sign and units, separator, coordinate system and how times are
 * shown. The constructor sets the defaults, and Clone returns a separate copy, so one set of
 * options can be edited without changing another.
 */
using System;
using LorroZo.Core.Geo.Display;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;

namespace LorroZo.FileHandling.TextFileImporters
{
    [Serializable]
    public class CsvExport_options : ICloneable
    {
        public enum eFileType { Trails, Waypoints, Routes };

        /// <summary>
        /// The defaults put latitude, longitude and depth in columns 0 to 2 and time in column 4.
        /// Every Has flag except HasDataType starts false, so a fresh instance describes only the
        /// data type, latitude and longitude columns.
        /// </summary>
        public CsvExport_options()
        {
            LatitudeIndex = 0;
            LongitudeIndex = 1;
            DepthIndex = 2;
            TimeIndex = 4;
            DepthsPositive = true;
            // 4326 is the EPSG code for WGS 84 latitude and longitude.
            EpsgCode = 4326;
            Separator = ',';
        }

        /// <summary>
        /// CsvFileWriter turns this into a sign of 1 or -1 for its depth converter when the writer
        /// is constructed.
        /// </summary>
        public bool DepthsPositive { get; set; }

        public int EpsgCode { get; set; }

        public bool HasHeader { get; set; }

        public char Separator { get; set; }

        public eCSVDepthUnits DepthUnits { get; set; }

        /// <summary>
        /// The rights column for latitude
        /// </summary>
        public int LatitudeIndex { get; set; }

        public int LongitudeIndex { get; set; }
       

        public int DepthIndex { get; set; }
        public bool HasDepth { get; set; }

        public int HardnessIndex { get; set; }

        public int TimeIndex { get; set; }
        public int NameIndex { get; set; }

        public bool HasTime { get; set; }

        public bool HasName { get; set; }
        /// <summary>
        /// Starts true through this initializer, which runs before the constructor body; when set,
        /// each written row begins with a type word such as Waypoint or TrailPoint.
        /// </summary>
        public bool HasDataType { get; set; } = true;

        public bool HasDescription { get; set; }
        public int DescriptionIndex { get; set; }

        public eFileType FileType { get; set; }
        /// <summary>
        /// CsvFileWriter converts times to the local time zone only for Local; any other value
        /// writes UTC.
        /// </summary>
        public eTimeDisplaySetting TimeDisplaySetting { get; set; }

        /// <summary>
        /// Copies every option.
        /// </summary>
        public object Clone()
        {
            // A property added to this class must also be listed here, or a clone keeps the
            // constructor default for it.
            return new CsvExport_options
            {
                DepthsPositive = DepthsPositive,
                EpsgCode = EpsgCode,
                HasHeader = HasHeader,
                Separator = Separator,
                DepthUnits = DepthUnits,
                NameIndex = NameIndex,
                HasName = HasName,
                HasDescription = HasDescription,
                DescriptionIndex = DescriptionIndex,
                LatitudeIndex = LatitudeIndex,
                LongitudeIndex = LongitudeIndex,
                DepthIndex = DepthIndex,
                HardnessIndex = HardnessIndex,
                TimeIndex = TimeIndex,
                HasTime = HasTime,
                HasDepth = HasDepth,
                HasDataType = HasDataType,
                FileType = FileType,
                TimeDisplaySetting = TimeDisplaySetting
            };
        }
    }
}
