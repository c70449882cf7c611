namespace SharpDX.WPF
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using SharpDX.Direct3D9;

    /// <summary>
    /// Shows a shared Direct3D 11 texture in WPF through a Direct3D 9Ex surface opened on the same
    /// shared handle. The Direct3D 9Ex device is made on the first SetBackBuffer.
    /// </summary>
    public class DXImageSource : D3DImage, IDisposable
    {
        private static Direct3DEx s_d3d;
        private static DeviceEx s_device;
        private Texture m_backBuffer;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        private static void EnsureDevice()
        {
            if (s_device != null)
                return;
            s_d3d = new Direct3DEx();
            var parameters = new PresentParameters
            {
                Windowed = true,
                SwapEffect = SwapEffect.Discard,
                DeviceWindowHandle = GetDesktopWindow(),
                PresentationInterval = PresentInterval.Default
            };
            s_device = new DeviceEx(s_d3d, 0, DeviceType.Hardware, IntPtr.Zero,
                CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve, parameters);
        }

        /// <summary>
        /// Marks the whole surface as changed so WPF shows the new frame.
        /// </summary>
        public void Invalidate()
        {
            if (m_backBuffer == null)
                return;
            Lock();
            AddDirtyRect(new Int32Rect(0, 0, PixelWidth, PixelHeight));
            Unlock();
        }

        /// <summary>
        /// Shows the texture (created with ResourceOptionFlags.Shared, B8G8R8A8); null clears the
        /// image.
        /// </summary>
        public void SetBackBuffer(SharpDX.Direct3D11.Texture2D texture)
        {
            D3D.Set(ref m_backBuffer, null);
            if (texture == null)
            {
                Lock();
                SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                Unlock();
                return;
            }

            EnsureDevice();
            IntPtr handle;
            using (var resource = texture.QueryInterface<SharpDX.DXGI.Resource>())
                handle = resource.SharedHandle;
            var description = texture.Description;
            m_backBuffer = new Texture(s_device, description.Width, description.Height, 1, Usage.RenderTarget, Format.A8R8G8B8, Pool.Default, ref handle);
            using (var surface = m_backBuffer.GetSurfaceLevel(0))
            {
                Lock();
                SetBackBuffer(D3DResourceType.IDirect3DSurface9, surface.NativePointer);
                Unlock();
            }
        }

        public void Dispose()
        {
            SetBackBuffer(null);
        }
    }
}
