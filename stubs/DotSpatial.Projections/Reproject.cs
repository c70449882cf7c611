// Stand-in for DotSpatial.Projections Reproject: transforms x/y pairs in place through ProjNET.
using System;
using DotSpatial.Projections.Transforms;

namespace DotSpatial.Projections
{
    public static class Reproject
    {
        /// <summary>
        /// xy holds interleaved x,y pairs (longitude, latitude for geographic systems); z, when not
        /// null, holds one height per point. Points startIndex .. startIndex+numPoints-1 are
        /// replaced by their coordinates in dest; a point that fails to transform becomes NaN.
        /// </summary>
        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (dest == null) throw new ArgumentNullException(nameof(dest));
            var transform = ProjNetTransforms.Create(source, dest);
            for (int i = startIndex; i < startIndex + numPoints; i++)
            {
                double x = xy[i * 2], y = xy[i * 2 + 1], h = z?[i] ?? 0;
                try
                {
                    transform.Transform(ref x, ref y, ref h);
                }
                catch (Exception)
                {
                    x = y = h = double.NaN;
                }
                xy[i * 2] = x;
                xy[i * 2 + 1] = y;
                if (z != null) z[i] = h;
            }
        }
    }
}
