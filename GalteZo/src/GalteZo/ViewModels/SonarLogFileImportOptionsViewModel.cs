/*
 * Exposes the sonar log import options to a view, backed by a sonar_log_import_options model kept
 * in the application's user settings. Each setter writes into the model and persists it
 * immediately through save_settings, so there is no separate commit step. Transducer offsets are
 * stored as signed centimeters, where the sign encodes aft or port. The view sees a magnitude in
 * the current depth units plus a separate direction held in _forwardAft and _portStarboard.
 * Depth-unit changes in ApplicationSettingsViewModel are relayed as change notifications for the
 * properties that depend on them.
 */
using System;
using LorroZo.Core;
using LorroZo.Core.Geo.Display;
using LorroZo.Core.Utils;
using LorroZo.Models.Sonar;
using GalteZo.UserSettings;

namespace GalteZo.ViewModels
{
    public class SonarLogFileImportOptionsViewModel : Core.ObservableObject
    {
        private readonly sonar_log_import_options _model;
        private eForwardAft _forwardAft;
        private ePortStarboard _portStarboard;

        public SonarLogFileImportOptionsViewModel()
        {
            // The options persist in the user settings; the first run starts from the defaults.
            _model = Properties.Settings.Default.SonarLogFileImportOptions ?? new sonar_log_import_options();
            // The application settings singleton keeps a reference to this handler, which relays
            // depth-unit changes made elsewhere.
            ApplicationSettingsViewModel.Instance.PropertyChanged += OnApplicationViewModelPropertyChanged;
            // The kept directions start from the stored signs, so the values show correctly.
            TransducerForwardAft = _model.TransducerForeAftCM < 0 ? eForwardAft.Aft : eForwardAft.Forward;
            // Both direction setters call save_settings, so constructing this object already
            // persists the model. _model must be assigned before them because they read its
            // offsets.
            TransducerPortStarboard = _model.TransducerPortStarboardCM < 0 ? ePortStarboard.Port : ePortStarboard.Starboard;
        }

        public sonar_log_import_options Model { get { return _model; } }

        /// <summary>
        /// True maps to HeadingLogFile and false to PitchRollYawLogFile; any other stored source
        /// reads as false. Neither this setter nor HeadingSource raises PropertyChanged.
        /// </summary>
        public bool UseHeadings
        {
            get
            {
                return _model.HeadingSource == eHeadingsSource.HeadingLogFile;
            }

            set
            {
                _model.HeadingSource = value ? eHeadingsSource.HeadingLogFile : eHeadingsSource.PitchRollYawLogFile;
                save_settings();
            }
        }
     
        public eHeadingsSource HeadingSource
        {
            get { return _model.HeadingSource; }
            set
            {
                _model.HeadingSource = value;
                save_settings();
            }
        }

        public string HeadingLogFileName
        {
            get { return _model.HeadingLogFileName; }
            set
            {
                _model.HeadingLogFileName = value;
                save_settings();
                NotifyPropertyChanged("HeadingLogFileName");
            }
        }

        public eWaterType WaterType
        {
            get { return _model.WaterType; }
            set
            {
                _model.WaterType = value;
                save_settings();
            }
        }

        /// <summary>
        /// Stored in UserSettingsSerializer rather than the model, so save_settings does not cover
        /// it. WaterTemperature is notified too because its displayed number depends on these
        /// units.
        /// </summary>
        public eTemperatureUnitsSetting TemperatureUnits
        {
            get { return UserSettingsSerializer.TemperatureUnitsSetting; }
            set
            {
                UserSettingsSerializer.TemperatureUnitsSetting = value;
                NotifyPropertyChanged("TemperatureUnits");
                NotifyPropertyChanged("WaterTemperature");
            }
        }

        /// <summary>
        /// The model keeps Celsius; the getter converts to the chosen units, and the setter
        /// converts back and narrows to float.
        /// </summary>
        public double WaterTemperature
        {
            get
            {
                return LorroZo.Core.Utils.UnitsConversion.temperature_c_to_temperature_in_units(_model.WaterTempC, TemperatureUnits); 
            }
            set
            {
                _model.WaterTempC = (float) LorroZo.Core.Utils.UnitsConversion.temperature_in_units_to_temperature_c(value, TemperatureUnits);
                save_settings();
            }
        }

        public string UnitsString
        {
            get
            {
                return LorroZo.Core.Geo.Display.UnitsFormatter.short_depth_suffix(ApplicationSettingsViewModel.Instance.DepthDisplaySetting);

            }
        }

        /// <summary>
        /// Shows only the magnitude in the current depth units; the sign kept in the model is
        /// reported through TransducerForwardAft instead.
        /// </summary>
        public double TransducerForeAftUnits
        {
            get
            {
                return Math.Abs(LorroZo.Core.Utils.UnitsConversion.depth_in_unit(_model.TransducerForeAftCM, ApplicationSettingsViewModel.Instance.DepthDisplaySetting));
            }
            set
            {
                // Math.Abs discards any sign typed in and the kept direction supplies it. For
                // example, if the entry converts to 150 cm and the direction is Aft, -150 is
                // stored.
                var val = Math.Abs(LorroZo.Core.Utils.UnitsConversion.depth_in_units_to_depth_cm(value, ApplicationSettingsViewModel.Instance.DepthDisplaySetting));

                // Create convention that negative transducer forward/aft indicates aft
                if (TransducerForwardAft == eForwardAft.Aft)
                {
                    val *= -1;
                }

                _model.TransducerForeAftCM = (float)val;
                save_settings();
            }
        }

        public double TransducerPortStarboardUnits
        {
            get
            {
                return Math.Abs(LorroZo.Core.Utils.UnitsConversion.depth_in_unit(_model.TransducerPortStarboardCM, ApplicationSettingsViewModel.Instance.DepthDisplaySetting));
            }
            set
            {
                // Same rule as the fore/aft offset, with Port stored as negative.
                var val = Math.Abs(LorroZo.Core.Utils.UnitsConversion.depth_in_units_to_depth_cm(value, ApplicationSettingsViewModel.Instance.DepthDisplaySetting));

                // Create convention that negative transducer port/starboard indicates port
                if (TransducerPortStarboard == ePortStarboard.Port)
                {
                    val *= -1;
                }

                _model.TransducerPortStarboardCM = (float)val;
                save_settings();
            }
        }

        public eForwardAft TransducerForwardAft
        {
            get
            {
                return _forwardAft;
            }
            set
            {
                // Flips only the sign. The direction is kept apart from the offset, so it holds
                // while the offset is zero (-0 is not below zero).
                _forwardAft = value;
                // Starting from the magnitude makes the setter idempotent: choosing Aft twice
                // keeps the value negative instead of flipping it back.
                var val = Math.Abs(_model.TransducerForeAftCM);
                if (value == eForwardAft.Aft)
                {
                    _model.TransducerForeAftCM = (float)val * -1;
                    save_settings();
                }
                else
                {
                    _model.TransducerForeAftCM = (float)val;
                    save_settings();
                }
            }
        }

        public ePortStarboard TransducerPortStarboard
        {
            get
            {
                return _portStarboard;
            }
            set
            {
                // Mirrors the fore/aft setter: Port stores the negated magnitude, Starboard the
                // plain magnitude, and both branches save the model.
                _portStarboard = value;
                var val = Math.Abs(_model.TransducerPortStarboardCM);

                if (value == ePortStarboard.Port)
                {
                    _model.TransducerPortStarboardCM = (float)val * -1;
                    save_settings();
                }
                else
                {
                    _model.TransducerPortStarboardCM = (float)val;
                    save_settings();
                }
            }
        }

        /// <summary>
        /// Only DepthDisplaySetting is handled. The three properties shown in depth units are
        /// re-notified so the view reads them again, while the stored centimeters stay unchanged.
        /// </summary>
        void OnApplicationViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "DepthDisplaySetting":
                    NotifyPropertyChanged("TransducerForeAftUnits");
                    NotifyPropertyChanged("TransducerPortStarboardUnits");
                    NotifyPropertyChanged("UnitsString");
                    
                    break;
            }
        }

        /// <summary>
        /// Assigns the model back to the settings property and saves, which persists the user
        /// settings on every edit.
        /// </summary>
        void save_settings()
        {
            Properties.Settings.Default.SonarLogFileImportOptions = _model;
            Properties.Settings.Default.Save();
        }
    }
}
