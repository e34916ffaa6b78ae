using System.Runtime.Serialization;

namespace Ozeki.PBX;

/// <summary>
/// This class holds the outgoing call information which are displayed on the PBX Configuration Panel.
/// </summary>
[DataContract(Name = "OzCallInformation", Namespace = "Ozeki.PBX")]
public class OzCallInformation
{
    /// <summary>
    /// Caller ID is the ID of the caller. It can be a number for example '104'.
    /// </summary>
    [DataMember]
    public string CallerId { get; set; }

    /// <summary>
    /// DialedNumber is the dialed number by the caller. It can be a number for example '105'.
    /// </summary>
    [DataMember]
    public string DialedNumber { get; set; }

    /// <summary>
    /// Destination is the remote address. It can be an IP address for example '203.0.113.1'.
    /// </summary>
    [DataMember]
    public string Destination { get; set; }

    /// <summary>
    /// Duration is the time length of the calling. It can be a numeric for example '10'.
    /// </summary>
    [DataMember]
    public string Duration { get; set; }

    /// <summary>
    /// CallState is the state of the call.
    /// </summary>
    [DataMember]
    public string CallState { get; set; }

    /// <summary>
    /// InboundVoiceCodec is the name of the inbound voice codec for exmaple 'PCMA'.
    /// </summary>
    [DataMember]
    public string InboundVoiceCodec { get; set; }

    /// <summary>
    /// OutboundVideoCodec is the name of the codec which used for sending.
    /// </summary>
    [DataMember]
    public string OutboundVoideCodec { get; set; }

    /// <summary>
    /// Call recording showes whether the record of the call is running or not. 
    /// </summary>
    [DataMember]
    public bool CallRecording { get; set; }

    /// <summary>
    /// Direction attribute stores what the direction of the call likes.
    /// </summary>
    [DataMember]
    public string Direction { get; set; }
}
