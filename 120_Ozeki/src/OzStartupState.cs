namespace Ozeki
{
    /// <summary>
    /// Where the program is in its start: connections wait for Started before they connect on
    /// their own.
    /// </summary>
    public enum OzStartupState : byte
    {
        Stopped,
        Starting,
        Started,
        Stopping
    }
}
