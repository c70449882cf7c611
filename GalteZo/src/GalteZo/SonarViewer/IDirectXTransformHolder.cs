using System.Windows;

namespace GalteZo.SonarViewer
{
    /// <summary>
    /// Scale and translation that map the whole data range, drawn at -1..1, so the visible range
    /// fills the viewport.
    /// </summary>
    public interface IDirectXTransformHolder
    {
        float scale_x { get; }
        float scale_y { get; }
        float translate_x { get; }
        float translate_y { get; }

        void update(Rect visible_range);
    }

    public delegate void SonarChannelListPositionChanged(object sender, System.EventArgs args);
}
