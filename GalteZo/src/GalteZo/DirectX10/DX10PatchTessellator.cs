/*
 * Sorts a copy of the patches and turns them into one shared vertex and index list for
 * triangle-list drawing, grouped into chunks by texture array slice. Each patch goes through
 * tessellate_patch, which alternates between two seven-vertex layouts per side, and every vertex's
 * texture array index is remapped through the TextureArrayManager. The chunk boundaries are
 * written back to that manager as indices_to_texture_chunks.
 */
using System.Collections.Generic;
using System.Linq;
using LorroZo.Core;
using SharpDX;

namespace GalteZo.DirectX10
{
    internal class DX10PatchTessellator
    {
        /// <summary>
        /// Chunk boundaries are index offsets, and each patch adds 15 indices. For example, three
        /// patches where only the third changes slice give [0, 30, 45], and an empty input gives
        /// [0].
        /// </summary>
        internal static void tessellate_patches(List<Patch> quads, out List<QuadVertex> vertices, out List<uint> indices, TextureArrayManager texture_array_manager)
        {
            vertices = new List<QuadVertex>();
            indices = new List<uint>();
            // Port and starboard keep separate alternators, both starting false, so the first
            // patch on each side gets the odd layout and the next one the even layout.
            bool alternator_port = false;
            bool alternator_star = false;

            var tri_strip_lengths = new List<int>();
            var last_orig_array_ix = -1;
            // Sorting a copy leaves the caller's list in its own order.
            var sorted_quads = new List<Patch>(quads);
            sorted_quads.Sort();
            foreach (var quad in sorted_quads)
            {
                // A new chunk starts at the current index count on the first patch, and whenever
                // the slice differs from the previous patch's slice.
                if (tri_strip_lengths.Count == 0 || texture_array_manager.original_array_ix_to_array_slice(quad.index_entry) != last_orig_array_ix)
                {
                    last_orig_array_ix = texture_array_manager.original_array_ix_to_array_slice(quad.index_entry);
                    tri_strip_lengths.Add(indices.Count);
                }
                List<QuadVertex> v;
                List<uint> i;
                if (quad.port_starboard == ePortStarboard.Port)
                    tessellate_patch(quad, out v, out i, ref alternator_port, texture_array_manager);
                else
                    tessellate_patch(quad, out v, out i, ref alternator_star, texture_array_manager);
                // Each patch numbers its vertices from 0, so its indices are shifted by the count
                // of vertices already collected. This must run before AddRange, or the offset
                // would include the patch's own vertices.
                foreach (var e in i)
                {
                    indices.Add(e + (uint)vertices.Count);
                }
                vertices.AddRange(v);
            }
            // The closing count makes the list one entry longer than the number of chunks, so
            // chunk k spans from entry k to entry k+1.
            tri_strip_lengths.Add(indices.Count);
            texture_array_manager.indices_to_texture_chunks = tri_strip_lengths;
        }

        /// <summary>
        /// Uses the even layout when alternator is true and the odd one otherwise, then flips it
        /// for the next patch on the same side.
        /// </summary>
        internal static void tessellate_patch(Patch quad, out List<QuadVertex> vertices, out List<uint> indices, ref bool alternator, TextureArrayManager texture_array_manager)
        {
            if (alternator == true)
            {
                tessellate_patch(quad, out vertices, out indices, texture_array_manager);
            }
            else
            {
                tessellate_patch_odd(quad, out vertices, out indices, texture_array_manager);
            }
            alternator = !alternator;
        }

        /// <summary>
        /// In the even layout, vertices 0 to 2 run up the right edge with one midpoint. Vertices 3
        /// to 6 run up the left edge at 0, 1/4, 3/4 and 1, and five triangles fill the gap.
        /// Starboard lists the same triangles with the vertex order reversed, which flips their
        /// winding.
        /// </summary>
        internal static void tessellate_patch(Patch quad, out List<QuadVertex> vertices, out List<uint> indices, TextureArrayManager texture_array_manager)
        {
            vertices = new List<QuadVertex>()
            {
                modify_array_index(quad.BottomRight, texture_array_manager),modify_array_index(quad.BottomRight.Lerp(quad.TopRight, (1f/2f)), texture_array_manager), modify_array_index(quad.TopRight, texture_array_manager),
                modify_array_index(quad.BottomLeft, texture_array_manager),modify_array_index(quad.BottomLeft.Lerp(quad.TopLeft, (1f/4f)), texture_array_manager), modify_array_index(quad.BottomLeft.Lerp(quad.TopLeft, (3f/4f)), texture_array_manager), modify_array_index(quad.TopLeft, texture_array_manager),
            };
            if (quad.port_starboard == ePortStarboard.Port)
                indices = new List<uint>
            {
                // Triangle 1.
                0, 3, 4,
                // Triangle 2.
                0, 4, 1,
                // Triangle 3.
                1, 4, 5,
                // Triangle 4.
                1, 5, 2,
                // Triangle 5.
                2, 5, 6,
            };
            else
                indices = new List<uint>
            {
                // Triangle 1.
                4, 3, 0,
                // Triangle 2.
                1, 4, 0,
                // Triangle 3.
                5, 4, 1,
                // Triangle 4.
                2, 5, 1,
                // Triangle 5.
                6, 5, 2,
            };
        }

        /// <summary>
        /// Copies position, texture X and Y, time and limits unchanged, and replaces only texture
        /// Z, the array index, with its remapped value.
        /// </summary>
        private static QuadVertex modify_array_index(QuadVertex v, TextureArrayManager texture_array_manager)
        {
            return new QuadVertex(v.Position.X, v.Position.Y, v.Position.Z, v.Texture.X, v.Texture.Y, texture_array_manager.original_array_ix_to_modified_ix(v.Texture.Z), v.Time, v.Limits.X, v.Limits.Y);
        }

        /// <summary>
        /// The odd layout mirrors the even one: the right edge gets four vertices at 0, 1/4, 3/4
        /// and 1, and the left edge gets three with a midpoint. Starboard again reverses each
        /// triangle.
        /// </summary>
        internal static void tessellate_patch_odd(Patch quad, out List<QuadVertex> vertices, out List<uint> indices, TextureArrayManager texture_array_manager)
        {
            vertices = new List<QuadVertex>()
            {
                modify_array_index(quad.BottomRight, texture_array_manager), modify_array_index(quad.BottomRight.Lerp(quad.TopRight, (1f/4f)), texture_array_manager), modify_array_index(quad.BottomRight.Lerp(quad.TopRight, (3f/4f)), texture_array_manager), modify_array_index(quad.TopRight, texture_array_manager),
                modify_array_index(quad.BottomLeft, texture_array_manager),modify_array_index(quad.BottomLeft.Lerp(quad.TopLeft, (1f/2f)), texture_array_manager), modify_array_index(quad.TopLeft, texture_array_manager),
            };
            if (quad.port_starboard == ePortStarboard.Port)
                indices = new List<uint>
            {
                // Triangle 1.
                0, 4, 1,
                // Triangle 2.
                1, 4, 5,
                // Triangle 3.
                1, 5, 2,
                // Triangle 4.
                2, 5, 6,
                // Triangle 5.
                2, 6, 3,
            };
            else
                indices = new List<uint>
            {
                // Triangle 1.
                1, 4, 0,
                // Triangle 2.
                5, 4, 1,
                // Triangle 3.
                2, 5, 1,
                // Triangle 4.
                6, 5, 2,
                // Triangle 5.
                3, 6, 2,
            };
        }
    }
}
