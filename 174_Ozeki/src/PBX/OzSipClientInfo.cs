using System.Runtime.Serialization;

namespace Ozeki.PBX;

/// <summary>
/// This class holds the sip client information which are displayed on the PBX Configuration Panel.
/// </summary>
[DataContract(Name = "OzSipClientInfo", Namespace = "Ozeki.PBX")]
public class OzSipClientInfo
{
    /// <summary>
    /// RemoteEndPoint is a string which stores the remote endpoint in "IP:port" format.
    /// </summary>
    [DataMember]
    public string RemoteEndPoint { get; set; }

    /// <summary>
    /// UserAgent contains the name of the client application and its version.
    /// </summary>
    [DataMember]
    public string UserAgent { get; set; }
}
