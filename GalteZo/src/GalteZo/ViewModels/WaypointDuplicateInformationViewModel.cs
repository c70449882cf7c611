/*
 * Row view model for one waypoint in the duplicate-management lists. It wraps the waypoint in a
 * WaypointViewModel and exposes its display fields read-only. The Retain flag drives the row
 * colour, and Duplicates holds further rows of the same type, so entries can nest. Rows start
 * expanded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LorroZo.Models.GPSAssets.Waypoints;
using GalteZo.Core;

namespace GalteZo.ViewModels;

public class WaypointDuplicateInformationViewModel : ObservableObject
{
    private List<WaypointDuplicateInformationViewModel> _duplicates;
    private bool _retain;
    public string Name => Waypoint.Name;
    public string Description => Waypoint.Description;
    public double Depth => Waypoint.Depth;
    public float Alarm => Waypoint.ProximityAlarmInUnits;

    public string LatitudeLongitude => Waypoint.LatitudeLongitude;

    public WaypointSymbolColumnData WaypointImage => Waypoint.WaypointImage;

    public DateTimeOffset Time => Waypoint.Time;

    public bool HasComment => Waypoint.HasComment;
    public string DepthString => Waypoint.DepthString;

    public string DisplayTypeString => Waypoint.DisplayTypeString;

    bool _isExpanded = true;
    public WaypointDuplicateInformationViewModel(Waypoint waypoint, bool retain)
    {
        this.Waypoint = new WaypointViewModel(waypoint, null);
        _retain = retain;
        // The small symbol image for the waypoint's colour and symbol is scaled to 70% in both
        // directions.
        ImageSource = new TransformedBitmap(WaypointImageServer.ServeWaypointImage(Waypoint.ColourId,
            Waypoint.Symbol).ImageSmall, new ScaleTransform(0.7, 0.7));


    }

    public WaypointViewModel Waypoint { get; }
    /// <summary>
    /// Created on first read, so it is never null.
    /// </summary>
    public List<WaypointDuplicateInformationViewModel> Duplicates => _duplicates ??= new List<WaypointDuplicateInformationViewModel>();
    public ImageSource ImageSource { get; }

    public bool Retain
    {
        get => _retain;
        set
        {
            // RowBackground is computed from Retain, so both are notified together.
            _retain = value; NotifyPropertyChanged(nameof(Retain));
            NotifyPropertyChanged(nameof(RowBackground));
        }
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set { _isExpanded = value; NotifyPropertyChanged(nameof(IsExpanded)); }
    }

    /// <summary>
    /// Rows not marked to retain are shown pink.
    /// </summary>
    public Brush RowBackground => Retain
        ? Brushes.Transparent
        : Brushes.Pink;
}
