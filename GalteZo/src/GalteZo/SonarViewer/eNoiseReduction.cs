namespace GalteZo.SonarViewer
{
    /// <summary>Number of noise-reduction passes run over each sonar patch.</summary>
    public enum eNoiseReduction
    {
        x1,
        x2
    }
}
