/*
 * Reads and writes the id as a uint32 followed by an int64 with BinaryReader/BinaryWriter
 * (little-endian), and compares ids by both parts.
 */
using System.IO;

namespace LorroZo.Models.GPSAssets.GPSAssetSourceInformation
{
    /// <summary>
    /// The 12-byte record id of a Lowrance user file: the unit number (uint32) then a sequence
    /// number (int64).
    /// </summary>
    public class LowranceLegacyUid
    {
        public LowranceLegacyUid(uint uidUnit, long uidSequence)
        {
            UidUnit = uidUnit;
            UidSequence = uidSequence;
        }

        /// <summary>
        /// C# evaluates arguments left to right, so the unit is read before the sequence, matching
        /// the file layout and the order in Write.
        /// </summary>
        public LowranceLegacyUid(BinaryReader reader) : this(reader.ReadUInt32(), reader.ReadInt64())
        {
        }

        public uint UidUnit { get; }
        public long UidSequence { get; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(UidUnit);
            writer.Write(UidSequence);
        }

        public override bool Equals(object obj)
        {
            var rhs = obj as LowranceLegacyUid;
            return rhs != null && UidUnit == rhs.UidUnit && UidSequence == rhs.UidSequence;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^, so this is (unit hash * 397) XOR sequence hash.
            return UidUnit.GetHashCode() * 397 ^ UidSequence.GetHashCode();
        }
    }
}
