/*
 * Shared base for the add and edit map-source dialogs. It holds the source being edited, the
 * source built on OK, and a friendly name that defaults to "NewMapSource".
 */
using GalteZo.Core;
using GalteZo.MapTiles;

namespace GalteZo.ViewModels
{
    public abstract class AddMapSourceViewModel : DialogPopupViewModel
    {
        protected string _friendlyName = "NewMapSource";

        public abstract string WindowTitle { get; }

        public bool Edit { get { return EditMapSource != null; } }

        public BruTileMapTileSource NewMapSource { get; protected set; }
        public BruTileMapTileSource EditMapSource { get; protected set; }

        public string FriendlyName
        {
            get
            {
                return _friendlyName;
            }

            // Each set, including the constructor's copy during editing, marks EditValueChanged
            // and raises no change notification.
            set
            {
                _friendlyName = value;
                EditValueChanged = true;
            }
        }

        protected bool EditValueChanged = false;

    }
}
