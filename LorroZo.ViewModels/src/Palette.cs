/*
 * Holds a named list of colours and derives two cached views of it: a frozen horizontal WPF
 * gradient brush and a 256-entry colour table. The constructors only store the colour list and
 * identifier. The from/to constructor first fills the list with a 256-colour linear ramp through
 * Interpolate. Each view is built lazily on first read and then kept, so it reflects the colour
 * list as it was at that moment. Interpolate is the shared helper for the ramp and for each
 * segment of the table.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LorroZo.ViewModels
{
    public class Palette
    {
        /// <summary>
        /// Both caches stay null until their property is first read, and are then reused for the
        /// object's lifetime.
        /// </summary>
        protected LinearGradientBrush _gradient_brush;
        protected List<Color> _legacySonarPalette;
        private List<Color> _paletteColors;
        private string _identifier;

        public Palette(Color from, Color to, string identifier)
        {
            SetPaletteColors(Interpolate(from, to, 256));
            SetIdentifier(identifier);
        }

        /// <summary>
        /// The list instance itself is stored, so later edits by the caller change PaletteColors
        /// but not views already cached.
        /// </summary>
        public Palette(List<Color> palette, string identifier)
        {
            SetPaletteColors(palette);
            SetIdentifier(identifier);
        }

        public List<Color> LegacySonarPalette
        {
            get
            {
                return _legacySonarPalette ?? (_legacySonarPalette = BuildLegacySonarPalette());
            }
        }

        private List<Color> BuildLegacySonarPalette()
        {
            int index;
            List<Color> expanded = new List<Color>();
            int segmentIndex;
            int tableIndex;
            List<Color> table, segment;
            // expanded is still empty here, so this is 255 / PaletteColors.Count; an empty colour
            // list throws DivideByZeroException. With 2 colours it is 127 steps per segment; with
            // more than 255 colours it is raised to 1, so each segment holds just its first colour.
            int stepsPerSegment = (255 - expanded.Count) / PaletteColors.Count;
            if (stepsPerSegment < 1) stepsPerSegment = 1;
            for (index = 0; index < PaletteColors.Count; index++)
            {
                if (index < PaletteColors.Count - 1)
                {
                    // Interpolate ends each segment on the next colour, so every inner colour
                    // appears twice in a row in expanded: once closing one segment and once
                    // opening the next.
                    segment = new List<Color>(Interpolate(PaletteColors[index], PaletteColors[index + 1], stepsPerSegment));
                    for (segmentIndex = 0; segmentIndex < segment.Count; segmentIndex++)
                    {
                        expanded.Add(segment[segmentIndex]);
                    }
                }
                else
                {
                    // The last colour is added alone because it starts no segment.
                    expanded.Add(PaletteColors[index]);
                }
            }
            // The expanded list holds (n-1)*floor(255/n)+1 entries, or n when n exceeds 255. With 2
            // colours that is 128, read back at a step of 0.5 per table slot.
            table = new List<Color>();
            for (tableIndex = 0; tableIndex < 256; tableIndex++)
            {
                // The source index stays below expanded.Count, so the cast stays in range.
                int sourceIndex = (int)(tableIndex * (expanded.Count / 256f));
                table.Add(expanded[sourceIndex]);
            }
            return table;
        }

        public List<Color> PaletteColors
        {
            get
            {
                return _paletteColors;
            }
        }

        private void SetPaletteColors(List<Color> colors)
        {
            _paletteColors = colors;
        }

        public string Identifier
        {
            get
            {
                return _identifier;
            }
        }

        private void SetIdentifier(string identifier)
        {
            _identifier = identifier;
        }

        public Brush GradientBrush
        {
            get
            {
                if (_gradient_brush == null)
                {
                    _gradient_brush = new LinearGradientBrush();
                    _gradient_brush.StartPoint = new Point(0.0, 0.5);
                    _gradient_brush.EndPoint = new Point(1.0, 0.5);
                    int count = PaletteColors.Count;
                    // Stops sit at index/count, so with 4 colours they fall at 0, 0.25, 0.5 and
                    // 0.75. An empty list gives an infinite step but adds no stops.
                    double stopStep = 1.0 / count;
                    for (int index = 0; index < PaletteColors.Count; index++)
                    {
                        Color color = PaletteColors[index];
                        _gradient_brush.GradientStops.Add(new GradientStop(color, stopStep * index));
                        // The last colour gets a second stop at 1.0, so the band from its own stop
                        // to the right edge is solid.
                        if (index >= count - 1)
                        {
                            _gradient_brush.GradientStops.Add(new GradientStop(color, 1.0));
                        }
                    }
                    // Freezing makes the shared cached brush immutable for every consumer and lets
                    // it be used across threads.
                    _gradient_brush.Freeze();
                }
                return _gradient_brush;
            }
        }

        /// <summary>
        /// Returns steps colours from 'from' to 'to', both ends included, with each channel a
        /// weighted average truncated toward zero. Zero or negative steps give an empty list.
        /// </summary>
        public static List<Color> Interpolate(Color from, Color to, int steps)
        {
            int divisor = steps - 1;
            // A single step would otherwise divide by zero; with the divisor forced to 1 it yields
            // just 'from'.
            if (divisor <= 0) divisor = 1;
            List<Color> colors = new List<Color>();
            for (int index = 0; index < steps; index++)
            {
                int remaining = divisor - index;
                // Example: from R=0 to R=255 with steps 3 gives divisor 2, so red runs 0, 127,
                // 255.
                int alpha = (from.A * remaining + to.A * index) / divisor;
                int red = (from.R * remaining + to.R * index) / divisor;
                int green = (from.G * remaining + to.G * index) / divisor;
                int blue = (from.B * remaining + to.B * index) / divisor;
                colors.Add(new Color { A = (byte)alpha, R = (byte)red, G = (byte)green, B = (byte)blue });
            }
            return colors;
        }
    }
}
