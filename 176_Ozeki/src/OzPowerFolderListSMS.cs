using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The message folders of an SMS connection (inbox, outbox, sent, not sent, deleted).
    /// </summary>
    [OzA_NiceTypeName("SMS folder list", ShortName = "Folders")]
    [OzA_Icon("OzIcon_postal_service/008-letters.svg")]
    [OzA_Description("Display the SMS messages of the connection in folders, such as inbox, outbox, sent items, etc...")]
    [DataContract(Name = "OzPowerFolderListSMS", Namespace = "Ozeki")]
    public class OzPowerFolderListSMS : OzPowerFolderListNice
    {
    }
}
