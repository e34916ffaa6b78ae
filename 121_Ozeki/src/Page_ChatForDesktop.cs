/*
 * A desktop chat page that loads its own script and starts it on load with the page element's ID.
 * If the client reports a mobile view while no conversation is open, the page navigates to the
 * friends list.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_ChatForDesktop:OzGPC_ChatForDesktop
    {
        protected override List<OzHtmlHead> HeadElements(){var elements=base.HeadElements(); elements.Add(new OzHtmlHead_Script("Page_ChatForDesktop.js")); return elements;}
        public Page_ChatForDesktop():this(null){}
        public Page_ChatForDesktop(OzChatAccount account):base(account){ OnLoad="InitChatForDesktop('"+ID+"');";}
        
        public override void OnClientActionReceived(OzHttpRequestParams request){
            string actStr;
            // Redirects only for the "MobileView" action with an empty conversation container;
            // every other action is ignored.
            if(request.RequestParamList.TryGetValue("ca",out actStr) && actStr=="MobileView" && ConversationContainer.Content==null){
                request.Response.NavigateTo("?a=ChatFriends");                
            }
        }
    }
}
