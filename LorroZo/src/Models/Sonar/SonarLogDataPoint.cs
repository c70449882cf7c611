/*
 * One track sample with read-only position, depth in centimetres, time offset in ms, heading and
 * hardness readings. Points order by time offset only. Extent is a zero-size box at the position.
 */
namespace LorroZo.Models.Sonar
{
	using System;
	using LorroZo.Core.Geo.Display;
	using LorroZo.Core.Geo.Geometry;

	public struct SonarLogDataPoint : IPoint, IGeographicExtentProvider, IComparable<SonarLogDataPoint>
	{
		public HardnessValues HardnessValues { get; }
		public double Heading { get; }
		public double Latitude { get; }
		public double Longitude { get; }
		public double DepthCm { get; }
		public int TimeOffsetMs { get; }

		public GeographicExtent Extent
		{
			get { return new GeographicExtent(Longitude, Latitude, Longitude, Latitude); }
		}

		/// <summary>
		/// A sentinel built from the extreme value of every field; the null hardness becomes an
		/// empty set.
		/// </summary>
		public static SonarLogDataPoint MinValue
		{
			get { return new SonarLogDataPoint(double.MinValue, double.MinValue, double.MinValue, int.MinValue, double.MinValue, null); }
		}

		public static SonarLogDataPoint MaxValue
		{
			get { return new SonarLogDataPoint(double.MaxValue, double.MaxValue, double.MaxValue, int.MaxValue, double.MaxValue, null); }
		}

		public SonarLogDataPoint(SonarLogDataPoint rhs)
			: this(rhs.Latitude, rhs.Longitude, rhs.DepthCm, rhs.TimeOffsetMs, rhs.Heading, rhs.HardnessValues)
		{
		}

		public SonarLogDataPoint(double latitude, double longitude, double depthCm, int timeMs, double heading, HardnessValues hardnessValues = null)
		{
			Latitude = latitude;
			Longitude = longitude;
			DepthCm = depthCm;
			TimeOffsetMs = timeMs;
			Heading = heading;
			// Each point takes its own copy of the given hardness, so later changes to the
			// caller's object do not reach it. The copy turns non-positive readings into -1.
			HardnessValues = hardnessValues == null ? new HardnessValues() : hardnessValues.Clone();
		}

		public int CompareTo(SonarLogDataPoint other)
		{
			return TimeOffsetMs.CompareTo(other.TimeOffsetMs);
		}

		/// <summary>
		/// Shows latitude and longitude in degrees and decimal minutes.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}, {1}",
				GPSCoordinateConverter.DecimalLatitudeToString(Latitude, eGPSDisplaySetting.DegreesDecimalMinutes),
				GPSCoordinateConverter.DecimalLongitudeToString(Longitude, eGPSDisplaySetting.DegreesDecimalMinutes));
		}
	}
}
