/*
 * Lowrance-specific metadata for a trail, added to the shared Lowrance asset data. It holds a
 * track version, flags, a byte, a list of data ints, and the trail points the trail was read with.
 * The export factory fills these with fixed defaults.
 */
using System.Collections.Generic;
using LorroZo.Models.GPSAssets.Trails;

namespace LorroZo.Models.GPSAssets.GPSAssetSourceInformation
{
    public class LowranceTrailSourceInformation : LowranceAssetSourceInformation
    {
        private readonly List<TrailPoint> _originalTrailPoints;

        public LowranceTrailSourceInformation(short usrVersion, LowranceLegacyUid legacyUid, short trackVersion,
            int flags, byte byte1, List<int> dataBytes, List<TrailPoint> originalTrailPoints)
            : base(usrVersion, legacyUid, 0)
        {
            TrackVersion = trackVersion;
            Flags = flags;
            Byte1 = byte1;
            // DataBytes is copied, while the original trail point list is kept as the same
            // reference the caller passed.
            DataBytes = new List<int>(dataBytes);
            _originalTrailPoints = originalTrailPoints;
        }

        public short TrackVersion { get; set; }
        public int Flags { get; set; }
        public byte Byte1 { get; set; }
        public List<int> DataBytes { get; set; }

        public List<TrailPoint> OriginalTrailPoints
        {
            get { return _originalTrailPoints; }
        }

        public static LowranceTrailSourceInformation CreateDefaultInformationForExport(short usrVersion,
            LowranceLegacyUid legacyUid, Trail trail)
        {
            // The track version is set equal to usrVersion. Flags are 2, the data values are 76,
            // 47 and 40, and there are no original points.
            return new LowranceTrailSourceInformation(usrVersion, legacyUid, usrVersion, 2, 0, new List<int>(){76, 47, 40}, null);
        }
    }
}
