/*
 * Gathers the settings for a tile source fetched over HTTP and, on OK, builds a
 * BruTileHttpMapTileSource from them. Given an existing HTTP source, the constructor copies its
 * fields in so the dialog opens pre-filled; any other source is still kept as EditMapSource, but
 * the fields keep their defaults. CanExecuteOK requires a URL and, when server nodes are on, a
 * node list.
 */
using GalteZo.MapTiles;
using BruTile;
using System;
using System.Linq;

namespace GalteZo.ViewModels
{
    public class AddHTTPMapSourceViewModel : AddMapSourceViewModel
    {
        public override string WindowTitle => (EditMapSource == null ? "Add" : "Edit") + " HTTP Map Source";

        // Properties
        public string URL { get; set; }

        private int _minZoom;
        public int MinZoom
        {
            get
            {
                return _minZoom;
            }
            set
            {
                // Invalid values are ignored without notification: the minimum must be at least 0
                // and strictly below MaxZoom. With MaxZoom at 20, setting 20 or -1 keeps the old
                // value.
                if (value < 0 || value >= MaxZoom)
                    return;
                _minZoom = value;
                NotifyPropertyChanged("MinZoom");
            }
        }

        private int _maxZoom = 20;
        public int MaxZoom
        {
            get
            {
                return _maxZoom;
            }
            set
            {
                // The matching rule for the maximum: it must stay above MinZoom and be at most 22.
                if (value <= MinZoom || value > 22)
                    return;
                _maxZoom = value;
                NotifyPropertyChanged("MaxZoom");
            }
        }

        private YAxis _yAxis = YAxis.OSM;
        public YAxis YAxis
        {
            get
            {
                return _yAxis;
            }
            set
            {
                _yAxis = value;
                NotifyPropertyChanged("YAxis");
            }
        }

        public bool UseServerNodes { get; set; }
        public string ServerNodes { get; set; }

        public AddHTTPMapSourceViewModel(BruTileMapTileSource editMapTileSource)
        {
            EditMapSource = editMapTileSource;
            if (EditMapSource is BruTileHttpMapTileSource)
            {
                var editHTTP = (BruTileHttpMapTileSource)EditMapSource;
                FriendlyName = editHTTP.FriendlyName;
                // MinZoom is assigned before MaxZoom, so the loaded minimum is checked against the
                // current maximum (20 by default), not the loaded one.
                MinZoom = editHTTP.MinZoom;
                MaxZoom = editHTTP.MaxZoom;
                YAxis = editHTTP.YAxis;
                URL = editHTTP.MapTileUrl;
                UseServerNodes = editHTTP.UsesServerNodes;
                // Turns the stored node array back into the comma-separated text the user edits; a
                // null array becomes an empty string.
                ServerNodes = editHTTP.ServerNodes != null ? 
                    string.Join(",", editHTTP.ServerNodes).TrimEnd(',') : string.Empty;
            }
        }

        protected override bool CanExecuteOK()
        {
            bool validURL = !string.IsNullOrEmpty(URL);
            // With nodes off, an empty node string is accepted.
            bool validServerNodes = (!UseServerNodes || (UseServerNodes && !string.IsNullOrEmpty(ServerNodes)));
            return validURL && validServerNodes;
        }

        protected override void OK()
        {
            if (UseServerNodes && !string.IsNullOrEmpty(ServerNodes))
            {
                // Split on commas and trimmed, so "a, b" yields "a" and "b".
                var serverNodes = ServerNodes.Split(',').Select(p => p.Trim()).ToArray();
                // Editing keeps the old source's CacheId; a new source gets a fresh GUID string.
                NewMapSource = new BruTileHttpMapTileSource(FriendlyName, URL, MinZoom, MaxZoom, YAxis, UseServerNodes, serverNodes)
                {
                    CacheId = EditMapSource == null ? Guid.NewGuid().ToString() : EditMapSource.CacheId
                };
            }
            else
            {
                // Passes null for the node array whenever the node text is empty, even if
                // UseServerNodes is set; CanExecuteOK normally stops that case.
                NewMapSource = new BruTileHttpMapTileSource(FriendlyName, URL, MinZoom, MaxZoom, YAxis, UseServerNodes, null)
                {
                    CacheId = EditMapSource == null ? Guid.NewGuid().ToString() : EditMapSource.CacheId
                };
            }

            // Called only after NewMapSource is assigned, so the base OK can read the result.
            base.OK();
        }
    }
}
