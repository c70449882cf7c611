/*
 * Shows a modal error dialog from any thread by marshalling its creation onto the application
 * dispatcher.
 */
using System.Windows;
using GalteZo.Controls;
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    public static class ShowErrorBox
    {
        /// <summary>
        /// Dispatcher.Invoke is synchronous, so this blocks until the dialog closes; it always
        /// returns false.
        /// </summary>
        public static bool ShowError(string title, string header, string message, string details = null, bool showErrorTools = false)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() => show_error(title, header, message, details, showErrorTools)), System.Windows.Threading.DispatcherPriority.Normal); 
            return false;
        }

        private static void show_error(string title, string header, string message, string details, bool showErrorTools)
        {
            // No Owner is set, so the dialog is centred on the screen, with a fixed "Close" button
            // and no Cancel.
            var errbox = new ErrorBox
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,

                DataContext = new ErrorBoxViewModel
                {
                    Title = title,
                    Header = header,
                    Message = message,
                    Details = details,
                    CloseButtonText = "Close",
                    ShowCancelButton = false,
                    ShowErrorTools = showErrorTools
                }
            };

            errbox.ShowDialog();
        }
    }
}
