/*
 * Serializable, cloneable settings for writing points to a delimited text file. They hold the
 * separator, the header flag, the coordinate system as an EPSG code, and the depth units and sign.
 * They also hold the column index of each field and flags for the optional name, description, time
 * and depth columns.
 */
using DotSpatial.Projections;
using LorroZo.Colors.Markups;
using LorroZo.Core;
using LorroZo.Core.Geo.Display;
using LorroZo.FileHandling.Exporter;
using LorroZo.Models.GPSAssets.SurveyData;
using System;

namespace LorroZo.Models.TextFileImporters
{
    [Serializable]
    public class CsvExport_options : ICloneable
    {
        public CsvExport_options()
        {
            // Defaults put latitude, longitude and depth in columns 0 to 2 and time in column 4,
            // comma-separated, with positive depths in EPSG 4326, the WGS 84 latitude/longitude
            // system.
            HasDataType = true;
            LatitudeIndex = 0;
            LongitudeIndex = 1;
            DepthIndex = 2;
            TimeIndex = 4;
            DepthsPositive = true;
            EpsgCode = 4326;
            Separator = ',';
        }

        public enum eFileType
        {
            Trails,
            Waypoints,
            Routes
        }

        /// <summary>
        /// A new ProjectionInfo is built from EpsgCode on every read.
        /// </summary>
        public ProjectionInfo Projection => ProjectionInfo.FromEpsgCode(EpsgCode);
        public bool DepthsPositive { set; get; }
        public int EpsgCode { set; get; }
        public bool HasHeader { set; get; }
        public bool HasDataType { get; set; }
        public char Separator { set; get; }
        public eCSVDepthUnits DepthUnits { set; get; }

        public int LatitudeIndex { set; get; }
        public int LongitudeIndex { set; get; }
        public int DepthIndex { set; get; }
        public bool HasDepth { set; get; }
        public int HardnessIndex { set; get; }
        public int TimeIndex { set; get; }

        public int NameIndex { set; get; }
        public bool HasTime { set; get; }
        public bool HasName { set; get; }
        public bool HasDescription { set; get; }
        public int DescriptionIndex { set; get; }
        public eFileType FileType { set; get; }
        public eTimeDisplaySetting TimeDisplaySetting { set; get; }
        /// <summary>
        /// HasDepth, HasDataType, FileType and TimeDisplaySetting are not copied, so the clone has
        /// the constructor's values for them: HasDataType true, FileType Trails, HasDepth false and
        /// TimeDisplaySetting its type default.
        /// </summary>
        public object Clone()
        {
            var newOptions = new CsvExport_options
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
                HasTime = HasTime
            };

            return newOptions;
        }
    }
}
