/*
 * Defines an interface for handing ping_data records to a consumer, plus a short-backed enum of
 * numeric data-field codes.
 */
using LorroZo.FileHandling.NativeImporters;
using LumenWorks.Framework.IO.Csv;

namespace LorroZo.FileHandling.NativeImporters
{
	interface IPingConsumer
	{
		void process_ping(ping_data p);
		void completed();
	}
}

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
	/// <summary>
	/// Backed by short, so each member value must lie between -32768 and 32767.
	/// </summary>
	public enum DataField : short
	{
		UnknownOne = 1,
		UnknownTwo = 2,
		WaterTemp = 16,
		UnknownEight = 8,
		WaterSpeed = 128,
		LowerLimit = 0x2C00,
		Depth = 0x0400 | 0x0800 | 0x2C00,
		SurfaceDepth = 0x2C00,
		TopOfBottomDepth = 0x2C00,
		PostLat = 512,
		Position = 0x4104,
		Speed = 0x4104,
		Track = 0x4104,
		Altitude = 0x4104,
		TimeOffset = 0x0400 | 0x0800 | 0x2C00,
		Unused = 0x5268
	}
}
