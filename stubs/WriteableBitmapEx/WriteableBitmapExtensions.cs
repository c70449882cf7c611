// Stand-in for WriteableBitmapEx (GetBitmapContext, BitmapContext.Clear, FillRectangle): pixel work on the BackBuffer of 32-bit bitmaps.
using System;
using System.Windows;

namespace System.Windows.Media.Imaging
{
    /// <summary>Keeps a WriteableBitmap locked while it lives; disposing marks it all dirty and unlocks it.</summary>
    public struct BitmapContext : IDisposable
    {
        private readonly WriteableBitmap _bitmap;

        public BitmapContext(WriteableBitmap bitmap)
        {
            _bitmap = bitmap;
            _bitmap.Lock();
        }

        /// <summary>Sets every pixel to transparent black.</summary>
        public unsafe void Clear()
        {
            byte* row = (byte*)_bitmap.BackBuffer;
            int bytes = _bitmap.PixelWidth * ((_bitmap.Format.BitsPerPixel + 7) / 8);
            for (int y = 0; y < _bitmap.PixelHeight; y++, row += _bitmap.BackBufferStride)
            {
                for (int i = 0; i < bytes; i++) row[i] = 0;
            }
        }

        public void Dispose()
        {
            if (_bitmap == null) return;
            _bitmap.AddDirtyRect(new Int32Rect(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight));
            _bitmap.Unlock();
        }
    }

    public static class WriteableBitmapExtensions
    {
        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp) => new BitmapContext(bmp);

        /// <summary>
        /// Overwrites the pixels from (x1, y1) up to but not including (x2, y2) with the colour,
        /// premultiplied for Pbgra32. Coordinates are clipped to the bitmap; 32-bit formats only.
        /// </summary>
        public static unsafe void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            if (bmp.Format.BitsPerPixel != 32) throw new NotSupportedException("FillRectangle needs a 32-bit pixel format.");
            x1 = Math.Max(0, x1); y1 = Math.Max(0, y1);
            x2 = Math.Min(bmp.PixelWidth, x2); y2 = Math.Min(bmp.PixelHeight, y2);
            if (x1 >= x2 || y1 >= y2) return;
            int a = color.A;
            bool premultiply = bmp.Format == PixelFormats.Pbgra32;
            int r = premultiply ? color.R * a / 255 : color.R;
            int g = premultiply ? color.G * a / 255 : color.G;
            int b = premultiply ? color.B * a / 255 : color.B;
            int pixel = (a << 24) | (r << 16) | (g << 8) | b;
            using (bmp.GetBitmapContext())
            {
                byte* row = (byte*)bmp.BackBuffer + y1 * bmp.BackBufferStride;
                for (int y = y1; y < y2; y++, row += bmp.BackBufferStride)
                {
                    int* p = (int*)row;
                    for (int x = x1; x < x2; x++) p[x] = pixel;
                }
            }
        }
    }
}
