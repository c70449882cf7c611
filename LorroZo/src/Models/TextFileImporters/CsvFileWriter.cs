/*
 * Writes a list of GPS assets to a delimited text file, with columns chosen by a CsvExport_options
 * instance. WriteAssets opens the file and writes an optional header row. It then passes all
 * waypoints, then all trails, then all routes to the matching writer. Each trail point and each
 * route waypoint becomes its own line. Depths in centimetres go through one shared
 * CsvDepthConverter, coordinates and depths are printed with invariant culture, and times are
 * written as UTC or as machine-local time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;

namespace LorroZo.Models.TextFileImporters
{
	public class CsvFileWriter
	{
		private readonly CsvExport_options f_options;
		private readonly string f_full_filename;
		/// <summary>
		/// Built once in the constructor and reused for every depth written by this writer.
		/// </summary>
		private readonly CsvDepthConverter f_depth_converter;

		public CsvFileWriter(CsvExport_options options, string fullFilename)
		{
			f_options = options;
			f_full_filename = fullFilename;
			// The sign factor is 1 when DepthsPositive is set and -1 otherwise; it is passed to
			// the converter together with the export units.
			f_depth_converter = new CsvDepthConverter(f_options.DepthsPositive ? 1 : -1,f_options.DepthUnits);
			
		}

		public bool WriteAssets(List<GPSAsset> assets)
		{
			// new StreamWriter(path) replaces any existing file, and the using block flushes and
			// closes it even when a write throws.
			using (StreamWriter stream = new StreamWriter(f_full_filename))
			{
				if (f_options.HasHeader)
				{
					if (f_options.HasDataType)
					{
						stream.Write("DataType" + f_options.Separator);
					}
					stream.Write("Latitude" + f_options.Separator + "Longitude" + f_options.Separator + "Depth" + "("+f_options.DepthUnits.ToString()+")" + f_options.Separator);
					// The label reads "UTC" only when the setting is Utc and "Local" for any other
					// value.
					if (f_options.HasTime) stream.Write("Time" +"("+(f_options.TimeDisplaySetting==Core.Geo.Display.eTimeDisplaySetting.Utc?"UTC":"Local")+")" +f_options.Separator);
					if(f_options.HasName) stream.Write("Name" + f_options.Separator);
					if(f_options.HasDescription) stream.Write("Descrption" + f_options.Separator);
					stream.WriteLine();
				}

				// Output is grouped by type, not by list order: every Waypoint comes first, then
				// each Trail, then each Route. Assets of any other type are not written.
				WriteWaypoints(assets.Where(a => a is Waypoint).Cast<Waypoint>(), stream);
				WriteTrails(assets.Where(a => a is Trail).Cast<Trail>(),  stream);
				WriteRoutes(assets.Where(a => a is Route).Cast<Route>(),  stream);
			}
			// Failures to open or write the file propagate as exceptions instead of producing
			// false.
			return true;
		}

		/// <summary>
		/// Each route produces one summary line holding its name, followed by one line per route
		/// waypoint in list order.
		/// </summary>
		private void WriteRoutes(IEnumerable<Route> routes, StreamWriter writer)
		{
			foreach (Route route in routes)
			{
				if (f_options.HasDataType)
				{
					writer.Write("Route" + f_options.Separator);
				}
				writer.Write("Notes"+f_options.Separator);
				if (f_options.HasDepth) writer.Write(f_options.Separator);
				if (f_options.HasTime) writer.Write(f_options.Separator);
				if (f_options.HasName) writer.Write(f_options.Separator + route.Name + f_options.Separator);
				if (f_options.HasDescription) writer.Write(f_options.Separator);
				writer.WriteLine();
				foreach (var waypoint in route.Waypoints)
				{
					WriteWaypoint(waypoint, writer, "RouteWaypoint");
				}
			}
		}

		private void WriteWaypoints(IEnumerable<Waypoint> waypoints, StreamWriter writer)
		{
			foreach (var waypoint in waypoints)
			{
				WriteWaypoint(waypoint,writer, "Waypoint");
			}
		}

		/// <summary>
		/// Standalone waypoints and route waypoints both use this method. Latitude and longitude
		/// are always written, then depth, time, name and description as the flags allow, in that
		/// order.
		/// </summary>
		private void WriteWaypoint(Waypoint waypoint, StreamWriter stream, string type)
		{

			if (f_options.HasDataType)
			{
				stream.Write("Waypoint"+f_options.Separator);
			}
			// Invariant culture keeps '.' as the decimal mark whatever the machine locale, so a
			// ',' separator cannot be confused with a decimal comma.
			stream.Write(waypoint.Latitude.ToString(CultureInfo.InvariantCulture) + f_options.Separator + waypoint.Longitude.ToString(CultureInfo.InvariantCulture));
			if (f_options.HasDepth)
			{
				float convertedDepth = f_depth_converter.depthCmToDepthInUnits((float)waypoint.DepthCm);
				// The "0.0" format keeps one decimal, so a converted depth of 12.34 is written as
				// "12.3".
				stream.Write(f_options.Separator + convertedDepth.ToString("0.0",CultureInfo.InvariantCulture));
			}
			if (f_options.HasTime)
			{
				DateTimeOffset offset = waypoint.Time;
				// The instant is first normalised to UTC. For example, 10:00+02:00 becomes 08:00
				// UTC, and the Local setting then converts that to the machine's time zone.
				DateTime time = f_options.TimeDisplaySetting==Core.Geo.Display.eTimeDisplaySetting.Local?TimeZoneInfo.ConvertTimeFromUtc(offset.UtcDateTime,TimeZoneInfo.Local):offset.UtcDateTime;
				// No format provider is given, so the date text follows the current culture's
				// default DateTime format.
				stream.Write(string.Format(f_options.Separator + "{0}", time));
			}
			if (f_options.HasName) stream.Write(f_options.Separator + waypoint.Name + f_options.Separator);
			if (f_options.HasDescription) stream.Write(f_options.Separator + waypoint.Description + f_options.Separator);


			stream.WriteLine();
		}

		/// <summary>
		/// Each trail point gets its own line, and every line repeats the trail's name and
		/// description.
		/// </summary>
		private void WriteTrails(IEnumerable<Trail> trails, StreamWriter writer)
		{
			foreach (Trail trail in trails)
			{
				foreach (TrailPoint trailPoint in trail.TrailPoints)
				{
					if (f_options.HasDataType)
					{
						writer.Write("Trail" + f_options.Separator);
					}
					writer.Write(trailPoint.Latitude.ToString(CultureInfo.InvariantCulture)+f_options.Separator + trailPoint.Longitude.ToString(CultureInfo.InvariantCulture));

					
					if (f_options.HasDepth)
					{
						// The trail point's Depth goes through the same converter as a waypoint's
						// DepthCm.
						float convertedDepth = f_depth_converter.depthCmToDepthInUnits((float)trailPoint.Depth);
						writer.Write(f_options.Separator + convertedDepth.ToString("0.0", CultureInfo.InvariantCulture));
					}

					if (f_options.HasTime)
					{
						DateTimeOffset offset = trailPoint.Time;
						DateTime time = f_options.TimeDisplaySetting==Core.Geo.Display.eTimeDisplaySetting.Local?TimeZoneInfo.ConvertTimeFromUtc(offset.UtcDateTime,TimeZoneInfo.Local):offset.UtcDateTime;
						writer.Write(string.Format(f_options.Separator + "{0}", time));
					}
					if (f_options.HasName) writer.Write(f_options.Separator + trail.Name + f_options.Separator);
					if (f_options.HasDescription) writer.Write(f_options.Separator + trail.Description + f_options.Separator);

					writer.WriteLine();
				}
			}
		}
	}
}
