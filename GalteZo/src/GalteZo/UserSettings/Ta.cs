/*
 * Wraps two TurboActivate instances, one per product, behind a lazily created singleton, and
 * combines their activation and trial status into change-notifying properties. Where both
 * instances are used, the waypoint-manager instance is tried first and the sonar-viewer instance
 * is the fallback. Calls that change licence state end with Refresh, which recomputes IsActivated,
 * License, IsTrial and TrialDaysRemaining from scratch. Refresh checks genuineness, then reads the
 * key of the activated instance, and only when nothing is activated does it start a verified
 * trial, trying system scope before user scope.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using wyDay.TurboActivate;
using GalteZo.Controls;
using GalteZo.Core;
using GalteZo.ViewModels;

namespace GalteZo.UserSettings
{
    class Ta : ObservableObject
    {
        private readonly TurboActivate _taWaypointManager;
        private readonly TurboActivate _taSonarViewer;
        
        /// <summary>
        /// Static, so all callers share one value; Refresh resets it to 0 and sets it only when a
        /// trial starts, and no change notification is raised for it.
        /// </summary>
        public static uint TrialDaysRemaining { get; private set; }

        private bool _isActivated = false;

        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged, so Refresh's
        /// reset-then-set sequence can notify bindings twice.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                return _isActivated;
            }
            set
            {
                _isActivated = value;
                NotifyPropertyChanged("IsActivated");
            }
        }

        private bool _isTrial = false;

        public bool IsTrial
        {
            get { return _isTrial; }
            set
            {
                _isTrial = value;
                NotifyPropertyChanged("IsTrial");
            }
        }

        /// <summary>
        /// Blocks until the user closes the dialog, so Refresh waits there before carrying on.
        /// </summary>
        public static void ShowActivationError(Exception e)
        {
            var error = new MessageWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                DataContext = new MessageWindowViewModel("Activation Failed", "Activation failed with the following error:" + e.Message, false)
            };
            error.ShowDialog();
        }

        /// <summary>
        /// XORs source with x, repeating x cyclically, and the result has source's length; a 5-byte
        /// source with a 2-byte key uses key bytes 0, 1, 0, 1, 0. An empty key throws on the first
        /// byte.
        /// </summary>
        static byte[] xor(byte[] source, byte[] x)
        {
            int l = source.GetLength(0);
            int y = x.GetLength(0);
            
            byte[] res = new byte[l];

            int c = 0;

            for (int i = 0; i < l; ++i)
            {
                res[i] = (byte)(source[i] ^ x[c++]);
                if (c >= y) c = 0;
            }

            return res;
        }

        /// <summary>
        /// Refresh ANDs IsActivated with this result; as written it returns true, so the activation
        /// status passes through unchanged.
        /// </summary>
        private static bool d_check()
        {
            return true;

        }

        public string License { get; private set; } = "";

        /// <summary>
        /// The constructor calls Refresh, so the first access already runs the genuineness and
        /// trial checks and may show an error dialog.
        /// </summary>
        public static Ta Instance => _instance ?? (_instance = new Ta());
        
        private static Ta _instance;
        
        private Ta()
        {
            _taWaypointManager = new TurboActivate("WAYPOINT-MANAGER-VERSION-GUID-PLACEHOLDER", null);

            // The sonar-viewer instance gets a data file path in the entry executable's directory,
            // while the waypoint-manager instance is given null.
            var installLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\TurboActivate_SV.dat";

            _taSonarViewer = new TurboActivate("SONAR-VIEWER-VERSION-GUID-PLACEHOLDER", installLocation);

            Refresh();
        }

        /// <summary>
        /// Checks only the waypoint-manager key; any exception is swallowed and reported as false.
        /// </summary>
        public bool CheckLicenseKey()
        {
            var result = false;

            try
            {
                result = _taWaypointManager.IsProductKeyValid();
            }
            catch (Exception ex)
            {

            }

            return result;
        }

        /// <summary>
        /// Tries to store the key at system scope for the waypoint manager, then for the sonar
        /// viewer, and || stops at the first that accepts it. Any exception repeats both attempts
        /// at user scope, where an exception propagates. State is not refreshed here.
        /// </summary>
        public bool CheckLicenseKey(string licenseKey)
        {
            var result = false;

            try
            {
                result = _taWaypointManager.CheckAndSavePKey(licenseKey, TA_Flags.TA_SYSTEM) ||
                         _taSonarViewer.CheckAndSavePKey(licenseKey, TA_Flags.TA_SYSTEM);
            }
            catch (Exception ex)
            {
                result = _taWaypointManager.CheckAndSavePKey(licenseKey, TA_Flags.TA_USER) || _taSonarViewer.CheckAndSavePKey(licenseKey, TA_Flags.TA_USER);
            }

            return result;
        }

        /// <summary>
        /// DateTimeOffset.Parse throws FormatException if the Created feature text is not a
        /// recognisable date.
        /// </summary>
        public DateTimeOffset GetCreatedTime()
        {
            return DateTimeOffset.Parse(_taWaypointManager.GetFeatureValue("Created"));
        }

        /// <summary>
        /// Deactivates at most one product, waypoint manager first, and then refreshes so that
        /// IsActivated and License reflect the change.
        /// </summary>
        public void Deactivate()
        {
            if (_taWaypointManager.IsActivated())
                _taWaypointManager.Deactivate(true);
            else if (_taSonarViewer.IsActivated())
                _taSonarViewer.Deactivate(true);

            Refresh();
        }

        public void Activate()
        {
            if (_taWaypointManager.IsProductKeyValid())
                _taWaypointManager.Activate(null);
            else if (_taSonarViewer.IsProductKeyValid())
                _taSonarViewer.Activate(null);

            Refresh();
        }

        /// <summary>
        /// A rejected key activates nothing and skips Refresh, leaving the current state untouched.
        /// </summary>
        public void Activate(string licenseKey)
        {
            if (CheckLicenseKey(licenseKey))
            {
                Activate();
            }
        }

        public void ActivateFromFile(string fullFilename)
        {

            if (_taWaypointManager.IsProductKeyValid())
                _taWaypointManager.ActivateFromFile(fullFilename);
            else if (_taSonarViewer.IsProductKeyValid())
                _taSonarViewer.ActivateFromFile(fullFilename);

            Refresh();

        }

        /// <summary>
        /// Writes nothing when neither instance holds a valid key; neither request-to-file method
        /// refreshes state.
        /// </summary>
        public void DeactivationRequestToFile(string filename)
        {
            if (_taWaypointManager.IsProductKeyValid())
                _taWaypointManager.DeactivationRequestToFile(filename, true);
            else if (_taSonarViewer.IsProductKeyValid())
                _taSonarViewer.DeactivationRequestToFile(filename, true);
        }

        public void ActivationRequestToFile(string filename)
        {
            if (_taWaypointManager.IsProductKeyValid())
                _taWaypointManager.ActivationRequestToFile(filename, null);
            else if (_taSonarViewer.IsProductKeyValid())
                _taSonarViewer.ActivationRequestToFile(filename, null);
        }

        /// <summary>
        /// Extends only the waypoint-manager trial: system scope first, then user scope if the
        /// library throws. A failure at user scope propagates to the caller.
        /// </summary>
        public void ExtendTrial(string licenseKey)
        {
            try
            {
                _taWaypointManager.ExtendTrial(licenseKey, TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL);
            }
            catch (TurboActivateException)
            {
                var userFlags = TA_Flags.TA_USER | TA_Flags.TA_VERIFIED_TRIAL;
                _taWaypointManager.ExtendTrial(licenseKey, userFlags);
            }

            Refresh();
        }

        /// <summary>
        /// Checks the waypoint manager with days 30 and frequency 14, and if the result is not
        /// genuine but the instance is activated, rechecks with the parameterless overload. Only if
        /// it is still not genuine is the sonar viewer checked the same way. Genuine,
        /// GenuineFeaturesChanged and InternetError all count as true. For example, a waypoint
        /// manager that is NotGenuine and not activated, with a Genuine sonar viewer, gives true.
        /// </summary>
        private bool IsGenuine()
        {
            var days = (uint)30;
            var freq = (uint)14;
            var highFrequency = true;

            // check if genuine
            var genuineResult = _taWaypointManager.IsGenuine(days, freq, highFrequency, false);

            if (genuineResult == IsGenuineResult.NotGenuine || genuineResult == IsGenuineResult.NotGenuineInVM)
            {
                if (_taWaypointManager.IsActivated())
                {
                    genuineResult = _taWaypointManager.IsGenuine();
                }
            }

            if (genuineResult == IsGenuineResult.NotGenuine || genuineResult == IsGenuineResult.NotGenuineInVM)
            {
                genuineResult = _taSonarViewer.IsGenuine(days, freq, highFrequency, false);

                if (genuineResult == IsGenuineResult.NotGenuine || genuineResult == IsGenuineResult.NotGenuineInVM)
                {
                    if (_taSonarViewer.IsActivated())
                    {
                        genuineResult = _taSonarViewer.IsGenuine();
                    }
                }
            }

            return genuineResult == IsGenuineResult.Genuine ||
                   genuineResult == IsGenuineResult.GenuineFeaturesChanged ||
                   genuineResult == IsGenuineResult.InternetError;
        }

        /// <summary>
        /// Resets every status field before rechecking, so no value from an earlier call carries
        /// over.
        /// </summary>
        public void Refresh()
        {
            TrialDaysRemaining = 0;
            IsActivated = false;
            IsTrial = false;
            License = "";

            try
            {
                // A library exception is shown to the user and leaves IsActivated false.
                IsActivated = IsGenuine();
            }
            catch (TurboActivateException e)
            {
                ShowActivationError(e);
            }

            
            if (IsActivated)
            {
                // Takes the key from the waypoint manager if it is activated, otherwise from the
                // sonar viewer, matching the order IsGenuine used.
                License = _taWaypointManager.IsActivated() ? _taWaypointManager.GetPKey() : _taSonarViewer.GetPKey();
            }

            try
            {
                IsActivated = IsActivated && d_check();
            }
            catch (Exception e)
            {

            }

            // Only the waypoint manager gets a trial. AlreadyVerifiedTrialException and
            // TrialExpiredException silently leave IsTrial false and TrialDaysRemaining 0. Any
            // other library error falls back to a user-scope verified trial, where errors other
            // than those two are shown in a dialog.
            if (IsActivated == false)
            {
                // trial mode
                TA_Flags flags = TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL;

                try
                {
                    _taWaypointManager.UseTrial(flags);
                    TrialDaysRemaining = _taWaypointManager.TrialDaysRemaining(flags);
                    IsTrial = true;
                }
                catch (AlreadyVerifiedTrialException)
                {
                }
                catch (TrialExpiredException)
                {
                }
                catch (TurboActivateException)
                {
                    // use a user trial if no system verified trial available...

                    flags = TA_Flags.TA_USER | TA_Flags.TA_VERIFIED_TRIAL;
                    try
                    {
                        _taWaypointManager.UseTrial(flags);
                        TrialDaysRemaining = _taWaypointManager.TrialDaysRemaining(flags);
                        IsTrial = true;
                    }
                    catch (AlreadyVerifiedTrialException)
                    {
                    }
                    catch (TrialExpiredException)
                    {
                    }
                    catch (Exception e)
                    {
                        ShowActivationError(e);
                    }

                    
                }
                
            }

        }
        
    }

}
