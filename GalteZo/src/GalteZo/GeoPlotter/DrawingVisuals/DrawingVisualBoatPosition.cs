/*
 * Draws the boat as a half-transparent green triangle at the position and course that the primary
 * sonar log's track metrics give for the viewer's current playback position. The static
 * constructor builds one frozen triangle geometry, brush and pen that every instance shares. Each
 * instance keeps its own translate and rotate transforms and reuses them on each Render. Render
 * looks up the position, sets the rotation from the course, maps the point to control pixels and
 * pushes both transforms around one draw call.
 */
using System.Windows;
using System.Windows.Media;
using GalteZo.GeoPlotter.VisualLayers;

namespace GalteZo.GeoPlotter.DrawingVisuals;

public class DrawingVisualBoatPosition : DrawingVisualComponent
{
    private const double BoatLength    = 12.0;
    private const double BoatWidth     = 8.0;
    private readonly RotateTransform _rotateTransform;
    private readonly VisualLayerBoatPosition _visualLayer;
    private readonly TranslateTransform _boatTranslateTransform;

    private static readonly Brush BoatBrush;
    private static readonly Pen BoatPen;
    private static readonly PathGeometry ArrowGeometry;
    private static readonly Pen ArrowPen;
    private static readonly Brush ArrowBrush;

    static DrawingVisualBoatPosition()
    {
        // The tip is at (0, -12) and the base corners at (±8, 12), so in WPF's downward y axis the
        // triangle points up. The origin lies midway between tip and base, so rotating about the
        // origin turns the triangle in place around the boat's pixel.
        var start = new Point(x: 0, y: -BoatLength);
        var segments = new PathSegment[]
        {
            new LineSegment(new Point(x: BoatWidth, y: BoatLength), isStroked: true),
            new LineSegment(new Point(x: -BoatWidth, y: BoatLength), isStroked: true)
        };

        PathFigure pathFigure = new PathFigure(start, segments, closed: true);
        ArrowGeometry = new PathGeometry(new[] { pathFigure });
        ArrowGeometry.Freeze();

        BoatBrush = DrawingVisualHelpers.CreateFrozenBrush(Colors.LightGreen, opacity: 0.5);
        BoatPen = DrawingVisualHelpers.CreateFrozenPen(Colors.DarkGreen, thickness: 2);
    }

    public DrawingVisualBoatPosition(VisualLayerBoatPosition visualLayer)
    {
        _visualLayer = visualLayer;
        _boatTranslateTransform = new TranslateTransform();

        _rotateTransform = new RotateTransform();
    }

    public override void Render(GeoPlotterVisual renderTo)
    {
        // Any missing link in this null-conditional chain yields null, and Render then returns
        // without opening the visual, which leaves the last drawing in place. The playback
        // position is truncated to int before the lookup.
        LorroZo.Core.Geo.Geometry.Point bfp = _visualLayer?.SonarViewerViewModel?.SonarLog?.PrimarySonarLog?.TrackMetrics?.PositionAtTime((int)_visualLayer.SonarViewerViewModel.Position);
        if (bfp == null) return;

        // A non-null position above means every link of this chain exists, so it is read again
        // without null checks. Passing false for useHeadingsIfAvailable asks for course over
        // ground; RotateTransform reads the value as degrees clockwise.
        _rotateTransform.Angle = _visualLayer.SonarViewerViewModel.SonarLog.PrimarySonarLog.TrackMetrics.HeadingOrCogAtTime((int)_visualLayer.SonarViewerViewModel.Position, useHeadingsIfAvailable: false);

        // If the map cannot convert the point, the visual is not reopened and keeps its previous
        // drawing.
        Point? boatPosition = renderTo.MapCoordsToControlCoords(bfp.Longitude, bfp.Latitude);
        if (boatPosition != null)
        {
            using DrawingContext drawingContext = RenderOpen();
            _boatTranslateTransform.X = boatPosition.Value.X;
            _boatTranslateTransform.Y = boatPosition.Value.Y;
            // Transforms pushed later act first on the geometry, so the triangle is rotated about
            // its own origin and then moved to the boat's pixel. Pushing them in the other order
            // would swing the already-moved triangle around the control's origin.
            drawingContext.PushTransform(_boatTranslateTransform);
            drawingContext.PushTransform(_rotateTransform);
            drawingContext.DrawGeometry(BoatBrush, BoatPen, ArrowGeometry);
            // Two Pops match the two pushes above.
            drawingContext.Pop();
            drawingContext.Pop();
        }
    }
}
