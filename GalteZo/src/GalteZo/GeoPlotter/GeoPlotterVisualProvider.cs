/*
 * Combines many visual layers into one drawable source for the geo plotter, and turns plotter
 * input into events. Layers live in a SortedDictionary keyed by z-order, so every walk over them
 * (rendering, counting, flat indexing, extent union) runs from the lowest key to the highest, and
 * in insertion order within a key: background map at -3, primary assets at 0, the two rubberbands
 * and the lasso at 400, the ruler at 600. Each added layer's change events are relayed through
 * this object's own VisualComponentItemChangedEvent and VisualComponentsChangedEvent, so a view
 * needs only one subscription. Input methods such as SelectionChanged, MouseMoved or PinDropped
 * only wrap their arguments and raise the matching delegate property, and SetSelectionManager
 * wires four of those to a SelectionManager.
 */
using LorroZo.Core.Geo.Geometry;
using GalteZo.Core;
using GalteZo.GeoPlotter.VisualLayers;
using GalteZo.ViewModels;
using GalteZo.WeakEventListeners;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace GalteZo.GeoPlotter
{
	/// <summary>
	/// Acts as the single INotifyVisualComponents source for the plot: it owns the layer table,
	/// forwards layer notifications with itself as sender, and exposes flattened component counts
	/// and indices across all layers.
	/// </summary>
	public class GeoPlotterVisualProvider : ObservableObject, INotifyVisualComponents
	{
		public SelectionManager SelectionManager { get; private set; }
		/// <summary>
		/// Unhooks the previous manager before hooking the new one, so a replaced manager stops
		/// receiving selection and double-click events. Passing null only detaches the current
		/// manager.
		/// </summary>
		public void SetSelectionManager(SelectionManager selectionManager)
		{
			if (SelectionManager != null)
			{
				GeoPlotterVisualSelectionChanged -= SelectionManager.OnGeoPlotterVisualSelectionChanged;
				GeoPlotterVisualSelectionComplete -= SelectionManager.OnGeoPlotterVisualSelectionComplete;
				GeoPlotterVisualSelected -= SelectionManager.OnGeoPlotterVisualSelected;
				GeoPlotterVisualDoubleClickVisual -= SelectionManager.OnGeoPlotterDoubleClickVisual;
			}
			this.SelectionManager = selectionManager;
			if (SelectionManager != null)
			{
				GeoPlotterVisualSelectionChanged += SelectionManager.OnGeoPlotterVisualSelectionChanged;
				GeoPlotterVisualSelectionComplete += SelectionManager.OnGeoPlotterVisualSelectionComplete;
				GeoPlotterVisualSelected += SelectionManager.OnGeoPlotterVisualSelected;
				GeoPlotterVisualDoubleClickVisual += SelectionManager.OnGeoPlotterDoubleClickVisual;
			}
		}

		/// <summary>
		/// Kept in fields because the WPF weak event managers hold listeners only weakly. A
		/// listener held only in a local could be collected, and its callbacks would then stop.
		/// </summary>
		private readonly WeakEventListener<PropertyChangedEventArgs> _visual_layer_property_changed_listener;
		private readonly WeakEventListener<VisualComponentsChangedEventArgs> _visual_components_changed_listener;
		private readonly WeakEventListener<VisualComponentItemChangedEventArgs> _visual_component_item_changed_listener;
		private readonly WeakEventListener<EventArgs> _units_changed_listener;
		private VisualLayerRubberband _visual_layer_selection_box;

		/// <summary>
		/// Filled lazily by the DesiredExtent getter from Extent. Setting it to null makes the next
		/// read derive it again.
		/// </summary>
		private GeographicExtent _desired_extent;

		/// <summary>
		/// Because we are limited by the aspect ratio of the render area, the extent that gets rendered may
		/// differ from the DesiredExtent, we capture here which extent we actually rendered.
		/// </summary>
		GeographicExtent _render_size_in_map_coords;

		/// <summary>
		/// Mirrored into _visual_layer_selection_box by the SelectionBox setter, so the rubberband
		/// layer draws whatever box is stored here.
		/// </summary>
		GeographicExtent _selection_box;

		GeographicExtent _zoom_box;

		readonly VisualLayerRubberband _visual_layer_zoom_box;
		readonly VisualLayerLassoSelection _visualLayerLassoSelection;

		/// <summary>
		/// Null whenever ShowBackgroundMap is false. Otherwise it holds the tiled map layer
		/// registered at z-order -3.
		/// </summary>
		VisualLayerTiledMap _background_map;
		bool _show_background_map;

		readonly VisualLayerVisualAssets _primaryLayer;

		/// <summary>
		/// The order matters. The listeners are created before any AddVisualLayer call, because
		/// AddVisualLayer registers them on each layer. Layers then go in at their z-orders, and
		/// every insertion raises VisualComponentsChangedEvent with the layer's current components.
		/// </summary>
		public GeoPlotterVisualProvider(VisualLayerVisualAssets primary_layer)
		{
			_primaryLayer = primary_layer;

			// watch for changes to a layer Extents
			_visual_layer_property_changed_listener = new WeakEventListener<PropertyChangedEventArgs>(OnPrimaryLayerPropertyChanged);
			// An empty property name subscribes to every property change of the primary layer.
			// OnPrimaryLayerPropertyChanged then filters for Extent.
			PropertyChangedEventManager.AddListener(_primaryLayer, _visual_layer_property_changed_listener, string.Empty);

			_visual_components_changed_listener = new WeakEventListener<VisualComponentsChangedEventArgs>(OnVisualVisualComponentsChanged);
			_visual_component_item_changed_listener = new WeakEventListener<VisualComponentItemChangedEventArgs>(OnVisualComponentItemChanged);
			_units_changed_listener = new WeakEventListener<EventArgs>(OnUnitsChanged);
			// One listener serves all four display settings, so a change to any of GPS, depth,
			// speed or distance units rebuilds the background map.
			PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _units_changed_listener, nameof(ApplicationSettingsViewModel.GPSDisplaySetting));
			PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _units_changed_listener, nameof(ApplicationSettingsViewModel.DepthDisplaySetting));
			PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _units_changed_listener, nameof(ApplicationSettingsViewModel.SpeedDisplaySetting));
			PropertyChangedEventManager.AddListener(ApplicationSettingsViewModel.Instance, _units_changed_listener, nameof(ApplicationSettingsViewModel.DistanceUnitsSetting));

			// Runs before the primary layer is added. The map sits at -3, below the primary
			// layer's 0, so it renders first and lies underneath.
			ShowBackgroundMap = true;
			AddVisualLayer(0, primary_layer);

			// selection box listener for selection events.
			_visual_layer_selection_box = new VisualLayerRubberband(VisualLayerRubberband.eMarqueeType.Rubberband);
			// The selection box, zoom box and lasso share key 400 and keep this insertion order
			// within it.
			AddVisualLayer(400, _visual_layer_selection_box);

			_visual_layer_zoom_box = new VisualLayerRubberband(VisualLayerRubberband.eMarqueeType.Zoombox);
			AddVisualLayer(400, _visual_layer_zoom_box);

			_visualLayerLassoSelection = new VisualLayerLassoSelection(VisualLayerLassoSelection.eSelectionType.Lasso);
			AddVisualLayer(400, _visualLayerLassoSelection);

			VisualLayerRuler = new VisualLayerRuler(false);
			AddVisualLayer(600, VisualLayerRuler);
		}

		/// <summary>
		/// Setting false removes the current tiled map layer, and setting true then creates and
		/// adds a fresh one. When the map is hidden, nothing happens, and the new units apply once
		/// it is next shown.
		/// </summary>
		private void OnUnitsChanged(object sender, EventArgs args)
		{
			// refresh the background map we can't just dynamically switch out the files, and reloading the renders
			// everything makes sense
			if (ShowBackgroundMap)
			{
				ShowBackgroundMap = false;
				ShowBackgroundMap = true;
			}
		}

		public ContextMenuGenerator ContextMenuGenerator { get; set; }
		public Point? MousePosition { get; set; } // is not set when mouse not in area

		public VisualLayerRuler VisualLayerRuler { get; set; }

		/// <summary>
		/// Only raises GeoPlotterVisualCenterView. Whatever subscribes to that event does the
		/// actual centering.
		/// </summary>
		public void center_on_position(double latitude, double longitude)
		{
			GeoPlotterVisualCenterView?.Invoke(this, new GeoPlotterVisualCenterViewArgs() { Latitude = latitude, Longitude = longitude });
		}

		/// <summary>
		/// On first read, or after being set to null, the getter snapshots a clone of the combined
		/// Extent. Later changes to layer extents therefore do not move the desired view until it
		/// is set again.
		/// </summary>
		public GeographicExtent DesiredExtent
		{
			get
			{
				if (_desired_extent == null && this.Extent != null)
					_desired_extent = this.Extent.Clone();

				return _desired_extent;
			}

			set
			{
				_desired_extent = value;
				NotifyPropertyChanged("DesiredExtent");

			}
		}

		/// <summary>
		/// Because we are limited by the aspect ratio of the render area, the extent that gets rendered may
		/// differ from the DesiredExtent, we capture here which extent we actually rendered.
		/// </summary>
		public GeographicExtent RenderExtent
		{
			get
			{
				return this._render_size_in_map_coords;
			}

			set
			{
				_render_size_in_map_coords = value;
				NotifyPropertyChanged("RenderExtent");
			}
		}

		/// <summary>
		/// The setter also pushes the value into the selection rubberband layer, so assigning null
		/// here hides the drawn box.
		/// </summary>
		public GeographicExtent SelectionBox
		{
			get
			{
				return _selection_box;
			}
			set
			{
				_selection_box = value;
				_visual_layer_selection_box.Extent = value;
				NotifyPropertyChanged("SelectionBox");
			}
		}

		/// <summary>
		/// Works like SelectionBox, but drives the zoom-box rubberband layer.
		/// </summary>
		public GeographicExtent ZoomBox
		{
			get
			{
				return _zoom_box;
			}
			set
			{
				_zoom_box = value;
				_visual_layer_zoom_box.Extent = value;
				NotifyPropertyChanged("ZoomBox");
			}
		}

		public string MapLicenseFileName
		{
			get
			{
				return "TODO";
			}
		}

		/// <summary>
		/// Both branches notify MapLicenseFileName as well, because the license text is tied to
		/// whether a map is shown.
		/// </summary>
		public bool ShowBackgroundMap
		{
			get { return this._show_background_map; }
			set
			{
				this._show_background_map = value;

				if (!this._show_background_map)
				{
					if (this._background_map != null)
						RemoveVisualLayer(this._background_map);

					this._background_map = null;
				}
				else
				{
					// Setting true while already true replaces the existing tiled map layer.
					if (this._background_map != null)
						RemoveVisualLayer(this._background_map);
					this._background_map = new VisualLayerTiledMap();

					AddVisualLayer(-3, this._background_map);
				}

				NotifyPropertyChanged("ShowBackgroundMap");
				NotifyPropertyChanged("MapLicenseFileName");
			}
		}

		/// <summary>
		/// Starts at 1.0 from the _grid_resolution initializer. The setter notifies, but does not
		/// check or clamp the value.
		/// </summary>
		public double GridResolution
		{
			get
			{
				return this._grid_resolution;
			}

			set
			{
				this._grid_resolution = value;
				NotifyPropertyChanged("GridResolution");
			}
		}

		/// <summary>
		/// Returns a new empty list on every call, so this provider adds no context menu items.
		/// </summary>
		public IEnumerable<MenuItem> ProvideMenuItems()
		{
			return new List<MenuItem>();
		}

		double _grid_resolution = 1.0;



		public Size RenderSize { get; set; }  // render size in pixels.

		public GeographicExtent DisplayedExtent { get; set; }  // displayed extent considering aspect ratio and size of map.

		/// <summary>
		/// With no primary extent, the result is GeographicExtent.WholeWorld, so it is never null
		/// on that path. Otherwise it starts from a clone of the primary extent and unions in every
		/// layer whose ExtentProvider is true. The primary layer is met again in that loop and
		/// unions with itself. Layers such as VisualLayerBoatPosition return false and never widen
		/// the result.
		/// </summary>
		public GeographicExtent Extent
		{
			get
			{
				if (_primaryLayer.Extent == null)
				{
					return GeographicExtent.WholeWorld;
				}
				else
				{
					GeographicExtent extent = _primaryLayer.Extent.Clone();

					foreach (var iter in _visualLayers)
						foreach (IVisualLayer layer in iter.Value)
						{
							// only include layers that have legitimate extents (false for zoombox and rubberband selection markers)
							if (layer.ExtentProvider == true)
								extent = extent.Union(layer.Extent);
						}

					return extent;
				}
			}
		}

		/// <summary>
		/// These are delegate-typed properties, not events. A += from outside this assembly does
		/// not compile, because it needs the internal setter.
		/// </summary>
		public GeoPlotterVisualSelectionChangedEvent GeoPlotterVisualSelectionChanged { get; internal set; }
		public GeoPlotterVisualSelectionCompleteEvent GeoPlotterVisualSelectionComplete { get; internal set; }
		public GeoPlotterVisualSelectedEvent GeoPlotterVisualSelected { get; internal set; }
		public GeoPlotterVisualDoubleClickVisualEvent GeoPlotterVisualDoubleClickVisual { get; internal set; }
		public GeoPlotterVisualPinDroppedEvent GeoPlotterVisualPinDropped { get; internal set; }
		public GeoPlotterVisualZoomChangedEvent GeoPlotterVisualZoomChanged { get; internal set; }
		public GeoPlotterVisualCalibrateEvent GeoPlotterVisualCalibrate { get; internal set; }
		public GeoPlotterVisualMouseMovedEvent GeoPlotterVisualMouseMoved { get; internal set; }
		public GeoPlotterVisualMouseDownEvent GeoPlotterVisualMouseDown { get; internal set; }
		public GeoPlotterVisualMouseUpEvent GeoPlotterVisualMouseUp { get; internal set; }
		public GeoPlotterVisualMouseLeaveEvent GeoPlotterVisualMouseLeave { get; internal set; }
		public GeoPlotterVisualCenterView GeoPlotterVisualCenterView { get; internal set; }

		#region Events

		/// <summary>
		/// Only a non-null Extent change is relayed. If the primary layer's extent becomes null, no
		/// Extent notification is sent, even though Extent would then report WholeWorld.
		/// </summary>
		private void OnPrimaryLayerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "Extent" && _primaryLayer.Extent != null)
				NotifyPropertyChanged("Extent");
		}

		#endregion

		void OnGeoPlotterStateHolderPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
		}

		/// <summary>
		/// SelectionManager must have been set through SetSelectionManager, because it is
		/// dereferenced here. The method returns true, and raises the event with null args, only
		/// when selection is enabled and exactly one asset is selected. With zero or two selected
		/// assets, it returns false so the caller can handle the double-click another way.
		/// </summary>
		public bool DoubleClick()
		{
			if (this.SelectionManager.SelectionEnabled && this.SelectionManager.SelectedAssets.Count == 1)
			{
				GeoPlotterVisualDoubleClickVisual?.Invoke(this, null);
				return true;
			}
			return false;
		}

		public void VisualSelected(VisualAsset asset, bool controlPressed = false)
		{
			GeoPlotterVisualSelected?.Invoke(this, new GeoPlotterVisualSelectedEventArgs() { Asset = asset, ControlPressed = controlPressed });
		}

		/// <summary>
		/// Stores the box first, so the rubberband layer redraws, then raises the event with only
		/// Extent set. SelectionType keeps its default value.
		/// </summary>
		public void SelectionChanged(GeographicExtent selection_extent)
		{
			SelectionBox = selection_extent;
			GeoPlotterVisualSelectionChanged?.Invoke(this, new GeoPlotterVisualSelectionChangedEventArgs() { Extent = selection_extent });
		}

		/// <summary>
		/// Leaves SelectionBox as it is. Clearing the drawn box is up to the caller, for example by
		/// assigning null to SelectionBox.
		/// </summary>
		public void SelectionComplete(GeographicExtent selection_extent)
		{
			GeoPlotterVisualSelectionComplete?.Invoke(this, new GeoPlotterVisualSelectionCompleteEventArgs() { Extent = selection_extent });
		}

		/// <summary>
		/// Every lasso step raises SelectionChanged with SelectionType.Polygon and the lasso
		/// layer's current polygon, so listeners always see the whole shape, not just the newest
		/// point.
		/// </summary>
		public void StartLassoSelection(LorroZo.Core.Geo.Geometry.Point startPoint)
		{
			_visualLayerLassoSelection.StartSelection(startPoint);
			GeoPlotterVisualSelectionChanged?.Invoke(this, new GeoPlotterVisualSelectionChangedEventArgs() { SelectionType = SelectionType.Polygon, Polygon = _visualLayerLassoSelection.Lasso.Polygon });
		}

		/// <summary>
		/// Extend the current lassoselection
		/// </summary>
		/// <param name="newPoint"></param>
		public void ExtendLassoSelection(LorroZo.Core.Geo.Geometry.Point newPoint)
		{
			_visualLayerLassoSelection.ExtendSelection(newPoint);
			GeoPlotterVisualSelectionChanged?.Invoke(this, new GeoPlotterVisualSelectionChangedEventArgs() { SelectionType = SelectionType.Polygon, Polygon = _visualLayerLassoSelection.Lasso.Polygon });
		}

		/// <summary>
		/// Also raises SelectionChanged after clearing, so listeners receive the emptied lasso
		/// polygon.
		/// </summary>
		public void ClearLassoSelection()
		{
			_visualLayerLassoSelection.ClearSelection();
			GeoPlotterVisualSelectionChanged?.Invoke(this, new GeoPlotterVisualSelectionChangedEventArgs() { SelectionType = SelectionType.Polygon, Polygon = _visualLayerLassoSelection.Lasso.Polygon });
		}

		/// <summary>
		/// Takes longitude first and latitude second, the reverse of center_on_position. Callers
		/// must match this order.
		/// </summary>
		public void PinDropped(double longitude, double latitude)
		{
			GeoPlotterVisualPinDropped?.Invoke(this, new GeoPlotterVisualPinDroppedEventArgs() { Longitude = longitude, Latitude = latitude });
		}

		/// <summary>
		/// The pixel position is always sent. The GPS position is passed through as given,
		/// including null.
		/// </summary>
		public void Calibrate(Point pixel_position, Point? lat_lon)
		{
			GeoPlotterVisualCalibrate?.Invoke(this, new GeoPlotterVisualCalibrateEventArgs() { PixelPosition = pixel_position, GPSPosition = lat_lon });
		}

		/// <summary>
		/// Forwards all five values unchanged in one args object. MouseDown and MouseUp fill only a
		/// subset of the same type.
		/// </summary>
		public void MouseMoved(Point screenPosition, double longitude, double latitude, bool captured, VisualAsset mouseOverAsset)
		{
			GeoPlotterVisualMouseMoved?.Invoke(this, new GeoPlotterMouseEventArgs() { ScreenPosition = screenPosition, Longitude = longitude, Latitude = latitude, MouseCaptured = captured, MouseOverAsset = mouseOverAsset });
		}

		public void MouseDown(double longitude, double latitude, VisualAsset mouseOverAsset)
		{
			GeoPlotterVisualMouseDown?.Invoke(this, new GeoPlotterMouseEventArgs() { Longitude = longitude, Latitude = latitude, MouseOverAsset = mouseOverAsset });
		}

		public void MouseUp(double longitude, double latitude)
		{
			GeoPlotterVisualMouseUp?.Invoke(this, new GeoPlotterMouseEventArgs() { Longitude = longitude, Latitude = latitude });
		}

		/// <summary>
		/// Carries latitude and longitude 0, no asset and MouseCaptured false. The event itself,
		/// not the coordinates, signals that the mouse left.
		/// </summary>
		public void MouseLeave()
		{
			GeoPlotterVisualMouseLeave?.Invoke(this, new GeoPlotterMouseEventArgs() { Longitude = 0, Latitude = 0 });
		}

		#region INotifyVisualComponents

		public VisualComponentItemChangedEvent VisualComponentItemChangedEvent { get; set; }
		public VisualComponentsChangedEvent VisualComponentsChangedEvent { get; set; }

		/// <summary>
		/// Relays a layer's item-changed notification with this provider as sender and the args
		/// unchanged.
		/// </summary>
		public void OnVisualComponentItemChanged(object sender, VisualComponentItemChangedEventArgs args)
		{
			VisualComponentItemChangedEvent?.Invoke(this, args);
		}

		/// <summary>
		/// Relays a layer's add-or-remove notification the same way, so subscribers see every
		/// layer's changes through this one object.
		/// </summary>
		public void OnVisualVisualComponentsChanged(object sender, VisualComponentsChangedEventArgs args)
		{
			VisualComponentsChangedEvent?.Invoke(this, args);
		}

		#endregion

		#region WPF Commands

		/// <summary>
		/// The command is created once and cached in _fit_window. It fits to the primary layer's
		/// extent only, not to the union Extent returns, and does nothing when that extent is null.
		/// </summary>
		public ICommand FitWindow
		{
			get
			{
				if (_fit_window == null)
					_fit_window = new DelegateCommand(param => ExecuteFitWindow());

				return _fit_window;
			}
		}

		/// <summary>
		/// The command parameter is unboxed as double. A boxed int or a string parameter throws
		/// InvalidCastException, so bindings must supply a real double.
		/// </summary>
		public ICommand ZoomChanged
		{
			get
			{
				if (_zoom_changed == null)
					_zoom_changed = new DelegateCommand(param => zoom_changed((double)param));

				return _zoom_changed;
			}
		}

		private void ExecuteFitWindow()
		{
			if (_primaryLayer.Extent != null)
				DesiredExtent = _primaryLayer.Extent.Clone();
		}

		private DelegateCommand _fit_window;
		private DelegateCommand _zoom_changed;

		/// <summary>
		/// Only raises GeoPlotterVisualZoomChanged with the increment. Its subscriber decides what
		/// the value means for the view.
		/// </summary>
		private void zoom_changed(double zoom_increment)
		{
			GeoPlotterVisualZoomChanged?.Invoke(this, zoom_increment);
		}

		/// <summary>
		/// Unlike FitWindow, this getter builds a new command on every read. Each command sends an
		/// increment of +1, and ZoomOutCommand sends -1.
		/// </summary>
		public DelegateCommand ZoomInCommand
		{
			get
			{
				return new DelegateCommand(p => zoom_changed(1.0));
			}
		}

		public DelegateCommand ZoomOutCommand
		{
			get
			{
				return new DelegateCommand(p => zoom_changed(-1.0));
			}
		}

		#endregion

		#region VisualLayer handling

		/// <summary>
		/// IVisualLayer objects identify their DrawingVisualComponents contribution to the
		/// overall plot.  GeoPlotterVisualProvider (us here) encapsulates all of the IVisualLayer objects
		/// to provide a single streamlined render interface.
		/// </summary>
		SortedDictionary<int, List<IVisualLayer>> _visualLayers = new SortedDictionary<int, List<IVisualLayer>>();


		/// <summary>
		/// Iterate and notify layers to regenerate VisualComponents.
		/// </summary>
		public void GenerateVisualComponents()
		{
			// Asks each layer to rebuild its components, in z-order. Nothing is raised here, so a
			// Render call is what tells subscribers to redraw.
			foreach (var iter in _visualLayers)
				foreach (IVisualLayer layer in iter.Value)
				{
					layer.GenerateVisualComponents();
				}
		}

		/// <summary>
		/// Build the full collection of DrawingVisualComponents required given the specified
		/// IVisualLayers assigned (_visualLayers).
		/// </summary>
		public void Render()
		{
			// flatten VisualComponents together from all of the IVisualLayers.
			List<DrawingVisualComponent> visual_components = new List<DrawingVisualComponent>();
			// Flattens the components from every layer, lowest z-order first, into one list. That
			// list is sent as an item-changed event, meaning existing visuals should redraw, not
			// that components were added or removed.
			foreach (var iter in _visualLayers)
				foreach (IVisualLayer layer in iter.Value)
				{
					for (int i = 0; i < layer.VisualComponentCount; ++i)
						visual_components.Add(layer.GetVisualComponent(i));
				}

			VisualComponentItemChangedEventArgs args = new VisualComponentItemChangedEventArgs(visual_components);
			VisualComponentItemChangedEvent?.Invoke(this, args);
		}

		/// <summary>
		/// Subscribers see the layer's components first as removed, then as added. The layer ends
		/// up last among the layers already at the new key.
		/// </summary>
		public void ChangeVisualLayerZOrder(int z_order, IVisualLayer layer)
		{
			RemoveVisualLayer(layer);
			AddVisualLayer(z_order, layer);
		}

		/// <summary>
		/// Creates the bucket for a new key on demand, then subscribes to the layer's two events.
		/// It then announces the layer's current components as NewItems, with OldItems left null.
		/// </summary>
		public void AddVisualLayer(int z_order, IVisualLayer layer)
		{
			if (!_visualLayers.ContainsKey(z_order))
			{
				_visualLayers[z_order] = new List<IVisualLayer>();
			}
			_visualLayers[z_order].Add(layer);

			VisualComponentItemChangedEventManager.AddListener(layer, _visual_component_item_changed_listener); // allows handling rerendering of visual components (DrawingVisualComponents).
			VisualComponentsChangedEventManager.AddListener(layer, _visual_components_changed_listener); // allows handling creating and removing DrawingVisualComponents (such as adding new Signals)

			List<DrawingVisualComponent> new_items = new List<DrawingVisualComponent>();
			for (int i = 0; i < layer.VisualComponentCount; ++i)
				new_items.Add(layer.GetVisualComponent(i));

			VisualComponentsChangedEventArgs args = new VisualComponentsChangedEventArgs(new_items, null);
			VisualComponentsChangedEvent?.Invoke(this, args);
		}

		/// <summary>
		/// The listeners are detached before the table is searched, so the layer's later events no
		/// longer reach this provider.
		/// </summary>
		public void RemoveVisualLayer(IVisualLayer layer)
		{
			VisualComponentItemChangedEventManager.RemoveListener(layer, _visual_component_item_changed_listener);
			VisualComponentsChangedEventManager.RemoveListener(layer, _visual_components_changed_listener);

			// remove the item from the _visualLayers list.
			foreach (var iter in _visualLayers)
				foreach (var x in iter.Value)
				{
					// The break right after Remove leaves the inner foreach before it can move on
					// over the changed list, which would throw InvalidOperationException. The
					// outer loop goes on to the other keys, and emptied buckets stay in the
					// dictionary.
					if (x == layer)
					{
						iter.Value.Remove(x);
						break;
					}
				}

			// The components are read from the layer after it leaves the table, and are announced
			// as OldItems with NewItems null. A layer that was not in the table still produces
			// this event.
			List<DrawingVisualComponent> old_items = new List<DrawingVisualComponent>();
			for (int i = 0; i < layer.VisualComponentCount; ++i)
				old_items.Add(layer.GetVisualComponent(i));

			VisualComponentsChangedEventArgs args = new VisualComponentsChangedEventArgs(null, old_items);
			VisualComponentsChangedEvent?.Invoke(this, args);
		}


		/// <summary>
		/// Recomputed on every read as the sum over all layers, so it always matches the current
		/// layer table. GetVisualComponent uses the same walk.
		/// </summary>
		public int VisualComponentCount
		{
			get
			{
				int cnt = 0;

				foreach (var iter in _visualLayers)
					foreach (var layer in iter.Value)
					{
						cnt += layer.VisualComponentCount;
					}

				return cnt;
			}
		}

		/// <summary>
		/// Searches only VisualLayerVisualAssets layers, in z-order, and returns the first
		/// component found. It returns null when no such layer knows the asset.
		/// </summary>
		public DrawingVisualComponentAsset GetVisualComponentForAsset(VisualAsset asset)
		{
			foreach (var iter in _visualLayers)
			{
				foreach (var layer in iter.Value)
					if (layer is VisualLayerVisualAssets)
					{
						DrawingVisualComponentAsset vis = (layer as VisualLayerVisualAssets).GetVisualForAsset(asset);
						if (vis != null)
							return vis;
					}
			}

			return null;
		}

		/// <summary>
		/// Maps a flat index onto a layer by subtracting earlier layers' counts. For example, with
		/// counts 2 (map) and 5 (primary), index 6 skips the map (0+2 is not greater than 6, so cnt
		/// becomes 2). It then falls in the primary layer (2+5 &gt; 6), which returns its item 4.
		/// An index at or past the total throws.
		/// </summary>
		public DrawingVisualComponent GetVisualComponent(int index)
		{
			int cnt = 0;
			foreach (var iter in _visualLayers)
				foreach (var layer in iter.Value)
				{
					if (cnt + layer.VisualComponentCount > index)
						return layer.GetVisualComponent(index - cnt);

					cnt += layer.VisualComponentCount;
				}

			throw new Exception(String.Format("required VisualComponent index, {0}, out of range: 0 - {1}", index, VisualComponentCount));
		}
		#endregion
	}

	public class VisualComponentItemChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Copies the input into a new list. A null input leaves ChangedItems null rather than
		/// empty.
		/// </summary>
		public VisualComponentItemChangedEventArgs(ICollection<DrawingVisualComponent> changed_items)
		{
			if (changed_items != null)
			{
				ChangedItems = new List<DrawingVisualComponent>();
				foreach (var item in changed_items)
				{
					ChangedItems.Add(item);
				}
			}
		}

		/// <summary>
		/// Wraps a single item in a one-element list. A null item also leaves ChangedItems null.
		/// </summary>
		public VisualComponentItemChangedEventArgs(DrawingVisualComponent changed_item)
		{
			if (changed_item != null)
			{
				ChangedItems = new List<DrawingVisualComponent>();
				ChangedItems.Add(changed_item);
			}
		}

		public List<DrawingVisualComponent> ChangedItems { get; set; }
	}

	public class VisualComponentsChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Each side is copied into a new list only when given. The unused side stays null, as
		/// AddVisualLayer and RemoveVisualLayer rely on when they pass null for one side.
		/// </summary>
		public VisualComponentsChangedEventArgs(ICollection<DrawingVisualComponent> new_items, ICollection<DrawingVisualComponent> old_items = null)
		{
			if (new_items != null)
			{
				NewItems = new List<DrawingVisualComponent>();
				foreach (var item in new_items)
				{
					NewItems.Add(item);
				}
			}
			if (old_items != null)
			{
				OldItems = new List<DrawingVisualComponent>();
				foreach (var item in old_items)
				{
					OldItems.Add(item);
				}
			}
		}

		/// <summary>
		/// Single-item form with the same rule: a null item leaves its list property null.
		/// </summary>
		public VisualComponentsChangedEventArgs(DrawingVisualComponent new_item, DrawingVisualComponent old_item = null)
		{
			if (new_item != null)
			{
				NewItems = new List<DrawingVisualComponent>();
				NewItems.Add(new_item);
			}
			if (old_item != null)
			{
				OldItems = new List<DrawingVisualComponent>();
				OldItems.Add(old_item);
			}
		}

		public List<DrawingVisualComponent> NewItems { get; set; }
		public List<DrawingVisualComponent> OldItems { get; set; }
	}

}
