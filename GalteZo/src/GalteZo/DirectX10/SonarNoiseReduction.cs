/*
 * Median-filters a row-major, one-byte-per-pixel image, optionally twice, then hands the result to
 * DX10TextureArrayMipManager.upload with the stored renderer to fill one texture-array slot.
 */
using System;
using SharpDX.Direct3D11;
using SharpDX.WPF;

namespace GalteZo.DirectX10
{
    /// <summary>
    /// Removes speckle noise from a sonar patch with a 3 x 3 median filter (run twice for the
    /// double pass) and writes the result into the texture array at the patch index.
    /// </summary>
    public class SonarNoiseReduction : IDisposable
    {
        private readonly D3D11 _renderer;

        public SonarNoiseReduction(D3D11 renderer)
        {
            _renderer = renderer;
        }

        public void update_texture_patch(byte[] image_data, Texture2D texture, int width, int height, int index, bool double_pass)
        {
            var filtered = median_3x3(image_data, width, height);
            // The second pass filters the first pass's output, not the original data.
            if (double_pass)
                filtered = median_3x3(filtered, width, height);
            DX10TextureArrayMipManager.upload(filtered, texture, width, height, index, _renderer);
        }

        internal static byte[] median_3x3(byte[] data, int width, int height)
        {
            var result = new byte[width * height];
            // Reused for every pixel; all nine slots are overwritten before each sort.
            var window = new byte[9];
            for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                int n = 0;
                for (int j = -1; j <= 1; j++)
                for (int i = -1; i <= 1; i++)
                {
                    // Clamping repeats edge pixels, so border outputs still take nine samples.
                    int ix = Math.Min(width - 1, Math.Max(0, x + i));
                    int iy = Math.Min(height - 1, Math.Max(0, y + j));
                    int k = iy * width + ix;
                    // Reads past the end of a short data array count as 0.
                    window[n++] = k < data.Length ? data[k] : (byte)0;
                }
                Array.Sort(window);
                // The fifth sorted value is the median: one 255 among eight 0s gives 0, erasing a
                // lone speckle.
                result[y * width + x] = window[4];
            }
            return result;
        }

        public void Dispose()
        {
        }
    }
}
