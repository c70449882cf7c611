using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LorroZo.Models;
using GalteZo.WeakEventListeners;

namespace GalteZo.GeoPlotter
{
  /// <summary>
  /// A visual asset on a drawing visual component in the GeoPlotterVisual space (can be a point, line, circle, text, etc, 
  /// all that is relevant is adhoc MouseEvent handling).
  /// </summary>
  public abstract class DrawingVisualComponentAsset : DrawingVisualComponent
  {

    #region Private members

    /// <summary>
    /// Listens for changes to asset state property.
    /// </summary>
    private readonly WeakEventListener<PropertyChangedEventArgs> _asset_property_changed_listener;

    /// <summary>
    /// Temporary caching, to track changed state due to mouse over, drag, etc.
    /// </summary>
    private VisualAsset.SelectedState _cached_state;

    #endregion

    #region Constructors

    /// <summary>
    /// Create a new visual component asset.
    /// </summary>
    /// <param name="asset">The asset that this component represents.</param>
    protected DrawingVisualComponentAsset(VisualAsset asset)
    {
      // The asset must be set before the listener is attached, because State reads through it.
      VisualAsset = asset;
      _asset_property_changed_listener = new WeakEventListener<PropertyChangedEventArgs>(OnVisualAssetPropertyChanged);
      // An empty property name subscribes to every property change, and the handler filters for
      // "State". The weak listener lets this component be collected while the asset is still
      // alive.
      PropertyChangedEventManager.AddListener(asset, _asset_property_changed_listener, string.Empty);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Visual asset for which this component is responsible.
    /// </summary>
    public VisualAsset VisualAsset { get; internal set; }

    /// <summary>
    /// The state of this asset (normal, mouseover, selected, dragging, deleted, etc).
    /// </summary>
    public virtual VisualAsset.SelectedState State
    {
      // The state lives on the asset and is not copied here, so views of the same asset share one
      // state.
      get { return VisualAsset.State; }
      set { VisualAsset.State = value; }
    }

    /// <summary>
    /// For annotation components, a context menu that provides relevant options given an annotation component like changing the visual properties, adding subelements, etc.
    /// </summary>
    public virtual ContextMenu ContextMenu { get { return null; } }

    /// <summary>
    /// If true, then the component accepts mouse events, otherwise not interactive and just for rendering.
    /// </summary>
    public bool AcceptsMouseEvents { get; internal set; }

    /// <summary>
    /// Event that fires when the mouse enters this element (usually on the bbox border).
    /// </summary>
    public DrawingVisualMouseOverEvent DrawingVisualMouseOver { get; set; }

    /// <summary>
    /// Event that fires when the mouse leaves this element (usually on the bbox border).
    /// </summary>
    public DrawingVisualMouseLeaveEvent DrawingVisualMouseLeave { get; set; }

    /// <summary>
    /// Event that fires when the element is selected.
    /// </summary>
    public DrawingVisualSelectedEvent DrawingVisualSelected { get; set; }

    /// <summary>
    /// Start a drag operation.
    /// </summary>
    public DrawingVisualStartDragEvent DrawingVisualStartDrag { get; set; }

    /// <summary>
    /// Drag operation (continue).
    /// </summary>
    public DrawingVisualDragEvent DrawingVisualDrag { get; set; }

    /// <summary>
    /// End a drag operation.
    /// </summary>
    public DrawingVisualEndDragEvent DrawingVisualEndDrag { get; set; }

    #endregion

    #region Event handlers

    /// <summary>
    /// Handles property changed events on the visual asset.
    /// </summary>
    private void OnVisualAssetPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == "State")
      {
        // Only Selected and Normal raise the selection event. MouseOver and Dragging changes leave
        // subscribers uninformed.
        if ((sender as VisualAsset).State == VisualAsset.SelectedState.Selected)
          DrawingVisualSelected?.Invoke(this, true);
        else if ((sender as VisualAsset).State == VisualAsset.SelectedState.Normal)
          DrawingVisualSelected?.Invoke(this, false);
      }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Calculates ideal location for a context menu about this component (w.r.t GeoPlotterVisual's context menu manager).
    /// </summary>
    /// <param name="render_to">The GeoPlotterVisual instance.</param>
    /// <param name="menu_width">Width of the menu</param>
    /// <returns>Position in pixel coordinates of the ideal location for this component's assocaitedable contextmenu.</returns>
    public virtual Point? ContextMenuPosition(GeoPlotterVisual render_to, double menu_width)
    {
      return null;
    }

    /// <summary>
    /// Mouse is hovering over this visual (changed state if necessary).
    /// </summary>
    /// <param name="lat_lon">Mouse's lat/lon location</param>
    public virtual VisualAsset MouseOver(Point lat_lon)
    {
      // Hover only lifts a Normal asset. A selected or dragging asset keeps its state, and no
      // mouse-over event fires for it.
      if (State == VisualAsset.SelectedState.Normal && VisualAsset.CanMouseOver)
      {
        State = VisualAsset.SelectedState.MouseOver;
        DrawingVisualMouseOver?.Invoke(this, new DrawingVisualMouseEventArgs() { Latitude = lat_lon.Y, Longitude = lat_lon.X });
      }

      // The asset is returned whether or not the state changed, so the caller can track what is
      // under the mouse.
      return VisualAsset;
    }

    /// <summary>
    /// Mouse is no longer over this visual (changed state if necessary).
    /// </summary>
    public virtual void MouseLeave()
    {
      // Leaving only undoes a hover. Any other state, such as Selected or Dragging, stays as it
      // is.
      if (State != VisualAsset.SelectedState.MouseOver)
        return;

      State = VisualAsset.SelectedState.Normal;
      DrawingVisualMouseLeave?.Invoke(this);
    }

    /// <summary>
    /// Mouse right button click event given current lat/lon mouse position.
    /// </summary>
    /// <param name="lat_lon">The lat/lon coordinates of the mouse when the click event occurred.</param>
    public virtual void MouseRightButtonClick(Point lat_lon)
    {
    }
    /// <summary>
    /// Pushes the current state to the state cache.
    /// </summary>
    protected void PushState()
    {
      // There is only one slot, so a second push before a pop overwrites the saved state.
      _cached_state = State;
    }

    /// <summary>
    /// Pops the cached state into the current state.
    /// </summary>
    protected void PopState()
    {
      State = _cached_state;
    }

    /// <summary>
    /// Start a drag operation.
    /// </summary>
    public virtual void DragStart()
    {
      // The pre-drag state is saved first, so DragEnd can restore it rather than forcing Normal.
      PushState();
      State = VisualAsset.SelectedState.Dragging;
      if (DrawingVisualStartDrag != null)
      {
        DrawingVisualStartDrag(this);
      }
    }

    /// <summary>
    /// Drag operation (continue).
    /// </summary>
    /// <param name="delta_lat_lon">Delta in latitude and longitude from last call.</param>
    public virtual void Dragging(Point delta_lat_lon)
    {
      if (DrawingVisualDrag != null)
      {
        // Latitude and Longitude hold the change since the previous call, not an absolute
        // position.
        DrawingVisualDrag(this, new DrawingVisualMouseEventArgs() { Latitude = delta_lat_lon.Y, Longitude = delta_lat_lon.X});
      }
    }

    /// <summary>
    /// End a drag operation.
    /// </summary>
    public virtual void DragEnd()
    {
      // The state is restored before the end event, so handlers see the state from before the drag
      // began.
      PopState();
      if (DrawingVisualEndDrag != null)
      {
        DrawingVisualEndDrag(this);
      }
    }

    /// <summary>
    ///  Carries out an open operation on an asset (opens data the asset represents).
    ///  This is of course not valid for every type of asset, so only use on appropriate assets.
    ///  For example, open a waypoint asset in an "Edit2DWaypoint" component...
    /// </summary>
    public virtual void Open()
    {

    }

    #endregion
  }
}
