/*
 * Registers the chat server application with the site map. A lazily created singleton supplies the
 * app's name, icons, product code and title. CreatePages builds a hidden root node, the File, Edit
 * and Help menus, the help page and the details pages for conversations, users, domains and P2P
 * objects. Every later step adds children to AppSitemap, so the root node must be created first.
 * Access to the root is limited to the administrators group.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzAppChatServer", Namespace = "Ozeki")]
    public partial class OzAppChatServer: OzApp
    {
        #region Icons and names
        public const string IM_desktop_icon = "OzAppIM_desktop.svg";
        public const string IM_user_icon = "TwoUsers_top_menu.svg";
        public const string IM_conversation_icon = "OzConversationManager.svg";
        public const string ApplicationName = "Chat Server";
        #endregion


        #region Singleton
        /// <summary>
        /// Set by the first read of Instance, and replaced by PerformInitLoadedOrCreated2 when the
        /// framework initializes a loaded or created object.
        /// </summary>
        private static OzAppChatServer _instance;
        private static readonly Object sync = new Object();
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists. The
        /// inner test under sync stops two threads that both saw null from each creating an object.
        /// </summary>
        public static OzAppChatServer Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock(sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppChatServer();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// This constructor should never be called because the singleton class should only be
        /// accissible through it's instance variable.
        /// </summary>
        private OzAppChatServer()
        {
        }
        #endregion

        /// <summary>
        /// Makes the object the framework has just loaded or created the one that Instance returns,
        /// replacing any instance the getter built earlier, so both paths agree on one object.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }



        #region OzApp implementation

        public override String ProductCode { get { return "OZ2CHS"; } }
        public override String AppName { get { return ApplicationName; } }
        public override OzGPC Title { get { return new OzGPC_Label("OZEKI Chat Server"); } }
        public override String Slogen { get { return "Setup your own chat network, to communicate with people or devices."; } }
        public override String Icon { get { return IM_desktop_icon; } }

        public override OzMessagingModeType MessagingMode { get { return OzMessagingModeType.Mod_Execute_Normal; } }

        /// <summary>
        /// Order matters: createRootNode assigns AppSitemap, and each later step adds to it.
        /// </summary>
        public override void CreatePages()
        {
            createRootNode();
            createAppPages();
            createHelpPage();
            createDetailsPages();
        }

        private void createRootNode()
        {
            // The root node itself is hidden, so only its File, Edit and Help children are shown;
            // its Prefix is the application name.
            AppSitemap = OzSiteMap.Instance.AddChild(this.AppName, OzVisibility.Hidden);
            AppSitemap.Prefix = this.AppName;
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            AppSitemap.SetTitle(new OzGPC_SessionContainer<OzGPC_TitleBarWithX>() { InitParam = new Object[] { this } });
            AppSitemap.SetToolbar(new OzGPC_Toolbar_ChatServer(this, null));
            AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));
        }

        public const string PageName_Domains = "Domains";
        public const string PageName_Users = "Users";
        public const string PageName_ServicesInstall = "Services";
        public const string PageName_SmartDevices = "Smart devices";
        public const string PageName_ChatDomainHelp = "Chat domain help";

        /// <summary>
        /// Each AddChildType call pairs a visible menu name with the page type to build and its
        /// icon; the Edit entries use the shared PageName constants.
        /// </summary>
        private void createAppPages()
        {
            var file = AppSitemap.AddChild("File", OzVisibility.Visible);
            file.AddChildType("Home", typeof(Page_ChatServer_Home), OzVisibility.Visible, "Home.svg");
            file.AddChildType("Advanced",typeof(Page_ChatServer_Advanced), OzVisibility.Visible, "Cog_TypeIcon.svg");

            var edit = AppSitemap.AddChild("Edit", OzVisibility.Visible);
            edit.AddChildType(PageName_Domains, typeof(Page_ChatServer_Domains), OzVisibility.Visible, "OzIcon_web_hosting/044-globe.svg");
            edit.AddChildType(PageName_Users, typeof(Page_ChatServer_Users), OzVisibility.Visible, IM_user_icon);
            edit.AddChildType(PageName_ServicesInstall, typeof(Page_ChatServer_ServiceInstall), OzVisibility.Visible, "OzGPC_SmartWelcome_Cog.svg");
            edit.AddChildType(PageName_SmartDevices, typeof(Page_ChatServer_SmartDevices), OzVisibility.Visible, "SmartDevices_toolbar.svg");

            var help = AppSitemap.AddChild("Help", OzVisibility.Visible);
            // About is the only page given init parameters: an array holding
            // FenreRaLabeling_ChatServer.Instance is passed on to Page_About.
            help.AddChildTypeWithInitParam("About", typeof(Page_About), new FenreRaLabeling_ChatServer[] { FenreRaLabeling_ChatServer.Instance }, OzVisibility.Visible, "OzekiLogo_top_menu.svg");
            help.AddChildType("Events", typeof(Page_Chat_EventsTab), OzVisibility.Visible, "Page_Events_icon.svg");
        }

        private void createDetailsPages()
        {
            // Only conversations name an explicit details page type; the other registrations pass
            // just the item type and the flag.
            AppSitemap.AddDetailsPage<OzConversation>(typeof(Page_ConversationDetails), true);
            AppSitemap.AddDetailsPage<OzUser>(true);
            AppSitemap.AddDetailsPage<OzC>(true);
            AppSitemap.AddDetailsPage<OzChatDomain>(true);
            AppSitemap.AddDetailsPage<OzP2PRemoteStation>(true);
            AppSitemap.AddDetailsPage<OzP2PLink>(true);
            AppSitemap.AddDetailsPage<OzP2PRemoteStation>(true);
        }


        #endregion OzApp implementation
    }
}
