/*
 * Tells salt water from fresh water; Salt is the default value.
 */
namespace LorroZo.Models.Sonar
{
    public enum eWaterType { Salt, Fresh }
}
