/*
 * View model for the trial dialog. It exposes commands to open the purchase page and to activate a
 * license, and it picks the continue or quit label from the days remaining. Activation opens a
 * modal window, and a successful activation closes this dialog through OK.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.Properties;

namespace GalteZo.ViewModels
{
    internal class TrialWindowViewModel : DialogPopupViewModel
    {
        public TrialWindow TrialWindow { get; set; }

        /// <summary>
        /// Each read returns a new command that opens the purchase page with the system's default
        /// handler.
        /// </summary>
        public ICommand BuyLorroZoCommand
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    Process.Start("https://store.example/instant/waypointmanager");
                });
            }
        }

        public ICommand ActivateLicenseCommand
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    activate_license_key();
                });
            }
        }

        public uint DaysLeft { get; set; } = 0;

        public string ContinueButtonText
        {
            get
            {
                // With DaysLeft at its default of 0 the button shows the quit text; any positive
                // count shows continue.
                return DaysLeft > 0 ? Resources.TrialWindow_continue : Resources.TrialWindow_quit;
            }
        }

        /// <summary>
        /// When TrialWindow is not set, the application's main window becomes the owner and the
        /// window is centred on screen. Only a true dialog result calls OK; false or null leaves
        /// the trial dialog open.
        /// </summary>
        private void activate_license_key()
        {
            var viewModel = new LicenseActivationViewModel();

            // create the window and set its data context
            var window = new LicenseActivationWindow()
            {
                DataContext = viewModel,
                WindowStartupLocation = TrialWindow == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
                Owner = TrialWindow ?? Application.Current.MainWindow
            };

            if (window.ShowDialog() == true)
            {
                OK();
            }
        }
    }
}
