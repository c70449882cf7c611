// Stand-in for SharpDX.Direct3D9 (Direct3DEx, DeviceEx, Texture, Surface, PresentParameters and their enums): no Direct3D 9 here, so creating a D3D9 object throws.
using System;

namespace SharpDX.Direct3D9
{
    public enum Format
    {
        Unknown = 0,
        A8R8G8B8 = 21,
        X8R8G8B8 = 22
    }

    [Flags]
    public enum Usage
    {
        None = 0,
        RenderTarget = 1
    }

    public enum Pool
    {
        Default = 0
    }

    public enum DeviceType
    {
        Hardware = 1
    }

    [Flags]
    public enum CreateFlags
    {
        None = 0,
        FpuPreserve = 2,
        Multithreaded = 4,
        HardwareVertexProcessing = 64
    }

    public enum SwapEffect
    {
        Discard = 1
    }

    [Flags]
    public enum PresentInterval
    {
        Default = 0,
        Immediate = unchecked((int)0x80000000)
    }

    public struct PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public IntPtr DeviceWindowHandle;
        public PresentInterval PresentationInterval;
    }

    internal static class NoDirect3D9
    {
        internal static NotSupportedException Error() =>
            new NotSupportedException("Direct3D 9 is not available on this machine.");
    }

    public class Direct3DEx : ComObject
    {
        /// <summary>
        /// Every Direct3D 9 object in this stub throws on creation; SharpDX creates the matching
        /// native COM object.
        /// </summary>
        public Direct3DEx() => throw NoDirect3D9.Error();
    }

    public class Device : ComObject
    {
        protected Device() => throw NoDirect3D9.Error();
    }

    public class DeviceEx : Device
    {
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle,
            CreateFlags createFlags, params PresentParameters[] presentParameters) => throw NoDirect3D9.Error();
    }

    public class Surface : ComObject
    {
        private Surface() => throw NoDirect3D9.Error();
    }

    public class Texture : ComObject
    {
        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool,
            ref IntPtr sharedHandle) => throw NoDirect3D9.Error();

        public Surface GetSurfaceLevel(int level) => throw NoDirect3D9.Error();
    }
}
