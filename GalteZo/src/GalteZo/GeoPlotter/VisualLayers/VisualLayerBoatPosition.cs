/*
 * A layer that draws the boat's position as exactly one visual component, built when the layer is
 * created. It watches the SonarViewerViewModel's Position property. On each change, it raises an
 * item-changed event for that component, which the provider relays as a redraw. It reports no
 * extent and is never counted in the plot's combined Extent.
 */
using System;
using GalteZo.WeakEventListeners;
using GalteZo.SonarViewer;
using GalteZo.GeoPlotter.DrawingVisuals;
using LorroZo.Core.Geo.Geometry;
using GalteZo.Core;
using System.ComponentModel;

namespace GalteZo.GeoPlotter.VisualLayers
{
	public class VisualLayerBoatPosition : ObservableObject, IVisualLayer
	{
		public SonarViewerViewModel SonarViewerViewModel { get; }

		public VisualLayerBoatPosition(SonarViewerViewModel sonarViewerViewModel)
		{
			this.SonarViewerViewModel = sonarViewerViewModel;
			// The listener is kept in a field because the weak event manager holds it only weakly.
			// It sends the current _boatPosition, so it picks up the latest instance built by
			// GenerateVisualComponents.
			_sonarViewerPropertyChanged = new WeakEventListener<PropertyChangedEventArgs>((object o, PropertyChangedEventArgs p) =>
			{
				VisualComponentItemChangedEvent?.Invoke(this, new VisualComponentItemChangedEventArgs(this._boatPosition));
			});
			PropertyChangedEventManager.AddListener(SonarViewerViewModel, _sonarViewerPropertyChanged, nameof(SonarViewerViewModel.Position));
			// Builds the component in the constructor, so GetVisualComponent(0) already returns it
			// when the provider adds this layer.
			GenerateVisualComponents();

		}

		readonly WeakEventListener<PropertyChangedEventArgs> _sonarViewerPropertyChanged;
		DrawingVisualBoatPosition _boatPosition;

		#region INotifyVisualComponents

		public VisualComponentItemChangedEvent VisualComponentItemChangedEvent { get; set; }
		public VisualComponentsChangedEvent VisualComponentsChangedEvent { get; set; }

		#endregion

		public bool ExtentProvider
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Replaces _boatPosition with a new instance on each call, including when the provider's
		/// GenerateVisualComponents walks all layers.
		/// </summary>
		public void GenerateVisualComponents()
		{
			_boatPosition = new DrawingVisualBoatPosition(this);
		}

		#region IVisualLayer

		public int VisualComponentCount
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Any index other than 0 throws, matching the fixed VisualComponentCount of 1.
		/// </summary>
		public DrawingVisualComponent GetVisualComponent(int index)
		{
			if (index != 0)
				throw new Exception("maximum of one item (index == 0) for VisualLayerRubberband");

			return _boatPosition;
		}

		public GeographicExtent Extent
		{
			get
			{
				return null;
			}
		}
		#endregion
	}
}
