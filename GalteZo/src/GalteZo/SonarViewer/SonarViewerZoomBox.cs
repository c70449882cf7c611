/*
 * Draws the rubber-band rectangle of a zoom drag between two points in position and depth units.
 * The start point is fixed at construction, and set_current_position moves the other corner. Both
 * are converted to control coordinates on each Render. The rectangle gets a translucent white
 * fill, a dashed gray outline and a faint zoom icon stretched uniformly over it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalteZo.SonarViewer
{
    public class SonarViewerZoomBox : SonarViewerVisualComponent
    {
        private static readonly Brush _brush_rectangle;
        private static readonly ImageBrush _image_brush;
        private static readonly Pen _pen;

        private Point _current_position;
        private Point _start_position;

        /// <summary>
        /// Brushes and pen are built once and frozen, so every zoom box shares the same immutable
        /// resources.
        /// </summary>
        static SonarViewerZoomBox()
        {
            _brush_rectangle = new SolidColorBrush(Colors.White);
            _brush_rectangle.Opacity = 0.3;
            _brush_rectangle.Freeze();
            SolidColorBrush brush = new SolidColorBrush(Colors.Gray) { Opacity = 0.7 };
            brush.Freeze();
            _pen = new Pen(brush, 1);
            _pen.DashStyle = DashStyles.Dash;
            _pen.Freeze();
            _image_brush = new ImageBrush(new BitmapImage(new System.Uri("pack://application:,,,/Resources/Images/Zoom200.png")));
            _image_brush.Opacity = 0.3;
            _image_brush.Stretch = Stretch.Uniform;
            RenderOptions.SetCachingHint(_image_brush, CachingHint.Cache);
            _image_brush.Freeze();
        }

        public SonarViewerZoomBox(SonarViewerVisual visual, Point start_position) : base(visual)
        {
            _start_position = start_position;
            _current_position = _start_position;
        }

        public void set_current_position(Point p)
        {
            _current_position = p;
        }

        public override void Render()
        {
            DrawingContext dc = RenderOpen();
            // X is truncated to an integer position, and .Value throws if a conversion returns
            // null. A Rect built from two corners is normalized, so dragging up or left works too.
            Rect rect = new Rect(SonarViewer.position_depth_to_control_coords((int)_start_position.X, _start_position.Y).Value, SonarViewer.position_depth_to_control_coords((int)_current_position.X, _current_position.Y).Value);
            dc.DrawRectangle(_brush_rectangle, _pen, rect);
            dc.DrawRectangle(_image_brush, null, rect);
            dc.Close();
        }
    }

}
