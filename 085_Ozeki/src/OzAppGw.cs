/*
 * Defines the gateway application: it builds the administrator-only site map and top menu,
 * registers messaging powers on start, and supplies the captions and icons that the home page
 * panels and install pages read back. CreatePages calls createRootNode first. That call assigns
 * AppSitemap and, through CreateMenu and CreateToolBar, attaches the menu and toolbar, and every
 * page node added afterwards hangs off that root. Menu entries and hidden site map nodes reuse the
 * same PageName constants, and the list panels build their "?a=" links from them. Subclasses
 * change behaviour through the virtual hooks and text methods, because the start and stop methods
 * are sealed.
 */
using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Ozeki
{
    /// <summary>
    /// Serialized through data contracts under this name and namespace; no member here carries
    /// DataMember, so this class adds no fields of its own to that contract.
    /// </summary>
    [DataContract( Name = "OzAppGw", Namespace = "Ozeki" )]
    public class OzAppGw : OzApp
    {
        /// <summary>
        /// Cache for NameEncoded, filled on the first read.
        /// </summary>
        private string _nameEncoded;
        /// <summary>
        /// Root of the menu tree, with the five fields below holding its top-level branches;
        /// CreateMenu sets them, and they stay null until it runs.
        /// </summary>
        protected OzGSN _mainMenu;
        protected OzGSN _editMenu;
        protected OzGSN _serviceProvidersMenu;
        protected OzGSN _usersAndApplicationsMenu;
        protected OzGSN _viewMenu;
        protected OzGSN _helpMenu;
        /// <summary>
        /// Page names serve both as site map node names and as values of the "a" query parameter;
        /// Send is the hidden composer page that the File menu's Compose link opens.
        /// </summary>
        public const string PageName_Gateway_Send = "Send new message";
        public const string PageName_Gateway_Compose = "Compose";
        public const string PageName_Services = "Services";
        public const string PageName_Gateway_Routing = "Routing";
        public const string PageName_Gateway_InboundRouting = "Inbound routing";
        public const string PageName_Gateway_OutboundRouting = "Outbound routing";
        /// <summary>
        /// These two carry an extra query parameter after the page name, so "?a=" plus this value
        /// gives "?a=Routing&amp;ViewRoutes=Inbound", which targets the Routing page with the
        /// inbound view.
        /// </summary>
        public const string PageName_Gateway_NavPanelInboundRouting = "Routing&ViewRoutes=Inbound";
        public const string PageName_Gateway_NavPanelOutboundRouting = "Routing&ViewRoutes=Outbound";
        public const string PageName_Gateway_DriverProps = "Driver props";
        public const string PageName_Gateway_UserProps = "User props";
        public const string PageName_Gateway_UserQueueView = "User queue";
        public const string PageName_Gateway_UserPropsExport = "User message export";
        public const string PageName_Gateway_DriverInstall = "Driver install";
        public const string PageName_Gateway_DriverUninstall = "Driver uninstall";
        public const string PageName_Gateway_UserInstall = "User install";
        public const string PageName_Gateway_UserInstallName = "User install name";
        public const string PageName_Gateway_ListManagement = "List management";
        public const string PageName_Gateway_ServerPreferences = "Server preferences";
        public const string PageName_Gateway_ServiceProviders = "Service provider connections";
        /// <summary>
        /// The solo install names match the "a" values that install list items link to, for example
        /// "?a=InstallSoloApplication&amp;typetoinstall=...".
        /// </summary>
        public const string PageName_Gateway_InstallSoloConnection = "InstallSoloDriver";
        public const string PageName_Gateway_UsersAndApplications = "Users and applications";
        public const string PageName_Gateway_InstallSoloApplication = "InstallSoloApplication";
        public const string PageName_Gateway_ConnectionList = "ConnectionList";
        public const string PageName_Gateway_ConnectionDetails = "connection_details";
        /// <summary>
        /// Also used as the name of the site map root and as the Prefix of the root and main menu
        /// nodes.
        /// </summary>
        public override string AppName
        {
            get
            {
                return "Gateway";
            }
        }
        public string NameEncoded
        {
            get
            {
                // An empty cached value counts as unset, so the encoding is recomputed on every
                // read until it yields a non-empty string.
                if( string.IsNullOrEmpty( _nameEncoded ) )
                {
                    _nameEncoded = CyneTraStrings.UrlEncode( AppName );
                }
                return _nameEncoded;
            }
        }
        public override OzMessagingModeType MessagingMode
        {
            get
            {
                return OzMessagingModeType.Mod_Execute_Normal;
            }
        }
        /// <summary>
        /// The list panels' constructors that take an app copy this into their DisplayMPMLabels
        /// flag.
        /// </summary>
        public virtual bool DisplayMPMLabels()
        {
            return true;
        }
        /// <summary>
        /// The base accepts every type; subclasses may narrow it.
        /// </summary>
        public virtual bool CanInstallConnectionType( Type t )
        {
            return true;
        }
        /// <summary>
        /// Type selector that fills the right-hand list of Page_Install_Connections when that page
        /// was built with this app.
        /// </summary>
        public virtual OzTypeSelectorWithIcon AvailableConnectionsForInstall()
        {
            return new OzTypeSelector_SMSNetConnection();
        }
        /// <summary>
        /// Type selector that fills the right-hand list of Page_Install_Applications when that page
        /// was built with this app.
        /// </summary>
        public virtual OzTypeSelectorWithIcon AvailableAppsForInstall()
        {
            return new OzTypeSelector_SMSApplications();
        }
        /// <summary>
        /// Builds the administrator-only menu tree and stores each branch in a field so subclasses
        /// can reach it later; createRootNode calls this, so the fields are filled during
        /// CreatePages.
        /// </summary>
        public override OzGSN CreateMenu()
        {
            _mainMenu = new OzGSN( "Home" );
            _mainMenu.AllowedUserGroups.Add( OzUserGroupManager.Instance.GroupAdministrators );
            _mainMenu.Prefix = AppName;
            // The File branch is not kept in a field; its only entry is the Compose link.
            createFileMenu( _mainMenu );
            _editMenu = createEditMenu( _mainMenu );
            _serviceProvidersMenu = createServiceProvidersMenu( _mainMenu );
            _usersAndApplicationsMenu = createUsersAndApplicationsMenu( _mainMenu );
            _viewMenu = createViewMenu( _mainMenu );
            _helpMenu = createHelpMenu( _mainMenu );
            return _mainMenu;
        }
        private OzGSN createFileMenu( OzGSN mainMenu )
        {
            var fileMenu = mainMenu.AddChild( "File", Ozeki.OzVisibility.Visible, "" );
            // The "a" value is the URL-encoded Send page name, not Compose, and the link opens in
            // a new window.
            fileMenu.AddLink( PageName_Gateway_Compose, "?a=" + CyneTraStrings.UrlEncode( PageName_Gateway_Send ), "MessageBubble_top_menu.svg", Ozeki.OzTargetPage._blank );
            return fileMenu;
        }
        private OzGSN createEditMenu( OzGSN mainMenu )
        {
            var editMenu = mainMenu.AddChild( "Edit", Ozeki.OzVisibility.Visible, "" );
            editMenu.AddChildType( PageName_Gateway_Routing, typeof( Page_RoutingAll ), Ozeki.OzVisibility.Visible, "RouteLeftToRight_top_menu.svg", OzSessionType.Asp );
            // Routing is added first and Preferences last, so any items the hook adds sit between
            // them.
            createEditMenuItems( editMenu );
            editMenu.AddChildType( "Preferences", typeof( Page_SystemSettings ), Ozeki.OzVisibility.Visible, "OzGPC_SmartWelcome_Cog.svg", OzSessionType.Asp );
            return editMenu;
        }
        /// <summary>
        /// Extension point called between the Routing and Preferences entries.
        /// </summary>
        protected virtual void createEditMenuItems( OzGSN editMenu )
        {
            // do nothing
        }
        private OzGSN createServiceProvidersMenu( OzGSN mainMenu )
        {
            var serviceProvidersMenu = mainMenu.AddChild( menuNameOfConnections(), Ozeki.OzVisibility.Visible, "" );
            // The init parameter array holds this app, which matches the OzAppGw constructor of
            // the install page.
            serviceProvidersMenu.AddChildTypeWithInitParam( PageName_Gateway_DriverInstall, menuNameOfConnectionInstall(), typeof( Page_Install_Connections ),
                                                                            new object[] { this }, Ozeki.OzVisibility.Visible, "PowerCord_top_menu.svg", OzSessionType.Asp );
            serviceProvidersMenu.AddSeparator();
            return serviceProvidersMenu;
        }
        /// <summary>
        /// Overridable caption for the connections branch; the base reuses the service provider
        /// page name.
        /// </summary>
        protected virtual string menuNameOfConnections()
        {
            return PageName_Gateway_ServiceProviders;
        }
        protected virtual string menuNameOfConnectionInstall()
        {
            return "Install connections";
        }
        private OzGSN createUsersAndApplicationsMenu( OzGSN mainMenu )
        {
            var usersAndAppsMenu = mainMenu.AddChild( menuNameOfApps(), Ozeki.OzVisibility.Visible, "" );
            usersAndAppsMenu.AddChildTypeWithInitParam( PageName_Gateway_UserInstall, menuNameOfAppInstall(), typeof( Page_Install_Applications ),
                                                                       new object[] { this }, Ozeki.OzVisibility.Visible, "AddFriend_top_menu.svg", OzSessionType.Asp );
            usersAndAppsMenu.AddSeparator();
            return usersAndAppsMenu;
        }
        protected virtual string menuNameOfApps()
        {
            return PageName_Gateway_UsersAndApplications;
        }
        protected virtual string menuNameOfAppInstall()
        {
            return "Add user or application";
        }
        private OzGSN createViewMenu( OzGSN mainMenu )
        {
            var viewMenu = mainMenu.AddChild( "View", Ozeki.OzVisibility.Visible, "" );
            // Hook items come before Events, so Events stays last in the View branch.
            createViewMenuItems( viewMenu );
            viewMenu.AddChildType( "Events", typeof( Page_SystemEvents ), Ozeki.OzVisibility.Visible, "PC_top_menu.svg", OzSessionType.Asp );
            return viewMenu;
        }
        protected virtual void createViewMenuItems( OzGSN viewMenu )
        {
            // do nothing
        }
        private OzGSN createHelpMenu( OzGSN mainMenu )
        {
            var helpMenu = mainMenu.AddChild( "Help", Ozeki.OzVisibility.Visible, "" );
            // Hook items come before About, so About stays last in the Help branch.
            createHelpMenuItems( helpMenu );
            helpMenu.AddChildType( "About", typeof( Page_About ), Ozeki.OzVisibility.Visible, "Info.svg", OzSessionType.Asp );
            return helpMenu;
        }
        protected virtual void createHelpMenuItems( OzGSN helpMenu )
        {
            // do nothing
        }
        /// <summary>
        /// Order matters: createRootNode must run first because it assigns AppSitemap, which every
        /// following call uses, and it also builds the menu and toolbar. Every node added here
        /// except About is Hidden. The two hooks at the end let subclasses add their pages after
        /// the base ones.
        /// </summary>
        public override void CreatePages()
        {
            createRootNode();
            AddHome();
            AppSitemap.AddChildType( PageName_Gateway_Send, typeof( Page_Composer ), Ozeki.OzVisibility.Hidden );
            var routing = AppSitemap.AddChildType( PageName_Gateway_Routing, typeof( Page_RoutingAll ), Ozeki.OzVisibility.Hidden );
            // Routing and the two install nodes also carry the administrators group on the node
            // itself, in addition to the group set on the root.
            routing.AllowedUserGroups.Add( OzUserGroupManager.Instance.GroupAdministrators );
            AppSitemap.AddChildType( "Preferences", typeof( Page_SystemSettings ), Ozeki.OzVisibility.Hidden, "", OzSessionType.Asp );
            var connectionInstall = AppSitemap.AddChildTypeWithInitParam( PageName_Gateway_DriverInstall, typeof( Page_Install_Connections ), new object[] { this }, Ozeki.OzVisibility.Hidden );
            connectionInstall.AllowedUserGroups.Add( OzUserGroupManager.Instance.GroupAdministrators );
            // The page type comes from an overridable method, so a subclass can swap the page
            // while keeping the InstallSoloConnection name that links point to.
            AppSitemap.AddChildTypeWithInitParam( PageName_Gateway_InstallSoloConnection, getConnectionInstallPageType(), new object[] { this }, Ozeki.OzVisibility.Hidden );
            var appInstall = AppSitemap.AddChildTypeWithInitParam( PageName_Gateway_UserInstall, typeof( Page_Install_Applications ), new object[] { this }, Ozeki.OzVisibility.Hidden );
            appInstall.AllowedUserGroups.Add( OzUserGroupManager.Instance.GroupAdministrators );
            AppSitemap.AddChildTypeWithInitParam( PageName_Gateway_InstallSoloApplication, getApplicationInstallPageType(), new object[] { this }, Ozeki.OzVisibility.Hidden );
            AppSitemap.AddChildTypeWithInitParam( "About", typeof( Page_About ), new OzAppGw[] { this }, OzVisibility.Visible, "Info.svg", OzSessionType.Asp );
            CreateGatewayPages();
            createDetailsPages();
        }
        /// <summary>
        /// Registers the hidden Home page with this app as its init parameter; override to replace
        /// the home page.
        /// </summary>
        protected virtual void AddHome()
        {
            AppSitemap.AddChildTypeWithInitParam( "Home", typeof( Page_Home_Gateway ), new object[] { this }, Ozeki.OzVisibility.Hidden );
        }
        protected virtual Type getConnectionInstallPageType()
        {
            return typeof( Page_Install_Solo_Connection );
        }
        protected virtual Type getApplicationInstallPageType()
        {
            return typeof( Page_Install_Solo_Application );
        }
        public virtual void CreateGatewayPages()
        {
        }
        protected virtual void createDetailsPages()
        {
            // do nothing
        }
        /// <summary>
        /// Sets AppSitemap to a new administrator-only child of the global site map, named after
        /// AppName. CreateMenu and CreateToolBar run here, so their overrides are invoked during
        /// CreatePages.
        /// </summary>
        protected virtual void createRootNode()
        {
            AppSitemap = OzSiteMap.Instance.AddChild( AppName, Ozeki.OzVisibility.Hidden );
            AppSitemap.Prefix = AppName;
            AppSitemap.AllowedUserGroups.Add( OzUserGroupManager.Instance.GroupAdministrators );
            // The title bar container receives this app as its init parameter.
            AppSitemap.SetTitle( new OzGPC_SessionContainer<OzGPC_TitleBarWithX>() { InitParam = new object[] { this } } );
            AppSitemap.SetMenu( new OzGPC_AppMenuNG( CreateMenu() ) );
            AppSitemap.SetToolbar( CreateToolBar() );
        }
        /// <summary>
        /// Sealed so the admin powers are always registered before the subclass's StartApp2 runs.
        /// </summary>
        protected sealed override void StartApp()
        {
            setupAdminPowers();
            StartApp2();
        }
        protected virtual void StartApp2()
        {
        }
        /// <summary>
        /// Sealed; subclasses put their shutdown work in StopApp2.
        /// </summary>
        protected sealed override void StopApp()
        {
            StopApp2();
        }
        protected virtual void StopApp2()
        {
        }
        /// <summary>
        /// Registers the compose and folder-list powers with the user admin singleton on each
        /// start.
        /// </summary>
        private void setupAdminPowers()
        {
            OzUserAdmin.Instance.CreatePower( typeof( OzPowerMessaging_Compose ) );
            OzUserAdmin.Instance.CreatePower( typeof( OzPowerFolderListNice ) );
        }
        /// <summary>
        /// The text and icon methods from here on are read by the home page list panels and install
        /// pages; each panel uses its own literal when it has no app.
        /// </summary>
        public virtual string Icon_Toolbar_Connections()
        {
            return "ModbusLogo_TypeIcon.svg";
        }
        public virtual string Icon_ConnectionPanelTitle()
        {
            return OzAppSMSGw_Resources.FrontIcoTower;
        }
        public virtual string Text_ConnectionPanelTitle()
        {
            return "Connections";
        }
        public virtual string Text_ConnectionPanelAdd()
        {
            return "Add new connection...";
        }
        public virtual string Text_Connection()
        {
            return "connection";
        }
        public virtual string Icon_AppPanelTitle()
        {
            return OzAppSMSGw_Resources.FrontIcoUser;
        }
        /// <summary>
        /// Reuses the Users and applications page name as the panel caption.
        /// </summary>
        public virtual string Text_AppPanelTitle()
        {
            return PageName_Gateway_UsersAndApplications;
        }
        public virtual string Text_AddPanelAdd()
        {
            return "Add new user/application...";
        }
        public virtual string Text_Application()
        {
            return "user/application";
        }
        /// <summary>
        /// Called from createRootNode to build the toolbar from this app and a new tab control.
        /// </summary>
        protected virtual OzGPC CreateToolBar()
        {
            return new OzGPC_ToolbarForSMSGw( this, new OzGPC_NGTabControl() );
        }
    }
}
