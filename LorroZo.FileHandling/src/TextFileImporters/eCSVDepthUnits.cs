/*
 * Depth unit choices for CSV import, numbered from zero upward.
 */
namespace LorroZo.FileHandling.TextFileImporters
{
    public enum eCSVDepthUnits
    {
        Centimetres = 0,
        Metres = 1,
        Feet = 2,
        Fathoms = 3
    }
}
