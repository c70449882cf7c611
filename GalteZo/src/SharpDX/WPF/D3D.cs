namespace SharpDX.WPF
{
    using System;

    /// <summary>
    /// A Direct3D renderer: Reset builds the render target for a size and surface, Render draws
    /// one frame by raising Rendering between BeginRender and EndRender.
    /// </summary>
    public abstract class D3D : IDisposable
    {
        /// <summary>
        /// Disposes the object the field holds (unless it is the new value) and stores the new
        /// value.
        /// </summary>
        public static void Set<T>(ref T field, T value)
            where T : class, IDisposable
        {
            if (ReferenceEquals(field, value))
                return;
            field?.Dispose();
            field = value;
        }

        /// <summary>Raised by Render; scenes draw themselves here.</summary>
        public event EventHandler<DrawEventArgs> Rendering;

        public abstract void Reset(DrawEventArgs args);

        public virtual void Render(DrawEventArgs args)
        {
            BeginRender(args);
            Rendering?.Invoke(this, args);
            EndRender(args);
        }

        protected virtual void BeginRender(DrawEventArgs args)
        {
        }

        protected virtual void EndRender(DrawEventArgs args)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
