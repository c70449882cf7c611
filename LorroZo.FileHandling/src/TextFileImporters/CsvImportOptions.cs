/*
 * Holds the column layout and interpretation settings for a CSV import, and is serializable and
 * cloneable so a configuration can be stored or copied. The indexes are zero-based field positions
 * in each record; an index is consulted only when its matching Has flag is set, except for
 * latitude and longitude, which are always read. Depth sign, units and the EPSG code decide how
 * depth and coordinate values are converted.
 */
using System;
using LorroZo.Core.Geo.Display;

namespace LorroZo.FileHandling.TextFileImporters
{
    /// <summary>
    /// Class to store options for importing CSV files 
    /// </summary>

    [Serializable]
    public class CsvImportOptions : ICloneable
    {
        public enum eFileType
        {
            Trails,
            Waypoints
        };
        
        /// <summary>
        /// Constructor
        /// </summary>
        public CsvImportOptions()
        {
            // Defaults expect latitude in column 0 and longitude in column 1; depth and time
            // indexes are preset, but all Has flags start false, so only coordinates are read
            // until a flag is set.
            LatitudeIndex = 0;
            LongitudeIndex = 1;
            DepthIndex = 2;
            TimeIndex = 4;
            DepthsPositive = true;
            // EPSG 4326 is plain latitude/longitude in WGS84.
            EpsgCode = 4326; // WGS84
            Separator = ',';
        }

        public bool DepthsPositive { get; set; }
        public int EpsgCode { get; set; }
        public bool HasHeader { get; set; }
        public char Separator { get; set; }
        public eCSVDepthUnits DepthUnits { get; set; }
        public int TrackPointInterval { get; set; }
        public int LatitudeIndex { get; set; }

        public int LongitudeIndex { get; set; }

        public int DepthIndex { get; set; }

        public bool HasDepth { get; set; }

        public int HardnessIndex { get; set; }

        public int TimeIndex { get; set; }

        public int NameIndex { get; set; }

        public bool HasTime { get; set; }
        public bool HasName { get; set; }
        public bool HasDescription { get; set; }
        public int DescriptionIndex { get; set; }

        public eFileType FileType { get; set; }

        public eTimeDisplaySetting TimeDisplaySetting { get; set; }

        /// <summary>
        /// Copies every option.
        /// </summary>
        public object Clone()
        {
            // Every property is copied into a new instance, so changes to the clone do not affect
            // the original.
            return new CsvImportOptions()
            {
                DepthsPositive = DepthsPositive,
                EpsgCode = EpsgCode,
                HasHeader = HasHeader,
                Separator = Separator,
                DepthUnits = DepthUnits,
                TrackPointInterval = TrackPointInterval,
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
                FileType = FileType,
                TimeDisplaySetting = TimeDisplaySetting
            };
        }
    }
}
