namespace Ozeki
{
    /// <summary>
    /// Marks a connection that handles messages addressed to it (the IOzMH_* handler family builds on it).
    /// </summary>
    public interface IOzMH
    {
    }
}
