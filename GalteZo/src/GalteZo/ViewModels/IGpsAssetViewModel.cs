using LorroZo.Models.GPSAssets;

namespace GalteZo.ViewModels
{
    /// <summary>
    /// A view model that shows one GPS asset.
    /// </summary>
    public interface IGpsAssetViewModel
    {
        GPSAsset Model { get; }
    }
}
