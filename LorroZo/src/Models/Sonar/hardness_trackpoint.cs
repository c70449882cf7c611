/*
 * One position with depth and hardness; has_value is false only when Hardness is exactly
 * NO_HARDNESS_VALUE (-1). The constructor chains to this() so the struct's fields are initialised
 * before its properties are set.
 */
namespace LorroZo.Models.Sonar
{
	using System.Runtime;

	public struct hardness_trackpoint
	{
		public const float NO_HARDNESS_VALUE = -1f;
		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
		public double Hardness { get; set; }
		public double Depth_cm { get; set; }

		public bool has_value
		{
			get { return !(Hardness == NO_HARDNESS_VALUE); }
		}

		public hardness_trackpoint(double latitude, double longitude, double depth_cm, double hardness)
			: this()
		{
			Latitude = latitude;
			Longitude = longitude;
			Depth_cm = depth_cm;
			Hardness = hardness;
		}
	}
}
