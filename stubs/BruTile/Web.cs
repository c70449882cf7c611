// Stand-in for BruTile.Web.HttpTileSource and BruTile.Cache.IPersistentCache: tiles fetched over HTTP from a URL template.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using BruTile.Cache;

namespace BruTile.Cache
{
    public interface IPersistentCache<T>
    {
        void Add(TileIndex index, T tile);
        T Find(TileIndex index);
    }
}

namespace BruTile.Web
{
    public class HttpTileSource : ITileSource
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Func<TileInfo, Uri> _request;
        private readonly IPersistentCache<byte[]> _cache;
        private readonly string _userAgent;

        /// <summary>
        /// urlFormatter holds {x}, {y}, {z} (column, row, level), optionally {s} (one of serverNodes)
        /// and {quadkey} (quadtree key of the tile).
        /// </summary>
        public HttpTileSource(ITileSchema tileSchema, string urlFormatter, IEnumerable<string> serverNodes = null,
            string name = null, IPersistentCache<byte[]> persistentCache = null, string userAgent = null)
            : this(tileSchema, FromTemplate(urlFormatter, serverNodes?.ToList()), name, persistentCache, userAgent)
        {
        }

        internal HttpTileSource(ITileSchema tileSchema, Func<TileInfo, Uri> request, string name,
            IPersistentCache<byte[]> persistentCache = null, string userAgent = null)
        {
            Schema = tileSchema;
            _request = request;
            Name = name;
            _cache = persistentCache;
            _userAgent = userAgent;
        }

        public ITileSchema Schema { get; }
        public string Name { get; }

        public Uri GetUri(TileInfo tileInfo) => _request(tileInfo);

        /// <summary>Downloads the tile (or takes it from the persistent cache); a failed request throws HttpRequestException.</summary>
        public byte[] GetTile(TileInfo tileInfo)
        {
            var bytes = _cache?.Find(tileInfo.Index);
            if (bytes != null) return bytes;
            using (var request = new HttpRequestMessage(HttpMethod.Get, GetUri(tileInfo)))
            {
                if (!string.IsNullOrEmpty(_userAgent)) request.Headers.TryAddWithoutValidation("User-Agent", _userAgent);
                using (var response = Client.SendAsync(request).GetAwaiter().GetResult())
                {
                    response.EnsureSuccessStatusCode();
                    bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
            }
            _cache?.Add(tileInfo.Index, bytes);
            return bytes;
        }

        private static Func<TileInfo, Uri> FromTemplate(string template, List<string> nodes)
        {
            return info =>
            {
                var i = info.Index;
                var url = Regex.Replace(template, @"\{(x|y|z|s|quadkey)\}", m =>
                {
                    switch (m.Groups[1].Value.ToLowerInvariant())
                    {
                        case "x": return i.Col.ToString(CultureInfo.InvariantCulture);
                        case "y": return i.Row.ToString(CultureInfo.InvariantCulture);
                        case "z": return i.Level.ToString(CultureInfo.InvariantCulture);
                        case "s": return nodes == null || nodes.Count == 0 ? m.Value : nodes[Math.Abs(i.Col + i.Row) % nodes.Count];
                        default: return QuadKey(i);
                    }
                }, RegexOptions.IgnoreCase);
                return new Uri(url);
            };
        }

        /// <summary>One digit per level, from the coarsest: bit of the column plus twice the bit of the row.</summary>
        private static string QuadKey(TileIndex index)
        {
            var key = new StringBuilder();
            for (var level = index.Level; level > 0; level--)
            {
                var mask = 1 << (level - 1);
                key.Append((char)('0' + ((index.Col & mask) != 0 ? 1 : 0) + ((index.Row & mask) != 0 ? 2 : 0)));
            }
            return key.ToString();
        }
    }
}
