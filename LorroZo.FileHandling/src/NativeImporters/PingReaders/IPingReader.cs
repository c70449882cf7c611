using System.IO;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
  // enumerate the data fields that can be read
  public enum DataField : short
  {
    WaterTemp = 0x0010,
    WaterSpeed = 0x0080,

    /// <summary>
    /// These members share one value, so they are equal and Enum.ToString cannot tell them apart.
    /// </summary>
    LowerLimit = 0x0400 | 0x0800 | 0x2000,
    Depth = 0x0400 | 0x0800 | 0x2000,
    SurfaceDepth = 0x0400 | 0x0800 | 0x2000,
    TopOfBottomDepth = 0x0400 | 0x0800 | 0x2000,
    TimeOffset = 0x0400 | 0x0800 | 0x2000,

    PostLat = 0x0200,
    /// <summary>
    /// Position, Speed, Track and Altitude share one value as well; only the whole group can be
    /// tested as a flag.
    /// </summary>
    Position = 0x4000 | 0x0100 | 0x0004,
    Speed = 0x4000 | 0x0100 | 0x0004,
    Track = 0x4000 | 0x0100 | 0x0004,
    Altitude = 0x4000 | 0x0100 | 0x0004,

    // these flags have an unknown purpose
    UnknownOne = 0x0001,
    UnknownTwo = 0x0002,
    UnknownEight = 0x0008,
    Unused = 0x5268
  }

  // interface IPingReader
  public interface IPingReader
  {
    // read the next ping
    PingData read_ping( BinaryReader reader, long fileOffset = 0);
  }
}
