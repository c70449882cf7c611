/*
 * Parses one Humminbird ping record from a BinaryReader into hb_ping_data, reading big-endian
 * integers through swap_bytes. read_ping works out the packet length, either from the log reader's
 * slot index or as the rest of the stream. It then calls read_ping_internal, and if parsing throws
 * it skips to the packet end and returns null.
 */
using System;
using System.IO;
using LorroZo.Core;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.PingRawData;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    internal class hb_ping_reader : ping_reader
    {
        #region private properties

        private native_hb_log_reader log_reader;

        #endregion

        internal hb_ping_reader(native_hb_log_reader log_reader)
        {
            this.log_reader = log_reader;
        }

        /// <summary>
        /// The absolute block position is file_offset plus the stream position. It is looked up in
        /// ping_slots, and without a match the packet runs to the end of the stream; for example,
        /// position 200 in a 1000-byte stream gives length 800 and end 1000.
        /// </summary>
        internal override ping_data read_ping(BinaryReader r, long file_offset = 0)
        {
            var block_index = file_offset + r.BaseStream.Position;
            var packet_length = r.BaseStream.Length - r.BaseStream.Position;
            long length;

            if (log_reader.file_index != null && log_reader.file_index.ping_slots.TryGetValue(block_index, out length))
                packet_length = length;

            var packet_end = r.BaseStream.Position + packet_length;

            ping_data ret;
            try
            {
                ret = read_ping_internal(r, packet_length);
            }
            catch (Exception)
            {
                // Skips whatever part of the packet was not consumed, so the next read starts at
                // the following packet; the result is null.
                r.ReadBytes((int)(packet_end - r.BaseStream.Position));
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Reads the fixed header field by field and checks fixed marker bytes, throwing on any
        /// unexpected value. The ping payload length is the Int32 in flags, and the header length
        /// is the number of bytes consumed before the payload.
        /// </summary>
        internal ping_data read_ping_internal(BinaryReader r, long length)
        {
            byte t;

            var start_pos = r.BaseStream.Position;

            var skip = r.ReadBytes(10);

            var time_ms = r.ReadInt32().swap_bytes();

            var ln = r.ReadByte();
            var lon = HumminbirdUtils.easting_to_longitude(r.ReadInt32().swap_bytes());

            var la = r.ReadByte();

            var lat = HumminbirdUtils.northing_to_latitude(r.ReadInt32().swap_bytes());

            var lla = r.ReadByte();

            var p5H = r.ReadInt16().swap_bytes();
            var p5 = r.ReadInt16().swap_bytes();

            var heading = 0.0;
            var bi = r.ReadByte();
            int bits = r.ReadInt16().swap_bytes();
            var speed_knots = r.ReadInt16().swap_bytes();

            t = r.ReadByte();
            // With marker 0x86 a heading Int32 and one extra byte follow; with 0x87 neither is
            // present and heading stays 0.
            if (t == 0x86)
            {
                heading = r.ReadInt32().swap_bytes();
                var b0 = r.ReadByte();
            }
            else if (t != 0x87)
                throw new Exception(@"Unknown depth code");

            var depth_cm = r.ReadInt32().swap_bytes();

            t = r.ReadByte();

            if (t != 0x50) //0x50
                throw new Exception();

            var unknown5 = r.ReadByte();

            var unknown = r.ReadBytes(3);


            var water_temp_f = r.ReadInt32().swap_bytes();

            var r6 = r.ReadBytes(13);


            t = r.ReadByte();
            if (t != 0xa0)
                throw new Exception();

            var flags = r.ReadInt32().swap_bytes();

            t = r.ReadByte();
            if (t != 0x21)
                throw new Exception();

            var database_offset = r.BaseStream.Position - start_pos;

            // Throws when header plus payload would run past the packet length, so an oversize
            // length never reads into the next packet.
            if (database_offset + flags > length) //ping data doesn't fit in the packet, something is wrong
                throw new Exception();

            var ping_bytes = r.ReadBytes(flags);

            var ret = new hb_ping_data
            {
                speed_of_sound = log_reader.speed_of_sound,
                file_index = start_pos,
                latitude = lat,
                longitude = lon,
                depth_m = depth_cm/10.0,
                time_ms = time_ms,
                ping_bytes = ping_bytes,
                ping_length = flags,
                header_length = (int)database_offset,

                heading = heading,
                has_valid_sonar = true,
                has_valid_position = true,
                speed_knots = speed_knots,
                channel = (eSonarType)log_reader.channel,
                is_initialized = true
            };

            return ret;
        }
    }
}
