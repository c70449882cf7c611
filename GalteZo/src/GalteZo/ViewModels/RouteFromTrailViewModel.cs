/*
 * Previews a route built from a trail by taking a chosen range of trail points and simplifying it
 * to a tolerance in metres. Changing SimplifyMetres or calling UpdateTrailRange rebuilds the
 * points. The extent is then refreshed, change notifications are raised and VisualAssetChanged
 * fires so the map redraws. The extent wraps the same list object that the rebuild clears and
 * refills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using LorroZo.Models.GPSAssets.Trails;
using GalteZo.GeoPlotter;

namespace GalteZo.ViewModels
{
    public class RouteFromTrailViewModel : VisualAsset
    {
        private readonly CompositeGeographicExtent _compositeExtent;
        public override GeographicExtent Extent => _compositeExtent?.Extent;

        private readonly TrailViewModel _trail;
        private List<TrailPoint> _routePoints;
        /// <summary>
        /// The list is created on first read and never replaced, which lets the composite extent
        /// keep a reference to it.
        /// </summary>
        public List<TrailPoint> RoutePoints => _routePoints ?? (_routePoints = new List<TrailPoint>());

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string NumberOfPoints => $"{RoutePoints.Count} points";

        private double _simplifyMetres = 1;
        public double SimplifyMetres
        {
            get => _simplifyMetres;
            set
            {
                _simplifyMetres = value;
                NotifyPropertyChanged("SimplifyMetres");
                PopulateRoutePoints();
            }
        }

        private int _startTrailPoint;
        /// <summary>
        /// A value of -1 means "to the end of the trail". It is resolved to the last index the
        /// first time StopTrailPoint is read.
        /// </summary>
        private int _stopTrailPoint = -1;

        public RouteFromTrailViewModel(TrailViewModel trail, double simplification)
        {
            _trail = trail;
            Name = _trail.Name;
            // The field is set directly because the property setter would rebuild the points
            // before _compositeExtent exists.
            _simplifyMetres = simplification;
            // Reading RoutePoints here creates the list, so PopulateRoutePoints can use
            // _routePoints without a null check.
            _compositeExtent = new CompositeGeographicExtent(RoutePoints);
            PopulateRoutePoints();
        }

        private void PopulateRoutePoints()
        {
            _routePoints.Clear();
            // The range covers Stop - Start + 1 points, e.g. start 2 and stop 5 take indices 2 to
            // 5 (4 points). On an empty trail, stop resolves to -1 and the range is empty.
            _routePoints.AddRange(PolyLineSimplification.SimplifyPolyLine(new PolyLine(_trail.TrailPoints.GetRange(StartTrailPoint, StopTrailPoint - StartTrailPoint + 1)), SimplifyMetres).Cast<TrailPoint>());
            _compositeExtent.ExtentProvidersChanged(null);
            NotifyPropertyChanged("RoutePoints");
            NotifyPropertyChanged("NumberOfPoints");
            VisualAssetChanged?.Invoke(this);
        }
        
        public int MaxTrailPointIndex => _trail.TrailPoints.Count - 1;

        public int StartTrailPoint
        {
            get => _startTrailPoint;
            set
            {
                // Neither index setter rebuilds the points; UpdateTrailRange clamps both indices
                // and then rebuilds.
                _startTrailPoint = value;
                NotifyPropertyChanged("StartTrailPoint");
            }
        }

        public int StopTrailPoint
        {
            get
            {
                if (_stopTrailPoint == -1)
                    _stopTrailPoint = MaxTrailPointIndex;

                return _stopTrailPoint;
            }
            set
            {
                _stopTrailPoint = value;
                NotifyPropertyChanged("StopTrailPoint");
            }
        }


        public void UpdateTrailRange(int startPoint, int stopPoint)
        {
            // Both indices are clamped to the trail. With 10 points, (-3, 20) gives 0 and 9. The
            // stop index cannot fall below the start, so (7, 4) gives 7 and 7.
            StartTrailPoint = Math.Max(0, Math.Min(startPoint, MaxTrailPointIndex));
            StopTrailPoint = Math.Max(StartTrailPoint, Math.Min(stopPoint, MaxTrailPointIndex));

            PopulateRoutePoints();
        }

    }
}
