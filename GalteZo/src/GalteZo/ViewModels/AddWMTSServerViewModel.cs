/*
 * Tests a WMTS capabilities URL before it is saved. ConnectCommand is enabled only for a
 * well-formed absolute URL; Connect downloads and parses the capabilities into TileSources and
 * calls OK only if that succeeds. On failure the exception message is shown and OK is not called.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using BruTile;
using BruTile.Wmts;
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    public class AddWMTSServerViewModel : DialogPopupViewModel
    {
        // Properties
        public string FriendlyName { get; set; } = "WMTSServer";
        public string URL { get; set; }
        public IEnumerable<ITileSource> TileSources { get; private set; }

        public ICommand ConnectCommand
        {
            get
            {
                return new DelegateCommand(p => Connect(),
                    p => WellFormedUrl(URL));
            }
        }

        private bool WellFormedUrl(string url)
        {
            return Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        protected void Connect()
        {
            try
            {
                // Blocks on the download's Result, so the calling thread waits for the response;
                // any failure lands in the catch below.
                using (var httpClient = new HttpClient())
                using (var response = httpClient.GetStreamAsync(URL))
                    TileSources = WmtsParser.Parse(response.Result, BoundingBoxAxisOrderInterpretation.Natural);
                OK();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
