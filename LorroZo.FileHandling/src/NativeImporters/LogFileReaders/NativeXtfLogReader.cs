/*
 * Parses an XTF sonar file into a lazy stream of PingData. The file header is read first, with one
 * 128-byte record per sonar channel padded out to six records. After that the file is a run of
 * packets, each starting with a packet header. A ping packet (header type 0) holds a ping header
 * and then one channel header per channel, and only the first two channels become pings, timed
 * from the first ping in the file. SkipPacket is called after every packet, whether a ping or not,
 * to move the reader on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters.LogFileReaders
{
    internal class XtfFileHeader
    {
        internal List<XtfChannelInfo> Channels;
        internal byte Format { get; }
        internal string RecordedBy { get; }
        internal short SonarModel { get; }
        internal string RecordingName { get; }
        internal short PositionFormat { get; }
        internal ushort NumSonarChannels { get; }
        internal ushort NumBathymetryChannels { get; }


        /// <summary>
        /// The reads must stay in this order. The fixed fields take 256 bytes, and with six or
        /// fewer channels the padding leaves the stream at byte 1024.
        /// </summary>
        internal XtfFileHeader(BinaryReader reader)
        {
            Format = reader.ReadByte();
            //Dummy1
            reader.ReadByte();
            RecordedBy = new string(reader.ReadChars(8));
            //rest of byte 12, and byte 13-24 back to back
            reader.ReadBytes(24);
            SonarModel = reader.ReadInt16();
            //rest of byte 26, and 27-64 back to back
            reader.ReadBytes(64);
            RecordingName = new string(reader.ReadChars(64));
            PositionFormat = reader.ReadInt16();
            NumSonarChannels = reader.ReadUInt16();
            NumBathymetryChannels = reader.ReadUInt16();
            //87-172 = 86 bytes
            reader.ReadBytes(86);

            Channels = new List<XtfChannelInfo>();

            // Only sonar channels get records here. NumBathymetryChannels is read, but its
            // channels are not parsed.
            for (var i = 0; i < NumSonarChannels; i++)
                Channels.Add(new XtfChannelInfo(reader));

            if (NumSonarChannels < 6)
                reader.ReadBytes(
                    (6 - NumSonarChannels) * 128); //else we end up 768 bytes in and will lose out on ping time
        }
    }

    internal class XtfChannelInfo
    {
        internal byte ChannelType { get; }
        internal eSonarType SonarType { get; }
        internal byte SubChannelNumber { get; }
        internal short CorrectionFlags { get; }
        internal short BytesPerSample { get; }
        internal string ChannelName { get; }
        internal float Frequency { get; }
        internal byte SampleFormat { get; }

        /// <summary>
        /// Reads one 128-byte channel record. ChannelType 1 becomes DownScanPort, 2 becomes
        /// DownScanStarboard, and any other value becomes Composite. The skips must keep the total
        /// at 128, or every later record and the first packet would be misread.
        /// </summary>
        internal XtfChannelInfo(BinaryReader reader)
        {
            ChannelType = reader.ReadByte();

            switch (ChannelType)
            {
                case 1: //port
                    SonarType = eSonarType.DownScanPort;
                    break;
                case 2: //starboard
                    SonarType = eSonarType.DownScanStarboard;
                    break;
                default:
                    SonarType = eSonarType.Composite;
                    break;
            }

            SubChannelNumber = reader.ReadByte();
            CorrectionFlags = reader.ReadInt16();
            //dummy
            reader.ReadInt16();
            BytesPerSample = reader.ReadInt16();
            //byte 8-11
            reader.ReadBytes(4);
            ChannelName = new string(reader.ReadChars(16));
            //byte28-31
            reader.ReadBytes(4);
            Frequency = reader.ReadSingle();
            //byte 36-75
            reader.ReadBytes(38);
            SampleFormat = reader.ReadByte();
            //bytes 77-128
            reader.ReadBytes(53);
        }
    }

    public class NativeXtfLogReader : native_sonar_log_reader
    {
        private readonly string _fullFilename;

        public NativeXtfLogReader(string fullFilename)
        {
            _fullFilename = fullFilename;
        }

        /// <summary>
        /// Rescales a ping into 0 to 255 and returns numSamples bytes. If the raw data holds fewer
        /// samples, the tail stays 0. Any bytesPerSample other than 2 takes the one-byte path. The
        /// port channel is returned reversed.
        /// </summary>
        private byte[] NormaliseMultiByteData(byte[] rawData, int bytesPerSample, int numSamples, eSonarType channel)
        {
            if (bytesPerSample == 2)
            {
                // BlockCopy copies raw bytes, so each pair is read in the machine's byte order. An
                // odd trailing byte fills only half of the last element.
                var pingData = new ushort[(int)Math.Ceiling(rawData.Length / 2.0)];
                Buffer.BlockCopy(rawData, 0, pingData, 0, rawData.Length);

                var sampleCount = Math.Max(0, Math.Min(numSamples, pingData.Length));

                ushort sampleMin = 65535;
                ushort sampleMax = 0;

                // The minimum and maximum ignore the first and last 200 samples. With 400 samples
                // or fewer they come from all samples.
                var edge = sampleCount > 400 ? 200 : 0;
                for (var i = edge; i < sampleCount - edge; i++)
                {
                    sampleMin = Math.Min(sampleMin, pingData[i]);
                    sampleMax = Math.Max(sampleMax, pingData[i]);
                }

                var retval = new byte[Math.Max(0, numSamples)];
                // Samples outside the min-max range, such as those in the skipped edges, are
                // clamped. Example: with min 1000 and max 3000, a sample of 2000 becomes 127
                // (127.5 truncated) and 3500 becomes 255.
                for (var i = 0; i < sampleCount; i++)
                    retval[i] = (byte)Math.Min(255f,
                        Math.Max(0f, 255 * (((float)pingData[i] - sampleMin) / (sampleMax - sampleMin))));
                if (channel != eSonarType.DownScanPort)
                    return retval;

                return Enumerable.Reverse(retval).ToArray();
            }
            else
            {
                var sampleCount = Math.Max(0, Math.Min(numSamples, rawData.Length));

                byte min = 255;
                byte max = 0;

                for (var i = 0; i < sampleCount; i++)
                {
                    min = Math.Min(min, rawData[i]);
                    max = Math.Max(max, rawData[i]);
                }

                var retval = new byte[Math.Max(0, numSamples)];
                // Here min and max come from every sample, so no clamp is needed. Example: with
                // min 10 and max 110, a sample of 60 becomes 127.
                for (var i = 0; i < sampleCount; i++)
                    retval[i] = (byte)(255 * (((float)rawData[i] - min) / (max - min)));

                if (channel != eSonarType.DownScanPort)
                    return retval;

                return Enumerable.Reverse(retval).ToArray();
            }
        }

        private byte[] ConvertMultiByteData(byte[] rawData, int bytesPerSample, int numSamples)
        {
            if (rawData.Length != (bytesPerSample * numSamples))
                throw new Exception("num samples/sample size mismatch");

            if (bytesPerSample == 2)
            {
                var pingData = new short[(int)Math.Ceiling(rawData.Length / 2.0)];

                Buffer.BlockCopy(rawData, 0, pingData, 0, rawData.Length);

                var retval = new byte[numSamples];

                //dirty hack to crunch the numbers to a byte range
                for (var i = 0; i < pingData.Length; i++)
                    retval[i] = (byte)(pingData[i] & 0xff);
                return retval;
            }
            else
            {
                return rawData;
            }
        }

        /// <summary>
        /// The time offset is the ping time minus the log start, in milliseconds truncated to int.
        /// </summary>
        private XtfPingData CreateXtfPing(XtfChannelInfo channel,
            XtfPingHeader pingHeader,
            XtfPingChannelHeader channelHeader, DateTimeOffset sonarLogStartTime)
        {
            return new XtfPingData(
                channel.SonarType,
                pingHeader.Latitude,
                pingHeader.Longitude,
                pingHeader.Heading,
                pingHeader.Depth,
                (int)(pingHeader.PingTime - sonarLogStartTime).TotalMilliseconds,
                NormaliseMultiByteData(channelHeader.PingData, channel.BytesPerSample, channelHeader.PingLength, channel.SonarType),
                channelHeader.PingLength,
                pingHeader.Speed,
                channelHeader.LowerLimit
            );
        }

        public override IEnumerator<PingData> GetEnumerator()
        {
            // The file is opened when enumeration starts and closed when the iterator ends or is
            // disposed. Each new enumeration therefore reads the file again from the start.
            using (var reader = new BinaryReader(new FileStream(_fullFilename, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                var fileHeader = new XtfFileHeader(reader);

                DateTimeOffset? sonarLogStartTime;

                // Set from the first ping packet, so that ping gets offset 0.
                sonarLogStartTime = null;
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var packetHeader = new XtfPacketHeader(reader);
                    if (packetHeader.HeaderType == 0) //ping
                    {
                        var pingHeader = new XtfPingHeader(reader);

                        if (!sonarLogStartTime.HasValue)
                            sonarLogStartTime = pingHeader.PingTime;

                        for (var channel = 0; channel < packetHeader.NumChansToFollow; channel++)
                        {
                            // Channels beyond those described in the file header are not parsed.
                            // The loop leaves the rest of the packet to SkipPacket.
                            if (channel >= fileHeader.Channels.Count)
                                break;
                            // Headers are built for every described channel, not only the two that
                            // are yielded, so the reads stay in step from one channel to the next.
                            var channelHeader = new XtfPingChannelHeader(reader, fileHeader.Channels[channel].BytesPerSample);

                            if (channel < 2) //will be more sonar/bathymetry channels after that we don't care about at the moment
                                yield return CreateXtfPing(fileHeader.Channels[channel], pingHeader, channelHeader,
                                    sonarLogStartTime.Value);
                        }
                    }

                    //skip to next header
                    packetHeader.SkipPacket(reader);
                }
            }
        }
    }
}
