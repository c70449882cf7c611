using System;
using System.IO;
using System.Linq;
using System.Runtime.Caching;

namespace GalteZo.MapTiles
{
    /// <summary>
    /// The map-tile disk cache: the FileCache package's cache in folder rootPath/cacheName. Keys
    /// are "cacheId/level/col/row", so the hashed file layout is used (keys hold slashes).
    /// </summary>
    public class FileCache : System.Runtime.Caching.FileCache
    {
        public FileCache(string cacheName, string rootPath)
            : base(FileCacheManagers.Hashed, Path.Combine(rootPath, cacheName), new FileCacheBinder(), false, TimeSpan.FromDays(1))
        {
        }

        /// <summary>
        /// Removes every tile cached for one map source.
        /// </summary>
        public void ClearMapSourceCache(string cacheId)
        {
            var prefix = cacheId + "/";
            foreach (var key in GetKeys().Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
                Remove(key);
        }
    }
}
