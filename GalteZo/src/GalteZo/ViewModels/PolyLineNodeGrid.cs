/*
 * Indexes points in a two-level sorted grid, with latitude as the outer key and longitude as the
 * inner key, so nearest-point searches can binary search each level. AddPoint creates a row on the
 * first use of a latitude, and a point with the same latitude and longitude as an earlier one
 * replaces it. Enumeration yields points ordered by latitude, then longitude.
 */
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    public class PolyLineNodeGrid<TPointType> : ObservableObject, IEnumerable<IPoint> where TPointType:IPoint
    {
        /// <summary>
        /// Lat - Long
        /// </summary>
        public SortedList<double, SortedList<double, TPointType>> Grid { get; }

        public PolyLineNodeGrid(IEnumerable<TPointType> points)
        {
            this.Grid = new SortedList<double, SortedList<double, TPointType>>();
            populate_grid(points);
        }

        public void populate_grid(IEnumerable<TPointType> points)
        {
            foreach (var point in points)
            {
                AddPoint(point);
            }
        }

        public void AddPoint(TPointType p)
        {
            if (!this.Grid.TryGetValue(p.Latitude, out var row))
            {
                row = new SortedList<double, TPointType>();
                this.Grid[p.Latitude] = row;
            }
            row[p.Longitude] = p;
        }
        /// <summary>
        /// A row emptied by removal stays in Grid as an empty row.
        /// </summary>
        public void RemovePoint(TPointType p)
        {
            foreach (var row in this.Grid.Values)
            {
                // Every row is searched, so a point moved since it was added is still found.
                if (row.ContainsValue(p))
                {
                    row.RemoveAt(row.IndexOfValue(p));
                }
            }
        }

        public IEnumerator<IPoint> GetEnumerator()
        {
            if (Grid == null) { yield break; }
            foreach (var keyValuePair in Grid.SelectMany(rows => rows.Value))
            {
                yield return keyValuePair.Value;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
