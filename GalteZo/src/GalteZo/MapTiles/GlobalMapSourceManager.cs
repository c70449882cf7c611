/*
 * Holds the process-wide list of map sources and the chosen default, and keeps both in step with
 * the user settings. The constructor puts the built-in source first and appends the saved sources
 * the factory can rebuild. It then selects the default by its saved CacheId, or falls back to the
 * first entry. Every add, update or removal rewrites the saved collection, and choosing a default
 * stores its CacheId.
 */
using System.Collections.Generic;
using System.Linq;
using GalteZo.Core;
using GalteZo.UserSettings;

namespace GalteZo.MapTiles
{
    public class GlobalMapSourceManager : ObservableObject
    {
        private static                     GlobalMapSourceManager _instance;
        private                            BruTileMapTileSource   _defaultMapSource;
        /// <summary>
        /// Created on first access; the constructor reads the user settings at that point.
        /// </summary>
        public static GlobalMapSourceManager Instance => _instance ?? (_instance = new GlobalMapSourceManager());

        public List<BruTileMapTileSource>   MapSources { get; }

        public BruTileMapTileSource DefaultMapSource
        {
            get => _defaultMapSource;
            private set
            {
                _defaultMapSource = value;
                NotifyPropertyChanged(nameof(DefaultMapSource)); 
            } }

        private GlobalMapSourceManager()
        {
            MapSources = new List<BruTileMapTileSource>
            {
                KnownMapSources.OpenCycleMap,
            };
            
            var savedMapSources = UserSettingsSerializer.MapTileSources;
            if (savedMapSources?.MapSources != null)
            {
                foreach (var sourceCollection in savedMapSources.MapSources)
                {
                    var mapSource = BruTileMapTileSourceFactory.FromSerializableMapSource(sourceCollection);
                    // Saved entries of types the factory does not rebuild come back null and are
                    // dropped here.
                    if (mapSource != null) MapSources.Add(mapSource);
                }
            }

            var defaultMapSource = UserSettingsSerializer.DefaultMapSource;
            if (!string.IsNullOrEmpty(defaultMapSource)) DefaultMapSource = MapSources?.FirstOrDefault(p => p.CacheId == defaultMapSource);

            // Covers both a missing saved default and a saved CacheId that no longer matches. The
            // list always starts with the built-in source, so First cannot fail here.
            if (DefaultMapSource == null) DefaultMapSource = MapSources.First();
        }

        private void PersistMapSourceCollection()
        {
            UserSettingsSerializer.MapTileSources =
                BruTileMapTileSourceFactory.SerializableMapSourceCollectionFromMapSources(MapSources);
        }

        public void AddMapSource(BruTileMapTileSource mapSource)
        {
            MapSources.Add(mapSource);
            PersistMapSourceCollection();
        }

        /// <summary>
        /// Replaces the entry with the same CacheId in place; if none matches, nothing changes and
        /// nothing is saved.
        /// </summary>
        public void UpdateMapSource(BruTileMapTileSource mapSource)
        {
            var index = MapSources.FindIndex(p => p.CacheId == mapSource.CacheId);
            if (index == -1) return;
            MapSources[index] = mapSource;
            PersistMapSourceCollection();
        }

        public void RemoveMapSource(BruTileMapTileSource mapSource)
        {
            // With a null argument, this matches the first entry whose CacheId is null. Settings
            // are rewritten even when nothing was removed.
            var entry = MapSources.FirstOrDefault(p => p.CacheId == mapSource?.CacheId);
            if (entry != null) MapSources.Remove(entry);

            PersistMapSourceCollection();
        }

        public void SetDefaultMapSource(BruTileMapTileSource mapSource)
        {
            DefaultMapSource = mapSource;
            UserSettingsSerializer.DefaultMapSource = _defaultMapSource?.CacheId;
        }
    }
}
