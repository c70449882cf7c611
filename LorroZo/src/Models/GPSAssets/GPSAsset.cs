using System;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets.GPSAssetSourceInformation;

namespace LorroZo.Models.GPSAssets
{
    /// <summary>
    /// Base of waypoints, routes and trails: a named, timed asset with an identity and the details
    /// kept from the file it came from.
    /// </summary>
    public abstract class GPSAsset : IGeographicExtentProvider, ICloneable
    {
        protected GPSAsset(string name, Guid guid, IGPSAssetSourceInformation sourceInformation)
        {
            Name = name;
            GUID = guid;
            AssetSourceInformation = sourceInformation;
        }

        /// <summary>
        /// Copies name, identity, time and (shared, not cloned) source information.
        /// </summary>
        protected GPSAsset(GPSAsset clone)
        {
            Name = clone.Name;
            GUID = clone.GUID;
            Time = clone.Time;
            AssetSourceInformation = clone.AssetSourceInformation;
        }

        public string Name { get; set; }
        public Guid GUID { get; }
        public DateTimeOffset Time { get; set; }
        public IGPSAssetSourceInformation AssetSourceInformation { get; set; }

        public abstract GeographicExtent Extent { get; }
        public abstract bool IsVisible { get; }
        public abstract object Clone();

        /// <summary>
        /// Same identity, or the same kind of asset with the same name and time (a re-import of
        /// the same trail gets a new GUID). Route narrows this to its point test, Waypoint to its GUID.
        /// </summary>
        public virtual bool IsDuplicate(GPSAsset other)
        {
            if (other == null || other.GetType() != GetType())
                return false;
            return GUID == other.GUID || (Name == other.Name && Time == other.Time);
        }

        public override bool Equals(object obj)
        {
            var rhs = obj as GPSAsset;
            return rhs != null && rhs.GetType() == GetType() && GUID == rhs.GUID && Name == rhs.Name &&
                   Time.Equals(rhs.Time);
        }

        /// <summary>
        /// From the GUID alone (it never changes), so equal assets hash alike even after a rename.
        /// </summary>
        public override int GetHashCode()
        {
            return GUID.GetHashCode();
        }
    }
}
