using Ozeki.VoIP;

namespace Ozeki.PBX
{
    /// <summary>
    /// A connection that is a PBX extension with a number: the PBX finds it by its extension ID and
    /// tells it when a phone registers or unregisters under that number.
    /// </summary>
    public interface IOzPbxExtensionWithNumber
    {
        string ID { get; }
        string ExtensionID { get; }
        OzConnectionState ConnectionState { get; }
        void HandleExtensionRegistered();
        void HandleExtensionUnregistered();
    }

    /// <summary>
    /// A connection that holds the PBX's extension object (the registered phone or the service
    /// extension itself) while it is registered; null when it is not.
    /// </summary>
    public interface IOzPbxExtensionRegistered
    {
        IExtensionBase InnerExtension { get; set; }
    }

    /// <summary>The PBX extension connections (phones, apps, database calls).</summary>
    public interface IOzPbxExtension : IOzPbxExtensionWithNumber, IExtensionBase
    {
    }
}

namespace Ozeki.PBX
{
    /// <summary>A SIP phone connection: the PBX hands it the registered phone's client.</summary>
    public interface IOzPBXSIPClient
    {
        string ExtensionID { get; }
        VoIP.IPBXSIPClient InnerClient { get; set; }
    }
}

namespace Ozeki
{
    /// <summary>A connection that OzML API commands can act through (the IVR).</summary>
    public interface OzIApi
    {
    }
}
