// Stand-in for BruTile.Web.HttpTileSource and BruTile.Cache.IPersistentCache: tiles fetched over HTTP from a URL template.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace BruTile.Cache
{
    // Empty: it holds the namespace that BruTileMapTileSource's using line names.
    public interface IPersistentCache<T>
    {
    }
}

namespace BruTile.Web
{
    public class HttpTileSource : ITileSource
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Func<TileInfo, Uri> _request;
        private readonly string _userAgent;

        /// <summary>
        /// urlFormatter holds {x}, {y}, {z} (column, row, level) and optionally {s} (one of serverNodes).
        /// </summary>
        public HttpTileSource(ITileSchema tileSchema, string urlFormatter, IEnumerable<string> serverNodes = null,
            string userAgent = null)
            : this(tileSchema, FromTemplate(urlFormatter, serverNodes?.ToList()), null, userAgent)
        {
        }

        internal HttpTileSource(ITileSchema tileSchema, Func<TileInfo, Uri> request, string name, string userAgent = null)
        {
            Schema = tileSchema;
            _request = request;
            Name = name;
            _userAgent = userAgent;
        }

        public ITileSchema Schema { get; }
        public string Name { get; }

        private Uri GetUri(TileInfo tileInfo) => _request(tileInfo);

        /// <summary>Downloads the tile; a failed request throws HttpRequestException.</summary>
        public byte[] GetTile(TileInfo tileInfo)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, GetUri(tileInfo)))
            {
                if (!string.IsNullOrEmpty(_userAgent)) request.Headers.TryAddWithoutValidation("User-Agent", _userAgent);
                using (var response = Client.SendAsync(request).GetAwaiter().GetResult())
                {
                    response.EnsureSuccessStatusCode();
                    return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
            }
        }

        private static Func<TileInfo, Uri> FromTemplate(string template, List<string> nodes)
        {
            return info =>
            {
                var i = info.Index;
                var url = Regex.Replace(template, @"\{(x|y|z|s)\}", m =>
                {
                    switch (m.Groups[1].Value.ToLowerInvariant())
                    {
                        case "x": return i.Col.ToString(CultureInfo.InvariantCulture);
                        case "y": return i.Row.ToString(CultureInfo.InvariantCulture);
                        case "z": return i.Level.ToString(CultureInfo.InvariantCulture);
                        // {s} takes the node at (column + row) modulo the node count, so a given
                        // tile always gets the same node: column 3, row 5 and three nodes give
                        // node 2. BruTile's own request instead cycles through the nodes from one
                        // request to the next.
                        default: return nodes == null || nodes.Count == 0 ? m.Value : nodes[Math.Abs(i.Col + i.Row) % nodes.Count];
                    }
                }, RegexOptions.IgnoreCase);
                return new Uri(url);
            };
        }
    }
}
