/*
 * Turns the user's map tile sources into BruTile tile sources, and back into XML-serializable
 * records for the settings store. BruTileMapTileSource is the shared base class. Its WMTS subclass
 * picks a layer from a capabilities document that is fetched once per URL and cached statically.
 * Its HTTP subclass builds a spherical Mercator tile grid from a URL template.
 * BruTileMapTileSourceFactory converts in both directions: it writes out only sources not marked
 * BuiltIn and rebuilds only the WMTS and HTTP types, while KnownMapSources supplies the built-in
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using BruTile;
using BruTile.Cache;
using BruTile.Predefined;
using BruTile.Web;
using BruTile.Wmts;
using GalteZo.Core;
using GalteZo.UserSettings;

namespace GalteZo.MapTiles
{
    /// <summary>
    /// Flat settings record that holds the fields of every source type; each source type fills only
    /// its own fields and leaves the rest at their defaults.
    /// </summary>
    [Serializable]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SerializableMapSource
    {
        public BruTileMapTileSource.eBrutileMapSourceType MapSourceType { get; set; }
        public string                                     FriendlyName  { get; set; }
        public string                                     CacheId       { get; set; }
        public string                                     GetCapabilitiesUrl   { get; set; }
        public string                                     MapLayerName         { get; set; }
        public string                                     TileMatrixSetName    { get; set; }
        public string                                     MapTileUrl    { get; set; }
        public bool                                       UsesServerNodes { get; set; }
        /// <summary>
        /// Meaningful only together with UsesServerNodes; it is null when the HTTP source was built
        /// without nodes.
        /// </summary>
        public List<string>                               ServerNodes   { get; set; }
        public int                                        MinZoom       { get; set; }
        public int                                        MaxZoom       { get; set; }
        public YAxis                                      YAxis         { get; set; }
    }

    [Serializable]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SerializableMapSourceCollection
    {
        private List<SerializableMapSource> _mapSources;

        [XmlArrayItem(typeof(SerializableMapSource))]
        public List<SerializableMapSource> MapSources
        {
            // Creates the list on first read, so the XML serializer and callers always get a list
            // to add to, even when none was assigned.
            get => _mapSources ?? (_mapSources = new List<SerializableMapSource>());
            set => _mapSources = value;
        }
    }

    [Serializable]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SerializableWMTSServerDetails
    {
        public string FriendlyName { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// Same shape as SerializableMapSourceCollection, but for saved WMTS server names and
    /// capabilities URLs; its list property keeps the name MapSources.
    /// </summary>
    [Serializable]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SerializableWMTSServerDetailsCollection
    {
        private List<SerializableWMTSServerDetails> _mapSources;

        [XmlArrayItem(typeof(SerializableWMTSServerDetails))]
        public List<SerializableWMTSServerDetails> MapSources
        {
            get => _mapSources ?? (_mapSources = new List<SerializableWMTSServerDetails>());
            set => _mapSources = value;
        }
    }

    public static class BruTileMapTileSourceFactory
    {
        public static SerializableMapSourceCollection SerializableMapSourceCollectionFromMapSources(
            IEnumerable<BruTileMapTileSource> tileSources)
        {
            var ret = new SerializableMapSourceCollection();
            // Built-in sources are skipped, so they are never written to settings; they are
            // recreated from code on each start instead.
            foreach (var tileSource in tileSources.Where(p => !p.BuiltIn)) ret.MapSources.Add((tileSource.ToSerializableMapSource()));
            return ret;
        }

        /// <summary>
        /// Returns null for WMS, WMSC, MBTiles and any unknown value, so callers must check the
        /// result. CacheId is set after construction because neither constructor takes it.
        /// </summary>
        public static BruTileMapTileSource FromSerializableMapSource(SerializableMapSource source)
        {
            //[0] WMTS, [1] WMS, [2] WMSC, [3] HTTP, [4] MBTiles
            switch (source.MapSourceType)
            {
                case BruTileMapTileSource.eBrutileMapSourceType.WMTS:
                    return new BruTileWmtsMapTileSource(source.FriendlyName, source.GetCapabilitiesUrl,
                        source.MapLayerName, source.TileMatrixSetName) {CacheId = source.CacheId};
                case BruTileMapTileSource.eBrutileMapSourceType.HTTP:
                    return new BruTileHttpMapTileSource(source.FriendlyName, source.MapTileUrl, source.MinZoom, source.MaxZoom,
                        source.YAxis, source.UsesServerNodes, source.ServerNodes) {CacheId = source.CacheId};
                case BruTileMapTileSource.eBrutileMapSourceType.WMSC:
                case BruTileMapTileSource.eBrutileMapSourceType.WMS:
                default:
                    return null;
            }
        }
    }

    public abstract class BruTileMapTileSource
    {
        public enum eBrutileMapSourceType
        {
            WMTS,
            WMS,
            WMSC,
            HTTP,
            MBTiles
        }

        /// <summary>
        /// Tells the factory which SerializableMapSource fields to fill and which subclass to
        /// rebuild.
        /// </summary>
        public abstract eBrutileMapSourceType Type { get; }
        /// <summary>
        /// Marks sources defined in code; these are left out when the collection is persisted.
        /// </summary>
        public bool BuiltIn { get; set; } = false;
        protected BruTileMapTileSource()
        {
        }

        protected BruTileMapTileSource(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public abstract SerializableMapSource ToSerializableMapSource();

        public string FriendlyName { get; set; }
        /// <summary>
        /// Key used to find a source again: the manager matches default, update and removal
        /// requests on it.
        /// </summary>
        public string CacheId { get; set; }
        
        /// <summary>
        /// Each read wraps CreateBruTileTileSource in a new AsyncLazy, so nothing is cached at this
        /// level and every read leads to its own build of the tile source.
        /// </summary>
        public AsyncLazy<ITileSource> BruTileTileSource => new AsyncLazy<ITileSource>(CreateBruTileTileSource);

        protected abstract ITileSource CreateBruTileTileSource();
    }


    public class BruTileWmtsMapTileSource : BruTileMapTileSource
    {
        /// <summary>
        /// Parsed capabilities documents keyed by URL and shared by every WMTS source; access is
        /// guarded by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, List<ITileSource>> WmtsCapabilitiesByUrl;

        /// <summary>
        /// Checks the cache under the lock, then downloads and parses outside it so that other URLs
        /// are not held up, then stores the result under the lock again. If another call stored a
        /// result for the same URL first, that result wins and both callers receive the same list.
        /// A failed download or parse is logged and cached as an empty list, so later requests for
        /// that URL get no layers and no new fetch is made.
        /// </summary>
        private static async Task<List<ITileSource>> GetWMTSCapabilities(string capabilitiesUrl)
        {
            List<ITileSource> cached;
            lock (WmtsCapabilitiesByUrl)
                if (WmtsCapabilitiesByUrl.TryGetValue(capabilitiesUrl, out cached)) return cached;

            List<ITileSource> result;
            try
            {
                var client = new HttpClient();
                // ConfigureAwait(false) keeps the continuation off the caller's synchronization
                // context. This matters because CreateBruTileTileSource blocks on Result and would
                // otherwise wait on the very thread the continuation needs.
                using (var stream = await client.GetStreamAsync(capabilitiesUrl).ConfigureAwait(false))
                {
                    result =
                        new List<ITileSource>(WmtsParser.Parse(stream,
                            BoundingBoxAxisOrderInterpretation.Natural));
                }
            }
            catch (Exception e)
            {
                result = new List<ITileSource>();
                Console.WriteLine(e);
            }

            lock (WmtsCapabilitiesByUrl)
            {
                if (!WmtsCapabilitiesByUrl.TryGetValue(capabilitiesUrl, out cached))
                    WmtsCapabilitiesByUrl[capabilitiesUrl] = cached = result;
            }

            return cached;
        }

        static BruTileWmtsMapTileSource()
        {
            WmtsCapabilitiesByUrl = new Dictionary<string, List<ITileSource>>();
        }

        public override eBrutileMapSourceType Type => eBrutileMapSourceType.WMTS;

        public override SerializableMapSource ToSerializableMapSource()
        {
            return new SerializableMapSource
            {
                MapSourceType = eBrutileMapSourceType.WMTS,
                FriendlyName = FriendlyName,
                GetCapabilitiesUrl = GetCapabilitiesUrl,
                MapLayerName = MapLayerName,
                TileMatrixSetName = TileMatrixSetName,
                CacheId = CacheId
            };
        }

        public BruTileWmtsMapTileSource()
        {
        }

        public BruTileWmtsMapTileSource(string friendlyName, string getCapabilitiesUrl, string mapLayerName,
            string tileMatrixSetName) : base(friendlyName)
        {
            GetCapabilitiesUrl = getCapabilitiesUrl;
            MapLayerName = mapLayerName;
            TileMatrixSetName = tileMatrixSetName;
        }

        public string GetCapabilitiesUrl { get; set; }
        public string MapLayerName { get; set; }
        public string TileMatrixSetName { get; set; }

        /// <summary>
        /// Blocks until the capabilities for GetCapabilitiesUrl are available, then picks the first
        /// layer whose name equals MapLayerName and whose tile schema name equals
        /// TileMatrixSetName. Returns null when no layer matches, or when an exception occurs,
        /// after showing its message in a message box.
        /// </summary>
        protected override ITileSource CreateBruTileTileSource()
        {
            try
            {
                return GetWMTSCapabilities(GetCapabilitiesUrl).Result.FirstOrDefault(p => p.Name == MapLayerName && p.Schema?.Name ==
                    TileMatrixSetName);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return null;
        }
    }


    public class BruTileHttpMapTileSource : BruTileMapTileSource
    {
        public override eBrutileMapSourceType Type => eBrutileMapSourceType.HTTP;

        public override SerializableMapSource ToSerializableMapSource()
        {
            return new SerializableMapSource
            {
                MapSourceType = eBrutileMapSourceType.HTTP,
                FriendlyName = FriendlyName,
                MapTileUrl = MapTileUrl,
                MinZoom = MinZoom,
                MaxZoom = MaxZoom,
                YAxis = YAxis,
                UsesServerNodes = UsesServerNodes,
                ServerNodes = ServerNodes,
                CacheId = CacheId
            };
        }
        public BruTileHttpMapTileSource(string friendlyName, string Url, int minZoom, int maxZoom, YAxis yAxis,
            bool useServerNodes = false, IEnumerable<string> serverNodes = null) : base(friendlyName)
        {
            MapTileUrl = Url;
            MinZoom = minZoom;
            MaxZoom = maxZoom;
            YAxis = yAxis;
            UsesServerNodes = useServerNodes;
            // The nodes are copied into a new list, and only when node use is requested; otherwise
            // ServerNodes stays null.
            if (useServerNodes && serverNodes != null) ServerNodes = new List<string>(serverNodes);
        }

        public string MapTileUrl { get; set; }
        public bool UsesServerNodes { get; set; }
        public List<string> ServerNodes { get; set; }
        public int MinZoom { get; set; }
        public int MaxZoom { get; set; }

        public YAxis YAxis { get; set; }

        /// <summary>
        /// The tile grid is always spherical Mercator built from YAxis, MinZoom and MaxZoom.
        /// </summary>
        protected override ITileSource CreateBruTileTileSource()
        {
            // HttpTileSource fills the placeholders in MapTileUrl and takes the {s} subdomain from
            // ServerNodes; the fixed string is passed as the user agent for tile requests.
            return new HttpTileSource(
                new GlobalSphericalMercator(
                    MinZoom,
                    MaxZoom,
                    YAxis),
                MapTileUrl,
                ServerNodes,
                userAgent: "LorroZo Waypoint Manager");
        }
    }

    public static class KnownMapSources
    {
        /// <summary>
        /// Each read builds a new instance. BuiltIn keeps it out of saved settings, and the fixed
        /// CacheId lets a stored default refer to it across restarts.
        /// </summary>
        public static BruTileMapTileSource OpenCycleMap => new BruTileHttpMapTileSource("Open Cycle Map",
            "https://{s}.tile.thunderforest.com/landscape/{z}/{x}/{y}.png?apikey=YOUR_THUNDERFOREST_API_KEY", 0, 18,
            YAxis.OSM, true, new[] {"a", "b", "c"}) {CacheId = "OpenCycleMap", BuiltIn = true};
    }
}
