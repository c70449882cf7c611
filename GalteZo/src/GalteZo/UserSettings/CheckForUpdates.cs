using System.Diagnostics;
using System.IO;
using GalteZo.Controls;
using GalteZo.ViewModels;

namespace GalteZo.UserSettings
{
    /// <summary>
    /// Runs the updater executable found next to the application. Without it, no check happens and
    /// false is returned.
    /// </summary>
    class CheckForUpdates
    {
        /// <summary>
        /// Runs the installed updater to check whether an update is available and, if the user
        /// confirms, starts the updater to apply it.
        /// </summary>
        /// <returns>True if the update was started.</returns>
        public static bool check_for_updates()
        {
            // Ensure there is an updater executable and associated files
            string filepath = System.AppDomain.CurrentDomain.BaseDirectory + @"\LorroZoWaypointManagerUpdater.exe";
            if (!File.Exists(filepath))
            {
                return false;
            }

            // Check for updates
            var process = new Process
            {
                StartInfo =
                {
                    FileName = filepath,
                    Arguments = "/justcheck",
                    WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory,
                }
            };
            // Blocks the calling thread until the check finishes.
            process.Start();
            process.WaitForExit();

            uint exitCode = (uint) process.ExitCode;
            // Both exit codes are treated as "update available". Any other code, or a declined
            // prompt, returns false.
            if (exitCode == 0 || exitCode ==  0xE0070061)
            {
                // Ask the user before starting the update
                if (show_update_confirmation_window())
                {
                    update();
                    return true;
                }
            }
            return false;
        }

        static bool show_update_confirmation_window()
        {
            // ShowDialog returns a nullable bool; .Value throws if the dialog closes with no
            // result set.
            return new ApplicationUpdate
            {
                DataContext = new DialogPopupViewModel(),
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            }.ShowDialog().Value;
        }

        /// <summary>
        /// Starts the updater without waiting, so the caller returns while the update runs.
        /// </summary>
        static void update()
        {
            // start the updater to apply the update
            string filepath = System.AppDomain.CurrentDomain.BaseDirectory + @"\LorroZoWaypointManagerUpdater.exe";
            var process = new Process
            {
                StartInfo =
                {
                    FileName = filepath,
                    Arguments = "/checknow",
                    WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory,
                }
            };
            process.Start();
        }
    }
}
