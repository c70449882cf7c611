/*
 * Lets the user pick a saved WMTS server, download its capabilities and choose one layer and tile
 * matrix, which OK turns into a BruTileWmtsMapTileSource. Connect fills TileSources with the
 * parsed sources whose SRS passes ValidSRS; SelectedWMTSServer and SelectedTileSource then feed
 * OK. The server list comes from UserSettingsSerializer and is written back whole whenever a
 * server is added. When editing, the constructor starts RestoreWMTSSelection, which reselects the
 * server, reconnects and then reselects the matching row.
 */
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.MapTiles;
using GalteZo.UserSettings;
using BruTile.Web;
using BruTile.Wmts;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BruTile;

namespace GalteZo.ViewModels
{
    public class AddWMTSMapSourceViewModel : AddMapSourceViewModel
    {
        /// <summary>
        /// A single client serves every Connect for the life of this dialog.
        /// </summary>
        private readonly HttpClient _httpClient;
        private bool _noValidWMTSLayers;

        public ObservableCollection<TileSourceRow> TileSources { get; }
        private ObservableCollection<SerializableWMTSServerDetails> _WMTSSources;
        private SerializableWMTSServerDetails _selectedWMTSServer;
        private TileSourceRow _tileSourceRow;

        // Properties
        public override string WindowTitle => (EditMapSource == null ? "Add" : "Edit") + " WMTS Map Source";

        public bool NoValidWMTSLayers
        {
            get { return _noValidWMTSLayers; }
            set
            {
                _noValidWMTSLayers = value;
                NotifyPropertyChanged("NoValidWMTSLayers");
            }
        }

        public AddWMTSMapSourceViewModel(BruTileMapTileSource editMapSource)
        {
            TileSources = new ObservableCollection<TileSourceRow>();
            _httpClient = new HttpClient();

            // If no list has been saved, _WMTSSources stays null and the WMTSSources getter
            // creates an empty one on first read.
            var wmtsConfig = UserSettingsSerializer.WMTSServers;
            if (wmtsConfig != null)
                _WMTSSources = new ObservableCollection<SerializableWMTSServerDetails>(wmtsConfig.MapSources);

            if (editMapSource != null)
            {
                EditMapSource = editMapSource;
                FriendlyName = editMapSource?.FriendlyName;
                // A source that isn't WMTS arrives as null, and RestoreWMTSSelection returns at
                // once.
                RestoreWMTSSelection(editMapSource as BruTileWmtsMapTileSource);
            }
        }

        /// <summary>
        /// Runs as async void: the constructor returns before the download finishes, and the
        /// selection is restored afterwards.
        /// </summary>
        private async void RestoreWMTSSelection(BruTileWmtsMapTileSource mapSource)
        {
            if (mapSource == null) return;

            // Servers match only by exact, case-sensitive URL equality with the stored
            // capabilities URL; with no match nothing is selected.
            var server = WMTSSources.FirstOrDefault(p => p.Url.Equals(mapSource.GetCapabilitiesUrl));
            if (server == null)
                return;
            SelectedWMTSServer = server;
            await Connect();

            // A row matches only when both the layer name and the tile matrix set name equal the
            // stored ones; a null name never matches.
            var tileSourceRow = TileSources.FirstOrDefault(p => (p.LayerName?.Equals(mapSource.MapLayerName) ?? false)
                                                             && (p.TileMatrix?.Equals(mapSource.TileMatrixSetName) ?? false));
            if (tileSourceRow != null)
                SelectedTileSource = tileSourceRow;
            // The selection changed without user input, so commands such as OK are asked to
            // re-evaluate CanExecute.
            CommandManager.InvalidateRequerySuggested();
        }

        protected override bool CanExecuteOK()
        {
            return SelectedTileSource != null;
        }

        protected override void OK()
        {
            if (SelectedTileSource != null)
                NewMapSource = new BruTileWmtsMapTileSource(FriendlyName, SelectedWMTSServer?.Url, SelectedTileSource.LayerName, SelectedTileSource.TileMatrix)
                {
                    CacheId = EditMapSource == null ? Guid.NewGuid().ToString() : EditMapSource.CacheId
                };
            base.OK();
        }

        private bool ValidSRS(ITileSource source)
        {
            CrsIdentifier identifier;
            // One fixed substring of the SRS text is rewritten before CrsIdentifier.TryParse;
            // unparseable text or a non-numeric identifier gives false.
            if (CrsIdentifier.TryParse(source?.Schema.Srs.Replace("6.18:3", "6.18.3"), out identifier))
            {
                int crs;
                if (!int.TryParse(identifier.Identifier, out crs))
                    return false;
                // 900913 is treated as 3857, so only sources whose numeric CRS is 3857 or 900913
                // are listed.
                if (crs == 900913)
                    crs = 3857;
                return crs == 3857;
            }

            return false;
        }

        public ObservableCollection<SerializableWMTSServerDetails> WMTSSources
        {
            get { return _WMTSSources ?? (_WMTSSources = new ObservableCollection<SerializableWMTSServerDetails>()); }
        }

        public SerializableWMTSServerDetails SelectedWMTSServer
        {
            get { return _selectedWMTSServer; }
            set
            {
                _selectedWMTSServer = value;
                NotifyPropertyChanged("SelectedWMTSServer");
            }
        }

        public TileSourceRow SelectedTileSource
        {
            get { return _tileSourceRow; }
            set
            {
                _tileSourceRow = value;
                NotifyPropertyChanged("SelectedTileSource");
            }
        }

        public ICommand AddWMTSServerCommand
        {
            get
            {
                return new DelegateCommand(p => AddWMTSServer());
            }
        }

        private void AddWMTSServer()
        {
            var vm = new AddWMTSServerViewModel();
            var dlg = new AddWMTSServerWindow
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = vm
            };

            // A server is added only if the sub-dialog returned true and its Connect managed to
            // parse capabilities into TileSources.
            if (dlg.ShowDialog() == true && vm.TileSources != null)
            {
                var source = new SerializableWMTSServerDetails()
                {
                    FriendlyName = vm.FriendlyName,
                    Url = vm.URL
                };
                WMTSSources.Add(source);
                SelectedWMTSServer = source;

                // The whole list, new server included, replaces the saved setting.
                UserSettingsSerializer.WMTSServers = new SerializableWMTSServerDetailsCollection()
                { MapSources = WMTSSources.ToList() };
                // Connect is started but not awaited, so this method returns while the download
                // runs.
                Connect();
            }
        }

        private bool _enableControls = true;
        public bool EnableControls
        {
            get { return _enableControls; }
            set
            {
                _enableControls = value;
                NotifyPropertyChanged("EnableControls");
            }
        }

        private bool _connectingToWMTS = false;
        public bool ConnectingToWMTS
        {
            get { return _connectingToWMTS; }
            set
            {
                _connectingToWMTS = value;
                // Controls are disabled exactly while a connection is in progress.
                EnableControls = !value;
                NotifyPropertyChanged("ConnectingToWMTS");
            }
        }

        public ICommand ConnectCommand
        {
            get
            {
                return new DelegateCommand(p => Connect(),
                    p => SelectedWMTSServer != null);
            }
        }

        private async Task Connect()
        {
            // Old rows and the old selection are cleared first, so a failed or empty fetch never
            // leaves stale results.
            NoValidWMTSLayers = false;
            ConnectingToWMTS = true;
            TileSources.Clear();
            SelectedTileSource = null;
            try
            {
                // Any exception from the download or the parsing is shown in a message box rather
                // than rethrown.
                using (var response = await _httpClient.GetStreamAsync(SelectedWMTSServer?.Url))
                {
                    var validSources = WmtsParser.Parse(response, BoundingBoxAxisOrderInterpretation.Natural)
                                                 .Where(ValidSRS);
                    foreach (var s in validSources)
                        TileSources.Add(new TileSourceRow(s));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                ConnectingToWMTS = false;
                // Runs after success or failure; no rows at all, whether from an error or because
                // no layer passed ValidSRS, sets NoValidWMTSLayers.
                if (TileSources.Count == 0)
                    NoValidWMTSLayers = true;
            }
        }
    }
}
