/*
 * Declares an empty internal class with no fields or behaviour.
 */
namespace LorroZo.Models.GPSAssets.ManfacturerExtensions
{
    internal class LowranceRouteExtension
    {
    }
}
