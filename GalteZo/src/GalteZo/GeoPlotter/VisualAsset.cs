/*
 * Base class for assets drawn on the plotter, holding the normal, hover, selected and drag state
 * that SelectionManager drives through Select and MultiSelect. A state change is accepted only
 * when the matching capability flag allows it. An accepted change is reported twice: through the
 * VisualAssetChanged delegate and through property-change notification. Subclasses supply the
 * extent and may override Select, the area hit test in MultiSelect, Edit and the menu items.
 */
using System.Collections.Generic;
using GalteZo.Core;
using System.Windows.Controls;
using System.Windows.Media;
using LorroZo.Core.Geo.Geometry;

namespace GalteZo.GeoPlotter
{
    public abstract class VisualAsset:ObservableObject,IGeographicExtentProvider
    {

 
        public abstract GeographicExtent Extent { get; }

        public DrawingVisualSelectedEvent? DrawingVisualSelected { get; set; }



        /// <summary>
        /// Gets a value indicates whether the object can be dragged.
        /// </summary>
        public bool CanDrag { get; protected set; }

        private SelectedState _state;
        public SelectedState State
        {
            get => _state;
            set
            {
                if (_state == value) return;

                // A state whose capability flag is false is ignored without notice, while Normal
                // is always accepted. Example: with CanDrag false, setting Dragging keeps the
                // current state and raises nothing.
                if (
                    (value == SelectedState.Selected && CanSelect) ||
                    (value == SelectedState.MouseOver && CanMouseOver) ||
                    (value == SelectedState.Dragging && CanDrag) ||
                    (value == SelectedState.Normal))
                {
                    _state = value;
                    VisualAssetChanged?.Invoke(this);
                    NotifyPropertyChanged();
                }
            }
        }
        public VisualAssetChanged? VisualAssetChanged { get; set; }

        public bool CanSelect { get; protected set; } = true;

        public bool CanMouseOver { get; protected set; } = true;

        public bool CanMultiSelect { get; protected set; } = true;
        public bool MultipleSelections { get; set; }

        protected VisualAsset()
        { }
        public virtual bool Select(bool selected, bool multipleSelections)
        {
            // Returns false without touching the flag, the state or the delegate.
            if (!CanSelect)
            {
                return false;
            }
            // MultipleSelections is set before State so handlers of the state change see the new
            // flag. DrawingVisualSelected fires even when State already had the target value.
            MultipleSelections = multipleSelections;
            State = selected ? SelectedState.Selected : SelectedState.Normal;
            DrawingVisualSelected?.Invoke(this, selected);
            return true;
        }

        public virtual bool MultiSelect(Polygon polygon)
        {
            // The default hits nothing, so an area selection leaves this asset out unless a
            // subclass overrides it.
            return false;
        }

        public virtual void Edit()
        {

        }
        public virtual IEnumerable<object> ProvideMenuItems(ContextMenu context_menu)
        {
            return new List<object>();
        }

        /// <summary>
        /// Defines if the Drawing Visual is in the normal, mouse over or selected state.
        /// </summary>
        public enum SelectedState
        {
            Normal,
            MouseOver,
            Selected,
            Dragging,
        }



    }
}
