/*
 * Holds the values of one parsed CSV row: position, depth, name, description and time.
 */
using System;

namespace LorroZo.Models.TextFileImporters
{
	internal class CsvRowData
	{
		internal double Latitude { get; set; }
		internal double Longitude { get; set; }
		internal float Depth{get;set;}
		internal string Name{get;set;}
		internal string Description{get;set;}
		internal DateTimeOffset Time {get;set; }

	}
}
