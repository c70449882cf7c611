/*
 * Lists the depth units for CSV data, fixed at zero to three.
 */
namespace LorroZo.Models.TextFileImporters
{
	public enum eCSVDepthUnits
	{
		Centimetres = 0,
		Metres = 1,
		Feet = 2,
		Fathoms = 3
	}
}
