/*
 * Shows the admin control built by the chat server config manager across the full page width.
 */
using Ozeki.Libs.GPC;
using Ozeki.Libs.Rest;
using Ozeki.Libs.Ozeki;

namespace Ozeki
{
    public class Page_ChatServer_Settings : OzGPC_List
    {
        public Page_ChatServer_Settings()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
            Add(OzConfigManagerChatServer.Instance.Admin());
        }
    }
}
