using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A browser bookmark sent by WAP push. The tree holds no content model for it, so it is declared abstract and none is created.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WebpageBookmark", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Webpage Bookmark", ShortName = "Bookmark")]
    [OzA_Icon("OzSMSMessage_WebpageBookmark.svg", Mini16x16 = "OzSMSMessage_WebpageBookmarkMini.png")]
    public abstract class OzSMSMessage_WebpageBookmark : OzWapPushBinarySMSMessage
    {
    }
}
