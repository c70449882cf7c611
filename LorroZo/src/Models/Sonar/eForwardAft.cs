/*
 * Names the two ends of a vessel: forward and aft.
 */
namespace LorroZo.Models.Sonar
{
    public enum eForwardAft
    {
        Forward, Aft
    }
}
