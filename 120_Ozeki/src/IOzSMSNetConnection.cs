namespace Ozeki
{
    /// <summary>
    /// Marks a connection type offered as an SMS service provider connection (network side of the
    /// gateway).
    /// </summary>
    [OzA_NiceTypeName("SMS connection")]
    [OzA_Icon("OzSMSMessage.svg")]
    public interface IOzSMSNetConnection
    {
    }
}
