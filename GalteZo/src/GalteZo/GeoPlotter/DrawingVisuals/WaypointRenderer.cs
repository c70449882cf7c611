/*
 * Draws a waypoint on the map: an outline matching its symbol shape, an optional name label, and
 * the symbol image. For a single selected waypoint it instead draws a larger card with the name,
 * position, time, proximity alarm and wrapped description. Each instance caches the name text and
 * symbol brushes and rebuilds them in UpdateCachedRenderingAssets only when the name, symbol or
 * colour changes, so both draw methods call it first. Labels go on the left when the waypoint lies
 * east of the visible centre longitude, and on the right otherwise.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorroZo.Models.GPSAssets.Waypoints;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.ViewModels;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public class WaypointRenderer
{
    public const double WaypointSize = 30f;
    const double SmallCircleWaypointSize = 24f;
    const double DiamondWaypointSize = 34f;

    const double Margin = 3f;

    static readonly System.Windows.Media.Brush NormalLabelBrush;

    /// <summary>
    /// Offset from the map point to the pin's corner. With a 30-pixel pin it is (-15, 15), which
    /// PinRect uses to centre the pin on the point.
    /// </summary>
    public static System.Windows.Point HotSpotOffset;
    public static System.Windows.Size PinSize;

    /// <summary>
    /// Cache keys. The nullable symbol and colour start as null, so the first update always builds
    /// the brushes.
    /// </summary>
    private string? _cachedWaypointName = null;
    private Point? _dragStart;

    private eLowranceWaypointSymbol? _cachedSymbol;
    private int? _cachedColourId;

    private System.Windows.Media.ImageBrush? _symbolBrush;
    private System.Windows.Media.ImageBrush? _hiddenSymbolBrush;
    private System.Windows.Media.FormattedText? _waypointNameTextBold;
    private System.Windows.Media.GlyphRun? _wptNameBold;
    static WaypointRenderer()
    {
        HotSpotOffset = new System.Windows.Point() { X = -WaypointSize / 2, Y = WaypointSize / 2 };
        PinSize = new System.Windows.Size(WaypointSize, WaypointSize);
        NormalLabelBrush = DrawingVisualHelpers.CreateFrozenBrush(System.Windows.Media.Colors.White, 0.95);
    }

    /// <summary>
    /// Builds the detail lines: the position, the time in universal sortable format and, only when
    /// the alarm is above zero, the alarm formatted as a depth.
    /// </summary>
    private System.Windows.Media.FormattedText WaypointDetailsText(WaypointViewModel waypoint)
    {
        var text =
            $"{waypoint.LatitudeLongitude}\n{waypoint.Time:u}" +
            (waypoint.ProximityAlarm > 0 ? $"\nProximity Alarm: {LorroZo.Core.Geo.Display.UnitsFormatter.FormatDepth(waypoint.ProximityAlarm, true, GalteZo.UserSettings.UserSettingsSerializer.DepthDisplaySetting)}" : string.Empty);

        return new System.Windows.Media.FormattedText(
            text,
            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
            System.Windows.FlowDirection.LeftToRight,
            new System.Windows.Media.Typeface("Verdana"),
            10,
            System.Windows.Media.Brushes.Black);
    }

    /// <summary>
    /// Returns null for a null or empty name; DrawWaypointName treats null as no label.
    /// </summary>
    private System.Windows.Media.FormattedText WaypointNameTextBold(string waypointName)
    {
        if (string.IsNullOrEmpty(waypointName))
            return null;
        
        return new System.Windows.Media.FormattedText(
            waypointName,
            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
            System.Windows.FlowDirection.LeftToRight,
            new System.Windows.Media.Typeface(
                new System.Windows.Media.FontFamily("Arial"),
                System.Windows.FontStyles.Normal,
                System.Windows.FontWeights.Bold,
                System.Windows.FontStretches.Normal),
            14,
            System.Windows.Media.Brushes.Black);
    }

    /// <summary>
    /// Builds the name as a glyph run in 14 pt bold Arial with its baseline at the origin. A
    /// character missing from the font's map throws inside the loop and is left as glyph 0 with
    /// zero advance. If the Arial glyph typeface cannot be resolved, the method throws
    /// InvalidOperationException.
    /// </summary>
    private System.Windows.Media.GlyphRun? WptNameBold(string waypointName)
    {
        if (string.IsNullOrEmpty(waypointName))
            return null;

        var typeface = new System.Windows.Media.Typeface(
            new System.Windows.Media.FontFamily("Arial"),
            System.Windows.FontStyles.Normal,
            System.Windows.FontWeights.Bold,
            System.Windows.FontStretches.Normal);
        if (!typeface.TryGetGlyphTypeface(out var glyphTypeface))
            throw new System.InvalidOperationException("No glyph typeface found");

        var text = waypointName;
        var fontSize = 14.0;
        var glyphIndexes = new ushort[text.Length];
        var advanceWidths = new double[text.Length];

        for (var i = 0; i < text.Length; i++)
        {
            try
            {
                var glyphIndex = glyphTypeface.CharacterToGlyphMap[text[i]];
                glyphIndexes[i] = glyphIndex;
                var width = glyphTypeface.AdvanceWidths[glyphIndex] * fontSize;
                advanceWidths[i] = width;
            }
            catch (Exception ex) { }
        }

        return new System.Windows.Media.GlyphRun(glyphTypeface,
            bidiLevel: 0,
            isSideways: false,
            renderingEmSize: fontSize,
            glyphIndices: glyphIndexes,
            baselineOrigin: new System.Windows.Point(0, 0),
            advanceWidths: advanceWidths,
            glyphOffsets: null,
            characters: null,
            deviceFontName: null,
            clusterMap: null,
            caretStops: null,
            language: null);
    }


    /// <summary>
    /// A null or empty description becomes empty text, and MaxTextWidth makes longer text wrap.
    /// </summary>
    private System.Windows.Media.FormattedText WaypointCommentText(string text, double maxTextWidth)
    {
        if (string.IsNullOrEmpty(text))
            text = string.Empty;
        return new System.Windows.Media.FormattedText(
            text,
            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
            System.Windows.FlowDirection.LeftToRight,
            new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Italic, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal),
            12,
            System.Windows.Media.Brushes.Black) {MaxTextWidth = maxTextWidth};
    }

    /// <summary>
    /// Returns a 30-pixel square centred on the point: x = X - 15 and y = Y - 30 + 15 = Y - 15.
    /// </summary>
    public Rect PinRect(Point drawingCoords)
    {
        return new Rect(new Point(drawingCoords.X + HotSpotOffset.X, drawingCoords.Y - WaypointSize + HotSpotOffset.Y), PinSize);
    }

    /// <summary>
    /// Card for the selected waypoint. It spans the pin, three margins and the text, and is shifted
    /// to the left of the pin when drawing left. Its height is four margins plus the stacked text
    /// height.
    /// </summary>
    private Rect SelectedBackgroundRect(Point drawingCoords, bool drawLeft, double textWidth, double textHeight)
    {
        var width = Math.Round(WaypointSize + Margin + Margin + textWidth + Margin);
        var x = Math.Round(drawLeft
            ? drawingCoords.X - Margin - Margin - textWidth - WaypointSize / 2
            : drawingCoords.X - Margin - WaypointSize / 2);
        var y = Math.Round(drawingCoords.Y - Margin - Margin - WaypointSize / 2);
        var height = Math.Round(Margin * 4 + textHeight);
        return new Rect(new Point(x, y), new Size(width, height));
    }

    /// <summary>
    /// Places the name text beside the pin, either starting at X + 15 + 3 on the right or ending 18
    /// pixels left of X. Vertically it is centred in NameRectangle using the text's extent.
    /// </summary>
    private Point PositionForNameLabel(Point xy, bool drawLeft)
    {
        var width = _waypointNameTextBold?.Width ?? 0;
        var namePadding = _waypointNameTextBold?.Extent ?? 0;
        var nameRectangle = NameRectangle(xy, drawLeft);
        return new() {X = drawLeft ? xy.X - WaypointSize / 2 - Margin - width + 0.5 : xy.X + WaypointSize / 2 + Margin + 0.5, Y = nameRectangle.Y + (nameRectangle.Height - namePadding) / 2 + 0.5};
    }

    /// <summary>
    /// Label box behind the name, vertically centred on the point and extending right from it or
    /// ending at it. For text 60 wide and 12 high the box is 81 by 18 and starts 9 pixels above the
    /// point.
    /// </summary>
    private Rect NameRectangle(Point xy, bool drawLeft)
    {
        var innerTextWidth = _waypointNameTextBold?.Width ?? 0;
        var innerTextHeight = _waypointNameTextBold?.Extent ?? 0;

        var width = WaypointSize * 0.6 + innerTextWidth + Margin;
        var height = innerTextHeight + Margin + Margin;

        return new Rect(
            new Point(
                drawLeft ? Math.Round(xy.X - width) : xy.X,
                Math.Round(xy.Y - height / 2)),
            new System.Windows.Size(
                Math.Round(width),
                Math.Round(height)));
    }

    public void UpdateCachedRenderingAssets(string waypointName, eLowranceWaypointSymbol symbol, int colourId)
    {
        if (waypointName != _cachedWaypointName)
        {
            _cachedWaypointName = waypointName;
            _waypointNameTextBold = WaypointNameTextBold(waypointName);
            _wptNameBold = WptNameBold(waypointName);
        }

        if (_cachedSymbol != symbol || _cachedColourId != colourId)
        { 
            _waypointImageInfo = WaypointImageServer.ServeWaypointImage(colourId, symbol);

            _cachedSymbol = symbol;
            _cachedColourId = colourId;

            // Both brushes use the large image; the hidden one is drawn at half opacity. Freezing
            // them lets them be reused across renders.
            _symbolBrush = new System.Windows.Media.ImageBrush(GalteZo.ViewModels.WaypointImageServer.ServeWaypointImage(colourId, symbol).ImageLarge);
            _symbolBrush.Freeze();

            _hiddenSymbolBrush = new System.Windows.Media.ImageBrush(GalteZo.ViewModels.WaypointImageServer.ServeWaypointImage(colourId, symbol).ImageLarge) { Opacity = 0.5 };
            _hiddenSymbolBrush.Freeze();
        }
    }

    /// <summary>
    /// Shape info for the current symbol. It is set only by UpdateCachedRenderingAssets, and
    /// DrawWaypoint reads its Shape after that call.
    /// </summary>
    private WaypointImage _waypointImageInfo;
    
    private void DrawWaypointName(System.Windows.Media.DrawingContext dc, Point xy, bool drawLeft)
    {
        if (_waypointNameTextBold == null)
            return;

        var position = PositionForNameLabel(xy, drawLeft);
        // A glyph run draws upward from its baseline at the origin, so it is moved down by its
        // extent to sit inside the label box, with small pixel adjustments for alignment.
        dc.PushTransform(new System.Windows.Media.TranslateTransform(position.X + 0.5 - (drawLeft ? 0 : 3), position.Y + _waypointNameTextBold.Extent + 0.5 - 3));
        if (_wptNameBold != null)
            dc.DrawGlyphRun(System.Windows.Media.Brushes.Black, _wptNameBold);
        dc.Pop();
    }

    /// <summary>
    /// Draws an outline around the symbol at the point: a diamond 34 wide, a circle of radius 16 or
    /// 12, or a 30-pixel square. Any other shape draws nothing.
    /// </summary>
    public static void RenderWaypointOutline(System.Windows.Media.DrawingContext dc, Point coords, System.Windows.Media.Pen pen, WaypointImage.eWaypointShape shape)
    {
        switch (shape)
        {
            case WaypointImage.eWaypointShape.Diamond:
                var points = new List<Point>
                {
                    new Point(coords.X, coords.Y - DiamondWaypointSize / 2),
                    new Point(coords.X + DiamondWaypointSize / 2, coords.Y),
                    new Point(coords.X, coords.Y + DiamondWaypointSize / 2),
                    new Point(coords.X - DiamondWaypointSize / 2, coords.Y)
                };

                var diamond = new System.Windows.Media.StreamGeometry();
                using (var gctx = diamond.Open())
                {
                    gctx.BeginFigure(points[0], isFilled: false, isClosed: true);
                    // The point list repeats the figure's start point, and isClosed closes the
                    // last side back to the top.
                    gctx.PolyLineTo(points, isStroked: true, isSmoothJoin: true);
                }

                dc.DrawGeometry(null, pen, diamond);
                break;
            case WaypointImage.eWaypointShape.LargeCircle:
                dc.DrawEllipse(null, pen, coords, 16, 16);
                break;
            case WaypointImage.eWaypointShape.SmallCircle:
                dc.DrawEllipse(null, pen, coords, 12, 12);
                break;
            case WaypointImage.eWaypointShape.Square:
                dc.DrawRectangle(null, pen, new Rect(new Point(coords.X - WaypointSize / 2, coords.Y - WaypointSize / 2), new Size(WaypointSize, WaypointSize)));
                break;
        }
    }

    public void DrawWaypoint(System.Windows.Media.DrawingContext dc, GeoPlotterVisual geoPlotterVisual, Point xy, WaypointViewModel waypoint, System.Windows.Media.Pen outlinePen, bool hidden)
    {
        UpdateCachedRenderingAssets(waypoint.Name, waypoint.Symbol, waypoint.ColourId);

        var centerLongitude = (geoPlotterVisual.RenderExtent.MinLongitude + geoPlotterVisual.RenderExtent.MaxLongitude) / 2;
        // When the waypoint is east of the view centre, the label goes on the left, keeping it
        // toward the middle of the map.
        var drawLeft = waypoint.Longitude > centerLongitude;

        RenderWaypointOutline(dc, xy, outlinePen, _waypointImageInfo.Shape);

        // The name box is shown only for displayed waypoints that have a name. The symbol is drawn
        // after it so it sits on top of the outline and label.
        if (waypoint.DisplayStatus == Waypoint.WaypointDisplayStatus.Displayed && !string.IsNullOrEmpty(waypoint.Name))
        {
            dc.DrawRectangle(NormalLabelBrush, outlinePen, NameRectangle(xy, drawLeft));
            DrawWaypointName(dc, xy, drawLeft);
        }
        dc.DrawRectangle(hidden ? _hiddenSymbolBrush : _symbolBrush, null, PinRect(xy));
    }

    public void DrawSingleSelectedWaypoint(System.Windows.Media.DrawingContext dc, GeoPlotterVisual geoPlotterVisual, Point xy, WaypointViewModel waypoint, System.Windows.Media.Pen outlinePen)
    {
        UpdateCachedRenderingAssets(waypoint.Name, waypoint.Symbol, waypoint.ColourId);

        // These texts are built on each call rather than taken from the cache.
        var detailsText = WaypointDetailsText(waypoint);
        var nameText = WaypointNameTextBold(waypoint.Name);

        var innerTextWidth = Math.Max(detailsText?.Width ?? 0, nameText?.Width ?? 0);

        // The description wraps at twice the wider of the name and details widths.
        var commentText = WaypointCommentText(waypoint.Description, innerTextWidth * 2);
        var centerLongitude = (geoPlotterVisual.RenderExtent.MinLongitude + geoPlotterVisual.RenderExtent.MaxLongitude) / 2;
        var drawLeft = waypoint.Longitude > centerLongitude;

        var rectangle = SelectedBackgroundRect(xy, drawLeft, Math.Max(innerTextWidth, commentText?.Width ?? 0), (commentText?.Extent ?? 0) + (detailsText?.Extent ?? 0) + (nameText?.Extent ?? 0));

        dc.DrawRectangle(NormalLabelBrush, outlinePen, rectangle);

        // Text starts just inside the card when drawing left, or after the pin and two margins
        // otherwise. The rows are the name, the details and then the comment, each 3 pixels apart.
        var leftText = rectangle.X + (drawLeft ? Margin : WaypointSize + Margin + Margin);
        var textPosition = new Point { X = leftText, Y = rectangle.Y + WaypointSize / 10 };
        dc.DrawText(nameText, textPosition);
        dc.DrawText(detailsText, new Point { X = leftText, Y = textPosition.Y + (nameText?.Extent ?? 0) + WaypointSize / 10 });

        var commentPosition = new Point { X = drawLeft ? xy.X - WaypointSize / 2 - Margin - Math.Max(innerTextWidth, commentText.Width) : xy.X + Margin - WaypointSize / 2, Y = textPosition.Y + (nameText?.Extent ?? 0) + (detailsText?.Extent ?? 0) + WaypointSize / 10 };
        dc.DrawText(commentText, commentPosition);

        dc.DrawRectangle(_symbolBrush, null, PinRect(xy));
    }
}
