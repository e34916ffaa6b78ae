namespace Ozeki
{
    /// <summary>
    /// Marks a connection type offered as an SMS service provider connection (network side of the
    /// gateway).
    /// </summary>
    public interface IOzSMSNetConnection
    {
    }
}
