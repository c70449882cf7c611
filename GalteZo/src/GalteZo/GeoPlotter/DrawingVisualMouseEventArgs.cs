/*
 * A plain pair of latitude and longitude values with public setters and no other data.
 */
using System.Windows;
using System.Windows.Controls;
using LorroZo.Core.Geo.Geometry;
using GalteZo.Core;

namespace GalteZo.GeoPlotter
{
    public class DrawingVisualMouseEventArgs
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }





}
