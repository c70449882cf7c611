namespace SharpDX.WPF
{
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;
    using SharpDX.DXGI;
    using Device = SharpDX.Direct3D11.Device;

    /// <summary>
    /// A Direct3D 11 device on the adapter with the most video memory, drawing into a shared
    /// B8G8R8A8 texture that a DXImageSource shows in WPF.
    /// </summary>
    public class D3D11 : D3D
    {
        private Device m_device;
        private Texture2D m_renderTarget;
        private RenderTargetView m_renderTargetView;
        private RasterizerState m_rasterizerState;

        /// <param name="debug">Creates the device with the Direct3D debug layer.</param>
        public D3D11(bool debug)
        {
            var flags = DeviceCreationFlags.BgraSupport | (debug ? DeviceCreationFlags.Debug : DeviceCreationFlags.None);
            using (var group = new DisposeGroup())
            {
                Adapter adapter = DeviceUtil.GetBestAdapter(group);
                m_device = adapter == null ? new Device(DriverType.Hardware, flags) : new Device(adapter, flags);
            }
            // Mirrored (side-scan) quads turn the other way, so nothing is culled.
            m_rasterizerState = new RasterizerState(m_device, new RasterizerStateDescription { CullMode = CullMode.None, FillMode = FillMode.Solid, IsDepthClipEnabled = true });
        }

        public Device Device => m_device;

        public Texture2D RenderTarget => m_renderTarget;

        public RenderTargetView RenderTargetView => m_renderTargetView;

        /// <summary>
        /// Rebuilds the render target at args.RenderSize and hands it to args.Target.
        /// </summary>
        public override void Reset(DrawEventArgs args)
        {
            int width = System.Math.Max(1, (int)args.RenderSize.Width);
            int height = System.Math.Max(1, (int)args.RenderSize.Height);

            args.Target?.SetBackBuffer(null);
            Set(ref m_renderTargetView, null);
            Set(ref m_renderTarget, null);

            m_renderTarget = new Texture2D(m_device, new Texture2DDescription
            {
                Width = width,
                Height = height,
                MipLevels = 1,
                ArraySize = 1,
                Format = Format.B8G8R8A8_UNorm,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.Shared
            });
            m_renderTargetView = new RenderTargetView(m_device, m_renderTarget);
            m_device.ImmediateContext.Rasterizer.SetViewport(0, 0, width, height);
            m_device.ImmediateContext.OutputMerger.SetTargets(m_renderTargetView);

            args.Target?.SetBackBuffer(m_renderTarget);
        }

        protected override void BeginRender(DrawEventArgs args)
        {
            m_device.ImmediateContext.OutputMerger.SetTargets(m_renderTargetView);
            m_device.ImmediateContext.Rasterizer.State = m_rasterizerState;
            if (m_renderTarget != null)
                m_device.ImmediateContext.Rasterizer.SetViewport(0, 0, m_renderTarget.Description.Width, m_renderTarget.Description.Height);
        }

        protected override void EndRender(DrawEventArgs args)
        {
            // The shared surface is read by Direct3D 9, so the commands must be submitted.
            m_device.ImmediateContext.Flush();
        }

        public override void Dispose()
        {
            Set(ref m_renderTargetView, null);
            Set(ref m_renderTarget, null);
            Set(ref m_rasterizerState, null);
            Set(ref m_device, null);
        }
    }
}
