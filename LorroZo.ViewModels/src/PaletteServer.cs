/*
 * Builds one shared set of colour palettes for sonar and track drawing and hands out a default
 * palette for each sonar channel. The private constructor runs on the first read of Instance. It
 * fills the palette list in a fixed order, then points each sonar channel and the track default at
 * list entries by index, so the list must be filled before the defaults are assigned. Callers get
 * a palette by channel through palette_for_sonar_channel, or by identifier through
 * palette_for_identifier, which falls back to the channel's default when no identifier matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using LorroZo.Core;

namespace LorroZo.ViewModels
{
    public class PaletteServer
    {
        #region Static Properties

        /// <summary>
        /// Creates the single instance on the first read and returns that same object on every
        /// later read; the constructor is private, so this is the only way to get a PaletteServer.
        /// </summary>
        public static PaletteServer Instance
        {
            get
            {
                if (Singleton == null)
                {
                    Singleton = new PaletteServer();
                }

                return Singleton;
            }
        }

        private Palette _default_track_palette;
        /// <summary>
        /// Set once in the constructor to the palette at index 4; the setter is private, so outside
        /// code can only read it.
        /// </summary>
        public Palette DefaultTrackPalette
        {
            get { return _default_track_palette; }
            private set { _default_track_palette = value; }
        }


        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        static PaletteServer Singleton;
        /// <summary>
        /// Maps six sonar channels to their default palette; a channel not added in the constructor
        /// has no entry, so indexing with it throws KeyNotFoundException.
        /// </summary>
        readonly Dictionary<eSonarChannel, Palette> _default_palettes_for_sonar;


        /// <summary>
        /// Palettes are added in a fixed order because the defaults below pick them by list
        /// position; inserting or reordering an entry changes which palette each channel and the
        /// track default get.
        /// </summary>
        PaletteServer()
        {
            _palettes = new List<Palette>();
            // Index 0, the default for the primary and secondary channels: fourteen stops, and the
            // first three are identical, so the gradient opens with a flat run of one colour.
            _palettes.Add(new Palette(new List<Color>
            {
                // http://soliton.vm.bytemark.co.uk/pub/cpt-city/noaa/tn/bo_sonar_o_g.png.index.html
                Color.FromRgb(248, 252, 248), // White
                Color.FromRgb(248, 252, 248), // White
                Color.FromRgb(248, 252, 248), // White
                Color.FromRgb(0, 252, 248),
                Color.FromRgb(0, 200, 248),
                Color.FromRgb(0, 156, 144),
                Color.FromRgb(0, 188, 096),
                Color.FromRgb(0, 212, 048),
                Color.FromRgb(144, 232, 000),
                Color.FromRgb(240, 252, 000),
                Color.FromRgb(248, 224, 000),
                Color.FromRgb(248, 160, 000),
                Color.FromRgb(240, 084, 000),
                Color.FromRgb(168, 000, 000), // Dark Red
            }, StringResolver.Resolve(1128478102)));

            // Index 1: fifteen stops, with the same last eleven as index 0 but opening with three
            // identical dark-blue stops and one mid-blue instead of the white run.
            _palettes.Add(new Palette(new List<Color>
            {
                Color.FromRgb(00, 00, 100),
                Color.FromRgb(00, 00, 100),
                Color.FromRgb(00, 00, 100),
                Color.FromRgb(00, 106, 247),
                Color.FromRgb(0, 252, 248),
                Color.FromRgb(0, 200, 248),
                Color.FromRgb(0, 156, 144),
                Color.FromRgb(0, 188, 096),
                Color.FromRgb(0, 212, 048),
                Color.FromRgb(144, 232, 000),
                Color.FromRgb(240, 252, 000),
                Color.FromRgb(248, 224, 000),
                Color.FromRgb(248, 160, 000),
                Color.FromRgb(240, 084, 000),
                Color.FromRgb(168, 000, 000), // Dark Red
            }, StringResolver.Resolve(1128478110)));

            // Index 2: eleven stops, where repeated entries (two whites, two oranges, two yellows)
            // widen those colour bands.
            _palettes.Add(new Palette(new List<Color>
            {
                Color.FromRgb(255, 255, 255),
                Color.FromRgb(255, 255, 255),

                Color.FromRgb(43, 0, 43),
                Color.FromRgb(100, 7, 95),
                Color.FromRgb(123, 0, 0),
                Color.FromRgb(255, 7, 0),
                Color.FromRgb(254, 155, 0),
                Color.FromRgb(254, 155, 0),
                Color.FromRgb(227, 251, 0),
                Color.FromRgb(227, 251, 0),
                Color.FromRgb(79, 255, 0),
            }, StringResolver.Resolve(1128478087)));

            // Index 3: nine stops, opening with two identical whites.
            _palettes.Add(new Palette(new List<Color>
            {
                Color.FromRgb(255, 255, 255),
                Color.FromRgb(255, 255, 255),

                Color.FromRgb(0, 0, 100),
                Color.FromRgb(35, 0, 150),
                Color.FromRgb(120, 0, 120),
                Color.FromRgb(175, 0, 25),
                Color.FromRgb(255, 25, 0),
                Color.FromRgb(255, 155, 0),
                Color.FromRgb(255, 255, 0),
            }, StringResolver.Resolve(1128478095)));
           
            // Index 4, used as DefaultTrackPalette: twelve stops given in hex.
            _palettes.Add(new Palette(new List<Color>
            {
                Color.FromRgb(0x29, 0xa, 0xd8),
                Color.FromRgb(0x26, 0x4d, 0xff),
                Color.FromRgb(0x3f, 0xa0, 0xff),
                Color.FromRgb(0x72, 0xd9, 0xff),
                Color.FromRgb(0xaa, 0xf7, 0xff),
                Color.FromRgb(0xe0, 0xff, 0xff),
                Color.FromRgb(0xff, 0xff, 0xbf),
                Color.FromRgb(0xff, 0xe0, 0x99),
                Color.FromRgb(0xff, 0xad, 0x72),
                Color.FromRgb(0xf7, 0x6d, 0x5e),
                Color.FromRgb(0xd8, 0x26, 0x32),
                Color.FromRgb(0xa5, 0x00, 0x21)
            }, StringResolver.Resolve(1128478132)));

            // Index 5 is built from just two end colours through a different Palette constructor
            // overload.
            _palettes.Add(new Palette(Colors.Black, Colors.White, StringResolver.Resolve(1128478140)));

            // Index 6, the default for all four downscan channels.
            _palettes.Add(new Palette(new List<Color>
            {
                Color.FromRgb(0x26, 0x26, 0x26),
                Color.FromRgb(0x39, 0x26, 0x26),
                Color.FromRgb(0x39, 0x27, 0x26),
                Color.FromRgb(0x60, 0x28, 0x26),
                Color.FromRgb(0x87, 0x4e, 0x20),
                Color.FromRgb(0xaf, 0x75, 0x1a),
                Color.FromRgb(0xd7, 0x9b, 0x14),
                Color.FromRgb(0xff, 0xc2, 0x0e),
                Color.FromRgb(0xfe, 0xcb, 0x3f),
                Color.FromRgb(0xfd, 0xd4, 0x71),
                Color.FromRgb(0xfc, 0xdd, 0xa2),
                Color.FromRgb(0xfc, 0xe6, 0xd4),
            }, StringResolver.Resolve(1128478116)));

            // Index 7 uses FromArgb with alpha 0xff, so its colours are fully opaque, the same as
            // FromRgb would give.
            _palettes.Add(new Palette(new List<Color>
            {
                Color.FromArgb(0xff, 0x00, 0x00, 0x50),
                Color.FromArgb(0xff, 0x00, 0x00, 0xb4),
                Color.FromArgb(0xff, 0x00, 0x00, 0xf0),
                Color.FromArgb(0xff, 0x00, 0x28, 0xff),
                Color.FromArgb(0xff, 0x00, 0x3c, 0xff),
                Color.FromArgb(0xff, 0x00, 0x64, 0xff),
                Color.FromArgb(0xff, 0x00, 0x8c, 0xff),
                Color.FromArgb(0xff, 0x00, 0xb4, 0xff),
                Color.FromArgb(0xff, 0x00, 0xdc, 0xff),
                Color.FromArgb(0xff, 0x8c, 0xff, 0xff),
                Color.FromArgb(0xff, 0xc8, 0xff, 0xff),
                Color.FromArgb(0xff, 0xf0, 0xff, 0xff),
            }, StringResolver.Resolve(1128478124)));

            // Index 8: seven stops.
            _palettes.Add(new Palette(new List<Color>
            {
                Color.FromRgb(0x00, 0x00, 0x00),
                Color.FromRgb(0x00, 0x32, 0x14),
                Color.FromRgb(0x00, 0x6e, 0x28),
                Color.FromRgb(0x28, 0x96, 0x3c),
                Color.FromRgb(0x53, 0xdd, 0x58),
                Color.FromRgb(0x82, 0xff, 0x82),
                Color.FromRgb(0xc8, 0xff, 0xc8),

            }, StringResolver.Resolve(1128478164)));

            // Index 9: twelve stops.
            _palettes.Add(new Palette(new List<Color>
            {
                Color.FromRgb(0x10, 0x0, 0x0),
                Color.FromRgb(0x26, 0x06, 0x00),
                Color.FromRgb(0x3c, 0x0c, 0x00),
                Color.FromRgb(0x52, 0x12, 0x00),
                Color.FromRgb(0x68, 0x18, 0x00),
                Color.FromRgb(0x7e, 0x1E, 0x00),
                Color.FromRgb(0x94, 0x2b, 0x00),
                Color.FromRgb(0xAA, 0x39, 0x00),
                Color.FromRgb(0xC1, 0x47, 0x00),
                Color.FromRgb(0xD5, 0x80, 0x00),
                Color.FromRgb(0xEA, 0xB9, 0x00),
                Color.FromRgb(0xFF, 0xF2, 0x00),
            }, StringResolver.Resolve(1128478173)));

            _default_palettes_for_sonar = new Dictionary<eSonarChannel, Palette>();

            // Each entry holds a reference to a list item, not a new palette, so the four downscan
            // channels share one Palette object and kPrimary and kSecondary share another.
            _default_palettes_for_sonar[eSonarChannel.kDownscanPort] = Palettes[6];
            _default_palettes_for_sonar[eSonarChannel.kDownscanStarboard] = Palettes[6];
            _default_palettes_for_sonar[eSonarChannel.kDownscanSingleChannel] = Palettes[6];
            _default_palettes_for_sonar[eSonarChannel.kDownscanSingle] = Palettes[6];
            _default_palettes_for_sonar[eSonarChannel.kPrimary] = Palettes[0];
            _default_palettes_for_sonar[eSonarChannel.kSecondary] = Palettes[0];

            // Index 4 exists because ten palettes were added above; it is read only after the list
            // is filled.
            DefaultTrackPalette = Palettes[4];
        }

       
        

        #endregion

        #region Properties

        public Palette DefaultPrimarySonarPalette
        {
            get { return _default_palettes_for_sonar[eSonarChannel.kPrimary]; }
        }

        public Palette DefaultSecondarySonarPalette
        {
            get { return _default_palettes_for_sonar[eSonarChannel.kSecondary]; }
        }

        /// <summary>
        /// Read through the kDownscanPort entry, which the constructor sets to the same palette as
        /// starboard and single-channel.
        /// </summary>
        public Palette DefaultSSSonarPalette
        {
            get { return _default_palettes_for_sonar[eSonarChannel.kDownscanPort]; }
        }

        public Palette DefaultDSSonarPalette
        {
            get { return _default_palettes_for_sonar[eSonarChannel.kDownscanSingle]; }
        }

        private List<Palette> _palettes;
        public List<Palette> Palettes
        {
            get { return _palettes; }
            private set { _palettes = value; }
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Picks the palette from a fixed switch instead of reading the dictionary directly.
        /// kPrimary and kSecondary both return the primary default, the port, starboard and
        /// single-channel cases return the kDownscanPort entry, and kDownscanSingle returns its own
        /// entry. Any other channel value returns null, so callers must handle null.
        /// </summary>
        public Palette palette_for_sonar_channel(eSonarChannel channel)
        {
            switch (channel)
            {
                case eSonarChannel.kDownscanSingle:
                    return DefaultDSSonarPalette;
                case eSonarChannel.kPrimary:
                case eSonarChannel.kSecondary:
                    return DefaultPrimarySonarPalette;
                case eSonarChannel.kDownscanPort:
                case eSonarChannel.kDownscanStarboard:
                case eSonarChannel.kDownscanSingleChannel:
                    return DefaultSSSonarPalette;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Searches Palettes in order, comparing Identifier by case-sensitive ordinal string
        /// equality; if two palettes share an identifier, the first one wins. With no match it
        /// returns the channel's default, so an unknown name with kPrimary gives index 0. A channel
        /// with no dictionary entry throws KeyNotFoundException.
        /// </summary>
        public Palette palette_for_identifier(string identifier, eSonarChannel channel)
        {
            Palette palette = Palettes.FirstOrDefault(x => x.Identifier == identifier);

            if (palette == null)
            {
                palette = _default_palettes_for_sonar[channel];
            }

            return palette;
        }


        #endregion
    }
}
