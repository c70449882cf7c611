/*
 * Holds the settings for reading a CSV of positions. These are zero-based column indexes, flags
 * that switch optional columns on, the separator, depth units and sign, an EPSG code and the time
 * display mode. The constructor sets the usual column layout, and Projection is derived from
 * EpsgCode on every read. Clone copies each settable property into a new instance.
 */
using System;
using DotSpatial.Projections;
namespace LorroZo.Models.TextFileImporters
{
	[Serializable]
	public class CsvImportOptions: ICloneable
	{
		public enum eFileType
		{
			Trails,
			Waypoints,
		}

		/// <summary>
		/// The defaults read columns 0, 1, 2 and 4 as latitude, longitude, depth and time, and EPSG
		/// 4326 (WGS 84 latitude/longitude). Every index not set here starts at 0, and every other
		/// flag, including HasHeader, starts false.
		/// </summary>
		public CsvImportOptions()
		{
			LatitudeIndex = 0;
			LongitudeIndex = 1;
			DepthIndex = 2;
			TimeIndex = 4;
			DepthsPositive = true;
			EpsgCode = 4326;
			Separator = ',';
			
		}
		/// <summary>
		/// A new ProjectionInfo is built from EpsgCode on each get, so changing EpsgCode changes
		/// the projection on the next read.
		/// </summary>
		public ProjectionInfo Projection {
			get
			{
				return ProjectionInfo.FromEpsgCode(EpsgCode);

			}
		}

		public bool DepthsPositive {
			get;
			set;
		}

		public int EpsgCode
		{
			get;
			set;
		}

		public bool HasHeader {
			get;
			set;
		}
		public char Separator {
			get;
			set;
		}

		public eCSVDepthUnits DepthUnits {
			get;
			set;
		}

		public int TrackPointInterval {
			get;
			set;
		}

		
		public int LatitudeIndex {
			get;
			set;
		}

		
		public int LongitudeIndex {
			get;
			set;
		}

		public int DepthIndex {
			get;
			set;
		}

		public bool HasDepth {
			get;
			set;
		}

		public int HardnessIndex {
			get;
			set;
		}
		public int TimeIndex {
			get;
			set;
		}

		public int NameIndex {
			get;
			set;
		}


		public bool HasTime {
			get;
			set;
		}

		public bool HasName {
			get;
			set;
		}

		public bool HasDescription {
			get;
			set;
		}

		public int DescriptionIndex {
			get;
			set;
		}

		public eFileType FileType {
			get;
			set;
		}

		public Core.Geo.Display.eTimeDisplaySetting TimeDisplaySetting {
			get;
			set;
		}
		
		/// <summary>
		/// Each settable property is copied explicitly. A property added to this class must also be
		/// added here, or the clone will carry the constructor default instead.
		/// </summary>
		public object Clone()
		{
			CsvImportOptions options = new CsvImportOptions
										{
											DepthsPositive = DepthsPositive,
											EpsgCode = EpsgCode,
											HasHeader = HasHeader ,
											Separator = Separator,
											DepthUnits = DepthUnits,
											TrackPointInterval = TrackPointInterval,
											NameIndex=NameIndex,
											HasName = HasName,
											HasDescription = HasDescription ,
											DescriptionIndex = DescriptionIndex,
											LatitudeIndex = LatitudeIndex,
											LongitudeIndex = LongitudeIndex,
											DepthIndex = DepthIndex,
											HardnessIndex = HardnessIndex,
											TimeIndex = TimeIndex,
											HasTime = HasTime,
											HasDepth = HasDepth,
											FileType = FileType,
											TimeDisplaySetting = TimeDisplaySetting,
										};
			return options;
		}
	}
}
