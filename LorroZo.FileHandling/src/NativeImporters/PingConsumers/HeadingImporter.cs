/*
 * Collects, for one sonar channel, a list of (time in ms, heading) pairs from the pings passed to
 * process_ping, storing a pair only when the heading differs from the last one stored, so a run of
 * equal headings keeps only its first ping. Completed does nothing, since the list grows as pings
 * arrive.
 */
using System;
using System.Collections.Generic;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters.PingConsumers
{
    public class HeadingImporter : IPingConsumer
    {
        readonly eSonarType _channel;
        /// <summary>
        /// Starting at float.MinValue means the first ping on the channel is stored unless its
        /// heading also converts to float.MinValue.
        /// </summary>
        float _lastHeading = float.MinValue;

        public HeadingImporter(eSonarType channel)
        {
            _channel = channel;
            headings = new List<Tuple<int, float>>();
        }

        public List<Tuple<int, float>> headings { get; private set; }

        public void process_ping(PingData ping)
        {
            // The comparison is made after the cast to float, so headings that differ only beyond
            // float precision count as equal and are not stored.
            if (ping.channel != _channel
                || _lastHeading == (float)ping.heading)
                return;

            headings.Add(new Tuple<int, float>(ping.time_ms, (float)ping.heading ));
            _lastHeading = (float) ping.heading;
        }

        public void Completed() { }

     }
}
