/*
 * Serializable settings for importing sonar logs: heading source and heading log file, water type
 * and temperature, and transducer offsets fore-aft and port-starboard in centimetres.
 */
using System;

namespace LorroZo.Models.Sonar
{
    [Serializable]
    public class sonar_log_import_options
    {
        /// <summary>
        /// Defaults are no heading source, fresh water at 20 °C, and zero offsets.
        /// </summary>
        public sonar_log_import_options()
        {
            HeadingSource = eHeadingsSource.None;
            WaterType = eWaterType.Fresh;
            WaterTempC = 20;
            TransducerForeAftCM = 0;
            TransducerPortStarboardCM = 0;
        }

        public eHeadingsSource HeadingSource { set; get; }
        public string HeadingLogFileName { set; get; }
        public eWaterType WaterType { set; get; }
        public float WaterTempC { set; get; }
        public float TransducerForeAftCM { set; get; }
        public float TransducerPortStarboardCM { set; get; }
    }
}
