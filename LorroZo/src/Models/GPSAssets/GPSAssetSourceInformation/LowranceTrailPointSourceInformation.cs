/*
 * Holds the fields of one Lowrance trail point as read from a source file: three raw bytes, a list
 * of (byte, float) pairs and a time offset. The low three bits of Byte3 carry the valid, start and
 * end flags, which the properties decode. A factory builds the default values used when exporting
 * a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Utils;

namespace LorroZo.Models.GPSAssets.GPSAssetSourceInformation
{
    public class LowranceTrailPointSourceInformation : IGPSAssetSourceInformation
    {
        public LowranceTrailPointSourceInformation(byte byte1, byte byte2, byte byte3, List<Tuple<byte, float>> values, int rawTimeOffset)
        {
            Byte1 = byte1;
            Byte2 = byte2;
            Byte3 = byte3;
            // Copies each pair into a new list, so later changes to the caller's list do not reach
            // this object.
            Values = new List<Tuple<byte, float>>(values.Select(t => new Tuple<byte, float>(t.Item1, t.Item2)));
            RawTimeOffset = rawTimeOffset;
        }

        public List<Tuple<byte, float>> Values { get; set; }
        public byte Byte1 { get; set; }
        public byte Byte2 { get; set; }
        public byte Byte3 { get; set; }

        /// <summary>
        /// offset of timestamp in seconds from previous TrailPoint
        /// </summary>
        public int RawTimeOffset { get; set; }

        public bool Valid
        {
            // The point is valid only when bit 0 is set and the offset is above 1. With Byte3 = 1
            // and an offset of 1, Valid is false.
            get { return (Byte3 & 0x01) > 0 && RawTimeOffset > 1; }
        }

        public bool StartPoint
        {
            get { return (Byte3 & 0x02) > 0; }
        }

        public bool EndPoint
        {
            get { return (Byte3 & 0x04) > 0; }
        }

        public static LowranceTrailPointSourceInformation DefaultTrailPointSourceInformationForExport(bool firstPoint, float speed)
        {
            // Byte3 is 3 (valid and start bits) for the first point and 1 (valid) otherwise. The
            // first pair's byte is 1 unless speed is within 1e-7 of zero. Seven zero pairs follow,
            // giving eight in all.
            return new LowranceTrailPointSourceInformation(3, 0, (byte)(firstPoint ? 3 : 1), new List<Tuple<byte, float>>()
            {
                new Tuple<byte, float>((byte)(MathUtils.within_epsilon(speed, 0, 0.0000001f) ? 0 : 1), speed),
                new Tuple<byte, float>(0, 0),
                new Tuple<byte, float>(0, 0),
                new Tuple<byte, float>(0, 0),
                new Tuple<byte, float>(0, 0),
                new Tuple<byte, float>(0, 0),
                new Tuple<byte, float>(0, 0),
                new Tuple<byte, float>(0, 0)
            }, 0);
        }
    }
}
