/*
 * Wraps a BackgroundImage model for display. The extent, visibility and opacity are read from and
 * written to the model, and the wrapper also tries to open the file as an MBTiles tile store. The
 * name and availability are fixed when the wrapper is constructed.
 */
using System;
using System.IO;
using GalteZo.GeoPlotter;
using GalteZo.MapTiles;
using GalteZo.Models;
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.ViewModels
{
    public class BackgroundImageViewModel : VisualAsset
    {
        public BackgroundImage Image { get; }
        public MbTiles MBTiles { get; }
        public string Name { get; }

        public string FullFilename => Image.FullFilename;
        public bool Available { get; }

        public BackgroundImageViewModel(BackgroundImage image)
        {
            Image = image;
            try
            {
                // If the file cannot be opened as MBTiles, the exception is swallowed and MBTiles
                // stays null, so callers must check it before use.
                MBTiles = new MbTiles(Image.FullFilename);
            }
            catch (Exception)
            {
                // ignored
            }
            Name = Path.GetFileNameWithoutExtension(image.FullFilename);
            // Checked once, at construction; a file deleted or restored later does not change this
            // value.
            Available = File.Exists(image.FullFilename);
        }

        public override GeographicExtent Extent => Image.Extent;

        public bool Visible
        {
            get { return Image.Visible; }
            set
            {
                // Setting the value writes straight into the model object, so the change is also
                // visible through WorkspaceModel, which holds the same BackgroundImage.
                Image.Visible = value;
                NotifyPropertyChanged("Visible");
            }
        }
        public double Opacity
        {
            get { return Image.Opacity; }
            set
            {
                Image.Opacity = value;
                NotifyPropertyChanged("Opacity");
            }
        }
    }
}
