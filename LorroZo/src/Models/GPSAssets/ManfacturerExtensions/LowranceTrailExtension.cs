/*
 * Declares an empty internal class holding no data or methods.
 */
namespace LorroZo.Models.GPSAssets.ManfacturerExtensions
{
    internal class LowranceTrailExtension
    {
    }
}
