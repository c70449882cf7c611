/*
 * Backs the about dialog, which shows the version, the license state and the trial days left, and
 * offers commands to copy the key, view third-party licenses, open the store, activate and
 * deactivate. Every license value is read live from UserSettings.Ta, so the view only picks up a
 * change once update_fields raises notifications. Each command property builds a new
 * DelegateCommand on every read.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using GalteZo.Controls;
using GalteZo.Core;

namespace GalteZo.ViewModels
{
    internal class AboutBoxViewModel : DialogPopupViewModel
    {
        /// <summary>
        /// Both flags are computed on each read, so IsTrial is always the negation of IsLicensed.
        /// </summary>
        public bool IsLicensed => UserSettings.Ta.Instance.IsActivated;
        public bool IsTrial => !IsLicensed;

        #region Properties

        public string VersionString => string.Format("LorroZo Waypoint Manager v{0}\n© LorroZo Software Ltd. 2012-2020. All rights reserved.",
            Assembly.GetEntryAssembly().GetName().Version);


        public string LicenseString
        {
            get
            {
                // Shows a fixed trial label while not activated, otherwise the stored license
                // text, which is what copy_license_key copies.
                if (UserSettings.Ta.Instance.IsActivated == false)
                    return "TRIAL LICENSE";
                else
                    return UserSettings.Ta.Instance.License;
            }
        }

        public ICommand CopyLicenseKey
        {
            get
            {
                // The second lambda is CanExecute, so copying is disabled in trial mode.
                return new DelegateCommand(
               p => { copy_license_key(); },
               p => (UserSettings.Ta.Instance.IsActivated));
            }
        }

        public ICommand ThirdPartyLicenses
        {
            get {
                return new DelegateCommand(p =>
                { ShowThirdPartLicensingDialog(); });
            }
        }

        private void ShowThirdPartLicensingDialog()
        {
            var lic = new ThirdPartLicensesDlg() {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow
            };
            lic.ShowDialog();
        }

        public ICommand BuyLorroZoCommand
        {
            get
            {
                return new DelegateCommand(
                    a => { Process.Start("https://store.example/waypointmanager"); });
            }
        }

        public ICommand ActivateLicenseCommand
        {
            get
            {
                return new DelegateCommand(
                   a => { activate_license_key(); });
            }
        }


        public ICommand DeactivateLicenseCommand
        {
            get
            {
                return new DelegateCommand(
               a =>
               {
                   // Tries deactivation up to five times, sleeping 150 ms after each exception;
                   // success ends the loop early, and if all five attempts throw, the failure is
                   // dropped silently.
                   bool success = false;
                   for (int i = 0; i < 5 && !success; i++)
                   {
                       try
                       {
                           UserSettings.Ta.Instance.Deactivate();
                           success = true;
                       }
                       catch (Exception)
                       {
                           Thread.Sleep(150);
                       }
                   }
                   // Runs whether or not deactivation succeeded, so the bound fields show whatever
                   // IsActivated now reports.
                   update_fields();
               }, p => (UserSettings.Ta.Instance.IsActivated));
            }
        }


        public uint DaysLeft
        {
            // Never cached; the view refreshes this only when update_fields raises DaysLeft.
            get { return UserSettings.Ta.TrialDaysRemaining; }
        }

        #endregion

        #region Methods

        private void copy_license_key()
        {
            // Re-checks activation and swallows clipboard exceptions, so a busy clipboard does
            // nothing instead of throwing.
            if (UserSettings.Ta.Instance.IsActivated)
            {
                try
                {
                    Clipboard.SetText(LicenseString);
                }
                catch (Exception) { }
            }
        }

        private void update_fields()
        {
            // The names must match the property names exactly, or the bound controls keep stale
            // values.
            NotifyPropertyChanged("IsLicensed");
            NotifyPropertyChanged("IsTrial");
            NotifyPropertyChanged("LicenseString");
            NotifyPropertyChanged("DaysLeft");
        }

        private void activate_license_key()
        {
            LicenseActivationViewModel vm = new LicenseActivationViewModel();
            var license_wnd = new LicenseActivationWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                DataContext = vm
            };

            // ShowDialog gives null or false when the window closes without a positive result;
            // only an explicit true calls this dialog's OK().
            bool? activate = license_wnd.ShowDialog();
            if (activate == true)
                OK();
        }

        #endregion

    }
}
