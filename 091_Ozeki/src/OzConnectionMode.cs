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
        [OzA_NiceTypeName("Virtual")] Virtual,
        [OzA_NiceTypeName("None")] None,
        [OzA_NiceTypeName("AcceptAll")] AcceptAll,
        [OzA_NiceTypeName("Anonymous")] Anonymous,
        [OzA_NiceTypeName("Call")] Call,
        [OzA_NiceTypeName("External")] External,
        [OzA_NiceTypeName("From")] From,
        [OzA_NiceTypeName("Http")] Http,
        [OzA_NiceTypeName("Internal")] Internal,
        [OzA_NiceTypeName("Bluetooth")] Bluetooth,
        [OzA_NiceTypeName("Listener")] Listener,
        [OzA_NiceTypeName("Master")] Master,
        [OzA_NiceTypeName("NAT")] NAT,
        [OzA_NiceTypeName("Network")] Network,
        [OzA_NiceTypeName("NetworkToDevice")] NetworkToDevice,
        [OzA_NiceTypeName("OnRequest")] OnRequest,
        [OzA_NiceTypeName("P2P")] P2P,
        [OzA_NiceTypeName("Passive")] Passive,
        [OzA_NiceTypeName("Protected")] Protected,
        [OzA_NiceTypeName("Push")] Push,
        [OzA_NiceTypeName("Remote")] Remote,
        [OzA_NiceTypeName("Reverse")] Reverse,
        [OzA_NiceTypeName("SendReceive")] SendReceive,
        [OzA_NiceTypeName("SmsNet")] SmsNet,
        [OzA_NiceTypeName("Advanced")] Advanced,
        [OzA_NiceTypeName("Standard")] Standard
    }
}
