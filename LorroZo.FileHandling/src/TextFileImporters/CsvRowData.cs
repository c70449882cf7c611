/*
 * Carries one parsed CSV row: WGS84 coordinates after projection, depth in centimetres, and name,
 * description and time.
 */
using System;

namespace LorroZo.FileHandling.TextFileImporters
{
    internal class CsvRowData
    {
        internal double Latitude { get; set; }
        internal double Longitude { get; set; }
        internal float Depth { get; set; }
        internal String Name { get; set; }
        internal String Description { get; set; }
        internal DateTimeOffset Time { get; set; }
    }
}
