/*
 * Internal class whose only member is a public parameterless constructor.
 */
namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    internal class rsd_ping_reader
    {
        public rsd_ping_reader()
        {
        }
    }
}
