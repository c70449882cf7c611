/*
 * Parses one fixed-length row of an SLG log. A 16-bit mask at the row start says which field
 * groups follow. Fields are read in a fixed order for each set bit and checked against ranges for
 * depth, coordinates, time jump, time of day and sample count. A failed check marks the row
 * invalid. Every return path reads on to length bytes past the row start, so the next row starts
 * aligned. The time check compares with the previous row's time, which the caller holds in
 * last_time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorroZo.Core;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Utils;
using LorroZo.FileHandling.NativeImporters.LogFileReaders;
using LorroZo.FileHandling.NativeImporters.Utils;

namespace LorroZo.FileHandling.NativeImporters.PingReaders
{
    class slg_row
    {
        private readonly float _altitude;
        private readonly byte[] _data;
        private readonly float _depth;
        private readonly double _latitude;
        private readonly double _longitude;
        private readonly float _lowerLimit;
        private readonly DataField _mask;
        private readonly float _speed;
        private readonly float _surfaceDepth;
        private readonly int _timeOffset;
        private readonly float _topOfBottomDepth;
        private readonly float _track;
        private readonly bool _valid;
        private readonly float _waterSpeed;
        private readonly float _waterTemp;

        internal slg_row(BinaryReader reader, int length, ref int last_time) 
        {
            _valid = true;
            start = reader.BaseStream.Position;
            // The mask is read as DataField flags that gate every later field.
            _mask = (DataField)reader.ReadUInt16();
            
            // A row with any of these three bits set is skipped whole as invalid; length - 2
            // accounts for the mask already read.
            if((DataExists(DataField.PostLat))
                || (DataExists(DataField.UnknownTwo))
                || (DataExists(DataField.UnknownEight)))
            {
                reader.ReadBytes(length - 2);
                _valid = false;
                return;
            }

            // The LowerLimit bit gates a group of fields: lower limit, depth, surface depth, top
            // of bottom and time offset.
            _lowerLimit = DataExists(DataField.LowerLimit) ? UnitsConversion.feet_to_cm(reader.ReadSingle()) : 0;
            if (DataExists(DataField.LowerLimit))
                _depth = UnitsConversion.feet_to_cm(reader.ReadSingle());
            else
                _valid = false;
            // 500000 cm is 5000 m. Without the LowerLimit bit, depth stays 0 and passes this
            // check, so parsing of the already invalid row continues.
            if (_depth < 0 || _depth > 500000)
            {
                _valid = false;
                reader.ReadBytes(length - (int)(reader.BaseStream.Position - start));
                return;

            }
           
            _waterTemp = DataExists(DataField.WaterTemp) ? reader.ReadSingle() : 0;
            _waterSpeed = DataExists(DataField.WaterSpeed) ? reader.ReadSingle() : 0;

            if (DataExists(DataField.Position))
            {
                _latitude = LowranceUtils.lowrance_mercator_meter_to_latitude_degree(reader.ReadInt32());
                _longitude = LowranceUtils.lowrance_mercator_meter_to_longitude_degree(reader.ReadInt32());
                position_valid = true;
            }
            else position_valid = false;

            // Without the Position bit, latitude and longitude stay 0 and are still checked.
            if (!Point.CoordinatesWithinRange(_latitude, _longitude))
            {
                _valid = false;
                reader.ReadBytes(length - (int)(reader.BaseStream.Position - start));
                return;
            }
            _surfaceDepth = DataExists(DataField.LowerLimit) ? reader.ReadSingle() : 0;
            _topOfBottomDepth = DataExists(DataField.LowerLimit) ? reader.ReadSingle() : 0;

            //extra bytes for position + unknown
            if (DataExists(DataField.Position) && DataExists(DataField.UnknownOne))
                reader.ReadSingle();

            if(DataExists(DataField.LowerLimit))
            {
                _timeOffset = reader.ReadInt32();
                
                // last_time is the time of the row before, kept by the ping reader for one log;
                // -1 (a log's first row, or the row after a jump) only sets it.
                if (last_time == -1)
                {
                    last_time = _timeOffset;
                }
                else
                {
                    // For example, a previous time of 10000 and a current time of 75000 differ by
                    // 65000, which is over the 60 s limit. The row becomes invalid and last_time
                    // is reset, so the next row only sets it.
                    if (Math.Abs(_timeOffset - last_time) > 60000)
                    {
                        _valid = false;
                        reader.ReadBytes(length - (int)(reader.BaseStream.Position - start));
                        
                        last_time = -1;
                        return;
                        
                    }
                    last_time = _timeOffset;
                }
                // 24 × 60 × 60 × 1000 is 86,400,000 ms, one day. last_time has already taken this
                // row's time before this check.
                if (_timeOffset < 0 || _timeOffset > 24 * 60 * 60 * 1000)
                {
                    _valid = false;
                    reader.ReadBytes(length - (int)(reader.BaseStream.Position - start));
                    return;
                }
            }
            else
            {
                _valid = false;
            }

            // Speed, track and altitude are present only with the Position bit.
            _speed = DataExists(DataField.Position) ? reader.ReadSingle() : 0;
            _track = DataExists(DataField.Position) ? reader.ReadSingle() : 0;
            _altitude = DataExists(DataField.Position) ? reader.ReadSingle() : 0;

            // A 16-bit count of sample bytes comes right after the fields.
            ping_length = reader.ReadInt16();
            header_length = (int)(reader.BaseStream.Position - start);
            // For a count outside 1 to 10000, the rest of the row is read and discarded, and Data
            // stays null.
            if (ping_length <= 0 || ping_length > 10000)
            {
                ping_length = length - header_length;
                reader.ReadBytes(ping_length);
                _valid = false;
                return;
            }
            // The count is clamped so the samples never run past the row. For example, length
            // 1000, header 40 and count 1200 read 960 bytes.
            ping_length = Math.Min(ping_length, length - header_length);
            _data = reader.ReadBytes(ping_length);

            int remaining = (int) (reader.BaseStream.Position - start);
            // Skips any bytes between the samples and the row end.
            reader.ReadBytes(length - remaining);
        }

        public long start { get; private set; }

        public int ping_length { get; private set; }

        public int header_length { get; private set; }

        public bool position_valid { get; private set; }

        #region Masks

        public static Dictionary<UInt16, int> masks = new Dictionary<UInt16, int>();

        internal bool DataExists(DataField field)
        {
            // True when any bit of the given field is set in the row's mask.
            return (_mask & field) != 0;
        }

        #endregion

        /// <summary>
        /// Always 0.
        /// </summary>
        public short Channel { get { return 0; } }

        public bool Valid { get { return _valid; } }

        public float WaterTemp { get { return _waterTemp; } }

        public float WaterSpeed { get { return _waterSpeed; } }

        public float LowerLimit { get { return _lowerLimit; } }

        public double Depth { get { return _depth; } }

        public float SurfaceDepth { get { return _surfaceDepth; } }

        public float TopOfBottomDepth { get { return _topOfBottomDepth; } }

        public int TimeOffset { get { return _timeOffset; } }

        public double Longitude { get { return _longitude; } }

        public double Latitude { get { return _latitude; } }

        public float Speed { get { return _speed; } }

        public float Track { get { return _track; } }

        public float Altitude { get { return _altitude; } }

        public byte[] Data { get { return _data; } }
    }
}
