namespace SharpDX.WPF
{
    using System;

    /// <summary>
    /// A scene drawn by a renderer: setting Renderer detaches from the old one and attaches to
    /// the new one, and each Render of the renderer calls RenderScene.
    /// </summary>
    public abstract class SceneBase<T> : IDisposable
        where T : D3D
    {
        private T m_renderer;

        public T Renderer
        {
            get => m_renderer;
            set
            {
                if (ReferenceEquals(m_renderer, value))
                    return;
                if (m_renderer != null)
                {
                    m_renderer.Rendering -= OnRendering;
                    Detach();
                }
                m_renderer = value;
                if (m_renderer != null)
                {
                    m_renderer.Rendering += OnRendering;
                    Attach();
                }
            }
        }

        protected abstract void Attach();

        protected abstract void Detach();

        public abstract void RenderScene(DrawEventArgs args);

        private void OnRendering(object sender, DrawEventArgs args)
        {
            RenderScene(args);
        }

        public void Dispose()
        {
            Renderer = null;
        }
    }
}
