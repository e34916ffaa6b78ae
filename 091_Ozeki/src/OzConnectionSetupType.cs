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
        Temporary_Incoming = 2
    }
}
