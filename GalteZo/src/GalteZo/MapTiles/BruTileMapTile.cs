/*
 * Wraps one BruTile tile index together with the source that serves it, the tile's geographic
 * extent and, once decoded, its bitmap. The loader calls Download on a worker thread, which
 * prefixes the payload with an 8-byte UTC timestamp so cached copies can later be aged. The
 * decoded bitmap arrives through SetImageSource, which raises TileLoaded. Equality and CacheKey
 * both rest on CacheId plus level, column and row.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Windows.Media.Imaging;
using BruTile;
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.MapTiles
{
  public class BruTileMapTile
  {
    private readonly TileInfo _tileInfo;
    private readonly ITileSource _tileSource;
    private BitmapImage _image;
    public event EventHandler<EventArgs> TileLoaded;

    public string CacheId { get; }

    public GeographicExtent Extent { get; }

    public BruTileMapTile( TileInfo tileInfo, ITileSource tileSource, string cacheId )
    {
      _tileInfo = tileInfo;
      _tileSource = tileSource;
      CacheId = cacheId;
      // The extent is converted from the schema's projected units to WGS84 once, here, so later
      // reads cost nothing.
      Extent = MapTileProjections.ReProjectExtent( tileInfo.Extent, _tileSource.Schema );
    }

    public BitmapImage ImageSource
    {
      get
      {
        return _image;
      }
      private set
      {
        _image = value;
        OnTileLoaded();
      }
    }

    protected virtual void OnTileLoaded()
    {
      TileLoaded?.Invoke(this, EventArgs.Empty);
    }

    public void SetImageSource( BitmapImage image )
    {
      ImageSource = image;
    }

    public byte[] Download()
    {
      try
      {
        // Exceptions from the source are swallowed below and reported as null, just like a tile
        // the source doesn't return.
        var bytes = _tileSource?.GetTile(_tileInfo);
        if (bytes != null)
          using (var memoryStream = bytes != null && bytes.Length != 0 ? new MemoryStream(bytes.Length + 8) : new MemoryStream())
          {
            // Layout is [8-byte DateTime.ToBinary of UtcNow][tile bytes]; CacheOutdated and
            // CreateTileImage in the loader both depend on this 8-byte offset.
            var timeBinary = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
            memoryStream.Write(timeBinary, 0, 8);
            memoryStream.Write(bytes, 0, bytes.Length);
            // For a non-empty payload the capacity is exactly bytes.Length + 8, so the raw buffer
            // holds only header and payload, e.g. a 1000-byte tile yields a 1008-byte array.
            return memoryStream.GetBuffer();
          }
      }
      catch (HttpRequestException) 
      {
      }
      catch (Exception)
      {
      }
      return null;
    }

    public override bool Equals(object obj)
    {
      if (!(obj is BruTileMapTile))
        return false;
      return Equals((BruTileMapTile)obj);
    }

    public override int GetHashCode()
    {
      return ((_tileInfo != null ? _tileInfo.GetHashCode() : 0) * 397) ^
             (Extent != null ? Extent.GetHashCode() : 0);
    }

    public bool Equals( BruTileMapTile rhs )
    {
      if (CacheId != rhs.CacheId)
        return false;

      if (_tileInfo.Index.Col != rhs._tileInfo.Index.Col)
        return false;

      if (_tileInfo.Index.Row != rhs._tileInfo.Index.Row)
        return false;

      return _tileInfo.Index.Level == rhs._tileInfo.Index.Level;
    }

    public static bool operator ==( BruTileMapTile key1, BruTileMapTile key2 )
    {
      return object.Equals(key1, key2);
    }

    public static bool operator !=( BruTileMapTile key1, BruTileMapTile key2 )
    {
      return !object.Equals(key1, key2);
    }

    /// <summary>
    /// Example: CacheId "osm", level 5, column 17, row 9 gives "osm/5/17/9"; invariant culture
    /// keeps the digits the same in every locale.
    /// </summary>
    public string CacheKey => CacheId + "/" + _tileInfo.Index.Level.ToString(CultureInfo.InvariantCulture) + "/" + _tileInfo.Index.Col.ToString(CultureInfo.InvariantCulture) + "/" + _tileInfo.Index.Row.ToString(CultureInfo.InvariantCulture);
  }
}
