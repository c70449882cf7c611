using System.Collections.Generic;
using LorroZo.Models.GPSAssets;
using GalteZo.Properties;

namespace GalteZo.ViewModels.Commands
{
    public class AddAssetsCommand : ModelCommand
    {
        /// <summary>
        /// Copies the list when the command is built, so later changes to the caller's list do not
        /// change what is undone or redone. Undo removes only the assets the last Execute added.
        /// </summary>
        public AddAssetsCommand(IGpsAssetCollectionViewModel assetCollection,List<GPSAsset> assets)
        {
            Description = Resources.ContextMenu_delete_waypoint;
            var addedAssets = new List<GPSAsset>(assets);
            List<GPSAsset> added = null;
            Execute = () => added = assetCollection.AddAssets(addedAssets);
            Restore = () => assetCollection.DeleteAssets(added);
        }
    }
}
