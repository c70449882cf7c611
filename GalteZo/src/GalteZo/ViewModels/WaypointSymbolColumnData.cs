/*
 * Holds one waypoint icon choice, a symbol plus a colour index, and fetches its small and large
 * images from WaypointImageServer on every read. Changing either value raises a WaypointImage
 * notification so bound views fetch the image again. Equality and hashing use both values, while
 * ordering uses the symbol only.
 */
using System;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    public class WaypointSymbolColumnData : ObservableObject, IComparable, IComparable<WaypointSymbolColumnData>
    {
        public System.Windows.Media.ImageSource WaypointImage => WaypointImageServer.ServeWaypointImage(Colour, _symbol)?.ImageSmall;

        public System.Windows.Media.ImageSource WaypointImageLarge => WaypointImageServer.ServeWaypointImage(Colour, _symbol)?.ImageLarge;

        private eLowranceWaypointSymbol _symbol;
        public eLowranceWaypointSymbol Symbol
        {
            get => _symbol;
            set
            {
                _symbol = value;
                NotifyPropertyChanged("Symbol");
                NotifyPropertyChanged("WaypointImage");
            }
        }

        private int _colour;
        public int Colour
        {
            get => _colour;
            set
            {
                _colour = value;
                NotifyPropertyChanged("WaypointImage");
            }
        }

        public override bool Equals(Object o)
        {
            return o is WaypointSymbolColumnData data && this.Colour == data.Colour && this.Symbol == data.Symbol;
        }

        protected bool Equals(WaypointSymbolColumnData other)
        {
            return _symbol == other._symbol && _colour == other._colour;
        }

        public override int GetHashCode()
        {
            // Mixes both values. For example, a symbol whose underlying value is 2 with colour 3
            // gives 794 ^ 3 = 793, and items that are equal under Equals always hash alike.
            return ((int) _symbol * 397) ^ _colour;
        }

        public int CompareTo(WaypointSymbolColumnData that)
        {
            // Sorts by symbol alone, so entries that differ only in colour compare as 0. A null
            // argument reaches the enum's CompareTo as null, which ranks this item after it.
            return this.Symbol.CompareTo(that?.Symbol);
        }

        public int CompareTo(object obj)
        {
            // An object of another type becomes null through the "as" cast, so it is ordered like
            // null.
            return CompareTo(obj as WaypointSymbolColumnData);
        }
    }
}
