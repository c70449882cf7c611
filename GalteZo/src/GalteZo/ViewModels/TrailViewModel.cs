/*
 * Wraps a trail model for display and editing. Most properties read and write the model directly
 * and also raise notifications for dependent properties such as the brush and the visibility text.
 * The constructor builds a simplified polyline for hit testing and one segment information object
 * per segment, then sums their lengths and durations. A weak listener recomputes the total length
 * whenever any segment's length changes. Visibility changes made from the list go either to the
 * shared toolbar editor or to an undoable modify command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LorroZo.Core.Geo.Geometry;
using LorroZo.Core.Geo.Operations;
using LorroZo.Models.GPSAssets;
using LorroZo.Models.GPSAssets.Trails;
using GalteZo.GeoPlotter;
using GalteZo.ViewModels.Commands;
using GalteZo.WeakEventListeners;

namespace GalteZo.ViewModels
{
    public class TrailViewModel : VisualAsset, IContextMenuItemProvider, IGpsAssetViewModel
    {
        #region Colours Accessors

        /// <summary>
        /// List of selectable trail colours
        /// </summary>
        private static readonly List<Color> _colours = new List<Color>()
        {
            Colors.Black,
            Colors.DarkBlue,
            Colors.ForestGreen,
            Colors.DarkTurquoise,
            Colors.DarkRed,
            Colors.Purple,
            Color.FromRgb(200, 200, 0),     // Mustard
            Colors.LightGray,
            Colors.Gray,
            Colors.DodgerBlue,
            Colors.LawnGreen,
            Colors.Cyan,
            Colors.Red,
            Colors.HotPink,
            Colors.Yellow,
            Colors.White,
        };

        /// <summary>
        /// List of selectable trail colours
        /// </summary>
        public static List<Color> Colours => _colours;

        #endregion
        
        private double _totalLengthMetres;
        
        private readonly Trail _trail;
        private readonly WeakEventListener<PropertyChangedEventArgs> _segmentPropertyChanged;

        #region TotalLengthMetres

        public double TotalLengthMetres
        {
            get { return _totalLengthMetres; }
            private set { _totalLengthMetres = value; NotifyPropertyChanged(nameof(TotalLengthMetres)); }
        }

        #endregion

        #region Duration

        /// <summary>
        /// Trail duration
        /// </summary>
        public TimeSpan Duration { get; }

        #endregion
        
        public Trail Model => _trail;
        GPSAsset IGpsAssetViewModel.Model => Model;

        /// <summary>
        /// The trail menu comes from the trail collection, as for routes.
        /// </summary>
        public IEnumerable<object> ProvideMenuItems(LorroZo.Core.Geo.Geometry.Point mousePosition) => Enumerable.Empty<object>();

        /// <summary>
        /// Null when there is no trail model.
        /// </summary>
        public override GeographicExtent Extent => _trail?.Extent;

        #region Name

        public string Name
        {
            get { return _trail.Name; }
            set { _trail.Name = value; NotifyPropertyChanged(nameof(Name)); }
        }

        #endregion

        #region Description

        public string Description
        {
            get => _trail.Description;
            // HasComment is derived from Description, so it is notified as well.
            set { _trail.Description = value; NotifyPropertyChanged(nameof(Description)); NotifyPropertyChanged(nameof(HasComment));}
        }

        #endregion

        #region HasComment

        public bool HasComment => !string.IsNullOrEmpty(Description);
        
        #endregion
        
        #region TrailColour

        /// <summary>
        /// ColourId indexes the sixteen-entry colour list directly, so it must lie between 0 and
        /// 15; any other value makes this getter throw.
        /// </summary>
        public Color TrailColour => Colours[ColourId];

        #endregion

        #region TrailSolidColourBrush

        /// <summary>
        /// A new brush is created on every read.
        /// </summary>
        public Brush TrailBrush => new SolidColorBrush(TrailColour);

        #endregion

        #region ColourId

        public int ColourId
        {
            get => _trail.Colour;
            // TrailColour and TrailBrush are notified too because both are derived from the id.
            set
            {
                _trail.Colour = value;
                NotifyPropertyChanged(nameof(ColourId));
                NotifyPropertyChanged(nameof(TrailColour));
                NotifyPropertyChanged(nameof(TrailBrush));
            }
        }

        #endregion
        
        #region ListBoxVisible

        public bool ListBoxVisible
        {
            get { return Visible; }
            // The setter never assigns Visible directly. If this trail is selected and a toolbar
            // editor exists, the value goes to that editor. Otherwise a modify command for this
            // one trail is run through the undo manager.
            set
            {
                if (WorkspaceViewModel.Instance.TrailCollectionViewModel.TrailToolbarBarEditControlViewModel != null
                    && WorkspaceViewModel.Instance.TrailCollectionViewModel.SelectedAssets.Contains(this))
                {
                    WorkspaceViewModel.Instance.TrailCollectionViewModel.TrailToolbarBarEditControlViewModel.Visible = value;
                }
                else
                {
                    UndoManager.Instance.ExecuteCommand(new ModifyTrailsCommand(WorkspaceViewModel.Instance.TrailCollectionViewModel, new List<Trail> { Model }, visible: value));
                }
            }
        }

        #endregion

        #region Status

        public string DisplayTypeString => Visible ? "Visible" : "Hidden";

        #endregion

        #region Visible

        public bool Visible
        {
            get { return _trail.Visible; }
            // ListBoxVisible and DisplayTypeString both read Visible, so they are notified as
            // well.
            set { _trail.Visible = value; NotifyPropertyChanged(nameof(Visible)); NotifyPropertyChanged(nameof(ListBoxVisible)); NotifyPropertyChanged(nameof(DisplayTypeString)); }
        }

        #endregion

        #region Recording

        public bool Recording
        {
            get { return _trail.Recording; }
            set
            {
                _trail.Recording = value;
                NotifyPropertyChanged(nameof(Recording));
            }
        }

        #endregion

        #region Time
        
        /// <summary>
        /// System time when event occurred
        /// </summary>
        public DateTime Time => _trail.Time.LocalDateTime;

        #endregion
        
        #region SegmentInformation

        public List<TrailSegmentInformation> SegmentInformation { get; }

        #endregion
        
        public PolyLine SimplifiedPolyLine { get; private set; }

        public TrailViewModel(Trail trail)
        {
            _trail = trail;
            
            // The polyline is simplified once here with a tolerance of 5 and is not rebuilt
            // afterwards. MultiSelect therefore tests against the points as they were at
            // construction.
            SimplifiedPolyLine = PolyLineSimplification.SimplifyPolyLine(new PolyLine(trail.TrailPoints), 5);

            SegmentInformation = new List<TrailSegmentInformation>();
            // The weak listener lets segment objects report changes without keeping this view
            // model alive. Any LengthMetres change on a segment triggers a full re-sum.
            _segmentPropertyChanged = new WeakEventListener<PropertyChangedEventArgs>((p, q) => { CalculateTotalLength(); });
            
            foreach (var segment in _trail.TrailSegments)
            {
                var info = new TrailSegmentInformation(segment);
                SegmentInformation.Add(info);
                // The listener is registered only for LengthMetres, so other segment property
                // changes are ignored.
                PropertyChangedEventManager.AddListener(info, _segmentPropertyChanged, nameof(TrailSegmentInformation.LengthMetres));
            }

            // Segments of 1200 m and 800 m give 2000 m. Duration is get-only and summed only here,
            // so unlike the length it does not follow later segment changes.
            TotalLengthMetres = SegmentInformation.Sum(p => p.LengthMetres);
            Duration = TimeSpan.FromMilliseconds(SegmentInformation.Sum(p => p.Duration.TotalMilliseconds));
        }

        private void CalculateTotalLength()
        {
            TotalLengthMetres = SegmentInformation.Sum(p => p.LengthMetres);
        }

        public List<TrailPoint> TrailPoints => _trail?.TrailPoints;
        public IEnumerable<List<TrailPoint>> TrailSegments => _trail.TrailSegments;
        public int NumberOfSegments => _trail.TrailSegments.Count;

        /// <summary>
        /// Selection by polygon requires three things: the trail is visible or hidden assets are
        /// shown, trails are shown, and the polygon is not null. The hit test uses the simplified
        /// polyline.
        /// </summary>
        public override bool MultiSelect(Polygon polygon)
        {
            if (Model.IsVisible || ApplicationSettingsViewModel.Instance.ShowHiddenAssets)
            {
                if (ApplicationSettingsViewModel.Instance.ShowTrails && polygon != null)
                {
                    return PolyLineIntersection.PolyLineIntersectsPolygon(SimplifiedPolyLine, polygon);
                }
            }

            return false;
        }

        public override void Edit()
        {
            WorkspaceViewModel.Instance.TrailCollectionViewModel.EditAssets(new List<TrailViewModel> {this});
        }

        /// <summary>
        /// The split runs as an undoable command on this view model.
        /// </summary>
        public void SplitTrail()
        {
            UndoManager.Instance.ExecuteCommand(new SplitTrailSegmentsCommand(this));
        }
    }
}
