/*
 * Writes small binary and text files into new temp directories, with each field laid out in the
 * order its importer reads it. The USR writers build waypoint, route and trail files for the
 * Lowrance importers. SonarLog writes one shared track of N pings in any of eight sonar formats.
 * Every format uses the same Lat, Lon, TimeMs, HeadingDeg, DepthFt and Ping values, so tests can
 * predict interpolated results. ImportToIdx then runs a written log through the native importer
 * and the index importer to produce the .idx the tests open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LorroZo.FileHandling.NativeImporters;
using LorroZo.FileHandling.NativeImporters.Utils;
using LorroZo.FileHandling.SonarDB;
using LorroZo.Models.Sonar;

namespace LorroZo.Tests
{
    /// <summary>Small files written by the tests, each in the layout its reader consumes.</summary>
    internal static class TestFiles
    {
        public static string NewDir()
        {
            // A GUID name gives each call its own empty directory, so files never collide between
            // tests or runs.
            var dir = Path.Combine(Path.GetTempPath(), "lorrozo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Write(string name, string text)
        {
            // Every text file gets a directory of its own.
            var path = Path.Combine(NewDir(), name);
            File.WriteAllText(path, text);
            return path;
        }

        public static string WriteBinary(string path, Action<BinaryWriter> body)
        {
            // FileMode.Create overwrites any existing file, and the using block closes the stream
            // before the path is returned, so importers can open it at once.
            using (var w = new BinaryWriter(new FileStream(path, FileMode.Create)))
                body(w);
            return path;
        }

        /// <summary>
        /// Writes n zero bytes for fields that are left at zero.
        /// </summary>
        static void Pad(this BinaryWriter w, int n) => w.Write(new byte[n]);

        // ---------------- Lowrance USR ----------------

        static void Str(BinaryWriter w, string s, Encoding e)
        {
            // Writes a 4-byte length and then the encoded bytes; the length counts bytes, so "A"
            // in Encoding.Unicode gets length 2.
            var b = e.GetBytes(s);
            w.Write(b.Length);
            w.Write(b);
        }

        /// <summary>
        /// Every Lowrance writer stores positions as these integer mercator values.
        /// </summary>
        static int MLat(double lat) => LowranceUtils.latitude_degree_to_lowrance_mercator_meter(lat);
        static int MLon(double lon) => LowranceUtils.longitude_degree_to_lowrance_mercator_meter(lon);

        /// <summary>USR v3 waypoint record (LowranceUsr3Importer.ReadWaypoint order); v2 has the
        /// integer depth only.</summary>
        static void Usr3Waypoint(BinaryWriter w, string name, double lat, double lon, int symbolId, short colour, float depthFt, short version)
        {
            // Version 2 stores the depth here truncated to an int; version 3 writes 0 here and the
            // float depth at the end of the record.
            w.Write(MLat(lat)); w.Write(MLon(lon)); w.Write(version < 3 ? (int)depthFt : 0);
            Str(w, name, Encoding.UTF8); Str(w, "c-" + name, Encoding.UTF8);
            w.Write(3600); w.Write(symbolId); w.Write(colour);
            if (version >= 3) w.Write(depthFt);
        }

        /// <summary>USR v3: waypoints A and B, a route A -> R (R only in the route), one icon and a
        /// trail of 3 visible points, a hidden point, then 2 more (two segments).</summary>
        public static string Usr3(string path, short version = 3)
        {
            return WriteBinary(path, w =>
            {
                w.Write(version); w.Write((short)0);
                // The two waypoint records that follow are A and B.
                w.Write((short)2);
                w.Write((short)0); Usr3Waypoint(w, "A", 50.0, 10.0, 10008, 2, 10f, version);
                w.Write((short)1); Usr3Waypoint(w, "B", 50.1, 10.1, 10000, 3, 0f, version);
                // One route: its name, a count of 2 and a byte, then its two waypoints written in
                // full, so R exists only inside the route.
                w.Write((short)1);
                Str(w, "Route1", Encoding.UTF8); w.Write((short)2); w.Write((byte)1);
                Usr3Waypoint(w, "A", 50.0, 10.0, 10008, 2, 10f, version);
                Usr3Waypoint(w, "R", 50.2, 10.2, 10000, 0, 0f, version);
                // One icon record: a count, a position and an int.
                w.Write((short)1); w.Write(MLat(50.3)); w.Write(MLon(10.3)); w.Write(10000);
                w.Write((short)1);
                // One trail named Trail1, followed by its 6 points.
                Str(w, "Trail1", Encoding.UTF8); w.Write((byte)1); w.Write((short)6); w.Write((short)0);
                w.Write((short)6);
                for (int i = 0; i < 6; i++)
                {
                    // The points step 0.001° north; the fourth one (i = 3) gets flag 0, the hidden
                    // point that splits the trail into 3 + 2.
                    w.Write(MLat(50 + i * 0.001)); w.Write(MLon(10)); w.Write((byte)(i == 3 ? 0 : 1));
                }
            });
        }

        static void LowranceTime(BinaryWriter w, DateTimeOffset t)
        {
            // Julian day, then milliseconds within that day, then a byte 1.
            w.Write(LowranceUtils.JulianDayFromDateTimeOffset(t));
            w.Write(LowranceUtils.JulianMillisecondsFromDateTimeOffset(t));
            w.Write((byte)1);
        }

        /// <summary>
        /// Fixed GUIDs let the route refer to A and B and let tests look them up.
        /// </summary>
        public static readonly Guid UsrGuidA = Guid.Parse("11111111-2222-3333-4444-555555555555");
        public static readonly Guid UsrGuidB = Guid.Parse("66666666-2222-3333-4444-555555555555");

        /// <summary>USR v5 (udb 10: GUIDs) per LowranceUsr4Importer: waypoints A (symbol 7, colour 3,
        /// 10 ft) and B, a route A -> B by GUID and a trail of 4 points whose flags make 2 segments.</summary>
        public static string Usr5(string path)
        {
            var t = new DateTimeOffset(2020, 5, 1, 10, 0, 0, TimeSpan.Zero);
            return WriteBinary(path, w =>
            {
                w.Write((short)5); w.Write((short)0); w.Write(10);
                Str(w, "Title", Encoding.UTF8); Str(w, "", Encoding.UTF8); LowranceTime(w, t);
                w.Write(1234u); Str(w, "", Encoding.UTF8);
                w.Write(2);
                // The tuple drives both waypoint records; this layout writes longitude before
                // latitude, unlike the v3 records above.
                foreach (var (g, name, lat, sym, col) in new[] { (UsrGuidA, "A", 50.0, 7, 3), (UsrGuidB, "B", 50.1, 1, 0) })
                {
                    w.Write(g.ToByteArray()); w.Write(1234u); w.Write(1L); w.Write((short)2);
                    Str(w, name, Encoding.Unicode); w.Write(0u);
                    w.Write(MLon(10.0)); w.Write(MLat(lat)); w.Write(0);
                    w.Write((short)sym); w.Write((short)col);
                    Str(w, "note", Encoding.Unicode); w.Write(0f); LowranceTime(w, t);
                    w.Write(10f); w.Write(0); w.Write(0); w.Write(0);
                }
                w.Write(1);
                // The route gets a fresh random GUID; only its members need fixed ones.
                w.Write(Guid.NewGuid().ToByteArray()); w.Write(1234u); w.Write(2L); w.Write((short)2);
                Str(w, "Route1", Encoding.Unicode); w.Write(0u); w.Write(2);
                // The route's members are referenced by GUID, A then B.
                w.Write(UsrGuidA.ToByteArray()); w.Write(UsrGuidB.ToByteArray());
                w.Write((byte)1); LowranceTime(w, t);
                w.Write(1);
                w.Write(1234u); w.Write(3L); w.Write((short)6); Str(w, "Trail1", Encoding.Unicode);
                w.Write(0); w.Write(5); Str(w, "", Encoding.Unicode); LowranceTime(w, t);
                w.Write((byte)1); w.Write((byte)0);
                // Four trail points follow.
                w.Write(4);
                var flags = new byte[] { 3, 5, 3, 1 }; // start, end, start, valid
                for (int i = 0; i < 4; i++)
                {
                    w.Write((byte)0); w.Write((byte)0); w.Write(flags[i]);
                    // The time value rises by 10 per point.
                    w.Write(1588327200 + i * 10);
                    // Longitude, then latitude, as doubles in radians: 10° and 50° + i × 0.001°.
                    w.Write(10.0 * Math.PI / 180); w.Write((50.0 + i * 0.001) * Math.PI / 180);
                    w.Write(1); w.Write((byte)1); w.Write(10f);
                }
            });
        }

        // ---------------- sonar logs ----------------

        /// <summary>The track every sonar test file carries: north-east (course about 33 degrees), about 26 m per 5 s.</summary>
        public const int N = 14, PingLen = 46;   // not a power of two
        /// <summary>
        /// Pings are 5 s apart, so ping 13 is at 65000 ms.
        /// </summary>
        public static int TimeMs(int i) => i * 5000;
        /// <summary>
        /// Latitude and longitude both grow 0.0002° per ping; at 50° north a degree of longitude is
        /// about cos 50° of a degree of latitude, which gives the 33° course.
        /// </summary>
        public static double Lat(int i) => 50.0 + i * 0.0002;
        public static double Lon(int i) => 10.0 + i * 0.0002;
        /// <summary>
        /// HeadingDeg(5) = 359.25 and HeadingDeg(6) = 360.25 % 360 = 0.25.
        /// </summary>
        public static double HeadingDeg(int i) => (354.25 + i) % 360;   // across north between pings 5 and 6
        /// <summary>
        /// 10 ft is 304.8 cm in the tests; writers that store metres multiply by 0.3048 to get
        /// 3.048.
        /// </summary>
        public const float DepthFt = 10f;
        public static double Rad(double deg) => deg * Math.PI / 180;
        /// <summary>
        /// Byte j of ping i is i × 7 + j × 5 + 1, wrapping at 256; ping 1 starts 8, 13, 18, so
        /// neighbouring pings and their reversed halves can be told apart.
        /// </summary>
        public static byte[] Ping(int i) => Enumerable.Range(0, PingLen).Select(j => (byte)(i * 7 + j * 5 + 1)).ToArray();

        /// <summary>
        /// Big-endian int and short for the Humminbird fields, since BinaryWriter itself writes
        /// little-endian.
        /// </summary>
        static void BE(BinaryWriter w, int v) => w.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        static void BE(BinaryWriter w, short v) => w.Write(new[] { (byte)(v >> 8), (byte)v });
        /// <summary>
        /// Converts degrees to NMEA ddmm.mmmm: Lat(6) = 50.0012 becomes 5000 + 0.0012 × 60 =
        /// 5000.072.
        /// </summary>
        static double Nmea(double deg) => Math.Floor(deg) * 100 + (deg - Math.Floor(deg)) * 60;

        public static readonly DateTimeOffset Sl3Start = new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.Zero);

        /// <summary>Writes the sonar log of the given kind into dir and returns the file to import.</summary>
        public static string SonarLog(string kind, string dir, params short[] channels)
        {
            // When no channels are given, a single channel numbered 0 is written.
            if (channels.Length == 0) channels = new short[] { 0 };
            switch (kind)
            {
                case "sl2":
                    return WriteBinary(Path.Combine(dir, "log.sl2"), w =>
                    {
                        w.Pad(8);
                        // Records go ping by ping: with channels 0 and 2, ping 0 of each, then
                        // ping 1 of each, and so on.
                        for (int i = 0; i < N; i++)
                            foreach (var ch in channels)
                            {
                                w.Write(0); w.Write(0); w.Pad(20); w.Write((short)144); w.Write((short)0);
                                w.Write(ch); w.Write((short)PingLen); w.Write(0); w.Write(0f); w.Write(32.8f);
                                w.Pad(16); w.Write(DepthFt); w.Pad(32); w.Write(8.6f); w.Write(0f);
                                w.Write(MLon(Lon(i))); w.Write(MLat(Lat(i))); w.Write(8.6f); w.Write(0f); w.Write(0f);
                                // The heading is offset by 40° per channel number, and the ping's
                                // time and bytes end the record.
                                w.Write((float)Rad(HeadingDeg(i) + ch * 40)); w.Pad(8); w.Write(TimeMs(i)); w.Write(Ping(i));
                            }
                    });
                case "sl3":
                    return WriteBinary(Path.Combine(dir, "log.sl3"), w =>
                    {
                        w.Pad(8);
                        for (int i = 0; i < N; i++)
                        {
                            // sl3 writes only the first requested channel.
                            w.Write(0); w.Write(0); w.Write((short)164); w.Write((short)0); w.Write(channels[0]);
                            w.Write((short)0); w.Write(0); w.Write(0f); w.Write(32.8f); w.Pad(12);
                            // Every record repeats Sl3Start as whole Unix seconds, which
                            // Sl3IndexKeepsStartTimeFromFileHeader reads back.
                            w.Write((int)Sl3Start.ToUnixTimeSeconds()); w.Write((short)PingLen); w.Write((short)0);
                            w.Write(DepthFt); w.Pad(40); w.Write(MLon(Lon(i))); w.Write(MLat(Lat(i))); w.Write(0f);
                            w.Write((float)Rad(HeadingDeg(i))); w.Pad(16); w.Write(TimeMs(i)); w.Pad(36); w.Write(Ping(i));
                        }
                    });
                case "slg":   // version 1 rows (slg_row): mask, limits, position, time, ping
                    return WriteBinary(Path.Combine(dir, "log.slg"), w =>
                    {
                        // The fixed fields of a row add up to 44 bytes (2 + 4 × 9 + 4 + 2), and
                        // the ping follows them.
                        const short rowLength = 44 + PingLen;
                        // The first short is the version, 1.
                        w.Write((short)1); w.Write((short)0); w.Write(rowLength); w.Write((short)0); w.Write((short)0);
                        for (int i = 0; i <= N; i++)   // an extra last row, 65 s on, is dropped
                        {
                            w.Write((ushort)0x6D04); w.Write(32.8f); w.Write(DepthFt);
                            w.Write(MLat(Lat(i))); w.Write(MLon(Lon(i))); w.Write(0f); w.Write(0f);
                            w.Write(TimeMs(i) + (i == N ? 60000 : 0)); w.Write(8.6f); w.Write(0f); w.Write(0f);
                            w.Write((short)PingLen); w.Write(Ping(i));
                        }
                    });
                case "slg2":  // version 2 records (Slg2PingReader)
                    return WriteBinary(Path.Combine(dir, "log2.slg"), w =>
                    {
                        // Version 2 marks this layout, even though the file keeps the .slg
                        // extension.
                        w.Write((short)2); w.Pad(6);
                        for (int i = 0; i < N; i++)
                        {
                            // Only channels[0] is written, as a single byte.
                            w.Write(0); w.Pad(24); w.Write((short)144); w.Write((short)0); w.Write((byte)channels[0]);
                            w.Write((byte)0); w.Write((short)PingLen); w.Write(0u); w.Pad(4); w.Write(32.8f); w.Pad(16);
                            w.Write(DepthFt); w.Pad(32); w.Write(8.6f); w.Write((float)Rad(HeadingDeg(i)));
                            w.Write(MLon(Lon(i))); w.Write(MLat(Lat(i))); w.Pad(24); w.Write((uint)TimeMs(i)); w.Write(Ping(i));
                        }
                    });
                case "dat":   // Humminbird: R00001.DAT plus R00001/B002.SON, big-endian fields
                    var son = Path.Combine(dir, "R00001");
                    Directory.CreateDirectory(son);
                    // The pings go into B002.SON inside the R00001 folder; the DAT beside it is
                    // written last as 64 zero bytes and returned as the file to import.
                    WriteBinary(Path.Combine(son, "B002.SON"), w =>
                    {
                        for (int i = 0; i < N; i++)
                        {
                            w.Pad(4); w.Write((byte)0x80); w.Pad(4); w.Write((byte)0x81); BE(w, TimeMs(i));
                            // Positions are stored as Humminbird easting and northing, big-endian.
                            w.Write((byte)0x82); BE(w, HumminbirdUtils.longitude_to_easting(Lon(i)));
                            w.Write((byte)0x83); BE(w, HumminbirdUtils.latitude_to_northing(Lat(i)));
                            // The heading is stored as a short in tenths of a degree, so 359.25°
                            // is truncated to 3592.
                            w.Write((byte)0xc2); BE(w, (short)0); BE(w, (short)(HeadingDeg(i) * 10));
                            w.Write((byte)0x91); BE(w, (short)0); BE(w, (short)9); w.Write((byte)0x92); BE(w, 30);
                            w.Write((byte)0x50); w.Write((byte)0); w.Pad(3); BE(w, 200);
                            // The ping length comes just before the samples.
                            w.Pad(5); w.Pad(4); w.Pad(4); w.Write((byte)0xa0); BE(w, PingLen); w.Write((byte)0);
                            w.Write(Ping(i));
                        }
                    });
                    return WriteBinary(Path.Combine(dir, "R00001.DAT"), w => w.Pad(64));
                case "xtf":   // port channel 1 byte per sample, starboard 2
                    return WriteBinary(Path.Combine(dir, "log.xtf"), w =>
                    {
                        w.Write((byte)0x7B); w.Write((byte)1); w.Pad(8 + 24); w.Write((short)0); w.Pad(64 + 64);
                        w.Write((short)3); w.Write((ushort)2); w.Write((ushort)0); w.Pad(86);
                        // Two channel info blocks, types 1 and 2; the type also fills a short
                        // field in each block.
                        foreach (byte type in new byte[] { 1, 2 })
                        {
                            w.Write(type); w.Write((byte)0); w.Write((short)0); w.Write((short)0); w.Write((short)type);
                            w.Pad(4 + 16 + 4); w.Write(455f); w.Pad(38); w.Write((byte)0); w.Pad(53);
                        }
                        w.Pad(4 * 128);
                        for (int i = 0; i < N; i++)
                        {
                            // The ping time is written as separate year-to-second fields; TimeMs
                            // steps are whole seconds, so nothing is lost.
                            var t = new DateTime(2020, 1, 1, 0, 0, 0).AddMilliseconds(TimeMs(i));
                            w.Write((ushort)0xFACE); w.Write((byte)0); w.Write((byte)0); w.Write((short)2); w.Pad(4);
                            // The record size is a 256-byte ping header plus two 64-byte channel
                            // headers, then 46 one-byte and 46 two-byte samples (3 × 46 = 138),
                            // 522 in all.
                            w.Write(256 + 2 * 64 + 3 * PingLen);
                            w.Write((ushort)t.Year); w.Write((byte)t.Month); w.Write((byte)t.Day); w.Write((byte)t.Hour);
                            w.Write((byte)t.Minute); w.Write((byte)t.Second); w.Write((byte)0); w.Write((ushort)0);
                            w.Pad(4); w.Write(i); w.Write(1500f); w.Pad(28); w.Write(12f); w.Pad(84); w.Write(8.6f); w.Pad(4);
                            // Position is written as degree doubles, and the depth is converted to
                            // metres, 3.048.
                            w.Write(Lat(i)); w.Write(Lon(i)); w.Pad(20); w.Write((float)(DepthFt * 0.3048)); w.Pad(12);
                            w.Write((float)HeadingDeg(i)); w.Pad(40);
                            for (ushort c = 0; c < 2; c++)
                            {
                                w.Write(c); w.Write((ushort)0); w.Write(30f); w.Write(30f); w.Pad(12 + 4 + 14);
                                w.Write(PingLen); w.Pad(18);
                                // Channel 0 writes each sample as a byte and channel 1 as a
                                // ushort, with the same values.
                                foreach (var b in Ping(i)) if (c == 0) w.Write(b); else w.Write((ushort)b);
                            }
                        }
                    });
                case "log":   // EchoLogger "ED24" records, samples as int16, position in radians
                    return WriteBinary(Path.Combine(dir, "echo.log"), w =>
                    {
                        for (int i = 0; i < N; i++)
                        {
                            w.Write(Encoding.ASCII.GetBytes("ED24")); w.Write(0); w.Write(0);
                            // Time is whole seconds from a fixed base, 5 more per ping.
                            w.Write(0); w.Write(1600000000 + TimeMs(i) / 1000); w.Pad(12);
                            // The depth is written in metres, 3.048.
                            w.Write(PingLen); w.Write(10f); w.Write(200); w.Write(0); w.Write((float)(DepthFt * 0.3048));
                            w.Pad(12); w.Write((float)Rad(Lat(i))); w.Write((float)Rad(Lon(i))); w.Write(0); w.Pad(8);
                            // The samples are int16 values equal to the Ping(i) bytes.
                            foreach (var b in Ping(i)) w.Write((short)b);
                        }
                    });
                case "tsl2":  // Toslon: 64-byte header, NMEA positions, depth in cm
                    return WriteBinary(Path.Combine(dir, "log.tsl2"), w =>
                    {
                        w.Pad(64);
                        for (int i = 0; i < N; i++)
                        {
                            w.Pad(4); w.Write((byte)200); w.Write((byte)0); w.Write(0u); w.Write((uint)TimeMs(i));
                            // Positions go through Nmea into ddmm.mmmm form.
                            w.Write(0u); w.Write(1000u); w.Write((ushort)PingLen); w.Write(Nmea(Lat(i))); w.Write(Nmea(Lon(i)));
                            // The heading is written in tenths of a degree.
                            w.Write(0u); w.Write((ushort)(HeadingDeg(i) * 10)); w.Write((ushort)860);
                            // 305 is the depth in cm that the replay test expects for tsl2; a zero
                            // byte follows the ping.
                            w.Pad(6); w.Write(305u); w.Write(Ping(i)); w.Write((byte)0);
                        }
                    });
            }
            // An unknown kind throws rather than returning a path.
            throw new ArgumentException(kind);
        }

        /// <summary>Builds the .idx for a log the way ImportAssetsViewModel.ImportSonarLogFile does.</summary>
        public static string ImportToIdx(string fullFilename)
        {
            // Uses default options and the same flags as the tests' direct imports.
            var channels = NativeSonarLogImporter.ImportSonarLogFile(fullFilename, new sonar_log_import_options(), true, false);
            // trackstart is the largest last TimeOffsetMs among channels that have track points;
            // the appended 0 keeps Max from throwing when none do and sets the floor at 0, so for
            // the shared track it is 65000.
            var trackstart = channels.Where(c => c.Value.TrackPointImporter?.TrackPoints?.Any() == true)
                .Select(c => c.Value.TrackPointImporter.TrackPoints[c.Value.TrackPointImporter.TrackPoints.Count - 1].TimeOffsetMs)
                .Concat(new[] { 0 }).Max();
            // One TrackChannelInfo per imported channel, carrying its file, channel id and
            // frequency, plus the start time that NativeSonarLogImporter derives from the log and
            // trackstart.
            return SonarLogIndexImporter.ImportSonarLogToSonarDb(fullFilename,
                channels.Values.Select(c => new TrackChannelInfo { Filename = c.Filename, SonarChannelIdentifier = c.SonarChannel, Frequency = c.Frequency }),
                new sonar_log_import_options(), NativeSonarLogImporter.StartTimeForSonarLog(fullFilename, trackstart));
        }
    }
}
