/*
 * Fetches tile images off the UI thread, first from a disk-backed FileCache and then from the tile
 * source. A pool thread serves cache hits at once and puts misses, undecodable entries and stale
 * entries into a shared queue. It then starts up to eight worker loops, counted in
 * _activeThreadCount, which drain that queue, download, decode and write good data back to the
 * cache. Decoded bitmaps are frozen and handed to their tile on the element's dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace GalteZo.MapTiles
{
  public class BruTileMapTileLoader
  {
    private readonly ConcurrentQueue<BruTileMapTile> _pendingTiles = new ConcurrentQueue<BruTileMapTile>();
    private readonly FrameworkElement _element;
    private int _activeThreadCount;
    private const int MaxParallelDownloads = 8;

    public BruTileMapTileLoader( FrameworkElement element )
    {
      _element = element;
    }

    static BruTileMapTileLoader()
    {
      Cache = new FileCache( "TileCache", Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "ValdeNoMapCache" ) );
      CacheExpiration = TimeSpan.FromDays( 30 );
      CacheUpdateAge = TimeSpan.FromDays( 30 );
    }

    private static FileCache Cache { get; set; }

    public static void ClearMapCache( string cacheId )
    {
      Cache?.ClearMapSourceCache( cacheId );
    }

    private static TimeSpan CacheExpiration { get; set; }

    private static TimeSpan CacheUpdateAge { get; set; }

    public void BeginGetTiles( IEnumerable<BruTileMapTile> tiles )
    {
      // The Where is evaluated here, on the caller's thread, so the pool thread works on a fixed
      // list of tiles that had no image yet.
      ThreadPool.QueueUserWorkItem( begin_get_tiles_async, new List<BruTileMapTile>( tiles.Where( t => t.ImageSource == null ) ) );
    }

    public void CancelGetTiles()
    {
      BruTileMapTile tile;
      // Only tiles not yet taken by a worker are dropped; downloads already under way still finish
      // and set their images.
      while ( _pendingTiles.TryDequeue( out tile ) ) { }
    }

    private void begin_get_tiles_async( object newTilesList )
    {
      foreach ( BruTileMapTile tile in newTilesList as List<BruTileMapTile>)
      {
        // A hit that decodes is shown at once, and if it is stale it is still queued for a
        // refresh; a hit that fails to decode is evicted and refetched.
        var data = Cache.Get( tile.CacheKey ) as byte[];
        if (data == null) 
         _pendingTiles.Enqueue(tile);
        else if ( !CreateTileImage( tile, data ) )
        {
          Cache.Remove( tile.CacheKey );
          _pendingTiles.Enqueue( tile );
        }
        else if (CacheOutdated(data))
          _pendingTiles.Enqueue(tile);
      }

      // Example: with no active workers, 3 pending tiles start 3 workers and 20 pending tiles
      // start 8.
      while ( _activeThreadCount < Math.Min(_pendingTiles.Count, BruTileMapTileLoader.MaxParallelDownloads))
      {
        Interlocked.Increment(ref _activeThreadCount);
        ThreadPool.QueueUserWorkItem(DownloadTiles);
      }
    }

    private static bool CacheOutdated(byte[] buffer)
    {
      var cacheDateTime = DateTime.FromBinary(BitConverter.ToInt64(buffer, 0));
      // Example: data stamped 31 days ago plus the 30-day CacheUpdateAge falls before now, so the
      // tile is queued for download again.
      return cacheDateTime + CacheUpdateAge < DateTime.UtcNow;
    }

    private bool CreateTileImage( BruTileMapTile tile, byte[] data )
    {
      try
      {
        using ( var memoryStream = new MemoryStream( data, 8, data.Length - 8, false ) )
        {
          var bitmap = new BitmapImage();
          bitmap.BeginInit();
          // OnLoad reads the whole stream during EndInit, so disposing the MemoryStream afterwards
          // keeps the pixels; Freeze lets the bitmap be used on the dispatcher thread.
          bitmap.CacheOption = BitmapCacheOption.OnLoad;
          bitmap.StreamSource = memoryStream;
          bitmap.EndInit();
          bitmap.Freeze();
          _element.Dispatcher.BeginInvoke( (Action)( () => tile.SetImageSource( bitmap ) ), DispatcherPriority.Background );
          return true;
        }
      }
      catch ( Exception )
      {
      }
      return false;
    }

    private void DownloadTiles( object o )
    {
      while ( true )
      {
        BruTileMapTile tile;

        if ( !_pendingTiles.TryDequeue( out tile ) ) 
          break;

        // Only data that decodes is written to the cache below, so a download that fails to decode
        // is never stored.
        var data = tile.Download();

        if ( data != null )
          if ( CreateTileImage( tile, data ) )
            Cache?.Set(tile.CacheKey, data, new CacheItemPolicy()
            {
              SlidingExpiration = CacheExpiration
            });
      }
      Interlocked.Decrement( ref _activeThreadCount );
    }
  }
}
