using System.Collections.Generic;

namespace GalteZo.DirectX10
{
    /// <summary>
    /// Splits each patch of the sonar viewer into two triangles, in the order the patches are
    /// given. All patches share one texture array, so no slice grouping is needed.
    /// </summary>
    internal static class DX10SonarViewerQuadTessellator
    {
        internal static void tessellate_patches(List<Patch> patches, out List<QuadVertex> vertices, out List<uint> indices)
        {
            vertices = new List<QuadVertex>(patches.Count * 4);
            indices = new List<uint>(patches.Count * 6);
            foreach (var patch in patches)
            {
                var first = (uint)vertices.Count;
                vertices.Add(patch.TopLeft);
                vertices.Add(patch.TopRight);
                vertices.Add(patch.BottomRight);
                vertices.Add(patch.BottomLeft);
                // The renderer does not cull, so the mirrored side-scan patches show too.
                indices.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
            }
        }
    }
}
