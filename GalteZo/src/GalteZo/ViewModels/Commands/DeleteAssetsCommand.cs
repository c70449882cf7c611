/*
 * Deletes a private copy of the given assets from one collection and adds that same copy back on
 * undo, so later changes to the caller's list affect neither step.
 */
using System.Collections.Generic;
using LorroZo.Models.GPSAssets;
using GalteZo.Properties;

namespace GalteZo.ViewModels.Commands
{
    public class DeleteAssetsCommand : ModelCommand
    {
        public DeleteAssetsCommand(IGpsAssetCollectionViewModel assetCollection, 
            List<GPSAsset> assets)
        {
            Description = Resources.ContextMenu_delete_waypoint;
            var deletedAssets = new List<GPSAsset>(assets);
            Execute = () => assetCollection.DeleteAssets(deletedAssets);
            Restore = () => assetCollection.AddAssets(deletedAssets);
        }
    }
}
