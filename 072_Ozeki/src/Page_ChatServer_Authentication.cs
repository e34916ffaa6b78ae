/*
 * Authentication page: a full-width list holding a top tab control with two tabs. The Providers
 * tab manages every authentication provider except the P2P one; the Events tab is a log viewer.
 * Each tab is added inside its own try/catch that discards the exception, so a tab that fails to
 * build is simply absent while the other remains.
 */
using Ozeki.Gui;
using Ozeki.Ext.P2P;

using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat authentication")]
    [OzA_Description("Setup chat authentication providers")]
    [OzA_Icon("Authentication_top_menu.svg")]
    public class Page_ChatServer_Authentication : OzGPC_List
    {
        public const string Setup_icon = "Authentication_top_menu.svg";

        public Page_ChatServer_Authentication()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(CreateTabs(), width:"100%", height:"100%" );
        }


        OzGPC createTitle()
        {
            return new OzGPC_SectionTitle("Authentication") {Content = new OzGPC_Label("When you setup a chat domain, you may choose which authentication provider to use. You may authenticate users using an SQL database, using HTTP, using Radious, LDAP. If you don't understand, don't worry, in that case you don't have to do anything here.") };
        }

        /// <summary>
        /// Flex "1" lets the tab control grow to fill the free space of its parent list. Tabs keep
        /// their content server-side.
        /// </summary>
        OzGPC CreateTabs()
        {
            OzGPC_TabControl tabContainer = new OzGPC_TabControl(TabPosition.Top, default(OzGPC_TabControl.TabControlStyle), OzContentStoreMode.ServerSide);
            tabContainer.CSS.Box.Flex = "1";
            tabContainer.CSSUpdate();

            try
            {
                OzGPC_List icon = OzGPC_Image.CreateIconWithName("User_top_menu.svg", "Providers");
                tabContainer.AddTab(icon, CreateTabProviders());
            }
            catch
            {
            }

            try
            {
                OzGPC_List icon = OzGPC_Image.CreateIconWithName("sysevents_top_menu.svg", "Events");
                tabContainer.AddTab(icon, CreateTabEvents());
            }
            catch
            {
            }


            return tabContainer;
        }



        /// <summary>
        /// The filter rejects OzAuthenticationProviderP2P instances, so only the other provider
        /// types are listed and managed here.
        /// </summary>
        private OzGPC CreateTabProviders()
        {
            OzGPC element = new Page_Manager<OzAuthenticationProvider>(x => !(x is OzAuthenticationProviderP2P));

            element.CSS.Box.Width = "100%";
            element.CSSUpdate();

            return element;
        }

        /// <summary>
        /// Shows the log entries of the authentication feature's log source.
        /// </summary>
        private OzGPC CreateTabEvents()
        {
            OzGPC_Logviewer Logs = new OzGPC_Logviewer(OzFeatureAuthentication.Instance.M.LogSource);
            return Logs;
        }

    }
}
