/*
 * Declares per-scene constant data laid out for the GPU, with every field at an explicit byte
 * offset.
 */
using System.Runtime.InteropServices;
using GalteZo.DirectX10;
using SharpDX;

namespace GalteZo.DirectX10
{
    /// <summary>
    /// Five floats plus three padding floats make 32 bytes, a multiple of 16 as Direct3D constant
    /// buffers require.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 16)]
    public struct PerScene
    {
        [FieldOffset(0)]
        public float SegmentStartTime;
        [FieldOffset(4)]
        public float SegmentEndTime;
        [FieldOffset(8)]
        public float AutoGainDepthLimit;
        [FieldOffset(12)]
        public float MinDepth;
        [FieldOffset(16)]
        public float MaxDepth;
        /// <summary>
        /// This padding fills the struct to its 16-byte boundary and holds no data.
        /// </summary>
        [FieldOffset(20), UnusedField]
        private readonly float dummy1;
        [FieldOffset(24), UnusedField]
        private readonly float dummy2;
        [FieldOffset(28), UnusedField]
        private readonly float dummy3;
    }

    /// <summary>
    /// Two floats and two padding floats make exactly 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 16)]
    public struct TrackPointsComponentPerScene
    {
        [FieldOffset(0)]
        public float MinDepth;
        [FieldOffset(4)]
        public float MaxDepth;
        [FieldOffset(8), UnusedField]
        private readonly float dummy1;
        [FieldOffset(12), UnusedField]
        private readonly float dummy2;
    }
}
