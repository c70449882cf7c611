/*
 * Reads one ping record of this format from a binary stream, bounded to one chunk. read_ping takes
 * the chunk length from the log reader's index when it has an entry for the ping's absolute
 * offset, and otherwise from the rest of the stream. read_ping_internal then walks the big-endian
 * header, scans ahead for marker bytes where the layout varies, and returns an HbPingData. The log
 * reader also supplies the speed of sound for every ping.
 */
using System;
using System.IO;
using LorroZo.Core;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.LogFileReaders;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    public class HbPingReader : IPingReader
    {
        native_hb_log_reader _log_reader = null;

        internal HbPingReader(native_hb_log_reader log_reader)
        {
            _log_reader = log_reader;
        }

        public PingData read_ping(BinaryReader reader, long file_offset = 0)
        {
            // Index keys are absolute file offsets, so the stream position is added to
            // file_offset.
            var file_ping_offset = file_offset + reader.BaseStream.Position;
            var chunk_length = reader.BaseStream.Length - reader.BaseStream.Position;
            long chunk_length_from_index = 0;
            if (_log_reader.file_index != null
             && _log_reader.file_index.ping_slots.TryGetValue(file_ping_offset, 
                                                              out chunk_length_from_index))
                chunk_length = chunk_length_from_index;
            // Absolute stream position where this chunk ends.
            var io_adjustment = reader.BaseStream.Position + chunk_length;
            try
            {
                return read_ping_internal(reader, chunk_length);
            }
            catch (Exception) 
            {
                // After any parse error the rest of the chunk is skipped, so the next read starts
                // at the following chunk and not mid-record.
                reader.ReadBytes((int)(io_adjustment - reader.BaseStream.Position));
                return null;
            }
        }

        public PingData read_ping_internal(BinaryReader reader, long chunk_size)
        {
            var chunk_start = reader.BaseStream.Position;
            
            // Multi-byte values are big-endian and are reversed with swap_bytes. The single bytes
            // between fields are marker bytes; they are read, but only those tested below are
            // checked.
            reader.ReadBytes(4);
            var spc_10 = reader.ReadByte(); // 10 Speed
            reader.ReadBytes(4);
            var spc_21 = reader.ReadByte(); // 21 Timestamp UTC
            var ticks = reader.ReadInt32().swap_bytes(); // looks like a time offset
            var spc_30 = reader.ReadByte(); // 30 Lon
            var lon = HumminbirdUtils.easting_to_longitude(reader.ReadInt32().swap_bytes());
            var spc_31 = reader.ReadByte(); // 31 Lat
            var lat = HumminbirdUtils.northing_to_latitude(reader.ReadInt32().swap_bytes());
            
            var spc_c2 = reader.ReadByte(); // c2
            var int16_1 = reader.ReadInt16().swap_bytes();
            // Heading is stored in tenths of a degree, so 900 gives 90 degrees, then pi/2 radians.
            var heading = MathUtils.to_radians((double) reader.ReadInt16().swap_bytes() / 10.0);
            var spc_91 = reader.ReadByte(); // 91
            var int16_2 = reader.ReadInt16().swap_bytes();
            var karma = reader.ReadInt16().swap_bytes();
            var spc_92 = reader.ReadByte(); // 92 = frequency spc
            // When this byte is 0x86, four more bytes and another marker byte come before the
            // depth.
            if (spc_92 == 0x86) // 92 = frequency spc
            {
                reader.ReadBytes(4); // changed with freq
                spc_92 = reader.ReadByte(); // 92 = frequency spc
            }

            // Depth is in tenths of a metre, so 123 becomes depth_m 12.3.
            var depth = reader.ReadInt32().swap_bytes();
            var spc = reader.ReadByte();
            // Until 0x50 turns up, the loop skips up to four bytes and tests the byte after them.
            // If it reaches the chunk end it returns null, with the stream already at that end.
            if (spc != 0x50)
            {
                do
                {
                    reader.ReadBytes((int)Math.Min(4, chunk_size - (reader.BaseStream.Position - chunk_start)));
                    if (reader.BaseStream.Position - chunk_start >= chunk_size)
                        return null;
                    spc = reader.ReadByte();
                } while (spc != 0x50);
            }

            var channel_byte = reader.ReadByte();
            var channel = eSonarType.DownLeftScan;
            // Any channel byte other than 0 to 4 throws, and read_ping turns that into a skipped
            // chunk and a null result.
            switch (channel_byte)
            {
                case 0x00:
                    channel = eSonarType.DownScan;
                    break;
                case 0x01:
                    channel = eSonarType.DownLeftScan;
                    break;
                case 0x02:
                    channel = eSonarType.DownRightScan;
                    break;
                case 0x03:
                    channel = eSonarType.LeftScan;
                    break;
                case 0x04:
                    channel = eSonarType.RightScan;
                    break;
                default:
                    throw new Exception($"Unknown channel: {channel_byte}");
            }

            byte spc_proceeding_frequency = reader.ReadByte();
            reader.ReadBytes(1);
            var spc_proceeding_23 = reader.ReadByte();
            var frequency = reader.ReadInt32().swap_bytes();
            var spc_ping_related_proceeding = reader.ReadByte();
            reader.ReadBytes(1);
            var spc_proceeding_0e = reader.ReadByte();
            reader.ReadBytes(1);
            var spc_proceeding_80 = reader.ReadByte();
            reader.ReadBytes(4);
            var spc_proceeding_80_2 = reader.ReadByte();
            reader.ReadBytes(1);
            var spc_proceeding_3b = reader.ReadByte();
            reader.ReadBytes(1);
            spc_proceeding_0e = reader.ReadByte();
            
            // The same forward scan as above, this time looking for 0xa0, which comes before the
            // sample count.
            if (spc_proceeding_0e != 0xa0) // 0a a0 pings?
            {
                do
                {
                    reader.ReadBytes((int)Math.Min(4, chunk_size - (reader.BaseStream.Position - chunk_start)));
                    if (reader.BaseStream.Position - chunk_start >= chunk_size)
                        return null;
                    spc_proceeding_0e = reader.ReadByte();
                } while (spc_proceeding_0e != 0xa0);

            }
            
            var nbytes = reader.ReadInt32().swap_bytes();
            var spc_ping_length_proceeding = reader.ReadByte();
            
            var header_length = reader.BaseStream.Position - chunk_start;
            // The header plus nbytes samples must fit in the chunk; otherwise the exception makes
            // read_ping skip the chunk.
            if (header_length + nbytes > chunk_size)
                throw new Exception("ping length exceeds allocated bytes");
            var ping_bytes = reader.ReadBytes(nbytes);
            // is_initialized comes last so speed_of_sound and ping_length are already set when it
            // computes the depth scale. A ping with nbytes 0 is still returned but marked as
            // having no valid sonar; speed_knots takes the value read into karma.
            return new HbPingData
            {
                frequency = frequency,
                speed_of_sound = _log_reader.speed_of_sound,
                file_index = chunk_start,
                latitude = lat,
                longitude = lon,
                depth_m = depth / 10.0,
                time_ms = ticks,
                ping_bytes = ping_bytes,
                ping_length = nbytes,
                header_length = (int)header_length,
                heading = heading,
                has_valid_sonar = (nbytes > 0),
                has_valid_position = true,
                speed_knots = karma,
                channel = channel,
                is_initialized = true
            };
        }

    }
}
