/*
 * Smooths and differentiates 2-D float grids indexed as [x, y], where the first dimension is the
 * width and the second the height. find_edges runs a 1-D kernel along x in every row. box_blur
 * averages a square window in two sweeps: first along x into an intermediate grid, then along y
 * into the output. Both use Parallel.For over rows or columns, and each task writes only its own
 * row or column. The nested accumulator keeps a running sum and count, so each window step costs
 * one add and one remove, and it skips cells holding its NO_SAMPLE marker.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalteZo.SonarViewer.DepthCalculation
{
    internal class depth_calculation_utils
    {
        internal static float[,] find_edges(float[,] original, float[] kernel)
        {
            int width = original.GetLength(0);
            int height = original.GetLength(1);

            float[,] output = new float[width, height];

            int kernel_size = kernel.GetLength(0);
            // With kernel [-1, 0, 1], half is 1 and output[xi, y] becomes original[xi+1, y] minus
            // original[xi-1, y]; indices 0 to 2·half of the kernel are read, so an odd kernel
            // length matches this loop.
            int half_kernel_size = kernel_size / 2;

            Parallel.For(0, height, yi => {
                // Columns closer than half to either edge are never written and stay 0.
                for (int xi = half_kernel_size; xi < width - half_kernel_size; ++xi)
                {
                    float sum = 0.0f;
                    for (int x = xi - half_kernel_size; x < xi + half_kernel_size + 1; ++x)
                    {
                        int ki = x - (xi - half_kernel_size);
                        sum += original[x, yi] * kernel[ki];
                    }
                    output[xi, yi] = sum;
                }
            });

            return output;
        }

        internal static float[,] box_blur(float[,] original, int half_kernel_size, bool along_y_only = false)
        {
            int width = original.GetLength(0);
            int height = original.GetLength(1);

            float[,] intermediate = new float[width, height];
            int kernel_size = 1 + (half_kernel_size * 2);
            if (along_y_only == false)
            {
                Parallel.For(0, height, yi => {
                    // In case of heavy edges in the data, make three passes.
                    for (int pass = 0; pass < 3; ++pass)
                    {
                        accumulator accumulator = new accumulator();

                        for (int x = 0; x < Math.Min(width, half_kernel_size + 1); ++x)
                            accumulator.add_sample(original[x, yi]);

                        // i counts the samples added so far, and removal starts only once a full
                        // window has been added, so the window grows near the left edge and
                        // shrinks near the right. For half 1 the window is x 0..1 at xi 0, x 0..2
                        // at xi 1 and x 1..3 at xi 2.
                        int i = half_kernel_size + 1;

                        for (int xi = 0; xi < width; ++xi)
                        {
                            // A window holding only NO_SAMPLE cells leaves this cell at its
                            // default of 0.
                            if (accumulator.num_samples > 0)
                                intermediate[xi, yi] = accumulator.value;

                            if (i >= kernel_size && xi - half_kernel_size >= 0)
                                accumulator.remove_sample(original[xi - half_kernel_size, yi]);

                            if (xi + half_kernel_size + 1 < width)
                            {
                                ++i;
                                accumulator.add_sample(original[xi + half_kernel_size + 1, yi]);
                            }
                        }
                    }
                });
            } else
            {
                // Only the vertical pass then runs, and it reads the input directly.
                intermediate = original;
            }


            float[,] output = new float[width, height];
            Parallel.For(0, width, xi => {
                // In case of heavy edges in the data, make three passes.
                for (int pass = 0; pass < 3; ++pass)
                {
                    accumulator accumulator = new accumulator();

                    for (int y = 0; y < Math.Min(height, half_kernel_size + 1); ++y)
                        accumulator.add_sample(intermediate[xi, y]);

                    int i = half_kernel_size + 1;

                    for (int yi = 0; yi < height; ++yi)
                    {
                        if (accumulator.num_samples > 0)
                            output[xi, yi] = accumulator.value;

                        if (i >= kernel_size && yi - half_kernel_size >= 0)
                            accumulator.remove_sample(intermediate[xi, yi - half_kernel_size]);

                        if (yi + half_kernel_size + 1 < height)
                        {
                            ++i;
                            accumulator.add_sample(intermediate[xi, yi + half_kernel_size + 1]);
                        }
                    }
                }
            });
            return output;
        }

        internal class accumulator
        {
            /// <summary>
            /// Samples equal to this marker are ignored by both add and remove, which keeps the sum
            /// and the count consistent as the window slides.
            /// </summary>
            internal const float NO_SAMPLE = -100000.0f;

            internal float sum { get; set; }
            internal int num_samples { get; set; }
            internal float value
            {
                get
                {
                    if (num_samples > 0)
                        return sum / num_samples;
                    return 0.0f;
                }
            }

            internal void add_sample(float sample)
            {
                if (sample != NO_SAMPLE)
                {
                    ++num_samples;
                    sum += sample;
                }
            }
            internal void remove_sample(float sample)
            {
                if (sample != NO_SAMPLE)
                {
                    --num_samples;
                    sum -= sample;
                }
            }
        }
    }
}
