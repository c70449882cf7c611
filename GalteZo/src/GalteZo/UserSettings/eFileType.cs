namespace GalteZo.UserSettings
{
    /// <summary>
    /// What a recent-file entry points at.
    /// </summary>
    public enum eFileType
    {
        SonarLog,
        WaypointsFile,
        Folder,
        Drive
    }
}
