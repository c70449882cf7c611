/*
 * Builds and caches recoloured waypoint icons so callers can fetch an image by symbol and colour
 * index. On first use of the type, the static constructor walks WaypointInfo, loads each symbol's
 * image resource, and stores a dark-gray no-colour version plus one tinted version per colour of
 * that symbol's scheme. A circle image stands in when a resource can't be loaded or recoloured.
 * ServeWaypointImage then reads these caches without further image work, and ShapeForWaypoint
 * answers from the table alone. RecolourImage does the tinting, reading pixels through GetPixels
 * and CopyPixels and mapping each pixel's brightness onto a blend from the target colour to white.
 */
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using GalteZo.Core;
using static LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Effects;

namespace GalteZo.ViewModels
{
    public class WaypointImageServer
    {
        /// <summary>
        /// Display colour for each Lowrance colour value. ColourSchemeForWaypoint looks every
        /// scheme entry up here, so a scheme colour without an entry throws KeyNotFoundException.
        /// Images cached by the static constructor keep the colours in place at that moment; later
        /// edits only change what ColourSchemeForWaypoint returns.
        /// </summary>
        public static Dictionary<LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours, Color> LowranceColors = new Dictionary<LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours, Color>()
        {
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.Blue, Color.FromRgb(0, 63, 120) },
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.Pink, Colors.Magenta },
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.Red, Colors.Red },
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.Yellow, Color.FromRgb(220, 220, 10) },
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.Green, Colors.ForestGreen },
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.LightBlue, Colors.DeepSkyBlue },
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.Black, Colors.DimGray },
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.Violet, Colors.Purple },
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.Orange, Colors.DarkOrange },
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.Chartreuse, Color.FromRgb(153, 230, 0) },
            { LorroZo.Models.GPSAssets.Waypoints.WaypointSymbols.eLowranceColours.Aqua, Colors.DarkTurquoise }
        };

        /// <summary>
        /// Resource and shape for each symbol. The static constructor builds images only for
        /// symbols listed here. For any other symbol, ServeWaypointImage returns null for a
        /// non-negative colour and throws for a negative one.
        /// </summary>
        private static readonly WaypointImageInformation[] WaypointInfo =
        {
            new WaypointImageInformation(eLowranceWaypointSymbol.SmallCircle, WaypointImage.eWaypointShape.SmallCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Diamond, WaypointImage.eWaypointShape.Diamond),
            new WaypointImageInformation(eLowranceWaypointSymbol.Circle, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.BoatRamp, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Bridge, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.ConcreteRamp, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.DamsSpillways, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Depth, WaypointImage.eWaypointShape.Diamond),
            new WaypointImageInformation(eLowranceWaypointSymbol.Event, WaypointImage.eWaypointShape.Diamond),
            new WaypointImageInformation(eLowranceWaypointSymbol.ExclamationPoint, WaypointImage.eWaypointShape.Diamond),
            new WaypointImageInformation(eLowranceWaypointSymbol.Fish, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Fuel, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.HazardArea, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.House, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Marine, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.MarkerBuoyOrange, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Ruin, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Sod, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.SunkBoat, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Buoy, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Square, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Anchor, WaypointImage.eWaypointShape.Square),
            new WaypointImageInformation(eLowranceWaypointSymbol.DivingBoard, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Stand, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Duck, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Geese, WaypointImage.eWaypointShape.Square),
            new WaypointImageInformation(eLowranceWaypointSymbol.Refuge, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Fishing, WaypointImage.eWaypointShape.Square),
            new WaypointImageInformation(eLowranceWaypointSymbol.Hunting, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.SkiBoatZone, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Restroom, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Shelter, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Pumpout, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Buddy, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.GolfCourse, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.NoWake, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Sailing, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Water, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Pennant, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Boat, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Cabin, WaypointImage.eWaypointShape.Square),
            new WaypointImageInformation(eLowranceWaypointSymbol.Campground, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Fire, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Cross, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.VehicleRepair, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Fish2, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Fish3, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Tree, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Skull, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Stop, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Telephone, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Toilets, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Waypoint, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.Wreck, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleMagenta, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleRed, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleYellow, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleLightGreen, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleLightBlue, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleNavyBlue, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleBlack, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleGray, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleViolet, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleBrown, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleOrange, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleDarkGreen, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleChartreuse, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.TriangleAqua, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.SquareBlue, WaypointImage.eWaypointShape.LargeCircle),
            new WaypointImageInformation(eLowranceWaypointSymbol.OvalRed, WaypointImage.eWaypointShape.LargeCircle)
        };

        #region Fields
        /// <summary>
        /// Per symbol, one recoloured image for each colour of its scheme, kept in scheme order so
        /// a colour index picks the image directly.
        /// </summary>
        private static readonly Dictionary<eLowranceWaypointSymbol, List<WaypointImage>> WaypointImages = new Dictionary<eLowranceWaypointSymbol, List<WaypointImage>>();
        /// <summary>
        /// Per symbol, the dark-gray image served when no colour is chosen, that is, for a negative
        /// colour index.
        /// </summary>
        private static readonly Dictionary<eLowranceWaypointSymbol, WaypointImage> WaypointNoColourImages = new Dictionary<eLowranceWaypointSymbol, WaypointImage>(); 
        #endregion

        #region Constructor
        /// <summary>
        /// Runs once, before the type is first used and after the static field initialisers above,
        /// so LowranceColors and WaypointInfo are already filled. For each table entry it builds
        /// the no-colour image first, then the coloured list.
        /// </summary>
        static WaypointImageServer ()
        {
            foreach (var info in WaypointInfo)
            {
                try
                {
                    // ResourceNameLarge comes from WaypointImageInformation. If loading or
                    // recolouring throws anywhere in this block, the catch below builds the same
                    // entry from the circle resource instead.
                    var largeBitmapImage = new BitmapImage(new Uri(info.ResourceNameLarge));
                    // Both the small and the large no-colour images are recoloured from this same
                    // loaded bitmap.
                    var nullImageSmall = RecolourImage(largeBitmapImage, Colors.DarkGray);
                    var nullImageLarge = RecolourImage(largeBitmapImage, Colors.DarkGray);
                    // Freezing makes the bitmaps read-only, so these shared static images can be
                    // used from threads other than the one that created them.
                    nullImageSmall.Freeze();
                    nullImageLarge.Freeze();
                    WaypointNoColourImages[info.Symbol] = new WaypointImage(info.Name, nullImageLarge, nullImageSmall, info.Shape);
                }
                catch (Exception)
                {
                    // The fallback load is not inside a try. If it throws, the exception leaves
                    // the static constructor and every later use of the type fails with
                    // TypeInitializationException.
                    var largeBitmapImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Waypoints/30PX/Circle30.png"));
                    var nullImageSmall = RecolourImage(largeBitmapImage, Colors.DarkGray);
                    var nullImageLarge = RecolourImage(largeBitmapImage, Colors.DarkGray);
                    nullImageSmall.Freeze();
                    nullImageLarge.Freeze();
                    WaypointNoColourImages[info.Symbol] = new WaypointImage(info.Name, nullImageLarge, nullImageSmall, info.Shape);
                }

                // Replaced for each table entry, so if a symbol appeared twice only its last
                // entry's images would remain.
                WaypointImages[info.Symbol] = new List<WaypointImage>();

                // Every colour adds exactly one image, from either the try or the catch, which
                // keeps list index i lined up with scheme colour i even when a resource fails.
                foreach (var color in ColourSchemeForWaypoint(info.Symbol))
                {
                    try
                    {
                        // The resource is loaded again for every colour rather than reused from
                        // the no-colour step above.
                        var bitmapImageLarge = new BitmapImage(new Uri(info.ResourceNameLarge));
                        var bitmapImageSmall = RecolourImage(bitmapImageLarge, color);
                        var bitmapImageLargeColored = RecolourImage(bitmapImageLarge, color);
                        bitmapImageSmall.Freeze();
                        bitmapImageLargeColored.Freeze();

                        WaypointImages[info.Symbol].Add(
                            new WaypointImage(info.Name, bitmapImageLargeColored, bitmapImageSmall,
                                info.Shape));
                    }
                    catch (Exception)
                    {
                        var bitmapImageLarge = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Waypoints/30PX/Circle30.png"));
                        // On failure the circle is tinted black rather than the scheme colour, but
                        // it still fills this colour's slot.
                        var bitmapImageSmall = RecolourImage(bitmapImageLarge, Colors.Black);
                        var bitmapImageLargeColored = RecolourImage(bitmapImageLarge, Colors.Black);
                        bitmapImageSmall.Freeze();
                        bitmapImageLargeColored.Freeze();

                            WaypointImages[info.Symbol].Add(
                            new WaypointImage(info.Name, bitmapImageLargeColored,
                                bitmapImageSmall, info.Shape));
                    }
                }
            }
        }

        private WaypointImageServer () { } //Disallow creating instances.


        #endregion

        #region Public Methods
        /// <summary>
        /// LowranceColourSchemeForWaypoint gives the symbol's Lowrance colour values. Each value is
        /// mapped through LowranceColors in order, so positions in the returned list are the colour
        /// ids that ServeWaypointImage accepts for that symbol.
        /// </summary>
        public static List<Color> ColourSchemeForWaypoint(eLowranceWaypointSymbol waypointSymbol) => LowranceColourSchemeForWaypoint(waypointSymbol).Select(colour => LowranceColors[colour]).ToList();

        /// <summary>
        /// Uses the first WaypointInfo entry whose symbol matches. A symbol not in the table gets
        /// LargeCircle.
        /// </summary>
        public static WaypointImage.eWaypointShape ShapeForWaypoint(eLowranceWaypointSymbol symbolId)
        {
            var waypointImageInformation = WaypointInfo.FirstOrDefault(p => p.Symbol == symbolId);
            if (waypointImageInformation != null)
            {
                return waypointImageInformation.Shape;
            }
            return WaypointImage.eWaypointShape.LargeCircle;
        }

        /// <summary>
        /// Any negative colorId selects the no-colour image; that indexer throws
        /// KeyNotFoundException for a symbol absent from WaypointInfo. Otherwise the index picks
        /// from the symbol's list. With a four-colour scheme, colorId 2 returns the third image and
        /// colorId 9 falls back to the first. A symbol with no list returns null.
        /// </summary>
        public static WaypointImage ServeWaypointImage(int colorId, eLowranceWaypointSymbol symbolId)
        {
            if (colorId < 0)
            {
                return WaypointNoColourImages[symbolId];
            }
            if (WaypointImages.ContainsKey(symbolId))
            {
                var symbolList = WaypointImages[symbolId];
                if (colorId < symbolList.Count)
                {
                    return symbolList[colorId];
                }
                else
                {
                    return symbolList[0];
                }
            }

            return null;
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Field order Blue, Green, Red, Alpha follows the byte order of a Bgra32 pixel, which
        /// CopyPixels reads at byte offsets 0 to 3.
        /// </summary>
        public struct PixelColor
        {
            public byte Blue;
            public byte Green;
            public byte Red;
            public byte Alpha;
        }


        /// <summary>
        /// Places source pixel (x, y) at pixels[x + cols, y + rows], so pixels must be at least
        /// (width + cols) by (height + rows) or the write throws IndexOutOfRangeException.
        /// </summary>
        public static void CopyPixels(BitmapSource source, PixelColor[,] pixels, int stride, int offset)
        {
            var originalHeight = source.PixelHeight;
            var originalWidth = source.PixelWidth;
            // Sized for 4 bytes per pixel. The indexing below ignores stride and assumes rows
            // packed at width * 4 bytes in B, G, R, A order, which is what GetPixels supplies.
            var imageRepresentationOriginalColour = new byte[originalHeight * originalWidth * 4];
            source.CopyPixels(imageRepresentationOriginalColour, stride, 0);
            // offset is a linear pixel position split by the source width: offset 25 with width 10
            // gives rows 2 and cols 5.
            var rows = offset / originalWidth;
            var cols = offset - originalWidth * rows;
            for (var y = 0; y < originalHeight; y++)
            {
                for (var x = 0; x < originalWidth; x++)
                {
                    pixels[x + cols, y + rows] = new PixelColor
                    {
                        Blue = imageRepresentationOriginalColour[((y * originalWidth + x) * 4)],
                        Green = imageRepresentationOriginalColour[(y * originalWidth + x) * 4 + 1],
                        Red = imageRepresentationOriginalColour[(y * originalWidth + x) * 4 + 2],
                        Alpha = imageRepresentationOriginalColour[(y * originalWidth + x) * 4 + 3]
                    };
                }
            }
        }

        /// <summary>
        /// Converts to Bgra32 first when needed, so CopyPixels always sees B, G, R, A bytes. The
        /// result is indexed [x, y], width first, and is filled from offset 0 so it matches the
        /// source exactly.
        /// </summary>
        public static PixelColor[,] GetPixels(BitmapSource source)
        {
            if (source.Format != PixelFormats.Bgra32)
            {
                source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            }
            var width = source.PixelWidth;
            var height = source.PixelHeight;
            var result = new PixelColor[width, height];
            
            CopyPixels(source, result, width * 4, 0);
            return result;
        }

        /// <summary>
        /// Tints an image by brightness. The darkest opaque pixel becomes newColor, a pixel of gray
        /// value 255 becomes white, and shades in between blend linearly toward white. The result
        /// is a new 96-DPI Bgra32 WriteableBitmap with the source's pixel size; the source is not
        /// modified.
        /// </summary>
        public static BitmapSource RecolourImage(BitmapImage sourceBitmap, Color newColor)
        {
            var imageOriginalWidth = sourceBitmap.PixelWidth;
            var imageOriginalHeight = sourceBitmap.PixelHeight;
            var imageWriteableBitmap = new WriteableBitmap(imageOriginalWidth, imageOriginalHeight, 96, 96, PixelFormats.Bgra32, null);
            var originalColourPixels = GetPixels(sourceBitmap);
            // Bgra32 has 32 bits per pixel, so the buffer holds 4 bytes per pixel, laid out row by
            // row.
            var imageRepresentationNewColor = new byte[imageOriginalWidth * imageOriginalHeight * imageWriteableBitmap.Format.BitsPerPixel / 8];
            
            var writePixelRect = new Int32Rect(0, 0, imageOriginalWidth, imageOriginalHeight);
            
            // minVal starts at the top of the byte range, so the first opaque pixel lowers it.
            byte minVal = 255;
            byte maxVal = 0;
            for (var y = 0; y < imageOriginalHeight; y++)
            {
                for (var x = 0; x < imageOriginalWidth; x++)
                {
                    var originalColorPixel = originalColourPixels[x, y];
                    // Weighted luminance, truncated to a byte. For example, pure red (255, 0, 0)
                    // gives 76.5, stored as 76.
                    var Gray = (byte)(originalColorPixel.Red * .3 + originalColorPixel.Green * .59 + originalColorPixel.Blue * .11);
                    // Fully transparent pixels are left out of the minimum, so background colour
                    // hidden under zero alpha can't widen the range.
                    if (originalColorPixel.Alpha != 0)
                    {
                        minVal = Math.Min(minVal, Gray);
                        maxVal = Math.Max(maxVal, Gray);
                    }
                }
            }
            maxVal = 255;
            for (var y = 0; y < imageOriginalHeight; y++)
            {
                for (var x = 0; x < imageOriginalWidth; x++)
                {
                    // Calculate the index in the byte array.
                    var byteArrayIndex = (x + y * imageOriginalWidth) * imageWriteableBitmap.Format.BitsPerPixel / 8;

                    var originalColorPixel = originalColourPixels[x, y];
                    // Position of this pixel's gray between the darkest opaque gray and 255. With
                    // minVal 55, a pixel of gray 155 gives (155 - 55) / (255 - 55) = 0.5. The
                    // darkest opaque pixel gives 0.
                    var grayDiffFactor = 
                        ((byte) (originalColorPixel.Red*.3 + originalColorPixel.Green*.59 + originalColorPixel.Blue*.11) -
                         minVal)/((double) maxVal - minVal);
                    // Each channel moves from the target value toward 255 by the factor. With
                    // newColor (255, 0, 0) and factor 0.5, blue and green become 0 + 255 * 0.5 =
                    // 127.5, stored as 127, and red stays 255.
                    imageRepresentationNewColor[byteArrayIndex] = (byte)(newColor.B + (255-newColor.B) * grayDiffFactor); // Blue
                    imageRepresentationNewColor[byteArrayIndex + 1] = (byte)(newColor.G + (255-newColor.G) * grayDiffFactor); // Green
                    imageRepresentationNewColor[byteArrayIndex + 2] = (byte)(newColor.R + (255-newColor.R) * grayDiffFactor); // Red
                    // Alpha is copied unchanged, so the source's outline and transparent areas
                    // carry over to the tinted image.
                    imageRepresentationNewColor[byteArrayIndex + 3] = originalColorPixel.Alpha; //Transparency 
                }
            }

            // Bytes per row: width * 4 for Bgra32, for example 40 for a 10-pixel-wide image, which
            // matches how byteArrayIndex lays out rows.
            var newColorstride = imageWriteableBitmap.PixelWidth*imageWriteableBitmap.Format.BitsPerPixel/8;
            // Writes the whole buffer into the full-image rectangle in one call, starting at
            // buffer offset 0.
            imageWriteableBitmap.WritePixels(writePixelRect, imageRepresentationNewColor, newColorstride, 0);
            return imageWriteableBitmap;
        }

        #endregion
    }
}
