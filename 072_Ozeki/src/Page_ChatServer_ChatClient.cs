/*
 * Fills the page with a full-size iframe showing the chat client page and adds a script that sets
 * a global ajaxDisabled flag. On each Index request it subscribes the session's user to the chat
 * service under the CyneTraStrings.md5 value of the user ID, unless that same user was handled on
 * the previous request or is already subscribed.
 */
using Ozeki.Libs.GPC;
using Ozeki.Libs.Rest;
using System;

namespace Ozeki
{
    public class Page_ChatServer_ChatClient : OzGPC_List
    {
        /// <summary>
        /// User ID from the last Index call; a repeat request by the same user skips the
        /// subscription lookup entirely, while a different user replaces it.
        /// </summary>
        string _lastuserid;

        public Page_ChatServer_ChatClient()
        {
            CSS.Box.Display = BoxDisplay.Flex;
            CSS.Box.Flex = "1";
            CSS.Box.AlignItems = BoxAlignItems.Center;
            CSSUpdate();

            OzGPC child = createIFrame();
            Add(child);
            Add(disableAjax());
        }

        OzGPC createIFrame()
        {
            var iframe = new OzGPC_IFrame("/ozeki/index.php?owpn=page_chat_home")
            {
                AllowFullscreen = true,
            };
            iframe.CSS.Box.Width = "100%";
            iframe.CSS.Box.Height = "100%";
            iframe.CSSUpdate();
            return iframe;
        }

        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            var userid = r.Session.UserID;
            subscribeIfNeccessary(userid, "chat");
            return base.Index(r);
        }

        void subscribeIfNeccessary(string userid, string service)
        {
            if (_lastuserid == userid)
            {
                return;
            }
            _lastuserid = userid;
            var username = CyneTraStrings.md5(userid);
            if (OzMyOzekiUserCreator.Instance.IsSubscribedToService(username, service))
            {
                return;
            }
            string key;
            // The key returned by the subscription is not used by this page.
            OzMyOzekiUserCreator.Instance.SubscribeToService(username, service, out key);
        }

        OzGPC disableAjax()
        {
            var child = new OzGPC_HtmlRaw();
            child.Html = @"
     <script type=""text/javascript"">
        ajaxDisabled = true;
    </script>
";
            return child;
        }
    }
}
