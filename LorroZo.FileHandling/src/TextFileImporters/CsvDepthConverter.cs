/*
 * Converts raw CSV depth readings to centimetres with a single multiplier that combines the unit
 * factor and the sign. For example, 10 feet with positive depths gives 10 × 30.48 = 304.8 cm.
 */
namespace LorroZo.FileHandling.TextFileImporters
{
    public class CsvDepthConverter
    {
        private const float FEET_IN_CM = 12 * 2.54f;
        private const float FATHOMS_IN_CM = FEET_IN_CM * 6; //6 feet in a fathom
        private readonly float _multiplier;

        public CsvDepthConverter(int depthSignMultiplier, eCSVDepthUnits units)
        {
            switch (units)
            {
                // Any unit not listed leaves the multiplier at 0, so every converted depth comes
                // out as 0.
                default:
                    break;
                case eCSVDepthUnits.Centimetres:
                    _multiplier = depthSignMultiplier;
                    break;
                case eCSVDepthUnits.Feet:
                    _multiplier = FEET_IN_CM*depthSignMultiplier;
                    break;
                case eCSVDepthUnits.Metres:
                    _multiplier = 100*depthSignMultiplier;
                    break;
                case eCSVDepthUnits.Fathoms:
                    _multiplier = FATHOMS_IN_CM*depthSignMultiplier;
                    break;
            }
        }

        public float ConvertDepthToCm(float rawValue)
        {
            return rawValue*_multiplier;
        }

        /// <summary>
        /// Divides by the same multiplier to undo ConvertDepthToCm, so 304.8 cm becomes 10 in feet.
        /// </summary>
        public float depthCmToDepthInUnits(float depthCm)
        {
            return depthCm/_multiplier;
        }
    }
}
