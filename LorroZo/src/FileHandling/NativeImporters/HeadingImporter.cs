/*
 * Collects (time_ms, heading) pairs from pings on one sonar channel, recording a pair only when
 * the heading differs from the last one recorded. The list is exposed directly through headings,
 * and completed does nothing.
 */
using System;
using System.Collections.Generic;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters;

namespace LorroZo.FileHandling.NativeImporters
{
    public class HeadingImporter : IPingConsumer
    {
        private readonly eSonarType _channel;
        /// <summary>
        /// MinValue as the start value makes the first ping on the channel always recorded, unless
        /// its heading is exactly MinValue.
        /// </summary>
        private Single _lastHeading = Single.MinValue;
        private List<Tuple<int, Single>> _headings;

        internal HeadingImporter(eSonarType channel)
        {
            _channel = channel;
            SetHeadings(new List<Tuple<int, float>>());
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions.
        /// </summary>
        public List<Tuple<int, Single>> headings
        {
            get { return _headings; }
        }

        private void SetHeadings(List<Tuple<int, Single>> value)
        {
            _headings = value;
        }
        
        /// <summary>
        /// Pings from other channels are ignored, and a repeated heading is skipped. For example,
        /// headings 10, 10, 12 at 0, 100 and 200 ms give (0, 10) and (200, 12).
        /// </summary>
        public void process_ping(ping_data ping)
        {
            if(ping.channel == _channel && _lastHeading!=(Single)ping.heading)
            {
                headings.Add(new Tuple<int, float>(ping.time_ms, (Single)ping.heading));
                _lastHeading = (Single)ping.heading;
            }
        }
        
        public void completed()
        {
        }
    }
}
