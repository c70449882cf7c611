/*
 * Holds a waypoint symbol together with an optional colour index for binding; setting ColourId
 * reports the change through NotifyPropertyChanged, while Symbol is a plain auto-property.
 */
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    public class SymbolColour : ObservableObject
    {
        public SymbolColour(eLowranceWaypointSymbol symbol, int? colourId)
        {
            Symbol = symbol;
            // Goes through the setter, so construction also raises a ColourId notification.
            ColourId = colourId;
        }

        #region Fields
        private int? _colourId;

        #endregion

        #region Properties

        public eLowranceWaypointSymbol Symbol { get; set; }

        public int? ColourId
        {
            get { return _colourId; }
            set
            {
                _colourId = value;
                NotifyPropertyChanged("ColourId");
            }
        }
        #endregion
    }
}
