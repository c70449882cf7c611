/*
 * Event argument types that the geo plotter provider fills and raises for selection, asset picks,
 * pin drops, mouse activity, calibration and view centering. They carry data only, and most use
 * public fields rather than properties.
 */
using System;
using LorroZo.Core.Geo.Geometry;
using System.Windows;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter
{
	public class GeoPlotterVisualSelectionChangedEventArgs : EventArgs
	{
		/// <summary>
		/// A rectangle selection sets only Extent and leaves SelectionType at its default. Lasso
		/// steps set SelectionType.Polygon and fill Polygon instead.
		/// </summary>
		public SelectionType SelectionType;
		public GeographicExtent Extent;
		public Polygon Polygon;

	}

	public class GeoPlotterVisualSelectionCompleteEventArgs : EventArgs
	{
		public SelectionType SelectionType;
		public GeographicExtent Extent;
		public Polygon Polygon;
	}

	public class GeoPlotterVisualSelectedEventArgs : EventArgs
	{
		public VisualAsset Asset { get; set; }
		public bool ControlPressed { get; set; }
	}

	public class GeoPlotterVisualPinDroppedEventArgs : EventArgs
	{
		public double Latitude;
		public double Longitude;
	}

	public class GeoPlotterMouseEventArgs : EventArgs
	{
		public Point ScreenPosition;
		public double Latitude;
		public double Longitude;
		public bool MouseCaptured;
		public VisualAsset MouseOverAsset;
	}

	public class GeoPlotterVisualCalibrateEventArgs : EventArgs
	{
		/// <summary>
		/// Nullable because Calibrate forwards its optional lat_lon argument unchanged, while
		/// PixelPosition is always filled.
		/// </summary>
		public Point? GPSPosition;
		public Point PixelPosition;
	}

	public class GeoPlotterVisualCenterViewArgs : EventArgs
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}
}
