/*
 * Supplies the app's fixed set of sonar colour palettes through a singleton created on first read
 * of Instance. The constructor builds every palette, then maps sonar channels to defaults by
 * position in that list. Callers either ask for a channel's default or look a palette up by its
 * string identifier, falling back to the channel default when the identifier is not found. Only
 * the six channels entered in the constructor have defaults; palette_for_sonar_channel returns
 * null for the others, while palette_for_identifier throws for them when its lookup fails.
 */
using LorroZo.Core;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace GalteZo.ViewModels
{
    public class PaletteServer
    {

        private static PaletteServer _instance;

        /// <summary>
        /// Maps each channel to its default palette; indexer lookups throw KeyNotFoundException for
        /// any channel not added in the constructor.
        /// </summary>
        private readonly Dictionary<eSonarChannel, Palette> _default_palettes;

        /// <summary>
        /// Private, so Instance is the only way to obtain one.
        /// </summary>
        private PaletteServer()
        {
            // Identifiers are strings unrelated to list position: indexes 0 to 9 hold ids 3, 11,
            // 9, 10, 5, 1, 2, 6, 12 and 14, and the defaults below pick by index, so inserting or
            // reordering entries changes them. Repeated leading colours widen that colour's share:
            // id 3 starts with three equal colours, so 41 of its 256 resampled entries are that
            // colour. Id 1 is the only one built by interpolation, 256 steps from black to white,
            // so its resampled view maps one to one.
            Palettes = new List<Palette>()
            {
                new Palette(new List<System.Windows.Media.Color>() {
                    System.Windows.Media.Color.FromRgb(248, 252, 248),
                    System.Windows.Media.Color.FromRgb(248, 252, 248),
                    System.Windows.Media.Color.FromRgb(248, 252, 248),
                    System.Windows.Media.Color.FromRgb(0, 252, 248),
                    System.Windows.Media.Color.FromRgb(0, 200, 248),
                    System.Windows.Media.Color.FromRgb(0,156,144),
                    System.Windows.Media.Color.FromRgb(0,188,96),
                    System.Windows.Media.Color.FromRgb(0,212,48),
                    System.Windows.Media.Color.FromRgb(144,232,0),
                    System.Windows.Media.Color.FromRgb(240,252,0),
                    System.Windows.Media.Color.FromRgb(248,224,0),
                    System.Windows.Media.Color.FromRgb(248,160,0),
                    System.Windows.Media.Color.FromRgb(240,84,0),
                    System.Windows.Media.Color.FromRgb(168,0,0)}, "3"),      //Original Default SeaView Palette
                new Palette(new List<System.Windows.Media.Color>() {            //LorroZo Default SeaView Palette
                    System.Windows.Media.Color.FromRgb(0, 0, 100),
                    System.Windows.Media.Color.FromRgb(0, 0, 100),
                    System.Windows.Media.Color.FromRgb(0, 0, 100),
                    System.Windows.Media.Color.FromRgb(0, 106, 247),
                    System.Windows.Media.Color.FromRgb(0, 252, 248),
                    System.Windows.Media.Color.FromRgb(0, 200, 248),
                    System.Windows.Media.Color.FromRgb(0,156,144),
                    System.Windows.Media.Color.FromRgb(0,188,96),
                    System.Windows.Media.Color.FromRgb(0,212,48),
                    System.Windows.Media.Color.FromRgb(144,232,0),
                    System.Windows.Media.Color.FromRgb(240,252,0),
                    System.Windows.Media.Color.FromRgb(248,224,0),
                    System.Windows.Media.Color.FromRgb(248,160,0),
                    System.Windows.Media.Color.FromRgb(240,84,0),
                    System.Windows.Media.Color.FromRgb(168,0,0)}, "11"),
                new Palette(new List<System.Windows.Media.Color>() {
                    System.Windows.Media.Color.FromRgb(255,255,255),
                    System.Windows.Media.Color.FromRgb(255,255,255),
                    System.Windows.Media.Color.FromRgb(43,0,43),
                    System.Windows.Media.Color.FromRgb(100,7,95),
                    System.Windows.Media.Color.FromRgb(123,0,0),
                    System.Windows.Media.Color.FromRgb(255,7,0),
                    System.Windows.Media.Color.FromRgb(254,155,0),
                    System.Windows.Media.Color.FromRgb(254,155,0),
                    System.Windows.Media.Color.FromRgb(227,251,0),
                    System.Windows.Media.Color.FromRgb(227,251,0),
                    System.Windows.Media.Color.FromRgb(79,255,0)
                }, "9"),
                new Palette(new List<System.Windows.Media.Color>() {
                    System.Windows.Media.Color.FromRgb(255,255,255),
                    System.Windows.Media.Color.FromRgb(255,255,255),
                    System.Windows.Media.Color.FromRgb(0,0,100),
                    System.Windows.Media.Color.FromRgb(35,0,150),
                    System.Windows.Media.Color.FromRgb(120,0,120),
                    System.Windows.Media.Color.FromRgb(175,0,25),
                    System.Windows.Media.Color.FromRgb(255,25,0),
                    System.Windows.Media.Color.FromRgb(255,155,0),
                    System.Windows.Media.Color.FromRgb(255,255,0),

                }, "10"),
                new Palette(new List<System.Windows.Media.Color>() {
                System.Windows.Media.Color.FromRgb(41,10,216),
                System.Windows.Media.Color.FromRgb(38,77,255),
                System.Windows.Media.Color.FromRgb(63,160,255),
                System.Windows.Media.Color.FromRgb(114,217,255),
                System.Windows.Media.Color.FromRgb(170,247,255),
                System.Windows.Media.Color.FromRgb(224,255,255),
                System.Windows.Media.Color.FromRgb(255,255,191),
                System.Windows.Media.Color.FromRgb(255,224,153),
                System.Windows.Media.Color.FromRgb(255,173,114),
                System.Windows.Media.Color.FromRgb(247,109,94),
                System.Windows.Media.Color.FromRgb(216,38,50),
                System.Windows.Media.Color.FromRgb(165,0,33) },"5"),             //Original Default SideView Palette
                new Palette(System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White, "1"),    //Default old Blackw & White Sonar Palette (from v3)
                new Palette(new List<System.Windows.Media.Color>() {                       //Ocean Palette (another v3 palette)
                    System.Windows.Media.Color.FromRgb(38,38,38),
                    System.Windows.Media.Color.FromRgb(57,38,38),
                    System.Windows.Media.Color.FromRgb(57,39,38),
                    System.Windows.Media.Color.FromRgb(96,40,38),
                    System.Windows.Media.Color.FromRgb(135,78,32),
                    System.Windows.Media.Color.FromRgb(175,117,26),
                    System.Windows.Media.Color.FromRgb(215,155,20),
                    System.Windows.Media.Color.FromRgb(255,194,14),
                    System.Windows.Media.Color.FromRgb(254,203,63),
                    System.Windows.Media.Color.FromRgb(253,212,113),
                    System.Windows.Media.Color.FromRgb(252,221,162),
                    System.Windows.Media.Color.FromRgb(252,230,212) }, "2"),
                new Palette(new List<System.Windows.Media.Color>() {        //Original SSS Palette
                System.Windows.Media.Color.FromArgb(255,  0,  0, 80),
                System.Windows.Media.Color.FromArgb(255,  0,  0, 180),
                System.Windows.Media.Color.FromArgb(255,  0,  0, 240),
                System.Windows.Media.Color.FromArgb(255,  0, 40, 255),
                System.Windows.Media.Color.FromArgb(255,  0, 60, 255),
                System.Windows.Media.Color.FromArgb(255,  0, 100, 255),
                System.Windows.Media.Color.FromArgb(255,  0, 140, 255),
                System.Windows.Media.Color.FromArgb(255, 0, 180, 255),
                System.Windows.Media.Color.FromArgb(255, 0, 220, 255),
                System.Windows.Media.Color.FromArgb(255, 140, 255, 255),
                System.Windows.Media.Color.FromArgb(255, 200, 255, 255),
                System.Windows.Media.Color.FromArgb(255, 240, 255, 255)},"6"),
                new Palette(new List<System.Windows.Media.Color>() {
                    System.Windows.Media.Color.FromRgb(0,0,0),
                    System.Windows.Media.Color.FromRgb(0,50,20),
                    System.Windows.Media.Color.FromRgb(0,110,40),
                    System.Windows.Media.Color.FromRgb(40,150,60),
                    System.Windows.Media.Color.FromRgb(83,221,88),
                    System.Windows.Media.Color.FromRgb(130,255,130),
                    System.Windows.Media.Color.FromRgb(200,255,200)
                }, "12"),
                new Palette(new List<System.Windows.Media.Color>() {        //General Oceanology international standard
                    System.Windows.Media.Color.FromRgb(16, 0, 0),		//1
                    System.Windows.Media.Color.FromRgb(38, 6, 0),		//2
                    System.Windows.Media.Color.FromRgb(60, 12, 0),		//3
                    System.Windows.Media.Color.FromRgb(82, 18, 0),
                    System.Windows.Media.Color.FromRgb(104, 24, 0),		//5
                    System.Windows.Media.Color.FromRgb(126, 30, 0),
                    System.Windows.Media.Color.FromRgb(148, 43, 0),
                    System.Windows.Media.Color.FromRgb(170, 57, 0),
                    System.Windows.Media.Color.FromRgb(193, 71, 0),
                    System.Windows.Media.Color.FromRgb(213, 128, 0),	//10
                    System.Windows.Media.Color.FromRgb(234, 185, 0),
                    System.Windows.Media.Color.FromRgb(255, 242, 0),},"14")	//12
            };

            // Index 4 is the palette with id 5.
            DefaultTrackPalette = Palettes[4];

            // The side-scan channels, Sonar1 and HighDS all share index 6, which is id 2.
            _default_palettes = new Dictionary<eSonarChannel, Palette>();
            _default_palettes[eSonarChannel.LowSS] = Palettes[6];
            _default_palettes[eSonarChannel.HighSS] = Palettes[6];
            _default_palettes[eSonarChannel.Sonar1] = Palettes[6];
            _default_palettes[eSonarChannel.HighDS] = Palettes[6];

            // Both primary channels use index 0, which is id 3.
            _default_palettes[eSonarChannel.Primary1] = Palettes[0];
            _default_palettes[eSonarChannel.Primary2] = Palettes[0];
        }

        public Palette DefaultTrackPalette { get; private set; }
        /// <summary>
        /// Primary and secondary read the Primary1 and Primary2 entries, which the constructor sets
        /// to the same Palette instance.
        /// </summary>
        public Palette DefaultPrimarySonarPalette
        {
            get
            {
                return _default_palettes[eSonarChannel.Primary1];
            }
        }

        public Palette DefaultSecondarySonarPalette
        {
            get
            {
                return _default_palettes[eSonarChannel.Primary2];
            }
        }

        /// <summary>
        /// Lookups by identifier take the first match, so with duplicate ids the earlier entry
        /// wins.
        /// </summary>
        public List<Palette> Palettes { get; private set; }

        /// <summary>
        /// Created on first read; later reads return the same instance.
        /// </summary>
        public static PaletteServer Instance
        {
            get { return _instance ?? (_instance = new PaletteServer()); }
        }

        /// <summary>
        /// Resolves a channel through the named default properties: HighDS gets the DS default,
        /// both primaries get the Primary1 entry, and LowSS, HighSS and Sonar1 get the LowSS entry.
        /// Any other channel returns null instead of throwing.
        /// </summary>
        public Palette palette_for_sonar_channel(eSonarChannel channel)
        {
            switch (channel)
            {
                case eSonarChannel.HighDS:
                    return DefaultDSSonarPalette;
                case eSonarChannel.Primary1:
                case eSonarChannel.Primary2:
                    return DefaultPrimarySonarPalette;
                case eSonarChannel.HighSS:
                case eSonarChannel.LowSS:
                case eSonarChannel.Sonar1:
                    return DefaultSSSonarPalette;
                default:
                    return null;
            }

        }
        /// <summary>
        /// For example, identifier "5" returns the palette at index 4 for any channel, while an
        /// unknown "99" with Primary2 returns id 3. Matching uses string equality, which is ordinal
        /// and case-sensitive.
        /// </summary>
        public Palette palette_for_identifier(string identifier, eSonarChannel channel)
        {
            var result = Palettes.FirstOrDefault(p => p.Identifier == identifier);
            if(result == null)
            {
                // Throws KeyNotFoundException when the identifier is unknown and the channel has
                // no default entry.
                result = _default_palettes[channel];
            }

            return result;
        }

        /// <summary>
        /// Read from the HighDS entry, which the constructor maps to the same palette as the
        /// side-scan default.
        /// </summary>
        public Palette DefaultDSSonarPalette
        {
            get
            {
                return _default_palettes[eSonarChannel.HighDS];
            }
        }

        /// <summary>
        /// Read from the LowSS entry, which the constructor sets equal to HighSS and Sonar1.
        /// </summary>
        public Palette DefaultSSSonarPalette
        {
            get
            {
                return _default_palettes[eSonarChannel.LowSS];
            }
        }
    }
}
