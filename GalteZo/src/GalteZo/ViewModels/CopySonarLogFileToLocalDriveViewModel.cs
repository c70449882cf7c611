/*
 * Copies a sonar log to a local folder, proposing a destination built from a remembered folder and
 * asking the user for a path only when they choose to browse or the proposed file already exists.
 * A chosen folder is saved back to user settings for next time. For a .dat log, the folder of the
 * same name beside it is copied too, and the dialog then closes with OK.
 */
using System;
using System.IO;
using Microsoft.Win32;
using GalteZo.Core;
using GalteZo.UserSettings;

namespace GalteZo.ViewModels
{
    class CopySonarLogFileToLocalDriveViewModel : DialogPopupViewModel
    {
        private string _fullFilename;
        public string NewFullFilename { get; private set; }
        public CopySonarLogFileToLocalDriveViewModel(string fullFilename)
        {
            _fullFilename = fullFilename;
            // The destination is fixed here from the setting as it stands at construction; a later
            // change to SuggestedLocalFolder does not change it unless a file dialog runs.
            NewFullFilename = SuggestedLocalDestination;
        }

        /// <summary>
        /// Example: a folder of D:\Sonar and a source of E:\R00012.DAT give D:\Sonar\R00012.DAT.
        /// </summary>
        public string SuggestedLocalDestination => SuggestedLocalFolder + "\\" + Path.GetFileName(_fullFilename);
        public string SuggestedLocalFolder
        {
            get { return UserSettingsSerializer.LocalSonarLogDrive; }
            set { UserSettingsSerializer.LocalSonarLogDrive = value; }
        }

        public DelegateCommand CopyLocal => new DelegateCommand(p => CopySonarLogToLocalFolder());
        public DelegateCommand Browse => new DelegateCommand(p => CopySonarLogToLocalFolder(true));


        private void CopySonarLogToLocalFolder(bool browse=false)
        {
            try
            {
                // The save dialog is shown when browsing or when the proposed target exists, so
                // the user never overwrites an existing file silently.
                if (browse || File.Exists(NewFullFilename))
                {
                    var newFile = new SaveFileDialog
                    {
                        InitialDirectory = SuggestedLocalFolder,
                        FileName = Path.GetFileName(_fullFilename)
                    };
                    // Cancelling, or returning an empty name, leaves without copying and without
                    // closing the dialog.
                    if (newFile.ShowDialog() == true && !string.IsNullOrEmpty(newFile.FileName))
                    {
                        NewFullFilename = newFile.FileName;
                        // This goes through the property setter, so the chosen folder is persisted
                        // as the new local sonar log location.
                        SuggestedLocalFolder = Path.GetDirectoryName(newFile.FileName);
                    }
                    else
                        return;
                }
                // Creates the destination folder when it is missing, since File.Copy needs it to
                // exist.
                if (!Directory.Exists(Path.GetDirectoryName(NewFullFilename)))
                    Directory.CreateDirectory(Path.GetDirectoryName(NewFullFilename));
                // The true argument overwrites an existing target; when the file existed, the user
                // has already confirmed it in the save dialog.
                File.Copy(_fullFilename, NewFullFilename, true);
                // A Humminbird .dat is read with the folder of .SON files named like it beside it.
                var sonFolder = Path.Combine(Path.GetDirectoryName(_fullFilename), Path.GetFileNameWithoutExtension(_fullFilename));
                // Example: a source of C:\Logs\R00012.DAT gives a companion folder of
                // C:\Logs\R00012. The extension test ignores letter case.
                if (Path.GetExtension(_fullFilename).ToLower() == ".dat" && Directory.Exists(sonFolder))
                {
                    // The companion folder is named after the new file, not the source.
                    // CreateDirectory is harmless if the folder already exists, and the copy into
                    // it overwrites existing files.
                    var newSonFolder = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(NewFullFilename), Path.GetFileNameWithoutExtension(NewFullFilename))).FullName;
                    foreach (var file in Directory.GetFiles(sonFolder))
                        File.Copy(file, Path.Combine(newSonFolder, Path.GetFileName(file)), true);
                }
                OK();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                // The exception is written to the console and then rethrown, so OK is skipped and
                // the caller sees the failure.
                throw;
            }
        }
    }
}
