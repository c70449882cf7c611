/*
 * Names where GPS data came from; Undefined is the default value.
 */
namespace LorroZo.Models.Sonar
{
    public enum eGPSOriginType { Undefined, LorroZo, Lowrance, Humminbird, Garmin, GPX }

}
