/*
 * Reads a GPX file through XmlSanitizingStream into an XDocument. It makes one Waypoint per wpt
 * element and one Trail per trk element, and each non-empty trkseg becomes one list of
 * TrailPoints. ImportAssets first stores the file's GPX namespaces in instance fields, and the
 * helper methods read those fields, so they only work during an import. Depths are searched for in
 * several extension layouts and multiplied by 100 before being stored. A waypoint without a
 * readable time gets 1 January 2000 UTC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LorroZo.FileHandling.Utils;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Routes;
using LorroZo.Models.GPSAssets.Trails;
using LorroZo.Models.GPSAssets.Waypoints;

namespace LorroZo.Models.TextFileImporters
{
	public class GpxFileImporter
	{
		public GpxFileImporter()
		{}
		//jan 1 2000
		static DateTimeOffset default_time = new DateTimeOffset(2000,01,01,0,0,0,TimeSpan.Zero);

		/// <summary>
		/// Maps lower-cased declaring attribute names (for example "xmlns") to namespaces whose URI
		/// starts with the GPX URI. extractDepth searches every entry.
		/// </summary>
		Dictionary<string, XNamespace> namespaces;
		XNamespace default_namespace;
		bool time_not_provided;

		public List<GPSAsset> ImportAssets(string fullFilename)
		{
			List<GPSAsset> assets = new List<GPSAsset>();
			// FileMode.Open requires the file to exist, so a missing file throws before any asset
			// is built.
			using (XmlSanitizingStream stream = new XmlSanitizingStream(new FileStream(fullFilename, FileMode.Open, FileAccess.Read)))
			{
				XDocument document = XDocument.Load(stream);
				// Keys are lower-cased attribute local names for namespaces that start with the
				// GPX URI. The default xmlns attribute has the key "xmlns" and is looked up below. If
				// the file has no default GPX namespace, that lookup throws KeyNotFoundException.
				this.namespaces = (from attribute in document.Root.Attributes() where attribute.Value.StartsWith("http://www.topografix.com/GPX") 
													group attribute.Value by attribute.Name.LocalName.ToLower() into namespacegroup
													select new { Key = namespacegroup.Key, Value = XNamespace.Get(namespacegroup.First()) })
													.ToDictionary(a => a.Key, a => a.Value);
				foreach (var space in namespaces)
				{
					if (WaypointSymbol.guess_origin(space.Value.NamespaceName) != Core.eSonarType.Unknown)
					{
						Core.eSonarType brand = WaypointSymbol.guess_origin(space.Value.NamespaceName);
						break;
					}
				}
				default_namespace = namespaces["xmlns"];
				XNamespace bracket_namespace = "http://www.garmin.com/xmlschemas/GpxExtensions/v3";
				
				// Collects every wpt element at any depth in document order; route points named
				// rtept are not matched.
				assets.AddRange(from waypoint in document.Descendants(default_namespace + "wpt") where true select convertPointToWaypoint(waypoint));
				
				foreach (var track in document.Descendants(default_namespace + "trk"))
				{
					time_not_provided = false;
					DateTimeOffset start_time = DateTimeOffset.MinValue;
					// A track without a name element gets an empty name.
					var name = (string)track.Element(default_namespace + "name") ?? string.Empty;
					if (track.Element(default_namespace + "extensions") != null)
					{
						try
						{
							DateTimeOffset.Parse(track.Element(default_namespace + "extensions")?.Element(bracket_namespace + "time")?.Value, null, System.Globalization.DateTimeStyles.AssumeUniversal);
						}
						catch (Exception) { }
					}

					
					// Holds one inner list per segment. Segments with no points are skipped, but a
					// track with no points still yields a Trail with an empty outer list.
					var m_trackPoints = new List<List<TrailPoint>>();
					
					foreach (var segment in track.Descendants(default_namespace + "trkseg"))
					{
						var trackPoints = new List<TrailPoint>();
						try
						{
							trackPoints.AddRange(from trkpt in segment.Elements(default_namespace + "trkpt")
												where true
												select convertPointToPingLocation(trkpt));
							if (trackPoints.Any())
							{
								m_trackPoints.Add(trackPoints);
							}
						}
						catch (Exception ex)
						{
							throw ex;
						}

					}
					// A new Guid is made for every import, so importing the same file twice gives
					// trails with different ids.
					Trail trail = new Trail(name , Guid.NewGuid(),m_trackPoints, null) { Visible = true };
					assets.Add(trail);
				}
				
			}
			return assets;

		}
		/// <summary>
		/// Returns default_time when the point has no time element or its text fails the
		/// DateTimeOffset conversion, because that exception is swallowed.
		/// </summary>
		DateTimeOffset extractTime(XElement waypoint)
		{
			DateTimeOffset result = default_time;
			try
			{
				if (waypoint.Element(default_namespace + "time") != null)
				{
					result = (DateTimeOffset)waypoint.Element(default_namespace + "time");
				}
			}
			catch { }
			return result;
		}
		/// <summary>
		/// Returns seconds since the first timed point: the first timed point sets start and
		/// returns 0, and a start of 10:00:00 with a point at 10:01:30 returns 90. A point without
		/// time returns prev, and an unreadable time returns 0.
		/// </summary>
		int extractTime(XElement waypoint, int prev, ref DateTimeOffset start)
		{

			if (waypoint.Element(default_namespace+"time") != null)
			{
				try
				{
					DateTimeOffset time = (DateTimeOffset)waypoint.Element(default_namespace + "time");
					
					
					if (start == DateTimeOffset.MinValue)
					{
						start = time;
						time_not_provided = true;
						return 0;
					}
					else
					{
						return (int)(time - start).TotalSeconds;
					}

				}
				catch(Exception)
				{
					return 0;
				}
			}
			return prev;
		}
		/// <summary>
		/// Search order: first, for each GPX namespace, a depth or Depth child of extensions, then
		/// one inside WaypointExtension. Next, a "d" child of each extension element, in the
		/// element's own default namespace and then in the GPX ones. Without extensions, a depth
		/// element directly under the point is used. The first match wins, so 2.5 becomes 250.
		/// </summary>
		double extractDepth(XElement waypoint)
		{
			var extensions = waypoint.Element(default_namespace + "extensions");
			try
			{
				if (extensions != null)
				{
					foreach(var namespace_pair in namespaces){
						if (extensions.Element(namespace_pair.Value + "depth") != null) return(((double)extensions.Element(namespace_pair.Value + "depth"))*100d);
						if (extensions.Element(namespace_pair.Value + "Depth") != null) return(((double)extensions.Element(namespace_pair.Value + "Depth"))*100d);
						if (extensions.Element(namespace_pair.Value + "WaypointExtension") != null)
						{
							foreach (var run in extensions.Element(namespace_pair.Value + "WaypointExtension").Descendants())
							{
								if (run.Name == namespace_pair.Value + "Depth") return(((double)run) * 100);
								if (run.Name == namespace_pair.Value + "depth") return(((double)run) * 100d);
							}
						}
					}
					foreach (var extension in extensions.Elements())
					{
						foreach (var namespace_pair in extension.Attributes().Where(a => a.Name.LocalName == "xmlns").GroupBy(a => a.Name.LocalName, a => XNamespace.Get(a.Value)).ToDictionary(g => g.Key, g => g.First()))
						{
							if (extension.Element(namespace_pair.Value+"d")!= null) return ((double)extension.Element(namespace_pair.Value + "d")*100d);
						}
						foreach (var namespace_pair in namespaces)
						{
							if (extension.Element(namespace_pair.Value + "d") != null) return((double)extension.Element(namespace_pair.Value + "d")*100d);
						}
					}
					
				}
				else
				{
					if (waypoint.Element(default_namespace + "depth") != null) return((double)waypoint.Element(default_namespace + "depth")*100d);
				}
			}
			catch (Exception) { }
			// Also reached when nothing matched or a value failed to convert, so a missing depth
			// cannot be told apart from a depth of 0.
			return 0;



		}

		Waypoint convertPointToWaypoint(XElement waypoint)
		{
			// The lat and lon attributes are required. A missing one makes the double cast throw,
			// which is not caught here and ends the whole import.
			return new Waypoint((string)waypoint.Element(default_namespace + "name") ?? string.Empty, Guid.NewGuid(), null)
			{
				Latitude = (double)waypoint.Attribute("lat"),
				Longitude = (double)waypoint.Attribute("lon"),
				Time = extractTime(waypoint),
				DepthCm = extractDepth(waypoint),
			};
		}


		/// <summary>
		/// When a time element exists but cannot be read, extractTime supplies 1 January 2000
		/// rather than the import moment.
		/// </summary>
		TrailPoint convertPointToPingLocation(XElement trkpt)
		{
			// Track point time is taken from the file; a point without one gets the moment of import.
			return new TrailPoint(trkpt.Element(default_namespace + "time") != null ? extractTime(trkpt) : DateTimeOffset.UtcNow, (double)trkpt.Attribute("lat"), (double)trkpt.Attribute("lon"), (float)extractDepth(trkpt), null);

		}

		
	}
}
