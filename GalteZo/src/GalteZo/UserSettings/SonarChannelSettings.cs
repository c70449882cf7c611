/*
 * Display settings for one sonar channel: contrast, brightness, gain, noise reduction, palette,
 * zoom, position and visibility, with defaults set in the constructor.
 */
using System.Reflection;
using System.Xml.Serialization;
using LorroZo.Core;
using GalteZo.SonarViewer;
using GalteZo.ViewModels;

namespace GalteZo.UserSettings
{
    [System.Serializable]
    [Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    public class SonarChannelSettings : System.ICloneable
    {
        private double _horizontalZoom = 80;

        /// <summary>
        /// XmlSerializer calls this constructor first, so elements missing from stored XML keep
        /// these values.
        /// </summary>
        public SonarChannelSettings()
        {
            // Default values
            Contrast = 1.0f;
            Brightness = 0.0f;
            NoiseReductionPasses = eNoiseReduction.x1;
            NoiseReduction = false;
            AutoGain = 0.8f;
            Visible = true;
            HorizontalZoom = 80;
        }
        
        public eSonarChannel Channel { get; set; }
        public float Contrast { get; set; }
        public float Brightness { get; set; }
        public float AutoGain { get; set; }
        public bool NoiseReduction { get; set; }
        public string PaletteIdentifier { get; set; }
        public eNoiseReduction NoiseReductionPasses { get; set; }
        public double HorizontalZoom
        {
            get { return _horizontalZoom; }
            set
            {
                // Zero counts as unset: assigning 0 stores 80, while any other value, including a
                // negative one, is stored as given.
                if (value == 0)
                {
                    _horizontalZoom = 80;
                }
                else
                {
                    _horizontalZoom = value;
                }
            }
        }

        public double Position { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// The copy is built through the constructor, so it starts from the defaults above before
        /// the listed properties are copied over.
        /// </summary>
        public object Clone()
        {
            return new SonarChannelSettings()
            {
                Channel = this.Channel,
                Contrast = this.Contrast,
                Brightness = this.Brightness,
                AutoGain = this.AutoGain,
                NoiseReduction = this.NoiseReduction,
                PaletteIdentifier = this.PaletteIdentifier,
                NoiseReductionPasses = this.NoiseReductionPasses
            };
        }
    }
}
