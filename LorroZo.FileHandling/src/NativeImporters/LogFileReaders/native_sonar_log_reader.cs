/*
 * Base for native log readers: subclasses yield pings by enumeration and set Progress, the
 * percentage of the stream read so far.
 */
using System.Collections;
using System.Collections.Generic;
using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters.LogFileReaders
{
    public abstract class native_sonar_log_reader : IEnumerable<PingData>
    {
        abstract public IEnumerator<PingData> GetEnumerator();

        public double Progress { get; protected set; } // percentage completion for this read operation.

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
