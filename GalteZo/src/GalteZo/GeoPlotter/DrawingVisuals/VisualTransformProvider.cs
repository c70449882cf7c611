/*
 * Keeps a translate-then-scale TransformGroup that maps geometry drawn for an original centre and
 * top-left corner onto a new centre and top-left. The constructor records the original centre and
 * its distance to the top-left. Update translates by the centre shift and scales about the new
 * centre by the ratio of new to original distances. For example, with original centre (50, 50) and
 * top-left (0, 0), Update((150, 100), (50, 0)) translates by (100, 50) and scales by 2, so (0, 0)
 * lands on (50, 0).
 */
using System.Windows;
using System.Windows.Media;

namespace GalteZo.GeoPlotter.DrawingVisuals
{
    public class VisualTransformProvider
    {
        public TransformGroup Transform { get; }
        private Point _original_center;
        public ScaleTransform _scale_transform;
        public TranslateTransform _translate_transform;
        private readonly double _original_distance_x;
        private readonly double _original_distance_y;

        public VisualTransformProvider(Point center, Point top_left)
        {
            _original_center = center;
            _original_distance_x = center.X - top_left.X;
            _original_distance_y = center.Y - top_left.Y;
            _scale_transform = new ScaleTransform();
            _translate_transform = new TranslateTransform();
            Transform = new TransformGroup();
            // Translate is added first, so scaling happens about the already moved centre.
            Transform.Children.Add(_translate_transform);
            Transform.Children.Add(_scale_transform);
        }

        public void Update(Point center, Point top_left)
        {
            _translate_transform.X = center.X - _original_center.X;
            _translate_transform.Y = center.Y - _original_center.Y;
            _scale_transform.CenterX = center.X;
            _scale_transform.CenterY = center.Y;
            // A zero original distance would divide by zero, so the scale stays 1 on that axis.
            _scale_transform.ScaleX = _original_distance_x == 0 ? 1 : (center.X - top_left.X) / _original_distance_x;
            _scale_transform.ScaleY = _original_distance_y == 0 ? 1 : (center.Y - top_left.Y) / _original_distance_y;
        }

        public Point TransformPoint(Point point)
        {
            return Transform.Transform(point);
        }
    }
}
