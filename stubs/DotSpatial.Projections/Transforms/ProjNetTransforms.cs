// Stand-in for DotSpatial.Projections.Transforms (a namespace the callers import): the transforms are built by ProjNET.
using ProjNet.CoordinateSystems.Transformations;

namespace DotSpatial.Projections.Transforms
{
    internal static class ProjNetTransforms
    {
        internal static MathTransform Create(ProjectionInfo source, ProjectionInfo dest) =>
            new CoordinateTransformationFactory().CreateFromCoordinateSystems(source.CoordinateSystem, dest.CoordinateSystem).MathTransform;
    }
}
