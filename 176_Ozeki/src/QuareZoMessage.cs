using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Basa class for all MMS messages. Serves as a base class for the following classes:
    /// OzSMSMessage_BarcodeMessage, OzSMSMessage_MultimediaMessage
    /// </summary>
    [DataContract(Name = "QuareZoMessage", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Multimedia Message")]
    [KnownType(typeof(OzSMSMessage_BarcodeMessage))]
    [KnownType(typeof(OzSMSMessage_MultimediaMessage))]
    public class QuareZoMessage : OzSMSMessage
    {
    }
}
