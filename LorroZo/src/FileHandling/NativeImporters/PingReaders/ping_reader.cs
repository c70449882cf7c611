/*
 * Base type for readers that parse one ping record from a BinaryReader.
 */
using System.IO;
namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public abstract class ping_reader
    {
        internal abstract ping_data read_ping(BinaryReader r, long file_offset = 0);
    }
}
