namespace Ozeki
{
    /// <summary>Connection setup type.</summary>
    public enum OzConnectionSetupType
    {
        /// <summary>Permanent outgoing connection.</summary>
        [OzA_NiceTypeName("Permanent outgoing connection")]
        Permanent_Outgoing = 0,

        /// <summary>Temporary outgoing connection.</summary>
        [OzA_NiceTypeName("Temporary outgoing connection")]
        Temporary_Outgoing = 1,

        /// <summary>Temporary inbound connection.</summary>
        [OzA_NiceTypeName("Temporary incoming connection")]
        Temporary_Incoming = 2,
        [OzA_NiceTypeName("Dynamic client connection")]
        Dynamic_Client,
        [OzA_NiceTypeName("HTTP connection")]
        HTTP,
        [OzA_NiceTypeName("Incoming control connection")]
        IncomingControlConnection,
        [OzA_NiceTypeName("Outgoing connection")]
        Outgoing,
        [OzA_NiceTypeName("Temporary connection")]
        Temporary
    }
}
