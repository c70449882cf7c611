/*
 * Declares an exporter class whose only member is an empty parameterless constructor.
 */
using LorroZo.Models.GPSAssets;

namespace LorroZo.Models.TextFileImporters
{
	public class GpxFileExporter
	{
		public GpxFileExporter()
		{
		}
	}
}
