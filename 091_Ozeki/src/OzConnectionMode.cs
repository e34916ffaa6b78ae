namespace Ozeki
{
    /// <summary>Connection mode.</summary>
    public enum OzConnectionMode : byte
    {
        /// <summary>Connection-less connection.</summary>
        [OzA_NiceTypeName("ConnectionLess")]
        ConnectionLess = 0x00,

        /// <summary>Connection-oriented connection.</summary>
        [OzA_NiceTypeName("ConnectionOriented")]
        ConnectionOriented = 0x01,

        // The names below are the modes the callers of the different parts test for.
        [OzA_NiceTypeName("In")] In,
        [OzA_NiceTypeName("Out")] Out,
        [OzA_NiceTypeName("Dormant")] Dormant,
        [OzA_NiceTypeName("Active")] Active,
        [OzA_NiceTypeName("Automatic")] Automatic,
        [OzA_NiceTypeName("Client")] Client,
        [OzA_NiceTypeName("Server")] Server,
        [OzA_NiceTypeName("InnitiatedByClient")] InnitiatedByClient,
        [OzA_NiceTypeName("ManageableOzeki")] ManageableOzeki,
        [OzA_NiceTypeName("ManualOnly")] ManualOnly,
        [OzA_NiceTypeName("Ethernet")] Ethernet,
        [OzA_NiceTypeName("Modem")] Modem,
        [OzA_NiceTypeName("Online")] Online,
        [OzA_NiceTypeName("State")] State,
        [OzA_NiceTypeName("Virtual")] Virtual
    }
}
