using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A barcode picture sent as a multimedia message. The tree holds no content model for it, so it is declared abstract and none is created.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_BarcodeMessage", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Barcode MMS", ShortName = "Barcode")]
    [OzA_Icon("OzSMSMessage_BarcodeMessage.svg", Mini16x16 = "OzSMSMessage_BarcodeMessageMini.png")]
    public abstract class OzSMSMessage_BarcodeMessage : QuareZoMessage
    {
    }
}
