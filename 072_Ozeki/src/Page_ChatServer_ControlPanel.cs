/*
 * Fills the page with a full-size iframe showing the chat control panel and adds a script that
 * sets a global ajaxDisabled flag. Each Index request subscribes the session's user to the
 * chatcontrolpanel service, using the CyneTraStrings.md5 value of the user ID as the name, unless
 * that user was the previous caller or already holds the subscription.
 */
using Ozeki.Libs.GPC;
using Ozeki.Libs.Rest;
using System;

namespace Ozeki
{
    public class Page_ChatServer_ControlPanel : OzGPC_List
    {
        /// <summary>
        /// Remembers the last user ID seen by Index, so consecutive requests from one user check
        /// the subscription only once.
        /// </summary>
        string _lastuserid;

        public Page_ChatServer_ControlPanel()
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
            var iframe = new OzGPC_IFrame("/ozeki/index.php?owpn=page_chatcontrolpanel_home")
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
            subscribeIfNeccessary(userid, "chatcontrolpanel");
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
            // The key given back by SubscribeToService is discarded here.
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
