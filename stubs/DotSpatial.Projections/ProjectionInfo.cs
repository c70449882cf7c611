// Stand-in for DotSpatial.Projections ProjectionInfo: EPSG 4326, 3857 and WGS84 UTM zones built with ProjNET.
using System;
using ProjNet.CoordinateSystems;

namespace DotSpatial.Projections
{
    public class ProjectionInfo
    {
        internal CoordinateSystem CoordinateSystem { get; }

        private ProjectionInfo(CoordinateSystem coordinateSystem)
        {
            CoordinateSystem = coordinateSystem;
        }

        public string Name => CoordinateSystem.Name;

        /// <summary>Throws ArgumentException for codes other than 4326, 3857, 32601-32660 and 32701-32760.</summary>
        public static ProjectionInfo FromEpsgCode(int code)
        {
            if (code == 4326)
                return new ProjectionInfo(GeographicCoordinateSystem.WGS84);
            // Only EPSG 4326, 3857 and the WGS84 UTM zones (326xx north, 327xx south) resolve in
            // this stub; DotSpatial's FromEpsgCode looks codes up in its own table of many EPSG
            // systems.
            if (code == 3857)
                return new ProjectionInfo(ProjectedCoordinateSystem.WebMercator);
            int zone = code % 100;
            if ((code / 100 == 326 || code / 100 == 327) && zone >= 1 && zone <= 60)
                return new ProjectionInfo(ProjectedCoordinateSystem.WGS84_UTM(zone, code / 100 == 326));
            throw new ArgumentException("Unsupported EPSG code " + code, nameof(code));
        }

        public static ProjectionInfo FromAuthorityCode(string authority, int code)
        {
            if (!string.Equals(authority, "EPSG", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Unsupported authority " + authority, nameof(authority));
            return FromEpsgCode(code);
        }
    }

    public static class KnownCoordinateSystems
    {
        public static readonly GeographicSystems Geographic = new GeographicSystems();
    }

    public class GeographicSystems
    {
        public readonly World World = new World();
    }

    public class World
    {
        public readonly ProjectionInfo WGS1984 = ProjectionInfo.FromEpsgCode(4326);
    }
}
