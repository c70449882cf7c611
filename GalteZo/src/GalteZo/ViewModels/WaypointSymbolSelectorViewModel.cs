/*
 * Drives a symbol-and-colour picker. It lists every distinct waypoint symbol and keeps
 * ColoursForSymbol filled with the colour scheme of the chosen symbol. When the user picks a
 * symbol or a colour, the optional callback receives only the part that changed, with the other
 * argument null. The constructor seeds the initial selection before the callback is stored, so
 * building the picker never persists anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    public class WaypointSymbolSelectorViewModel : ObservableObject
    {
        private readonly Action<eLowranceWaypointSymbol?, int?> _persistChangesCallback;

        public WaypointSymbolSelectorViewModel(eLowranceWaypointSymbol? symbol, int? colourId,
            Action<eLowranceWaypointSymbol?, int?> persistChangesCallback = null)
        {
            Symbols = new List<SymbolColour>();
            // Distinct drops enum names that share an underlying value, so each symbol appears
            // once in the list, and each entry starts with the caller's colour id.
            foreach (eLowranceWaypointSymbol val in Enum.GetValues(typeof(eLowranceWaypointSymbol)).Cast<eLowranceWaypointSymbol>().Distinct())
                Symbols.Add(new SymbolColour(val, colourId));
            // The constructor writes the field directly, so no ColourId change notification is
            // raised.
            _colourId = colourId;

            ColoursForSymbol = new ObservableCollection<System.Windows.Media.Color>();
            _symbol = symbol.HasValue ? Symbols.FirstOrDefault(p => p.Symbol == symbol.Value) : null;
            if (_symbol != null)
            {
                PopulateWaypointColourList(_symbol.Symbol);
                // PopulateWaypointColourList has already reset a too-large ColourId to 0, so the
                // index is in range here. Going through the SelectedColour setter also aligns the
                // colour of every symbol in the list.
                SelectedColour = ColourId.HasValue ? ColoursForSymbol[ColourId.Value] : (System.Windows.Media.Color?)null;
            }

            // This is assigned last on purpose. The SelectedColour setter above invokes the
            // callback, and while the field is still null that call does nothing; storing the
            // callback earlier would write to the waypoints during construction.
            _persistChangesCallback = persistChangesCallback;
        }

        public List<SymbolColour> Symbols { get; }

        private SymbolColour _symbol;
        private int? _colourId;
        private System.Windows.Media.Color? _selectedColour;

        public int? ColourId
        {
            get => _colourId;
            set
            {
                _colourId = value;
                NotifyPropertyChanged(nameof(ColourId));
            }
        }

        public SymbolColour Symbol
        {
            get => _symbol;
            set
            {
                _symbol = value;
                if (_symbol != null)
                {
                    PopulateWaypointColourList(value.Symbol);
                    // The backing field is set directly rather than through SelectedColour. This
                    // keeps the per-symbol colour list untouched and stops a second, colour-only
                    // persist call.
                    _selectedColour = ColoursForSymbol[ColourId ?? 0];
                    NotifyPropertyChanged(nameof(SelectedColour));
                }
                NotifyPropertyChanged(nameof(Symbol));
                // Clearing the symbol (a list refresh) writes nothing to the waypoints.
                if (_symbol != null)
                    _persistChangesCallback?.Invoke(_symbol.Symbol, null);
            }
        }

        private void UpdateColoursInSymbolColourList(int colourId)
        {
            foreach (SymbolColour c in Symbols)
                c.ColourId = Math.Min(colourId, WaypointImageServer.ColourSchemeForWaypoint(c.Symbol).Count - 1);
            NotifyPropertyChanged(nameof(Symbols));
            NotifyPropertyChanged(nameof(Symbol));
        }

        private void PopulateWaypointColourList(eLowranceWaypointSymbol symbol)
        {
            ColoursForSymbol.Clear();
            foreach (System.Windows.Media.Color c in WaypointImageServer.ColourSchemeForWaypoint(symbol))
                ColoursForSymbol.Add(c);
            // A colour id that does not exist in the new scheme falls back to the first colour.
            if (ColourId >= ColoursForSymbol.Count)
                ColourId = 0;
        }

        public ObservableCollection<System.Windows.Media.Color> ColoursForSymbol { get; }

        public System.Windows.Media.Color? SelectedColour
        {
            get => _selectedColour;
            set
            {
                _selectedColour = value;
                if (_selectedColour.HasValue)
                {
                    // The index in the current scheme becomes the colour id that is persisted and
                    // applied to all symbols.
                    ColourId = ColoursForSymbol.IndexOf(_selectedColour.Value);
                    UpdateColoursInSymbolColourList(ColourId.Value);
                }
                NotifyPropertyChanged(nameof(SelectedColour));
                NotifyPropertyChanged(nameof(Symbol));
                if (value.HasValue)
                    _persistChangesCallback?.Invoke(null, ColourId);
            }
        }
    }
}
