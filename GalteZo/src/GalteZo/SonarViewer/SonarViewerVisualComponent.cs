/*
 * Base for sonar viewer drawing parts: each is a DrawingVisual that keeps the viewer passed to its
 * constructor and supplies its own Render.
 */
using System.Windows;
using System.Windows.Media;

namespace GalteZo.SonarViewer
{
    public abstract class SonarViewerVisualComponent: DrawingVisual
    {
        protected SonarViewerVisual SonarViewer;

        protected SonarViewerVisualComponent(SonarViewerVisual sonarViewer)
        {
            SonarViewer = sonarViewer;
        }

        /// <summary>
        /// Abstract, so each concrete subclass must define what it draws.
        /// </summary>
        public abstract void Render();
    }
}
