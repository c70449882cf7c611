namespace SharpDX.WPF
{
    using System;
    using System.Windows;

    public class DrawEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DrawEventArgs()
        {
            // TotalTime starts at zero; DeltaTime and RenderSize keep their default values until
            // set.
            this.TotalTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Gets or sets the totaltime.
        /// </summary>
        /// <value>The totaltime.</value>
        public TimeSpan TotalTime { get; set; }

        /// <summary>
        /// Gets or sets the deltatime.
        /// </summary>
        /// <value>The deltatime.</value>
        public TimeSpan DeltaTime { get; set; }

        /// <summary>
        /// Gets or sets the size of the render.
        /// </summary>
        /// <value>The size of the render.</value>
        public Size RenderSize { get; set; }

        /// <summary>
        /// The surface being drawn to for this frame.
        /// </summary>
        public DXImageSource Target { get; set; }
    }
}
