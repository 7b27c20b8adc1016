/// <summary>
/// Holds the bundle version as a fixed static readonly string.
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string Version = "1.5.2";
}
