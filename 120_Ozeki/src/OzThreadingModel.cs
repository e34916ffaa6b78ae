namespace Ozeki
{
    /// <summary>
    /// Which thread a connection processes its messages on: a thread of its own (Independent), the
    /// shared central thread (Centeral), or none (Disabled).
    /// </summary>
    public enum OzThreadingModel : byte
    {
        Independent,
        Centeral,
        Disabled
    }
}
