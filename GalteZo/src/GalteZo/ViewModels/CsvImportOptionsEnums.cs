namespace GalteZo.ViewModels
{
    /// <summary>
    /// Field separator choices of the delimited-text import dialog; Specify uses the typed character.
    /// </summary>
    public enum ESeparator
    {
        Comma,
        Tab,
        Space,
        SemiColon,
        Specify
    }

    public enum EDepthSignTypes
    {
        Positive,
        Negative
    }
}
