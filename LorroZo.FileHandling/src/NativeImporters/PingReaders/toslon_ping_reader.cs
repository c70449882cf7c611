/*
 * Parses one fixed-layout Toslon ping record into LowrancePingData. Positions are converted from
 * NMEA degree-minute form to decimal degrees, heading from tenths of a degree to radians, depth
 * and limits from centimetres to metres, and speed from hundredths of a knot. No offset check is
 * made. An unknown channel throws inside the try, so it yields null like any read failure.
 */
using System;
using System.IO;
using LorroZo.Core;
using LorroZo.Core.Utils;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public class toslon_ping_reader : IPingReader
    {
        public PingData read_ping(BinaryReader reader, long fileOffset = 0)
        {
            try
            {
                reader.ReadBytes(3);
                reader.ReadByte();
                // The frequency byte is stored as is, replacing the -1 default.
                var frequency = reader.ReadByte();
                var channel = reader.ReadByte();
                reader.ReadUInt32();
                var time_ms = reader.ReadUInt32();
                var upper_limit = reader.ReadUInt32();
                var lower_limit = reader.ReadUInt32();
                var ping_length = reader.ReadUInt16();
                var latitude = nmeaToDecimal(reader.ReadDouble());
                var longitude = nmeaToDecimal(reader.ReadDouble());
                reader.ReadUInt32();
                var heading = reader.ReadUInt16();
                var speed_knots = reader.ReadUInt16();
                reader.ReadInt16();
                reader.ReadUInt16();
                reader.ReadInt16();
                var depth_m = reader.ReadUInt32();
                var ping_bytes = reader.ReadBytes(ping_length);
                // Reads one byte after the samples, so the next record starts after it.
                reader.ReadByte();
                return new LowrancePingData(SonarTypeForChannelNumber(channel))
                {
                    frequency = frequency,
                    latitude = latitude,
                    longitude = longitude,
                    heading = MathUtils.to_radians(heading / 10.0),
                    depth_m = depth_m / 100.0,
                    time_ms = (int)time_ms,
                    ping_bytes = ping_bytes,
                    upper_limit = upper_limit / 100.0,
                    lower_limit = lower_limit / 100.0,
                    ping_length = ping_length,
                    channel = SonarTypeForChannelNumber(channel),
                    has_valid_sonar = true,
                    speed_knots = speed_knots / 100.0,
                    has_valid_position = true,
                    is_initialized = true
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The cast binds before the division, so it is integer division. For example, 4807.038
        /// gives 48 whole degrees and 7.038 minutes, so 48 + 7.038/60 ≈ 48.1173. A negative input
        /// keeps its sign, and 0 gives 0.
        /// </summary>
        private static double nmeaToDecimal(double nmeaPosition)
        {
            var sign = (int) Math.Sign(nmeaPosition);
            nmeaPosition = Math.Abs(nmeaPosition);
            var wholeDegrees = (int) nmeaPosition/100;
            var fraction = nmeaPosition - wholeDegrees*100;
            var frac_result = fraction/60.0;
            return (wholeDegrees + frac_result)*sign;
        }

        private eSonarType SonarTypeForChannelNumber(byte channel)
        {
            switch (channel)
            {
                case 0/*toslon_channel_2kmain*/: return eSonarType.toslon_2k_main;
                case 1/*toslon_channel_2kdown*/: return eSonarType.toslon_2k_down;
                case 2/*toslon_channel_360*/: return eSonarType.toslon_360;
                case 3/*toslon_channel_360down*/: return eSonarType.toslon_360_down;
                // Channel 4 maps to the same type as channel 0.
                case 4/*toslon_channel_hs*/: return eSonarType.toslon_2k_main;
            }
            // read_ping catches this and returns null.
            throw new Exception($"Unknown Toslon channel: {channel}");
        }
    }
}
