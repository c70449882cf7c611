/*
 * Lets a visual provider be read and replaced on the implementer.
 */
namespace GalteZo.GeoPlotter
{
    public interface IGeoPlotterProvider
    {
        GeoPlotterVisualProvider VisualProvider { get; set;}
    }
}
