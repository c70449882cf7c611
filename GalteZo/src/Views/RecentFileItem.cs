/*
 * Builds a recent-file entry with a fixed icon, marked available only when its stored path exists
 * as a directory.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using GalteZo.UserSettings;

namespace Views
{
	public sealed class RecentFileItem : FileItemBase
	{
		public RecentFileItem(RecentFileDetails details, Action<string> openAction) : base(details, openAction)
		{
			ImageSource = new BitmapImage(new Uri(StringResources.cfa(997655559)));
			IsAvailable = Directory.Exists(details.FileName);
		}
	}
}
