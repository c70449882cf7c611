/*
 * Holds the open workspace as one shared instance: lazily created collections of trails, routes
 * and waypoints, plus background images read from user settings. Its extent is recomputed on every
 * read as the combined extent of the three collections, and ContainsAsset searches all three for a
 * duplicate.
 */
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Models.GPSAssets;
using GalteZo.UserSettings;

namespace GalteZo.Models
{
    public class BackgroundImage
    {
        public BackgroundImage(string fullFilename)
        {
            FullFilename = fullFilename;
        }

        public GeographicExtent Extent { get; set; }
        /// <summary>
        /// A new image starts fully opaque and visible.
        /// </summary>
        public double Opacity { get; set; } = 1;
        public bool Visible { get; set; } = true;
        public string FullFilename { get; set; }
    }
    internal class WorkspaceModel : IGeographicExtentProvider
    {
        #region Singleton

        private static WorkspaceModel _instance;
        public static WorkspaceModel Instance => _instance ?? (_instance = new WorkspaceModel());

        private WorkspaceModel()
        {
            // A new list is built, so adding or removing images here leaves the settings' own
            // collection unchanged.
            BackgroundImages = new List<BackgroundImage>(UserSettingsSerializer.BackgroundImages);
        }


        #endregion

        #region Public Properties

        private GpsAssetCollection _trails;

        public GpsAssetCollection Trails => _trails ?? (_trails = new GpsAssetCollection());

        private GpsAssetCollection _routes;

        public GpsAssetCollection Routes => _routes ?? (_routes = new GpsAssetCollection());

        private GpsAssetCollection _waypoints;

        public GpsAssetCollection Waypoints => _waypoints ?? (_waypoints = new GpsAssetCollection());

        public GeographicExtent Extent =>
            new CompositeGeographicExtent(new List<IGeographicExtentProvider>()
            {
                Trails,
                Routes,
                Waypoints
            }).Extent;

        public List<BackgroundImage> BackgroundImages { get; }

        #endregion

        public bool ContainsAsset(GPSAsset asset)
        {
            // A match is any asset for which IsDuplicate returns true, not reference equality; the
            // search stops at the first collection that has one.
            return Trails.Assets.FirstOrDefault(p => p.IsDuplicate(asset)) != null ||
                   Routes.Assets.FirstOrDefault(p => p.IsDuplicate(asset)) != null ||
                   Waypoints.Assets.FirstOrDefault(p => p.IsDuplicate(asset)) != null;
        }
    }
}
