namespace Ozeki
{
    /// <summary>
    /// Creates the protocol layer installed on a port once its protocol is identified.
    /// </summary>
    public delegate OzP ProtocolConstructor();
}
