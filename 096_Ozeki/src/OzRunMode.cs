namespace Ozeki
{
    /// <summary>
    /// Stored as a byte; Console is the default value of a new field.
    /// </summary>
    public enum OzRunMode : byte
    {
        Console,
        ServiceWindows,
        ServiceLinux
    }
}
