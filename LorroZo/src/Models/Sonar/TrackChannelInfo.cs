/*
 * A plain set of properties describing one stored channel: id, display channel, sonar type, file
 * name and size, frequency, ping count, and first and last ping times.
 */
namespace LorroZo.Models.Sonar
{
	using LorroZo.Core;
	using LorroZo.Core.Geo.Geometry;

	public class TrackChannelInfo
	{
		public long Id { get; set; }
		public eSonarChannel DisplayChannel { get; set; }
		public eSonarType SonarChannelIdentifier { get; set; }
		public string Filename { get; set; }
		public long FileSize { get; set; }
		public int Frequency { get; set; }
		public int PingCount { get; set; }
		public int FirstPingMs { get; set; }
		public int LastPingMs { get; set; }
	}
}
