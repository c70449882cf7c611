namespace LorroZo.Models.GPSAssets.GPSAssetSourceInformation
{
    /// <summary>
    /// Marker for the details an asset keeps from its source file so it can be written back.
    /// </summary>
    public interface IGPSAssetSourceInformation
    {
    }
}
