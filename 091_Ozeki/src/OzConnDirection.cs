namespace Ozeki
{
    /// <summary>Connection direction.</summary>
    public enum OzConnDirection
    {
        /// <summary>Inbound</summary>
        [OzA_NiceTypeName("Inbound")]
        Inbound,

        /// <summary>Outbound</summary>
        [OzA_NiceTypeName("Outbound")]
        Outbound
    }
}
