/*
 * Reads an XTF sonar log and returns its pings one at a time as an enumerator. GetEnumerator
 * parses the fixed file header and builds one xtf_row per channel, keyed by channel index from 0.
 * It then reads pings in channel order through get_ping, passing channel 0's row to every read,
 * and yields each valid one as xtf_ping_data. After the last channel it starts again at channel 0,
 * and an invalid row also sends it back to channel 0 without yielding anything.
 */
using System.Collections.Generic;
using System.IO;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters
{
    public class native_xtf_log_reader : native_sonar_log_reader
    {
        private string full_path;
        private int currentChannel;
        public static long _timeFirstRecord = -1;
        public static int _dayFirstRecord = -1;

        public native_xtf_log_reader(string full_filename)
        {
            full_path = full_filename;
        }
        
        public ping_data get_ping(Dictionary<int, xtf_row> rows, int chanNum, BinaryReader reader)
        {
            var row = rows[chanNum];
            // The flag is true only for channel 0, and rows[0] is passed to every channel's read.
            row.read_row(reader,chanNum==0,rows[0]);
            if (row.Valid)
            {
                return new xtf_ping_data(row.Channel)
                {
                    latitude = row.Latitude,
                    longitude = row.Longitude,
                    heading = row.Heading,
                    depth_m = row.Depth/100.0d,
                    time_ms = row.TimeOffset,
                    ping_bytes = row.Data,
                    file_index = row.start,
                    ping_length = row.ping_length,
                    header_length = row.header_length,
                    channel = row.Channel,
                    has_valid_sonar = true,
                    speed_knots = row.Speed,
                    has_valid_position = true,
                    lower_limit = row.lower_limit
                };
            }
            // A null result makes GetEnumerator go back to channel 0.
            return null;
        }

        public override System.Collections.Generic.IEnumerator<ping_data> GetEnumerator()
        {
            using (var stream = new BinaryReader(new FileStream(full_path, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                stream.ReadByte(); // file format in XTF Header start
                stream.ReadByte(); // system type
                stream.ReadChars(8); // record date
                stream.ReadBytes(24); // recording program name
                stream.ReadInt16(); // recording program version
                stream.ReadBytes(64); // sonar name
                stream.ReadChars(64); // bathy info
                int OldReadingOffset = stream.ReadInt16(); // passed on to each channel row
                var numChannels = stream.ReadInt16();
                stream.ReadBytes(88); // previous: NotesReserved and File Format at the start but ReadByte should read that.

                var channels = new Dictionary<int, xtf_row>();
                for (var i = 0; i < numChannels; i++)
                {
                    // Each channel entry read in this loop takes 128 bytes: 1+5+2+4+16+4+4+92.
                    var channelType = stream.ReadByte();
                    var sonarType = eSonarType.GENERIC;
                    // A channel type of 1 maps to INT_249 and 2 maps to INT_250, and any other
                    // value stays GENERIC.
                    if (channelType == 1)
                    {
                        sonarType = eSonarType.INT_249;
                    }
                    else if (channelType == 2)
                    {
                        sonarType = eSonarType.INT_250;
                    }
                    stream.ReadBytes(5); // 5 reserved bytes
                    int headerLength = stream.ReadInt16();
                    channels[i] = new xtf_row(sonarType,channelType,headerLength,OldReadingOffset);
                    stream.ReadBytes(4); // ping size is dynamic, 0
                    stream.ReadChars(16); // channel name
                    stream.ReadBytes(4); // reserved
                    stream.ReadSingle(); // CableOut
                    stream.ReadBytes(92); // Other fields
                }
                if (numChannels < 6)
                {
                    // The header always has room for six channel entries, so unused entries are
                    // skipped. For example, 2 channels skip 4*128 = 512 bytes. With six or more
                    // channels nothing is skipped here.
                    stream.ReadBytes((6 - numChannels) * 128);
                }

                int currentChannel = 0;
                while (stream.BaseStream.Position < stream.BaseStream.Length)
                {
                    var ping = get_ping(channels, currentChannel, stream);
                    if (ping != null)
                    {
                        // This is where the code moves to the next channel. After the last channel
                        // it wraps back to 0 for the next ping group.
                        if (++currentChannel >= numChannels)
                        {
                            currentChannel = 0;
                            // If reading stopped before channel 0's start plus its header_length,
                            // the stream skips ahead to that point. For example, start 1024,
                            // header_length 300 and position 1200 skip 124 bytes.
                            if (stream.BaseStream.Position < channels[0].start + channels[0].header_length)
                            {
                                int offset = (int)(channels[0].start + channels[0].header_length - stream.BaseStream.Position);
                                stream.ReadBytes(offset);
                            }
                        }
                        yield return ping;
                    }
                    else
                    {
                        currentChannel = 0;
                    }
                }

                channels = null;
            }
        }
    }
}
