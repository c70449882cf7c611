/*
 * Holds a route point, the point after it and the current mouse position as a VisualAsset. Every
 * setter raises VisualAssetChanged, so listeners can redraw whenever any of the three changes.
 */
using LorroZo.Core.Geo.Geometry;
using GalteZo.GeoPlotter;

namespace GalteZo.ViewModels
{
    public class NodeInsertPositionViewModel : VisualAsset
    {
        private EditingRoutePointViewModel _node;
        private EditingRoutePointViewModel _nextNode;
        private IPoint _mousePosition;
        public EditingRoutePointViewModel Node
        {
            get
            {
                return _node;
            }
            set
            {
                _node = value;
                VisualAssetChanged?.Invoke(this);
            }

        }

        public EditingRoutePointViewModel NextNode
        {
            get
            {
                return _nextNode;
            }
            set
            {
                _nextNode = value;
                VisualAssetChanged?.Invoke(this);
            }

        }

        public IPoint MousePosition
        {
            get
            {
                return _mousePosition;
            }
            set
            {
                _mousePosition = value;
                VisualAssetChanged?.Invoke(this);
            }
        }  

        public EditingRouteViewModel EditingRouteViewModel { get; set; }


        /// <summary>
        /// Node and MousePosition go through their setters, so the change event fires if a handler
        /// is already attached; NextNode starts null.
        /// </summary>
        public NodeInsertPositionViewModel(EditingRouteViewModel viewModel, EditingRoutePointViewModel node, Point mousePosition)
        {
            this.EditingRouteViewModel = viewModel;
            Node = node;
            MousePosition = mousePosition;
        }

        /// <summary>
        /// No geographic extent of its own is reported.
        /// </summary>
        public override GeographicExtent Extent => null;
    }
}
