/*
 * Parses fixed-layout XTF structures straight from a BinaryReader, so every multi-byte field is
 * read little-endian and each constructor consumes its structure from the reader's current
 * position. XtfPacketHeader checks the 0xFACE marker, reads the packet type and length, and
 * remembers where the packet began so SkipPacket can move on to the next packet however much of
 * the body was read. XtfPingHeader decodes a ping's time, position, speed, depth and heading, and
 * XtfPingChannelHeader reads one channel's limits and its sample bytes.
 */
using System;
using System.IO;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters.LogFileReaders
{
    // reads an XTF packet header
    internal class XtfPacketHeader
    {
        /// <summary>
        /// Equals the 2+1+1+2+4+4 bytes that ReadHeader consumes.
        /// </summary>
        private const int HeaderLengthBytes = 14;

        private int _numBytesThisRecord;
        private readonly long _readerPositionAtStartOfPacket;

        /// <summary>
        /// Members without an explicit value count on from the previous one, so E7125 is 61 and
        /// Kleinv4DataPage is 108; the header byte is cast unchecked, so a type missing from this
        /// list still becomes an EXtfHeader value.
        /// </summary>
        internal enum EXtfHeader
        {
            Sonar = 0,
            Notes,
            Bathy2,
            Attitude,
            Forward,
            Elac,
            RawSerial,
            EmbedHead,
            HiddenSonar,
            SeaviewProcessedBathy,
            SeaviewDepths,
            RsvdHighspeedSensor,
            Echostrength,
            Georec,
            KleinRawBathy,
            HighspeedSensor2,
            ElacXse,
            BathyXyza,
            K5000BathyIq,
            BathySnippet,
            Gps,
            Stat,
            Singlebeam,
            Gyro,
            Trackpoint,
            Multibeam,
            QSinglebeam,
            QMultitx,
            QMultibeam,
            SourcetimeNavigation = 42,
            ExtendedNavigation = 43,
            Time = 50,
            BenthosCaatiSara = 60,
            E7125,
            E7125Snippet,
            SwathplusBathy,
            QinsyR2SonicBathy = 65,
            QinsyR2SonicFts,
            R2SonicsTruepix,
            R2SonicBathy,
            R2SonicFts,
            CodaEchoscopeData,
            CodaEchoscopeConfig,
            CodaEchoscopeImage,
            Edgetech4600,
            EmrawBeamangle,
            Klein5Kv2Bath,
            Solstice,
            EmrawBeamangle66,
            Reson7018,
            R2SonicWatercolumn,
            SourcetimeGyro = 84,
            Position = 100,
            BathyProc = 102,
            AttitudeProc,
            SinglebeamProc,
            AuxProc,
            Klein3000DataPage,
            PosRawNavigation,
            Kleinv4DataPage,
            RawCustomerHeader = 199
        }

        internal EXtfHeader HeaderType { get; private set; }
        internal byte SubChannelNumber { get; private set; }
        internal short NumChansToFollow { get; private set; }

        internal XtfPacketHeader(BinaryReader reader)
        {
            // Recorded before any read so SkipPacket measures the packet length from its first
            // byte, header included.
            _readerPositionAtStartOfPacket = reader.BaseStream.Position;
            ReadHeader(reader);
        }

        private void ReadHeader(BinaryReader reader)
        {
            var magicNumber = reader.ReadUInt16();
            // Read little-endian, so the bytes in the file are 0xCE then 0xFA; anything else
            // throws with the stream already 2 bytes on.
            if (magicNumber != 0xfACE)
                throw new Exception("Magic number 0xFACE not found at start of XTF packet");

            HeaderType = (EXtfHeader) reader.ReadByte();
            SubChannelNumber = reader.ReadByte();
            NumChansToFollow = reader.ReadInt16();
            reader.ReadBytes(4);
            _numBytesThisRecord = reader.ReadInt32();
        }

        internal void SkipPacket(BinaryReader reader)
        {
            // Moves only forward and only while still inside the packet, clamped to what the
            // stream has left. Example: a packet at 1000 of length 256, read to 1064, skips 192
            // bytes to 1256; if the file ends at 1200 it skips 136.
            if (reader.BaseStream.Position < _readerPositionAtStartOfPacket + _numBytesThisRecord)
            {
                var remainingInStream = reader.BaseStream.Length - reader.BaseStream.Position;
                var toSkip = Math.Min(_readerPositionAtStartOfPacket + _numBytesThisRecord - reader.BaseStream.Position,
                    remainingInStream);
                if (toSkip > 0)
                    reader.ReadBytes((int) toSkip);
            }
        }
    }

    internal class XtfPingChannelHeader
    {
        internal ushort ChannelNumber { get; }
        internal ushort DownsampleMethod { get; }
        internal float LowerLimit { get; }
        internal float GroundRange { get; }
        internal int PingLength { get; }
        internal byte[] PingData { get; }

        /// <summary>
        /// Consumes a 64-byte header (12 bytes kept, 16 and 14 skipped, the length, 18 skipped) and
        /// then PingLength * bytesPerSample sample bytes.
        /// </summary>
        internal XtfPingChannelHeader(BinaryReader reader, int bytesPerSample)
        {
            ChannelNumber = reader.ReadUInt16();
            DownsampleMethod = reader.ReadUInt16();
            LowerLimit = reader.ReadSingle();
            GroundRange = reader.ReadSingle();

            reader.ReadSingle();
            reader.ReadSingle();
            reader.ReadSingle();
            reader.ReadUInt16();
            reader.ReadUInt16();

            reader.ReadBytes(14);

            PingLength = reader.ReadInt32();

            reader.ReadBytes(18);

            // The product is formed as a long so a large PingLength cannot overflow int; PingData
            // can be shorter than asked. Example: 2000 samples at 2 bytes requests 4000, but with
            // 1500 bytes left it holds 1500.
            PingData = reader.ReadBytes(BoundedByteCount(reader, (long) PingLength * bytesPerSample));
        }

        private static int BoundedByteCount(BinaryReader reader, long requested)
        {
            // A negative length throws; otherwise the count is capped by the bytes left and by
            // int.MaxValue, since ReadBytes takes an int.
            if (requested < 0)
                throw new InvalidDataException("Invalid ping length in XTF channel header");

            var remaining = Math.Max(0L, reader.BaseStream.Length - reader.BaseStream.Position);
            return (int) Math.Min(requested, Math.Min(remaining, int.MaxValue));
        }
    }

    internal class XtfPingHeader
    {
        internal DateTimeOffset PingTime { get; }
        internal int PingNumber { get; }
        internal float SpeedOfSound { get; }
        internal float WaterTemp { get; }
        internal float Depth { get; }
        internal double Longitude { get; }
        internal double Latitude { get; }
        internal float Speed { get; }
        internal float Heading { get; }

        internal long Start { get; private set; }
        internal int PingLength { get; private set; }
        internal float LowerLimit { get; set; }

        /// <summary>
        /// Consumes 242 bytes in all; the DateTimeOffset constructor throws if a stored field is
        /// out of range, such as a month of 0.
        /// </summary>
        internal XtfPingHeader(BinaryReader reader)
        {
            var year = reader.ReadUInt16();
            byte month = reader.ReadByte();
            byte day = reader.ReadByte();

            byte hour = reader.ReadByte();
            byte min = reader.ReadByte();

            byte sec = reader.ReadByte();
            byte hSecs = reader.ReadByte();

            // msecs between pings.
            var mSample = reader.ReadUInt16();

            // Hundredths times 10 give milliseconds (37 gives 370 ms), and the zero offset makes
            // the time UTC.
            PingTime = new DateTimeOffset(year, month, day, hour, min, sec, hSecs * 10, new TimeSpan(0));

            reader.ReadBytes(4);

            PingNumber = reader.ReadInt32();
            SpeedOfSound = reader.ReadSingle();

            reader.ReadBytes(28);

            WaterTemp = reader.ReadSingle(); // not documented but we have it for the channel pings, and it's in the header section

            reader.ReadBytes(84);

            Speed = reader.ReadSingle();

            reader.ReadBytes(4);

            Latitude = reader.ReadDouble();
            Longitude = reader.ReadDouble();

            reader.ReadBytes(20);

            Depth = reader.ReadSingle();

            reader.ReadBytes(12);

            Heading = (float)MathUtils.to_radians(reader.ReadSingle());

            reader.ReadBytes(40);
        }
    }
}
