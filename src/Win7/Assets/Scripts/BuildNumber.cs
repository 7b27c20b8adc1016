/// <summary>
/// Holds a fixed build number as a static readonly integer.
/// </summary>
public static class BuildNumber
{
    public static readonly int Number = 409;
}
