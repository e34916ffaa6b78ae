/*
 * Top tab control with two tabs, Client and Relay, each holding the admin view of a conversation
 * manager: the local one and the relay one. Each admin view is set to full width and each tab item
 * to full height, with CSSUpdate applying every change.
 */
using Ozeki.Gui;
using Ozeki.Ext.P2P.Server;
using Ozeki.Ext.P2P.GUI;

using Ozeki.Common;


namespace Ozeki
{
    [OzA_NiceTypeName("Chat conversations")]
    [OzA_Description("Chat conversations can take place between two or more participants")]
    [OzA_Icon("MessageSettings_top_menu.svg")]
    public class Page_ChatServer_Conversations : OzGPC_TabControl
    {
        public Page_ChatServer_Conversations()
            : base(TabPosition.Top)
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
   
            // Tabs appear in call order, Client first.
            addTabPage_LocalConversations();
            addTabPage_RelayConversations();
        }

        private void addTabPage_LocalConversations()
        {
            var admin = OzConversationManagerLocal.Instance.Admin();
            admin.CSS.Box.Width = "100%";
            admin.CSSUpdate();

            var tabItem=new OzGPC_TabItem("Client", admin);
            tabItem.CSS.Box.Height = "100%";
            tabItem.CSSUpdate();
            
            AddTab(tabItem);
        }

        private void addTabPage_RelayConversations()
        {
            var admin = OzConversationManagerOfRelay.Instance.Admin();
            admin.CSS.Box.Width = "100%";
            admin.CSSUpdate();

            var tabItem = new OzGPC_TabItem("Relay", admin);
            tabItem.CSS.Box.Height = "100%";
            tabItem.CSSUpdate();
            
            AddTab(tabItem);
        }


 

    }
}
