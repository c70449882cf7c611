/*
 * Backs the license activation dialog: it keeps a license key and a trial key, each with a
 * validity flag that decides whether its commands can run. The activation, request-file and
 * response-file commands are enabled by the license key flag, the trial extension by the trial key
 * flag. Successful actions close the dialog through OK or Cancel, while failures are reported and
 * leave it open.
 */
using Microsoft.Win32;
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.UserSettings;
using System;
using System.Windows;

namespace GalteZo.ViewModels
{
    public class LicenseActivationViewModel : DialogPopupViewModel
    {
        /// <summary>
        /// Enables the three license commands; updated each time LicenseKey is set.
        /// </summary>
        private bool _licenseKeyValid;
        private string _licenseKey = "";
        private string _trialKey = "";
        private bool _trialKeyValid;
        
        /// <summary>
        /// Prefills the key from the stored license when one is present, so a returning user sees
        /// it and the commands start in the right state.
        /// </summary>
        public LicenseActivationViewModel()
        {
            if (!string.IsNullOrEmpty(Ta.Instance.License))
                _licenseKey = Ta.Instance.License;
            _licenseKeyValid = Ta.Instance.CheckLicenseKey();
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                _licenseKey = value;
                CheckLicenseKey();
            }
        }

        /// <summary>
        /// If the check throws, the handler reports it and the flag keeps its previous value.
        /// </summary>
        private void CheckLicenseKey()
        {
            try
            {
                _licenseKeyValid = Ta.Instance.CheckLicenseKey(_licenseKey);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Commands are built anew on each get; their CanExecute reads the current flag.
        /// </summary>
        public DelegateCommand WriteFileRequestCommand => new(p => WriteFileRequest(), p => _licenseKeyValid);

        private void WriteFileRequest()
        {
            var sfdRequest = new SaveFileDialog
            {
                FileName = "ActivationRequest.xml",
                Title = @"Select name and location for activation request file",
                Filter = "XML (*.xml)|*.xml"
            };

            if (sfdRequest.ShowDialog() == true)
            {
                try
                {
                    Ta.Instance.ActivationRequestToFile(sfdRequest.FileName);
                    new MessageWindow
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        DataContext = new MessageWindowViewModel("Activation Request Generated", "The license activation file has been generated. Please email this file to support@helpdesk.example and await return of a response file. When the response file has been received, use the Load License Response File button to activate.")
                    }.ShowDialog();
                    // Closes the dialog with Cancel after the request is written, since activation
                    // is not done until a response file is loaded.
                    Cancel();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
        }

        public DelegateCommand ReadFileResponseCommand => new(p => ReadFileResponse(), p => _licenseKeyValid);

        private void ReadFileResponse()
        {
            var ofdResponse = new OpenFileDialog
            {
                Title = @"Select activation response file",
                Filter = "XML (*.xml)|*.xml",
                CheckFileExists = true
            };

            if (ofdResponse.ShowDialog() == true)
            {
                try
                {
                    Ta.Instance.ActivateFromFile(ofdResponse.FileName);
                    // OK is reached only when loading the response did not throw; on error the
                    // dialog stays open.
                    OK();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
        }

        public DelegateCommand ActivateLicenseCommand => new(p => ActivateLicense(), p => _licenseKeyValid);

        private void ActivateLicense()
        {
            try
            {
                Ta.Instance.Activate();
                new MessageWindow
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    DataContext = new MessageWindowViewModel("Activation Successful!", "LorroZo Waypoint Manager license activation was successful. Thank you for being a LorroZo customer.")
                }.ShowDialog();
                OK();
            }
            catch (Exception ex)
            {
                // Activation failures go to a dedicated error display instead of the general
                // exception handler.
                Ta.ShowActivationError(ex);
            }
        }

        public string TrialKey
        {
            get { return _trialKey; }
            set
            {
                _trialKey = value;
                // The trial key counts as valid whenever it is non-empty; no further check is made
                // before ExtendTrial.
                _trialKeyValid = !string.IsNullOrEmpty(_trialKey);
            }
        }

        public DelegateCommand ExtendTrialCommand => new(p => ExtendTrial(), p => _trialKeyValid);

        private void ExtendTrial()
        {
            try
            {
                Ta.Instance.ExtendTrial(_trialKey);
                OK();
            }
            catch (Exception ex)
            {
                Ta.ShowActivationError(ex);
            }
        }
    }
}
