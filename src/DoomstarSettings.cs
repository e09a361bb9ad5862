/// <summary>
/// Build settings, read from the DoomstarSettings.json resource beside the program.
/// </summary>
public class DoomstarSettings
{
    public enum BuildType
    {
        DEV,
        RELEASE
    }

    public BuildType buildType = BuildType.RELEASE;
}
