/*
 * Computes the scale and translation that map the visible part of a data range onto normalized
 * coordinates from -1 to 1 for DirectX drawing. The 2D provider maps X to X and Y to Y. The SS
 * provider swaps them, feeding X into the vertical terms and Y into the horizontal ones.
 */
using System.Windows;

namespace GalteZo.SonarViewer
{
    internal class direct_x_sonar_2d_transform_provider : IDirectXTransformHolder
    {
        private Rect _range;

        public direct_x_sonar_2d_transform_provider(Rect range, Rect visible_range)
        {
            _range = range;
            update(visible_range);
        }

        public float scale_x { get; private set; }
        public float scale_y { get; private set; }
        public float translate_x { get; private set; }
        public float translate_y { get; private set; }

        /// <summary>
        /// Example: range X 0..100 and visible X 25..75 give scale_x 2 and translate_x -1 - (0.5 -
        /// 1) * 2 = 0. A visible range equal to the full range gives scale 1 and translation 0. The
        /// Y translation uses the opposite sign from X.
        /// </summary>
        public void update(Rect visible_range)
        {
            scale_x = (float)(_range.Width / visible_range.Width);
            scale_y = (float)(_range.Height / visible_range.Height);
            translate_x = -1 - ((float)((visible_range.X - _range.X) / _range.Width) * 2 - 1) * scale_x;
            translate_y = ((float)((visible_range.Y - _range.Y) / _range.Height) * 2 - 1) * scale_y + 1;
        }
    }

    internal class direct_x_sonar_ss_transform_provider : IDirectXTransformHolder
    {
        private Rect _range;

        public direct_x_sonar_ss_transform_provider(Rect range, Rect visible_range)
        {
            _range = range;
            update(visible_range);

            scale_x = 1;
            scale_y = 1;
            translate_x = 0;
            translate_y = 0;
        }
        public direct_x_sonar_ss_transform_provider()
        {
            scale_x = 1;
            scale_y = 1;
            translate_x = 0;
            translate_y = 0;
        }

        public float scale_x { get; private set; }
        public float scale_y { get; private set; }
        public float translate_x { get; private set; }
        public float translate_y { get; private set; }

        public void update(Rect visible_range)
        {
            scale_y = (float)(_range.Width / visible_range.Width);
            scale_x = (float)(_range.Height / visible_range.Height);
            translate_y = -1 - ((float)((visible_range.X - _range.X) / _range.Width) * 2 - 1) * scale_y;
            translate_x = ((float)((visible_range.Y - _range.Y) / _range.Height) * 2 - 1) * scale_x + 1;
        }
    }
}
