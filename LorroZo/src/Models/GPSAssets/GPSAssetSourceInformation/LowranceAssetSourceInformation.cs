namespace LorroZo.Models.GPSAssets.GPSAssetSourceInformation
{
    /// <summary>
    /// Details common to every asset read from (or made for) a Lowrance user file.
    /// </summary>
    public abstract class LowranceAssetSourceInformation : IGPSAssetSourceInformation
    {
        protected LowranceAssetSourceInformation(short usrVersion, LowranceLegacyUid legacyUid, uint uidOrigin)
        {
            UsrVersion = usrVersion;
            LegacyUid = legacyUid;
            UidOrigin = uidOrigin;
        }

        public short UsrVersion { get; }
        public LowranceLegacyUid LegacyUid { get; }
        public uint UidOrigin { get; }

        /// <summary>
        /// Two assets from the same file record carry the same legacy uid.
        /// </summary>
        public override bool Equals(object obj)
        {
            var rhs = obj as LowranceAssetSourceInformation;
            return rhs != null && rhs.GetType() == GetType() && Equals(LegacyUid, rhs.LegacyUid) &&
                   UidOrigin == rhs.UidOrigin;
        }

        public override int GetHashCode()
        {
            return LegacyUid?.GetHashCode() ?? 0;
        }
    }
}
