/*
 * Converts sonar database metadata between a name-value dictionary and a typed track start time.
 * Only the start_time entry is read back; NameValuePairs writes that entry in the "u" format and
 * adds a fixed index schema version of 1.1.
 */
using System;
using System.Collections.Generic;

namespace LorroZo.FileHandling.SonarDB
{
    public class SonarDBMetaData
    {
        private const string StartTimeName = "start_time";

        public SonarDBMetaData()
        {
        }

        public SonarDBMetaData(Dictionary<string, string> nameValuePairs)
        {
            if (nameValuePairs == null) return;
            foreach (var nameValuePair in nameValuePairs)
            {
                if (nameValuePair.Key == StartTimeName)
                {
                    // DateTimeOffset.Parse throws on text it cannot read; a missing key or a null
                    // dictionary leaves TrackStartTime at its default, DateTimeOffset.MinValue.
                    TrackStartTime = DateTimeOffset.Parse(nameValuePair.Value);
                }
            }
        }

        public DateTimeOffset TrackStartTime;

        public Dictionary<string, string> NameValuePairs()
        {
            // The "u" format converts a DateTimeOffset to UTC and drops fractions of a second, so
            // 14:30:15.5 at +02:00 is written as 12:30:15Z and parses back to the same instant
            // with a zero offset.
            return new Dictionary<string, string>
            {
                [StartTimeName] = TrackStartTime.ToString("u"),
                ["idx_schema_version"] = "1.1"
            };
        }
    }
}
