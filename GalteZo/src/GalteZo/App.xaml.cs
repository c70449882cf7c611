using System;
using System.Windows;
using System.Windows.Threading;
using SharpDX.Direct3D;
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.UserSettings;
using GalteZo.ViewModels;
using GalteZo.WPF;

namespace GalteZo
{
    /// <summary>
    /// The start: settings upgrade, language, DirectX check, error box for unhandled errors, licence / trial, then the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Direct3D feature level 10 is available; when false the sonar is drawn in software.
        /// </summary>
        public static bool HasDirectX { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Settings are upgraded before anything reads them (the language below, the main window's view models).
            UserSettingsSerializer.check_for_upgrade();
            GalteZo.Properties.Resources.Culture = LanguageSelection.CultureForLanguage(LanguageSelection.SelectedLanguage);
            DispatcherUnhandledException += OnDispatcherUnhandledException;

            try
            {
                HasDirectX = TestFeatureLevel.CheckFeatureLevel(FeatureLevel.Level_10_0);
            }
            catch (Exception)
            {
                HasDirectX = false;
            }

            // Creating the instance refreshes the licence state.
            if (!Ta.Instance.IsActivated && !ShowTrialWindow())
            {
                Shutdown();
                return;
            }

            MainWindow = new MainWindow();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        /// <summary>
        /// False when the user quits: the window was closed, or no trial days are left and the
        /// licence is still not activated.
        /// </summary>
        private static bool ShowTrialWindow()
        {
            var viewModel = new TrialWindowViewModel { DaysLeft = Ta.TrialDaysRemaining };
            var window = new TrialWindow { DataContext = viewModel, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            viewModel.TrialWindow = window;

            bool? result = window.ShowDialog();
            return Ta.Instance.IsActivated || (result == true && Ta.TrialDaysRemaining > 0);
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            ShowErrorBox.ShowError(GalteZo.Properties.Resources.ApplicationError, e.Exception.GetType().Name, e.Exception.Message, e.Exception.ToString(), true);
            Shutdown(1);
        }
    }
}
