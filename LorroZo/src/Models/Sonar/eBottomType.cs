namespace LorroZo.Models.Sonar
{
    /// <summary>
    /// Values are fixed explicitly, so Undefined is -1 and not the default 0.
    /// </summary>
    public enum eBottomType { Undefined = -1, PeakSV = 0, E1 = 1, E2 = 2, Composite = 3,
        // Names the bottom classifier uses: E1 is the sandy (soft) echo, E2 the rocky (hard) one.
        Sandy = E1, Rocky = E2 };
}
