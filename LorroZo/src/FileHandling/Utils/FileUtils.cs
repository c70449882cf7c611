/*
 * Declares a callback type that takes one file_progress value and returns nothing.
 */
using System.Xml.Serialization;


using LorroZo.Core.Model;

namespace LorroZo.FileHandling.Utils
{
	public delegate void file_progress_callback(file_progress progress);
}
