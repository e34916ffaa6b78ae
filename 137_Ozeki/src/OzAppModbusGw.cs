using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Ozeki.LIB.DB;
using Ozeki.LIB.SMSWEB;
using Ozeki.Libre.Data;
using Ozeki.Libre.Data.Expressions;
using Ozeki.Libre.GUI.GPC;
using Ozeki.Libre.ModbusGateway4;
using Ozeki.Libre.Net;
using Ozeki.Libre.Net.GUI;
using Ozeki.Libre.Net.GUI.GPC;
using Ozeki.Libre.Net.PowerMessaging;
using Ozeki.Libre.Net.RoutingEngine;


namespace Ozeki {
	[DataContract(Namespace = "Ozeki", Name = "OzAppModbusGw")]
	public class OzAppModbusGw : OzApp {
		string _nameEncoded = null;
		OzGSN _modbusConnectionsMenu = null;
		OzGSN _usersAndApplicationsMenu = null;
		OzGSN _viewMenu = null;
		const string SQLLoggerMenu = "SQL logger events";
		const string SystemDBMenu = "System DB events";
		static readonly object sync = new object();
		List<IOzSMSApplication> _userPages = null;
		List<IOzModbusConnection> _driverPages = null;
		int _driversCountInMenu = 0;
		int _usersCountInMenu = 0;
		const int MaxCount = 15;

		//------------

		public override string AppName { get { return "Modbus Gateway"; } }
		/// <summary>
		/// The encoded name is computed once and cached, because the URL rewriter uses it on every
		/// request.
		/// </summary>
		public string NameEncoded { get {
			if (string.IsNullOrEmpty(_nameEncoded)) {
				_nameEncoded = CyneTraStrings.UrlEncode(AppName);
			}
			return _nameEncoded;
		} }
		public override string Slogen { get { return string.Empty; } }
		public override string Icon { get { return Desktop_icon; } }

		//------------

		public override OzItemManager<OzConf> GetConfigManager() { return OzModbusGwConfigManager.Instance; }

		//------------------------------------

		public override OzMessagingModeType MessagingMode
		{
			get
			{
				return OzMessagingModeType.Mod_Execute_Normal;
			}
		}

		//------

		/// <summary>Product code of the gateway.</summary>
		public override string ProductCode { get { return "OZ2MOD"; } }

		//------------------------------------

		const string detailsPagePrefix = "?a=connection_details&ConnectionID=";

		//******************************

		public const string PageName_GatewayHome = "Home";
		public const string PageName_Services = "Services";
		public const string PageName_GatewayHomeF2 = "HomeF2";
		public const string PageName_GatewayHomeNG = "HomeNG";
		public const string PageName_GatewayAjaxNG = "AjaxNG";
		public const string PageName_GatewaySettings = "Preferences";
		public const string PageName_GatewaySend = "Send new message";
		public const string PageName_GatewayAbout = "About";

		//------

		public const string PageName_InstallSoloApplication = "InstallSoloUser";
		public const string PageName_InstallSoloConnection = "InstallSoloDriver";

		public const string PageName_ConnectionList = "ConnectionList";
		public const string PageName_Gateway_Routing = "Routing";
		public const string PageName_Gateway_InboundRouting = "Inbound routing";
		public const string PageName_Gateway_OutboundRouting = "Outbound routing";

		//------

		public const string PageName_Gateway_DriverProps = "Driver props";
		public const string PageName_Gateway_UserProps = "User props";
		public const string PageName_Gateway_UserQueueView = "User queue";
		public const string PageName_Gateway_UserPropsExport = "User message export";

		public string PageName_Gateway_NavPanelInboundRouting;
		public string PageName_Gateway_NavPanelOutboundRouting;
		public string PageName_Gateway_NavPanelListManagement;

		//------
		
		public const string PageName_Gateway_DriverInstall = "Driver install";
		public const string PageName_Gateway_DriverUninstall = "Driver uninstall";
		public const string PageName_Gateway_UserInstall = "User install";
		public const string PageName_Gateway_UserInstallName = "User install name";

		public const string PageName_Gateway_ListManagement = "List management";
		public const string PageName_Gateway_ServerPreferences = "Server preferences";
		public const string PageName_Gateway_MessageLimitation = "Message limitation";

		//------
		
		public const string PageName_ModbusGateway_Messages = "Messages";
		public const string PageName_ModbusGateway_ManagementConsole = "Management console";
		public const string PageName_ModbusGateway_ServerLoad = "Server load";
		public const string PageName_ModbusGateway_UserQueueList = "User queue overview";
		public const string PageName_ModbusGateway_DeliveryReferences = "Delivery report registry";
		public const string PageName_ModbusGateway_ServerEvents = "Server events";

		public const string PageName_Gateway_ErrorCodes = "Error codes";
		public const string PageName_Gateway_Compose = "Compose";
		public const string PageName_Gateway_ComposeOld = "ComposeOld";
		public const string PageName_Gateway_Addressbook = "Addressbook";

		public const string PageName_Gateway_ModbusConnections = "Modbus connections";
		public const string PageName_Gateway_UsersAndApplications = "Users and applications";

		public const string Label_Gateway_DriverInstall = "Add modbus connection";
		public const string Label_Gateway_AddUserOrApplication = "Add user or application";

		public const string PageName_Gateway_HTTPAPI = "modbusgatewayapi";

		//------

		public const string PageName_Gateway_AddressbookImport = "Addressbook import";
		public const string PageName_Gateway_AddressbookConfig = "Addressbook config";
		public const string PageName_Gateway_Reporting = "Reporting";
		public const string PageName_Gateway_ConnectionDetails = "connection_details";
		public const string PageName_Gateway_Activation = "Activation";

		//------------------------------------

		public static OzC_AnyModbusConnection C_AnyModbusConnection = null;
		public static OzC_AnyModbusUser C_AnyModbusUser = null;

		//------------------------------------

		public const string Desktop_icon = "ModbusLogo_TypeIcon.svg";
		/// <summary>The only instance of the class OzAppModbusGw.</summary>
		static OzAppModbusGw _instance = null;

		//******************************

		public override OzGSN CreateMenu() {
			OzGSN main = new OzGSN(PageName_GatewayHome);
			main.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			main.Prefix = AppName;
			createFileMenu(main);
			createEditMenu(main);
			createModbusConnectionsMenu(main);
			createUsersAndApplicationsMenu(main);
			createViewMenu(main);
			createHelpMenu(main);
			return main;
		}
		OzGSN createFileMenu(OzGSN mainMenu) {
			OzGSN fileGroup = mainMenu.AddChild("File", OzVisibility.AdminOnly, "");
			fileGroup.AddLink(PageName_Gateway_Compose, "?a=" + CyneTraStrings.UrlEncode(PageName_Gateway_ConnectionDetails), "MessageBubble_top_menu.svg", OzTargetPage._self);
			return fileGroup;
		}
		OzGSN createEditMenu(OzGSN mainMenu) {
			OzGSN editGroup = mainMenu.AddChild("Edit", OzVisibility.AdminOnly, "");
			editGroup.AddChildType(PageName_Gateway_Routing, typeof(Page_NG_RoutingAll), OzVisibility.LoginRequired, "RouteLeftToRight_top_menu.svg");
			editGroup.AddChildType(PageName_GatewaySettings, typeof(Page_SystemSettings), OzVisibility.LoginRequired, "OzGPC_SmartWelcome_Cog.svg");
			return editGroup;
		}
		OzGSN createModbusConnectionsMenu(OzGSN mainMenu) {
			_modbusConnectionsMenu = mainMenu.AddChild(PageName_Gateway_ModbusConnections, OzVisibility.LoginRequired, "");
			_modbusConnectionsMenu.AddChildType(PageName_Gateway_DriverInstall, Label_Gateway_DriverInstall, typeof(Page_Install_Connections), OzVisibility.LoginRequired, "PowerCord_top_menu.svg");
			_modbusConnectionsMenu.AddSeparator();
			return _modbusConnectionsMenu;
		}
		OzGSN createUsersAndApplicationsMenu(OzGSN mainMenu) {
			_usersAndApplicationsMenu = mainMenu.AddChild(PageName_Gateway_UsersAndApplications, OzVisibility.LoginRequired, "");
			_usersAndApplicationsMenu.AddChildType(PageName_Gateway_UserInstall, Label_Gateway_AddUserOrApplication, typeof(Page_Install_Applications), OzVisibility.LoginRequired, "AddFriend_top_menu.svg");
			_usersAndApplicationsMenu.AddSeparator();
			return _usersAndApplicationsMenu;
		}
		OzGSN createViewMenu(OzGSN mainMenu) {
			_viewMenu = mainMenu.AddChild("View", OzVisibility.AdminOnly, "");
			_viewMenu.AddLink(PageName_ModbusGateway_Messages, "?a=" + CyneTraStrings.UrlEncode(PageName_Gateway_ConnectionDetails), "MessageBubble_top_menu.svg", OzTargetPage._self);
			_viewMenu.AddLink(PageName_ModbusGateway_ManagementConsole, HomeURL, "Wrench_top_menu.svg", OzTargetPage._self);
			_viewMenu.AddChildType(PageName_ModbusGateway_ServerEvents, typeof(Page_SystemEvents), OzVisibility.LoginRequired, "PC_top_menu.svg");
			return _viewMenu;
		}
		/// <summary>
		/// Does nothing until the View menu has been built.
		/// </summary>
		public void RegisterSQLLoggerEventsMenu() {
			if(_viewMenu == null) {
				return;
			}
			RegisterMenuItem(_viewMenu, SQLLoggerMenu, "/default?layout=SINGLEWINDOW&CONTENT=SERVEREVENTS&logsource=Reporting", "databases_top_menu.svg");
			RefreshMenu();
		}
		public void UnregisterSQLLoggerEventsMenu() {
			if(_viewMenu == null) {
				return;
			}
			UnregisterMenuItem(_viewMenu, SQLLoggerMenu);
			RefreshMenu();
		}
		public void RegisterSystemDBMenu() {
			if(_viewMenu == null) {
				return;
			}
			RegisterMenuItem(_viewMenu, SystemDBMenu, "/default?layout=SINGLEWINDOW&CONTENT=SERVEREVENTS&logsource=SystemDB", "databases_top_menu.svg");
			RefreshMenu();
		}
		public void UnregisterSystemDBMenu() {
			if(_viewMenu == null) {
				return;
			}
			UnregisterMenuItem(_viewMenu, SystemDBMenu);
			RefreshMenu();
		}
		OzGSN createHelpMenu(OzGSN mainMenu) {
			OzGSN helpGroup = mainMenu.AddChild("Help", OzVisibility.AdminOnly, "");
			helpGroup.AddLink("Online documentation", "http://www.docs-portal.example", "onlineDocumentation_top_menu.png", OzTargetPage._blank);
#if PRODUCT_ACTIVATION
			helpGroup.AddChildType(PageName_Gateway_Activation, typeof(Page_ProductActivation), OzVisibility.LoginRequired, "ProductActivation_top_menu.svg");
#endif
			helpGroup.AddSeparator();
			OzGSN about = helpGroup.AddChildType(PageName_GatewayAbout, typeof(Page_About), OzVisibility.LoginRequired, "Info.svg");
			about.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			return helpGroup;
		}

		//------------------------------------

		void createDriverAndUserMenu() {
			// Replays the queued registrations under the same lock used for queueing, then clears
			// both lists so a later call does not register them again.
			lock(sync) {
				foreach(var driver in _driverPages) {
					RegisterDriverMenuitem(driver);
				}
				_driverPages.Clear();
				foreach(var user in _userPages) {
					RegisterUserMenuitem(user);
				}
				_userPages.Clear();
			}
		}

		//------

		public void RegisterDriverMenuitem(IOzModbusConnection driver) {
			// The count check runs before the menu-exists check, so once the counter passes
			// MaxCount even queued registrations are dropped; with MaxCount 15 the check first
			// fails after the sixteenth entry, so up to 16 connections get menu items.
			if(_driversCountInMenu > MaxCount) return;
			if(_modbusConnectionsMenu == null) {
				// Registrations that arrive before the menu exists are queued here and replayed by
				// createDriverAndUserMenu; Contains keeps a connection from being queued twice.
				lock(sync) {
					if(!_driverPages.Contains(driver)) {
						_driverPages.Add(driver);
					}
				}
				return;
			}
			var c = driver as OzC;
			string name = GetCUrl(c);
			string icon = GetCIcon(c);
			RegisterMenuItem(_modbusConnectionsMenu, name, string.Empty, icon);
			RegisterFolders(c, _modbusConnectionsMenu, name + "/View messages");
			RegisterMenuItemTabLabel(c.ID, "Configure", _modbusConnectionsMenu, name + "/Configure", "OzGPC_SmartWelcome_Cog.svg");
			RegisterMenuItemTabLabel(c.ID, "Events", _modbusConnectionsMenu, name + "/View events", "sysevents_top_menu.svg");
			RegisterConnectDisconnect(c, _modbusConnectionsMenu, name);
			var remove = RegisterMenuItem(_modbusConnectionsMenu, name + "/Uninstall", "/Modbus+Gateway/?a=Home&Uninstall=" + CyneTraStrings.UrlEncode(c.ID), "RecycleBin_top_menu.svg");
			remove.OnClickJS = "onclick=\"return confirm('Are you sure you wish to uninstall " + OzHttpUtility.JavaScriptStringEncode(c.Name) + "?')\"";
			_driversCountInMenu++;
			RefreshMenu();
		}
		public void RegisterUserMenuitem(IOzSMSApplication user) {
			var c = (OzC) user;
			if(c.GetVisiblity() == OzVisibility.Hidden) {
				return;
			}
			// The visibility check comes first, so hidden connections are neither counted nor
			// queued; like the driver menu, up to MaxCount + 1 users reach the menu.
			if(_usersCountInMenu > MaxCount) return;
			if(_usersAndApplicationsMenu == null) {
				lock(sync) {
					if(!_userPages.Contains(user)) {
						_userPages.Add(user);
					}
				}
				return;
			}
			string name = GetCUrl(c);
			string icon = GetCIcon(c);
			string n = c.Name;
			RegisterMenuItem(_usersAndApplicationsMenu, name, string.Empty, icon);
			RegisterFolders(c, _usersAndApplicationsMenu, name + "/View messages");
			// The built-in admin user gets a "New message" entry and never an Uninstall entry.
			if(c.ID == "admin@localhost") {
				RegisterMenuItemTabLabel(c.ID, "New", _usersAndApplicationsMenu, name + "/New message", "MessageBubble_top_menu.svg");
			}
			RegisterMenuItemTabLabel(c.ID, "Configure", _usersAndApplicationsMenu, name + "/Configure", "OzGPC_SmartWelcome_Cog.svg");
			RegisterMenuItemTabLabel(c.ID, "Events", _usersAndApplicationsMenu, name + "/View events", "sysevents_top_menu.svg");
			RegisterConnectDisconnect(c, _usersAndApplicationsMenu, name);
			if(c.ID != "admin@localhost") {
				var remove = RegisterMenuItem(_usersAndApplicationsMenu, name + "/Uninstall", "/Modbus+Gateway/?a=Home&Uninstall=" + CyneTraStrings.UrlEncode(c.ID), "RecycleBin_top_menu.svg");
				remove.OnClickJS = "onclick=\"return confirm('Are you sure you wish to uninstall " + OzHttpUtility.JavaScriptStringEncode(n) + "?')\"";
			}
			_usersCountInMenu++;
			RefreshMenu();
		}
		void RegisterFolders(OzC c, OzGSN gsn, string menuName) {
			if(c == null) {
				return;
			}
			OzPower power = null;
			if(c.PowerHost.HasPower<OzPowerFolderList>()) {
				power = c.PowerHost.GetPower<OzPowerFolderList>();
			}
			// The "Nice" folder list is checked second, so it takes precedence when a connection
			// has both powers.
			if(c.PowerHost.HasPower<OzPowerFolderListNice>()) {
				power = c.PowerHost.GetPower<OzPowerFolderListNice>();
			}
			if(power == null) {
				return;
			}
			// Only items of type OzControlTableItem_C in the "Folders" section become menu
			// entries; the parent "View messages" node is added only when at least one such item
			// exists.
			var folders = power.GetControlTableItems(new OzHttpRequestParams()).Where(x=> x is OzControlTableItem_C && x.Section == "Folders").ToList();
			if(folders.Count > 0) {
				RegisterMenuItem(gsn, menuName, string.Empty, "Envelope_top_menu.svg");
			}
			foreach(var item in folders) {
				RegisterFolder(c, gsn, menuName, item as OzControlTableItem_C);
			}
		}
		void RegisterFolder(OzC c, OzGSN gsn, string menuName, OzControlTableItem_C tableItem) {
			// Items without a name are skipped, because the name is both the menu path segment and
			// the TableItem query value.
			if(tableItem == null || string.IsNullOrEmpty(tableItem.Name)) {
				return;
			}
			string tableItemName = tableItem.Name;
			string id = CyneTraStrings.UrlEncode(c.ID);
			string url = detailsPagePrefix + id + "&TableItem=" + CyneTraStrings.UrlEncode(tableItemName);
			RegisterMenuItem(gsn, menuName + "/" + tableItemName, url, tableItem.Icon);
		}
		void RegisterMenuItemTabLabel(string id, string tabName, OzGSN gsn, string name, string icon) {
			string idEncoded = CyneTraStrings.UrlEncode(id);
			// The selected tab is chosen through a query parameter whose name embeds the encoded
			// connection ID, so the ID appears twice in the URL.
			string url = detailsPagePrefix + idEncoded + "&EntityDetails_TabControl_" + idEncoded + "_SelectedTab=" + tabName;
			RegisterMenuItem(gsn, name, url, icon);
		}
		void RegisterConnectDisconnect(OzC c, OzGSN gsn, string menuName) {
			// Connect and Disconnect entries appear only for connections in NetClient mode.
			if(c.ConnectionMode != OzConnectionMode.Client) return;
			string urlBase = detailsPagePrefix + c.ID + "&Action=";
			RegisterMenuItem(gsn, menuName + "/Connect", urlBase + "Connect", "PowerCord_top_menu.svg");
			RegisterMenuItem(gsn, menuName + "/Disconnect", urlBase + "Disconnect", "CrosslinedPowerCord_top_menu.svg");
		}
		public void UnregisterDriverMenuItem(IOzModbusConnection driver) {
			string name = GetCUrl(driver as OzC);
			UnregisterMenuItem(_modbusConnectionsMenu, name);
			// The counter is decremented even when no matching menu item exists, so it can drop
			// below zero or drift from the real menu size.
			_driversCountInMenu--;
			RefreshMenu();
		}
		public void UnregisterUserMenuItem(IOzSMSApplication user) {
			string name = GetCUrl(user as OzC);
			UnregisterMenuItem(_usersAndApplicationsMenu, name);
			_usersCountInMenu--;
			RefreshMenu();
		}
		/// <summary>
		/// Returns the existing child with the same name instead of adding a duplicate, which makes
		/// repeated registration of the same path harmless; returns null when the parent menu is
		/// null.
		/// </summary>
		OzGSN RegisterMenuItem(OzGSN gsn, string name, string url, string icon) {
			if(gsn == null) return null;
			var g = gsn.FindChild(name);
			if(g != null) return g;
			return gsn.AddLink(name, url, icon, OzTargetPage._self);
		}
		void UnregisterMenuItem(OzGSN gsn, string childName) {
			if(gsn == null) return;
			gsn.RemoveChild(childName);
		}
		/// <summary>
		/// This string is both the visible label and the lookup key for FindChild and RemoveChild,
		/// so two connections with the same type and name share one menu entry.
		/// </summary>
		string GetCUrl(OzC driver) {
			return "<b>" + driver.EntityDescription.NiceTypeNameShort + "</b> (" + driver.Name + ")";
		}
		string GetCIcon(OzC driver) {
			var z = OzReflection.GetCustomAttribute<OzA_Icon>(driver.GetType());
			// Uses the 16x16 icon if set, otherwise the icon name, and falls back to the power
			// cord icon when both are empty.
			string s = !string.IsNullOrEmpty(z.Mini16x16) ? z.Mini16x16 : z.Name;
			if(string.IsNullOrEmpty(s)) {
				s = "PowerCord_top_menu.svg";
			}
			return s;
		}
		void RefreshMenu() {
			var m = AppSitemap.GetMenu();
			// Only an OzGPC_AppMenu can be regenerated; for any other menu type, or none, the call
			// does nothing.
			if(m == null || !(m is OzGPC_AppMenu)) return;
			((OzGPC_AppMenu) m).RegenerateMenu(null);
			m.Refresh();
		}

		void regMenuItems(OzC c) {
			var smsUser = c as IOzSMSApplication;
			if(smsUser != null) {
				RegisterUserMenuitem(smsUser);
				return;
			}
			var driver = c as IOzModbusConnection;
			if(driver != null) {
				RegisterDriverMenuitem(driver);
			}
		}
		void unRegMenuItems(OzC c) {
			var smsUser = c as IOzSMSApplication;
			if(smsUser != null) {
				UnregisterUserMenuItem(smsUser);
				return;
			}
			var driver = c as IOzModbusConnection;
			if(driver != null) {
				UnregisterDriverMenuItem(driver);
			}
		}
		
		//------------------------------------

		public override void CreatePages() {
			PageName_Gateway_NavPanelInboundRouting = "Routing&ViewRoutes=Inbound";
			PageName_Gateway_NavPanelOutboundRouting = "Routing&ViewRoutes=Outbound";
			createRootNode();
#if URL_REWRITER
			OzHttpRequestFilterURLRewriter.Instance.AddRewriter(urlRewriter);
#endif

			AppSitemap.AddChildType(PageName_GatewayHome, typeof(Page_Home4Panel), OzVisibility.Hidden);
			AppSitemap.AddChildType(PageName_Gateway_Routing, typeof(Page_NG_RoutingAll), OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			
			AppSitemap.AddChildType(PageName_GatewaySettings, typeof(Page_SystemSettings), OzVisibility.Hidden);
			AppSitemap.AddChildType(PageName_GatewaySend, typeof(Page_Composer), OzVisibility.Hidden);
			AppSitemap.AddChildTypeWithInitParam(PageName_GatewayAbout, typeof(Page_About), new object[] { FenreRaLabeling_ModbusGw.Instance }, OzVisibility.LoginRequired, "Info.svg");
			AppSitemap.AddChildType(PageName_Gateway_UserInstall, typeof(Page_Install_Applications), OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			AppSitemap.AddChildType(PageName_Gateway_DriverInstall, typeof(Page_Install_Connections), OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			
			AppSitemap.AddChildTypeWithInitParam("Connections", typeof(Page_Manager<OzC>), new object[] { OzConnectionManager.Instance }, OzVisibility.Hidden);
			AppSitemap.AddChildType(PageName_InstallSoloApplication, typeof(Page_Install_Solo_Application), OzVisibility.Hidden);
			AppSitemap.AddChildType(PageName_InstallSoloConnection, typeof(Page_Install_Solo_Connection), OzVisibility.Hidden);
			AppSitemap.AddChildType(PageName_ConnectionList, typeof(Page_NG_Connections), OzVisibility.Hidden);
			AppSitemap.AddChildType(PageName_Services, typeof(Page_NG_Advanced), OzVisibility.Hidden);
#if PRODUCT_ACTIVATION
			AppSitemap.AddChildType(PageName_Gateway_Activation, typeof(Page_ProductActivation), OzVisibility.Hidden);
#endif
			AppSitemap.AddChildType(PageName_ModbusGateway_ServerEvents, typeof(Page_SystemEvents), OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);

			createDetailsPages();
		}
		void createDetailsPages() {
			AppSitemap.AddDetailsPage<OzSrv>(typeof(Page_SrvDetails), true);
			AppSitemap.AddDetailsPage<OzC>(typeof(Page_ConnectionDetails), true);
		}
		void createRootNode() {
			AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Hidden, "");
			AppSitemap.Prefix = AppName;
			AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			AppSitemap.SetTitle(new OzGPC_SessionContainer<OzGPC_TitleBarWithX> { InitParam = new object[] { this } });
			AppSitemap.SetMenu(new OzGPC_AppMenuNG(CreateMenu()));
			AppSitemap.SetToolbar(new OzGPC_ToolbarForSMSGw(this, new OzGPC_NGTabControl()));
		}

		//------------------------------------

#if URL_REWRITER
		string urlRewriter(IOzHttpListenerContext context) {
			string inputURL = context.Request.RawUrl;
			string redirectURL;

			// The queue-view and routing checks run on the raw URL before a bare "/default" is
			// rebuilt from the posted parameters.
			if(redirectToQueueView(context, inputURL, out redirectURL)) return redirectURL;
			if(redirectToRouting(context, inputURL, out redirectURL)) return redirectURL;
			
			// A bare "/default" may carry its layout in the POST body, so an equivalent query
			// string is rebuilt here so the prefix matches below can work.
			if(inputURL == "/default") {
				inputURL = createInputURLFromPostParams(context);
			}
			
			// Matching is by prefix and the first hit wins, so a more specific pattern has to come
			// before any shorter pattern that it starts with.
			if(redirectTo(inputURL, "/" + NameEncoded + "/reporting.csv", PageName_Gateway_Reporting, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/driverprops", PageName_Gateway_DriverProps, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/ozmsgexport", PageName_Gateway_UserPropsExport, out redirectURL)) return redirectURL;

			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=DRIVERMENU&MAIN=DRIVERMAIN", PageName_Gateway_DriverProps, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=DRIVERS&MAIN=DRIVERINSTALL", PageName_Gateway_DriverInstall, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=DRIVERS&MAIN=DRIVERMAIN", PageName_Gateway_DriverUninstall, out redirectURL)) return redirectURL;

			if(redirectTo(inputURL, "/userprops", PageName_Gateway_UserProps, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU", PageName_Gateway_UserProps, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=USERS&MAIN=USERMAIN", PageName_Gateway_UserInstallName, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=USERS&MAIN=USERINSTALL", PageName_Gateway_UserInstall, out redirectURL)) return redirectURL;

			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=ROUTINGMENU&MAIN=ROUTINGINBOUND", PageName_Gateway_InboundRouting, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=ROUTINGMENU&MAIN=ROUTINGOUTBOUND", PageName_Gateway_OutboundRouting, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=ROUTINGMENU&MAIN=LISTMANAGEMENT", PageName_Gateway_ListManagement, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=EMPTY&MENU=ROUTINGMENU&MAIN=LISTMANAGEMENT", PageName_Gateway_ListManagement, out redirectURL)) return redirectURL;

			if(redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=SERVERPREFERENCES", PageName_Gateway_ServerPreferences, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=USERQUEUE", PageName_ModbusGateway_UserQueueList, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=DELIVERYREFERENCES", PageName_ModbusGateway_DeliveryReferences, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=MESSAGELIMITATION", PageName_Gateway_MessageLimitation, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=SERVEREVENTS", PageName_ModbusGateway_ServerEvents, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=HEALTH", PageName_ModbusGateway_ServerLoad, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=SINGLEWINDOW&CONTENT=ERRORCODES", PageName_Gateway_ErrorCodes, out redirectURL)) return redirectURL;

			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=COMPOSEMENU&MAIN=COMPOSE", PageName_Gateway_Compose, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=COMPOSEMENU2&MAIN=COMPOSE", PageName_Gateway_Compose, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/compose", PageName_Gateway_Compose, out redirectURL)) return redirectURL;

			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=COMPOSEMENU2&MAIN=ADDRESSBOOK", PageName_Gateway_Addressbook, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=MENUVIEW&MENU=COMPOSEMENU&MAIN=ADDRESSBOOK", PageName_Gateway_Addressbook, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?layout=EMPTY&MAIN=COMPOSEMENU2&groupmode=delitems", PageName_Gateway_Addressbook, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/desktop?layout=MENUVIEW&MENU=COMPOSEMENU2&MAIN=ADDRESSBOOKIMPORT", PageName_Gateway_AddressbookImport, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/default?user=", PageName_Gateway_AddressbookConfig, out redirectURL)) return redirectURL;
			if(redirectTo(inputURL, "/admin_addressbook_all_contacts", PageName_Gateway_Compose, out redirectURL)) return redirectURL;

			if(redirectTo(inputURL, "/ajax/ajax", PageName_GatewayAjaxNG, out redirectURL)) return redirectURL;
			
			// Returning null means this rewriter leaves the URL unchanged.
			return null;
		}
		bool redirectToRouting(IOzHttpListenerContext context, string inputURL, out string redirectURL) {
			string pattern = "/" + NameEncoded + "/?a=Home&Settings_NavigationPanel_SelectedPanel=Routes&name=";
			// This method always returns false; when a rule matches, it sends the redirect itself
			// through context.Response instead of returning a URL.
			if(inputURL.StartsWith(pattern)) {
				var name = OzHttpUtility.UrlDecode(inputURL.Substring(pattern.Length));
				// First gives null when no rule has this name; the URL is then left as it is.
				OzRoutingRule rule = OzRoutingRuleManager.Instance.Select().Where(x => x.Name == name).First();
				if(rule != null) {
					string redirect = "/" + OzHttpUtility.UrlEncode(AppName) + "/?a=";
					// Rules whose source is an application are shown as outbound and all others as
					// inbound.
					if(rule.Source is IOzSMSApplication) {
						redirect += PageName_Gateway_NavPanelOutboundRouting + "&name=" + OzHttpUtility.UrlEncode(name);
					} else {
						redirect += PageName_Gateway_NavPanelInboundRouting + "&name=" + OzHttpUtility.UrlEncode(name);
					}
					OzLogger.Log(OzFeatureWebserver.LogSourceGpc, LogLevel.Trace, "Modbus gateway is redirecting browser to routing page.");
					context.Response.Redirect(redirect);
				}
			}
			redirectURL = "";
			return false;
		}
		bool redirectToQueueView(IOzHttpListenerContext context, string inputURL, out string redirectURL) {
			if(inputURL.StartsWith("/default?layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU") && inputURL.Contains("folder")) {
				// The old path and query are turned into a single value: the first "?" becomes "&"
				// and the leading "/" is dropped, for example "/default?layout=X" becomes
				// "default&layout=X". An "&a=" is renamed "&ang=" so it does not clash with the
				// new page's own "a" parameter.
				var ngPage = CyneTraStrings.ReplaceFirst(inputURL, "?", "&").Substring(1);
				ngPage = CyneTraStrings.ReplaceFirst(ngPage, "&a=", "&ang=");
				redirectURL = "/" + NameEncoded + "/?a=" + CyneTraStrings.UrlEncode(PageName_Gateway_UserQueueView) + "&ngp=" + ngPage;
				return true;
			}
			redirectURL = "";
			return false;
		}
		string createInputURLFromPostParams(IOzHttpListenerContext context) {
			Dictionary<string, string> urlParams = OzHttpRequestQueue.ProcessRequestParams(context);

			// Any missing or unknown layout falls back to a bare "/default", which none of the
			// following matches pick up.
			if(!urlParams.ContainsKey("layout")) {
				return "/default";
			}
			if(urlParams["layout"] == "SINGLEWINDOW") {
				if(!urlParams.ContainsKey("CONTENT")) {
					return "/default";
				}
				return "/default?layout=SINGLEWINDOW&CONTENT=" + urlParams["CONTENT"];
			} else if(urlParams["layout"] == "MENUVIEW") {
				if(!urlParams.ContainsKey("MENU")) {
					return "/default";
				}
				if(!urlParams.ContainsKey("MAIN")) {
					return "/default";
				}
				return "/default?layout=MENUVIEW&MENU=" + urlParams["MENU"] + "&MAIN=" + urlParams["MAIN"];
			} else {
				return "/default";
			}
		}
		/// <summary>
		/// Same change as the queue-view redirect; the old URL is passed to the new page in the
		/// "ngp" parameter, which stays last in the new URL.
		/// </summary>
		bool redirectTo(string inputURL, string match, string toPage, out string redirectUrl) {
			if(inputURL.StartsWith(match)) {
				var inputURL2 = CyneTraStrings.ReplaceFirst(inputURL, "?", "&").Substring(1);
				inputURL2 = CyneTraStrings.ReplaceFirst(inputURL2, "&a=", "&ang=");
				redirectUrl = "/" + NameEncoded + "/?a=" + CyneTraStrings.UrlEncode(toPage) + "&ngp=" + inputURL2;
				return true;
			}
			redirectUrl = "";
			return false;
		}
#endif
		
		//------

		/// <summary>The only instance of the application.</summary>
		public static OzAppModbusGw Instance { get {
			// Double-checked creation on the shared sync lock; PerformInitLoadedOrCreated2 can
			// later replace the instance with one built by the framework.
			if(_instance == null) {
				lock(sync) {
					if(_instance == null) {
						_instance = new OzAppModbusGw();
					}
				}
			}
			return _instance;
		} }

		OzAppModbusGw() {
		}

		protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction) {
			_instance = this;
		}

		protected override void StartApp() {
			// The queue lists are created here rather than at field declaration, so registration
			// calls that come before StartApp would hit a null list.
			_userPages = new List<IOzSMSApplication>();
			_driverPages = new List<IOzModbusConnection>();
			setupAdminPowers();
			subscribeConnectionManagerEvents();
			createAnySMSConnections();
			createDefaultRouteForAdmin();
			// Must run after subscribeConnectionManagerEvents and after the queue lists are
			// created, because that step is what fills the queues when the menu is not built yet.
			createDriverAndUserMenu();
		}
		protected override void StopApp() {
			unSubscribeConnectionManagerEvents();
		}

		void setupAdminPowers() {
			OzUserAdmin.Instance.CreatePower(typeof(OzPowerMessaging_Compose));
			OzUserAdmin.Instance.CreatePower(typeof(OzPowerFolderListNice));
		}
		void createAnySMSConnections() {
			C_AnyModbusConnection = OzC_AnyModbusConnection.CreateAnyModbusConnection();
			createAnyModbusUser();
		}
		void createAnyModbusUser() {
			// An existing Any Modbus user is reused; a new one is added only when its ID is not
			// already registered.
			if(OzConnectionManager.Instance.ContainsKey("Any_Modbus_User@localhost")) {
				C_AnyModbusUser = OzConnectionManager.Instance["Any_Modbus_User@localhost"] as OzC_AnyModbusUser;
				return;
			}
			C_AnyModbusUser = new OzC_AnyModbusUser();
			if(!OzConnectionManager.Instance.ContainsKey(C_AnyModbusUser.ID)) {
				OzConnectionManager.Instance.AddProtectedItem(C_AnyModbusUser);
			}
		}
		void createDefaultRouteForAdmin() {
			var conf = OzModbusGwConfigManager.Instance.SelectByType<OzConf_SMSGwSettings>();
			// FirstLaunch is cleared and saved before the routes are created, so a failure during
			// route creation does not cause it to be retried on the next start.
			if(!conf.FirstLaunch) {
				return;
			}
			conf.FirstLaunch = false;
			OzModbusGwConfigManager.Instance.UpdateItem(conf);
			// First throws if there is no admin@localhost connection.
			OzC uadmin = OzConnectionManager.Instance.Select().Where(x => x.ID == "admin@localhost").First();
			AddDefaultRoute(uadmin);
		}
		public void AddDefaultRoute(OzC c) {
			createDefaultInboundRoute(c);
			if(c.ID == "admin@localhost") {
				createDefaultOutboundRoute();
			}
		}
		void addConditionToRoutingRule(OzRoutingRule rule, OzRoutingCondition_ContainsTag cond) {
			if(rule.ConditionManager == null) return;
			// Any existing ContainsTag condition is replaced, and the new one is placed first.
			rule.ConditionManager.Remove(x => x.GetType() == typeof(OzRoutingCondition_ContainsTag));
			rule.ConditionManager.Insert(0, cond);
		}
		void createDefaultInboundRoute(OzC c) {
			if(c.GetVisiblity() == OzVisibility.Hidden) {
				return;
			}
			if(c.GetDefaultRouteOption() == OzDefaultRouteOption.Disabled) {
				return;
			}
			// No rule is created for either the No or the AllowAll default-route option.
			if(c.GetDefaultRouteOption() == OzDefaultRouteOption.AllowAll) {
				return;
			}
			// The rule name is based on the connection name and the rule is skipped if one already
			// exists, so creating it again is harmless. It is inserted at index 0 so it takes
			// priority over existing rules.
			string name = "defin_mod_" + c.Name;
			if(OzRoutingRuleManager.Instance.ContainsKey(name)) {
				return;
			}
			var r = new OzRoutingRule(name, C_AnyModbusConnection, c, OzRoutingAction.Copy, false, false);
			OzRoutingRuleManager.Instance.Insert(0, r);
		}
		void createDefaultOutboundRoute() {
			// The fixed name ensures there is at most one default outbound rule.
			if(OzRoutingRuleManager.Instance.ContainsKey("defout_mod")) {
				return;
			}
			var r = new OzRoutingRule("defout_mod", C_AnyModbusUser, C_AnyModbusConnection, OzRoutingAction.Move, false, false);
			OzRoutingRuleManager.Instance.Add(r);
		}
		
		//---

		void subscribeConnectionManagerEvents() {
			// Existing connections are registered before subscribing to events, ordered by type
			// name and then by name, so the menu lists them in that order up to the limit.
			registerMenuItemsOfExistingConnections();
			OzConnectionManager.Instance.OnItemAdded += connMan_OnItemAdded;
			OzConnectionManager.Instance.OnItemDeleted += connMan_OnItemDeleted;
			OzConnectionManager.Instance.OnItemsLoaded += connMan_OnItemLoaded;
			OzConnectionManager.Instance.OnItemUpdated += connMan_OnItemUpdated;
		}
		void registerMenuItemsOfExistingConnections() {
			var all = OzConnectionManager.Instance.Select();
			// The catch-all Any connection and Any user are excluded, so they never get menu
			// entries.
			var smsdrivers = all.Where(c => (c is IOzModbusConnection || c is IOzSMSApplication) && !(c is OzC_AnyModbusConnection || c is OzC_AnyModbusUser)).Query().OrderBy(c=> c.EntityDescription.NiceTypeName).ThenBy(c=> c.Name);
			foreach(var com in smsdrivers) {
				regMenuItems(com);
			}
		}
		void unSubscribeConnectionManagerEvents() {
			OzConnectionManager.Instance.OnItemAdded -= connMan_OnItemAdded;
			OzConnectionManager.Instance.OnItemDeleted -= connMan_OnItemDeleted;
			OzConnectionManager.Instance.OnItemsLoaded -= connMan_OnItemLoaded;
			OzConnectionManager.Instance.OnItemUpdated -= connMan_OnItemUpdated;
		}
		/// <summary>
		/// An update is handled as remove then add, so a renamed connection loses its old menu
		/// entry, which is keyed by the display name built in GetCUrl.
		/// </summary>
		void connMan_OnItemUpdated(object sender, OzEventArgs<OzC> e) {
			unRegMenuItems(e.Item);
			regMenuItems(e.Item);
		}
		void connMan_OnItemLoaded(object sender, OzEventArgs<IEnumerable<OzC>> e) {
			foreach(OzC c in e.Item) {
				regMenuItems(c);
			}
		}
		void connMan_OnItemDeleted(object sender, OzEventArgs<OzC> e) {
			unRegMenuItems(e.Item);
		}
		void connMan_OnItemAdded(object sender, OzEventArgs<OzC> e) {
			OzC c = e.Item;
			regMenuItems(c);
			// Only applications other than the Any user get a default inbound route when they are
			// added.
			if(c is IOzSMSApplication && !(c is OzC_AnyModbusUser)) {
				createDefaultInboundRoute(c);
			}
		}
	}
}
