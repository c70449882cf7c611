/*
 * A named list of colours, either given directly or built as 256 linear steps between two colours.
 * Two derived views are computed on first read and then cached: a horizontal gradient brush and a
 * 256-entry resampled palette. Interpolate is the blending step shared by the two-colour
 * constructor and the resampled palette, and neither cache is ever rebuilt.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace GalteZo.ViewModels
{
    public class Palette
    {

        protected LinearGradientBrush _gradient_brush;
        protected List<System.Windows.Media.Color> _legacySonarPalette;

        public Palette(System.Windows.Media.Color from, System.Windows.Media.Color to, string identifier)
        {
            PaletteColors = Interpolate(from, to, 256);
            Identifier = identifier;
        }

        public Palette(List<System.Windows.Media.Color> palette, string identifier)
        {
            PaletteColors = palette;
            Identifier = identifier;
        }

        public List<System.Windows.Media.Color> LegacySonarPalette
        {
            get
            {
                return _legacySonarPalette ?? (_legacySonarPalette = createLegacySonarPalette());
            }
        }

        /// <summary>
        /// Expands each adjacent pair of colours into a band that includes both ends, so
        /// neighbouring bands repeat their shared colour, then appends the last colour once. With
        /// 12 colours that is 11 × 21 + 1 = 232 entries.
        /// </summary>
        private List<System.Windows.Media.Color> createLegacySonarPalette()
        {
            List<System.Windows.Media.Color> psalette = new List<System.Windows.Media.Color>();
            // psalette is still empty here, so this is 255 divided by the number of colours; with
            // 12 colours that gives 21 per band, and at least 1 for a 256-colour palette.
            int colors_for_each_entry = System.Math.Max(1, (int)(255 - psalette.Count) / PaletteColors.Count);
            for (int i = 0; i < PaletteColors.Count; i++)
            {
                if (i < PaletteColors.Count - 1)
                {
                    var interpolated = new List<System.Windows.Media.Color>(Interpolate(PaletteColors[i], PaletteColors[i + 1], colors_for_each_entry));
                    for (int j = 0; j < interpolated.Count; j++)
                    {
                        psalette.Add(interpolated[j]);
                    }
                }
                else
                {
                    psalette.Add(PaletteColors[i]);
                }
            }

            // Resamples to exactly 256 entries by truncating i × count / 256; with 232 entries, i
            // = 255 maps to 231, the last. A 256-colour source gets 1 colour per band and maps
            // index to index.
            List<System.Windows.Media.Color> result = new List<System.Windows.Media.Color>();
            for (int i = 0; i < 256; i++)
            {
                byte loc = (byte)((float)i * ((float)psalette.Count / (float)256));
                result.Add(psalette[loc]);
            }
            return result;
        }

        public List<System.Windows.Media.Color> PaletteColors { get; private set; }

        public string Identifier { get; private set; }
        public Brush GradientBrush
        {
            get
            {
                if (_gradient_brush == null)
                {
                    _gradient_brush = new LinearGradientBrush();
                    _gradient_brush.StartPoint = new System.Windows.Point(0, 0.5);
                    _gradient_brush.EndPoint = new System.Windows.Point(1, 0.5);

                    int num_colors = PaletteColors.Count;
                    // Stops sit at i / count, and the last colour is added again at 1.0 so it
                    // fills the final segment; with 12 colours the stops are at 0, 1/12 … 11/12
                    // and 1.
                    double step = 1.0 / num_colors;

                    for (int i = 0; i < PaletteColors.Count; i++)
                    {
                        var color = PaletteColors[i];

                        _gradient_brush.GradientStops.Add(new GradientStop(color, step * i));
                        if (i >= num_colors - 1)
                        {
                            _gradient_brush.GradientStops.Add(new GradientStop(color, 1));
                        }
                    }
                    _gradient_brush.Freeze();    //allow it to be used in multiple threads...
                }
                return _gradient_brush;
            }

        }

        /// <summary>
        /// Blends each channel with integer weights that sum to steps − 1, so the first result
        /// equals from and the last equals to; Black to White in 256 steps gives 128 per colour
        /// channel at s = 128. A steps of 1 is clamped to avoid dividing by zero and returns just
        /// from, and zero or negative steps return an empty list.
        /// </summary>
        public static List<System.Windows.Media.Color> Interpolate(System.Windows.Media.Color from, System.Windows.Media.Color to, int steps)
        {
            int big_step = steps - 1;
            if (big_step <= 0)
                big_step = 1;
            List<System.Windows.Media.Color> results = new List<System.Windows.Media.Color>();

            for (int s = 0; s < steps; s++)
            {

                int from_step = big_step - s;

                int A = ((from.A * from_step) + (to.A * s)) / (big_step);
                int R = ((from.R * from_step) + (to.R * s)) / (big_step);
                int G = ((from.G * from_step) + (to.G * s)) / (big_step);
                int B = ((from.B * from_step) + (to.B * s)) / (big_step);

                System.Windows.Media.Color new_color = new System.Windows.Media.Color()
                {
                    A = (byte)(A),
                    R = (byte)(R),
                    G = (byte)(G),
                    B = (byte)(B)
                };
                results.Add(new_color);
            }
            return results;
        }
    }
}
