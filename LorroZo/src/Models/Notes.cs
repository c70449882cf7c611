/*
 * Defines enums for water type, forward or aft, heading source and GPS origin; all but eWaterType
 * give explicit numbers, so reordering members keeps their values.
 */
using System.Xml.Serialization;
using LorroZo.Core.ModelAdditional;
using LorroZo.Core.Model;
using LorroZo.Core.Model.LorroZoObject;

namespace LorroZo.Models
{
	public enum eWaterType
	{
		Salt,
		Fresh
	}

	public enum eForwardAft
	{
		Forward = 0,
		Aft = 1
	}

	public enum eHeadingsSource
	{
		None = 0,
		Heading = 1,
		Altitude = 2,
		LogFile = 3
	}

	public enum eGPSOriginType
	{
		Undefined = 0,
		LorroZo = 1,
		Lowrance = 2,
		Humminbird = 3,
		Garmin = 4,
		GPX = 5
	}
}
