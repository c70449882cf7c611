/*
 * Converts depths from a CSV file's unit to centimetres and back, folding the depth sign into one
 * factor.
 */
using LorroZo.Core;

namespace LorroZo.Models.TextFileImporters
{
    public class CsvDepthConverter
    {
        private readonly float _multi;

        /// <summary>
        /// Example: feet with negative depths give a factor of -30.48, so raw 10 becomes -304.8 cm.
        /// For None, _multi stays 0 and every converted depth is 0.
        /// </summary>
        public CsvDepthConverter(int depthSignMultiplier, eCSVDepthUnits units)
        {
            switch (units)
            {
                case eCSVDepthUnits.Centimetres:
                    this._multi = depthSignMultiplier;
                    break;
                case eCSVDepthUnits.Feet:
                    this._multi = 30.48f * depthSignMultiplier;
                    break;
                case eCSVDepthUnits.Metres:
                    this._multi = 100 * depthSignMultiplier;
                    break;
                case eCSVDepthUnits.Fathoms:
                    this._multi = 182.88f * depthSignMultiplier;
                    break;

                case eCSVDepthUnits.None:
                default:
                    return;
            }
        }

        public float ConvertDepthToCm(float rawValue)
        {
            return rawValue * _multi;
        }

        public float depthCmToDepthInUnits(float depthCm)
        {
            // Divides by the same factor, so -304.8 cm returns 10 in the example above.
            return depthCm / _multi;
        }
    }
}
