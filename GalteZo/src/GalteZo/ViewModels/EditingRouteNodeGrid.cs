/*
 * Finds the route point nearest to a position while a route is being edited, using a
 * latitude-then-longitude grid of the route's points. Points are kept in PolyLineNodeGrid and are
 * added or removed through AddPoint and RemovePoint, which also refresh the cached width and
 * height of the route extent in metres. FindNearestNode visits every latitude row and, within each
 * row, only the points whose longitudes bracket the target. It measures with a flat
 * metres-per-degree approximation whenever both cached extent sizes are non-zero.
 */
using System;
using System.Collections.Generic;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;

namespace GalteZo.ViewModels
{
    public class EditingRouteNodeGrid
    {
        private readonly EditingRouteViewModel _editingRouteViewModel;

        public PolyLineNodeGrid<EditingRoutePointViewModel> PolyLineNodeGrid { get; }

        public EditingRouteNodeGrid(EditingRouteViewModel viewModel)
        {
            this._editingRouteViewModel = viewModel;
            this.PolyLineNodeGrid = new PolyLineNodeGrid<EditingRoutePointViewModel>(viewModel.RoutePoints);

            this.UpdateDistanceVariables();
        }

        private double _widthMetres;
        private double _heightMetres;
        private void UpdateDistanceVariables()
        {
            // With no extent, the cached sizes keep their previous values, which start at 0 and
            // make the distance fall back to the full calculation.
            if (_editingRouteViewModel?.Extent == null) { return; }

            this._widthMetres = _editingRouteViewModel.Extent.WidthInMetres();
            this._heightMetres = _editingRouteViewModel.Extent.HeightInMetres();
        }

        public void AddPoint(EditingRoutePointViewModel p)
        {
            this.PolyLineNodeGrid.AddPoint(p);
            this.Updated();
        }
        public void RemovePoint(EditingRoutePointViewModel p)
        {
            this.PolyLineNodeGrid.RemovePoint(p);
            this.Updated();
        }

        /// <summary>
        /// Only refreshes the cached extent sizes; the grid itself is not rebuilt.
        /// </summary>
        public void Updated()
        {
            this.UpdateDistanceVariables();
        }

        /// <summary>
        /// Scales a degree difference by the extent's metres per degree: 0.01 degrees across an
        /// extent 0.1 degrees and 8000 m wide gives 800 m.
        /// </summary>
        private static double PointToMetres(double degreesFromMinimum, double widthDegrees, double widthMetres)
        {
            return degreesFromMinimum / widthDegrees * widthMetres;
        }

        private double fastDistancePointToPoint(IPoint pointOne, IPoint pointTwo)
        {
            // If either cached size is zero, the scaling would collapse an axis, so the general
            // point-to-point distance is used instead.
            if (_widthMetres != 0 && _heightMetres != 0)
            {
                var xMetres = PointToMetres(pointOne.Longitude - pointTwo.Longitude, 
                    this._editingRouteViewModel.Extent.Width, _widthMetres);
                var yMetres = PointToMetres(pointOne.Latitude - pointTwo.Latitude,
                    this._editingRouteViewModel.Extent.Height, _heightMetres);
                return Math.Sqrt(yMetres * yMetres + xMetres * xMetres);
            }
            return DistanceCalculations.DistancePointToPointMetres(pointOne, pointTwo);
        }

        private void NearestNodeForRow(IPoint position, SortedList<double, EditingRoutePointViewModel> row,
            out double distance, out EditingRoutePointViewModel point)
        {
            distance = double.MaxValue;
            point = null;

            // The row's longitude keys are searched with the IList BinarySearch extension, which
            // returns the index on an exact match or the bitwise complement of the insertion
            // point.
            var rowIndex = row.Keys.BinarySearch(position.Longitude);

            if (rowIndex >= 0)
            {
                var dist = this.fastDistancePointToPoint(position, row[row.Keys[rowIndex]]);
                if (dist < distance)
                {
                    distance = dist;
                    point = row[row.Keys[rowIndex]];
                }
            }
            else
            {
                // Only the keys on either side of the insertion point are measured. With keys 1,
                // 3, 5 and longitude 4, the insertion point is 2, so indices 1 and 2 (keys 3 and
                // 5) are checked; longitude 6 gives 3, so only index 2 is checked.
                rowIndex = ~rowIndex;
                for (var i = Math.Max(0,rowIndex - 1); i < Math.Min(rowIndex + 1,row.Keys.Count); i++)
                {
                    var dist = this.fastDistancePointToPoint(position, row[row.Keys[i]]);
                    if (dist < distance)
                    {
                        distance = dist;
                        point = row[row.Keys[i]];

                    }
                }
            }
        }

        public double FindNearestNode(IPoint position, out EditingRoutePointViewModel point)
        {
            // The search starts at the row at or just above the target latitude and scans outward
            // in both directions without skipping any row, so an empty grid returns
            // double.MaxValue with point null.
            var startRow = this.PolyLineNodeGrid.Grid.Keys.BinarySearch(position.Latitude);
            startRow = startRow < 0 ? ~startRow : startRow;

            var distance = double.MaxValue;
            point = null;
            for (var i = startRow; i < this.PolyLineNodeGrid.Grid.Keys.Count; ++i)
            { 
                NearestNodeForRow(position, this.PolyLineNodeGrid.Grid[this.PolyLineNodeGrid.Grid.Keys[i]], out var d, out var p);
                if (d < distance)
                {
                    distance = d;
                    point = p;
                }
            }

            for (var i = startRow - 1; i >= 0; --i)
            {
                NearestNodeForRow(position, this.PolyLineNodeGrid.Grid[this.PolyLineNodeGrid.Grid.Keys[i]], out var d, out var p);
                if (d < distance)
                {
                    distance = d;
                    point = p;
                }
            }
            return distance;
        }
    }
}
