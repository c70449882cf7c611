using System.Collections.Generic;

namespace GalteZo.DirectX10
{
    /// <summary>
    /// Spreads a number of texture patches over as many texture arrays (slices) as the array size
    /// limit needs: patch ix lives in slice ix / MaxArraySize at index ix % MaxArraySize.
    /// </summary>
    public class TextureArrayManager
    {
        /// <summary>The Direct3D 10 limit on the number of textures in one texture array.</summary>
        public const int MaxArraySize = 512;

        public TextureArrayManager(int number_of_textures)
        {
            NumberOfTextures = number_of_textures;
            NumberOfArraySlices = (number_of_textures + MaxArraySize - 1) / MaxArraySize;
            indices_to_texture_chunks = new List<int>();
        }

        public int NumberOfTextures { get; }

        public int NumberOfArraySlices { get; }

        /// <summary>
        /// Start offsets into the index buffer for each slice, plus the total at the end: slice k
        /// draws the indices from entry k up to entry k + 1. Set by the tessellator.
        /// </summary>
        public List<int> indices_to_texture_chunks { get; set; }

        /// <summary>Number of textures held by the slice.</summary>
        public int textures_in_slice(int slice)
        {
            return System.Math.Min(MaxArraySize, NumberOfTextures - slice * MaxArraySize);
        }

        public int original_array_ix_to_array_slice(int original_ix)
        {
            return original_ix / MaxArraySize;
        }

        public int original_array_ix_to_modified_ix(int original_ix)
        {
            return original_ix % MaxArraySize;
        }

        public float original_array_ix_to_modified_ix(float original_ix)
        {
            return original_array_ix_to_modified_ix((int)System.Math.Round(original_ix));
        }
    }
}
