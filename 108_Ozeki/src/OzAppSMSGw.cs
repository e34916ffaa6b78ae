using Ozeki.Ext.Alarm;
using Ozeki.Ext.HLR;
using Ozeki.Ext.Admin;
using Ozeki.Ext.Trayicon;
using Ozeki.GPC;
using Ozeki.Gui;
using Ozeki.SMS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    [DataContract(Name = "OzAppSMSGw", Namespace = "Ozeki")]
    public partial class OzAppSMSGw : OzApp
    {
        public const string Desktop_icon = "OzAppSMSGw_desktop.svg";

        #region private variables

        private static OzAppSMSGw _instance;

        private static readonly object sync = new object();

        private const string SQLLoggerMenu = "SQL logger events";

        private const string SystemDBMenu = "System DB events";
        
       
        // These containers are used when the manager is created but
        // the menu is not created yet. Driver and user pages created
        // before the menu exists are stored in these lists.
        private List<IOzSMSApplication> _userPages;
        private List<IOzSMSNetConnection> _driverPages;
        private int  _driversCountInMenu;
        private int  _usersCountInMenu;
        private const int MaxCount = 15;
        private const string detailsPagePrefix = "?a=connection_details&ConnectionID=";
        #endregion

        public static OzC_AnySMSServiceProvider C_AnySMSServiceProvider;
        public static OzC_AnySMSUser C_AnySMSUser;
        private string _nameEncoded;

        private OzGSN _serviceProvidersMenu;
        private OzGSN _usersAndApplicationsMenu;
        private OzGSN _viewMenu;


        #region Product code
        //
        // Product code
        //
        public override string ProductCode
        {
            get { return "OZ2OZK"; }
        }
        #endregion


        #region subscribeForLicenseNotifications
        //============================================================
        private void subscribeForLicenseNotifications()
        {
            OzFeatureLicensing.Instance.OnLicenseMessageNotification += new EventHandler<OzEventArgs<string>>(Instance_OnLicenseMessageNotification);
        }

        //============================================================
        private void Instance_OnLicenseMessageNotification(object sender, OzEventArgs<string> e)
        {
            OzTrayStatusHint hint = new OzTrayStatusHint("OzAppLicense_desktop.svg", "License", e.Item);
            OzFeatureTrayIcon.Instance.ShowBalloonHint(hint);
        }

        #endregion

        #region GetConfigManager
        /*===========================================================
         * This is the configuration manager of the application.
         *=========================================================*/
        public override OzItemManager<OzConf> GetConfigManager()
        {
            return OzSMSGwConfigManager.Instance;
        }

        #endregion

        #region MessagingMode
        public override OzMessagingModeType MessagingMode
        {
            get
            {
                return OzMessagingModeType.Mod_Execute_Normal;
            }
        }
        #endregion


        #region createDefaultRouteForAdmin
        //========================================================
        // Creates default route for admin if this is the first
        // run of this application.
        //========================================================
        void createDefaultRouteForAdmin()
        {
            OzConf_SMSGwSettings c = OzSMSGwConfigManager.Instance.SelectByType<OzConf_SMSGwSettings>();
            // The flag is cleared and stored before the route is created, so the default admin
            // route is attempted only on the first launch even if a later step fails.
            if (c.FirstLaunch == false)
            {
                return;
            }
            c.FirstLaunch = false;
            OzSMSGwConfigManager.Instance.UpdateItem(c);

            // First throws if no connection with ID "admin@localhost" exists.
            OzC admin = OzConnectionManager.Instance.Select().Where(x => x.ID == "admin@localhost").First();
            AddDefaultRoute(admin);
        }
        #endregion

        #region startAlarmEvents
        //========================================================
        // Starts alarm events.
        //========================================================
        private void startAlarmEvents()
        {
            //==========================================
            // Register alarm class into the selector
            //==========================================
#if ALARMS
            OzTypeSelector_Reg<OzAlarm>.RegisterType(typeof(OzAlarm_SMSConnectionDown));
            OzTypeSelector_Reg<OzAlarm>.RegisterType(typeof(OzAlaram_SelectedConnectionDown));
            OzTypeSelector_Reg<OzAlarm>.RegisterType(typeof(OzAlaram_MessageNotSent));
#endif
        }
        #endregion

        #region registerMessageQueueExportGPC
        private void registerMessageQueueExportGPC()
        {
#if MESSAGE_QUEUE_EXPORT
            OzGPC_MessageQueue.GridCreator = createMessageQueueGrid;
#endif
        }
        #endregion

        #region Instance
        public static OzAppSMSGw Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids the lock once the instance exists,
                // the inner test prevents two threads from both creating it.
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppSMSGw();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzAppSMSGw()
        { }
        #endregion

        //==================================
        protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // The loaded or created object replaces the singleton, so Instance returns the
            // deserialized object rather than the one built by the private constructor.
            _instance = this;
        }

        #region SQLLoggerEventsMenu
        public void RegisterSQLLoggerEventsMenu()
        {
            // Before the menu exists these calls do nothing, and nothing records that the item
            // should be added later.
            if (this._viewMenu == null)
            {
                return;
            }

            RegisterMenuItem(_viewMenu, SQLLoggerMenu, "/default?layout=SINGLEWINDOW&CONTENT=SERVEREVENTS&logsource=Reporting", "databases_top_menu.svg");
            RefreshMenu();
        }

        public void UnregisterSQLLoggerEventsMenu()
        {
            if (this._viewMenu == null)
            {
                return;
            }

            UnregisterMenuItem(_viewMenu, SQLLoggerMenu);
            RefreshMenu();
        }
        #endregion

        #region SystemDBMenu
        public void RegisterSystemDBMenu()
        {
            if (this._viewMenu == null)
            {
                return;
            }

            RegisterMenuItem(_viewMenu, SystemDBMenu, "/default?layout=SINGLEWINDOW&CONTENT=SERVEREVENTS&logsource=SystemDB", "databases_top_menu.svg");
            RefreshMenu();
        }

        public void UnregisterSystemDBMenu()
        {
            if (this._viewMenu == null)
            {
                return;
            }

            UnregisterMenuItem(_viewMenu, SystemDBMenu);
            RefreshMenu();
        }
        #endregion

        #region driverAndUserMenu
        //==================================================
        // Called after starting the app.
        // Creates driver and user menu.
        //==================================================
        private void createDriverAndUserMenu()
        {
            lock (sync)
            {
                // Queued connections are sorted by ID so the menu order does not depend on the
                // order in which connections were loaded. The double cast goes through object
                // because the interface is not statically known to convert to OzC.
                _driverPages.Sort((IOzSMSNetConnection x, IOzSMSNetConnection y) => { return ((OzC)(object)x).ID.CompareTo(((OzC)(object)y).ID); });
                foreach (IOzSMSNetConnection d in _driverPages)
                {
                    RegisterDriverMenuitem(d);
                }
                // The lists are cleared under the same lock used when adding to them, so an item
                // queued during replay is not lost between the loop and the clear.
                _driverPages.Clear();

                _userPages.Sort((IOzSMSApplication x, IOzSMSApplication y) => { return ((OzC)(object)x).ID.CompareTo(((OzC)(object)y).ID); });    
                foreach (IOzSMSApplication user in _userPages)
                {
                    RegisterUserMenuitem(user);
                }
                _userPages.Clear();
            }
        }

        //========================================================
        public void RegisterDriverMenuitem(IOzSMSNetConnection c)
        {
            // The check is "greater than", so the counter can reach MaxCount + 1: with MaxCount
            // 15, sixteen connections are listed before further ones are skipped.
            if (_driversCountInMenu > MaxCount)
            {
                return;
            }
            
            // While the menu does not exist, the connection is only queued and the counter is left
            // alone; createDriverAndUserMenu replays the queue through this method once the menu
            // is built.
            if (_serviceProvidersMenu == null)
            {
                /*===============================================
                 * Container used when driver page created due to 
                 * object manager instantiation but the menu 
                 * not created yet.
                 *==============================================*/
                lock (sync)
                {
                    // Contains prevents the same connection from being queued twice when several
                    // events report it before the menu exists.
                    if (!_driverPages.Contains(c))
                    {
                        _driverPages.Add(c);
                    }
                }
                return;
            }

            OzC connection = c as OzC;
            string cUrl = GetCUrl(connection);
            string iconString = GetCIcon(connection); 

            // Register all folders

            RegisterMenuItem(_serviceProvidersMenu, cUrl, string.Empty, iconString);
            RegisterFolders(connection, _serviceProvidersMenu, cUrl + "/View messages");
            RegisterMenuItemTabLabel(connection.ID, "Configure", _serviceProvidersMenu, cUrl + "/Configure", "OzGPC_SmartWelcome_Cog.svg");
            RegisterMenuItemTabLabel(connection.ID, "Events", _serviceProvidersMenu, cUrl + "/View events", "sysevents_top_menu.svg");
            RegisterConnectDisconnect(connection, _serviceProvidersMenu, cUrl);
            OzGSN uninstall = RegisterMenuItem(
                _serviceProvidersMenu, 
                cUrl + "/Uninstall",
                "/SMS+Gateway/?a=Home&Uninstall=" + CyneTraStrings.UrlEncode(connection.ID),
                "RecycleBin_top_menu.svg");
            uninstall.OnClickJS = "onclick=\"return confirm('Are you sure you wish to uninstall " + jsStringForAttribute(connection.Name) + "?')\"";
            _driversCountInMenu ++;
            RefreshMenu();
        }

        //========================================================
        public void RegisterUserMenuitem(IOzSMSApplication user)
        {
            OzC connection = (OzC)(object)user;
            if(connection.GetVisiblity() == OzVisibility.Hidden)
            {
                // No needs to register
                return;
            }

            // As with drivers, up to MaxCount + 1 users are listed; hidden connections are
            // rejected before this check and never raise the count.
            if ( _usersCountInMenu > MaxCount)
            {
                return;
            }
            
            if (_usersAndApplicationsMenu == null  )
            {
                /*===============================================
                 * Container used when user page created due to 
                 * object manager instantiation but the menu 
                 * not created yet.
                 *==============================================*/
                lock (sync)
                {
                    if (!_userPages.Contains(user))
                    {
                        _userPages.Add(user);     
                    }
                }
                return;
            }
         
            string cUrl    = GetCUrl(connection); 
            string cIcon   = GetCIcon(connection);
            string caption = connection.Name;
            
            // Register all folders
            RegisterMenuItem(_usersAndApplicationsMenu, cUrl, string.Empty, cIcon);
            RegisterFolders(connection, _usersAndApplicationsMenu, cUrl + "/View messages");
            if (connection.ID == "admin@localhost")
            {
                RegisterMenuItemTabLabel(connection.ID, "New", _usersAndApplicationsMenu, cUrl + "/New message", "MessageBubble_top_menu.svg");
            }
            RegisterMenuItemTabLabel(connection.ID, "Configure", _usersAndApplicationsMenu, cUrl + "/Configure", "OzGPC_SmartWelcome_Cog.svg");
            RegisterMenuItemTabLabel(connection.ID, "Events", _usersAndApplicationsMenu, cUrl + "/View events", "sysevents_top_menu.svg");
            RegisterConnectDisconnect(connection, _usersAndApplicationsMenu, cUrl);
            
            if (connection.ID != "admin@localhost")
            {
                 OzGSN uninstall = RegisterMenuItem(
                     _usersAndApplicationsMenu,
                     cUrl + "/Uninstall",
                     "/SMS+Gateway/?a=Home&Uninstall=" + CyneTraStrings.UrlEncode(connection.ID),
                     "RecycleBin_top_menu.svg");
                 // The caption is escaped for the same reason as the driver uninstall prompt: it
                 // sits in a single-quoted JavaScript literal inside a double-quoted HTML
                 // attribute.
                 uninstall.OnClickJS = "onclick=\"return confirm('Are you sure you wish to uninstall " + jsStringForAttribute(caption) + "?')\"";
            }
            _usersCountInMenu ++;
            RefreshMenu();
        }

        //======================================================================
        private void RegisterFolders(OzC c, OzGSN gsn, string menuName)
        {
            if (c == null)
            {
                return;
            }

            OzPower power = null;
            // The three folder-list powers are checked in order and the last one present wins, so
            // OzPowerFolderListSMS takes precedence over the Nice variant, which takes precedence
            // over the plain list.
            if (c.PowerHost.HasPower<OzPowerFolderList>())
            {
                power = c.PowerHost.GetPower<OzPowerFolderList>();
            }
            if (c.PowerHost.HasPower<OzPowerFolderListNice>())
            {
                power = c.PowerHost.GetPower<OzPowerFolderListNice>();
            }
            if (c.PowerHost.HasPower<OzPowerFolderListSMS>())
            {
                power = c.PowerHost.GetPower<OzPowerFolderListSMS>();
            }
            if (power == null)
            {
                return;
            }

            // Only C-type rows in the "Folders" section become menu items; other rows of the
            // control table are ignored.
            var folders = power.GetControlTableItems(new OzHttpRequestParams()).
                Where(x => x is OzControlTableItem_C && x.Section == "Folders").
                ToList();

            // don't register folders section if we can't find any
            if (folders.Count > 0)
            {
                RegisterMenuItem(gsn, menuName, string.Empty, "Envelope_top_menu.svg");
            }

            foreach (OzControlTableItem folder in folders)
            {
                RegisterFolder(c, gsn, menuName, folder as OzControlTableItem_C);
            }
        }

        private void RegisterFolder(OzC c, OzGSN gsn, string menuName, OzControlTableItem_C tableItem)
        {
            if (tableItem == null || string.IsNullOrEmpty(tableItem.Name))
            {
                return;
            }

            // Prepare necessary strings
            string counterNodeName = tableItem.Name;
            string connectionIDEncoded = CyneTraStrings.UrlEncode(c.ID);
            // Both the connection ID and the folder name are URL-encoded so names containing "&"
            // or "=" do not break the query string.
            string urlForFilterParams = detailsPagePrefix + connectionIDEncoded + "&TableItem=" + CyneTraStrings.UrlEncode(counterNodeName);

            // Next register this counter nodes' menu item to the desired context.
            RegisterMenuItem(gsn, menuName + "/" + counterNodeName, urlForFilterParams, tableItem.Icon);
        }

        //======================================================================
        private void RegisterMenuItemTabLabel(string id, string tabName, OzGSN gsn, string name, string icon)
        {
            string connectionIDEncoded = CyneTraStrings.UrlEncode(id);
            // For ID "admin@localhost" and tab "Configure" the URL ends with
            // "ConnectionID=admin%40localhost&EntityDetails_TabControl_admin%40localhost_SelectedTab=Configure";
            // the encoded ID appears in both the parameter value and the tab-control parameter
            // name.
            string url = detailsPagePrefix + connectionIDEncoded + "&EntityDetails_TabControl_" + connectionIDEncoded + "_SelectedTab=" + tabName;

            // Register selected tab menu
            RegisterMenuItem(gsn, name, url, icon);
        }

        //======================================================================
        private void RegisterConnectDisconnect(OzC c, OzGSN gsn, string menuName)
        {
            // Connect and Disconnect entries are offered only for connections in manual connection
            // mode.
            if (c.ConnectionMode != OzConnectionMode.ManualOnly)
            {
                return;
            }

            // Here the connection ID is appended without URL encoding, unlike the other
            // detail-page links.
            string urlbase = detailsPagePrefix + c.ID + "&Action=";
            RegisterMenuItem(gsn, menuName + "/Connect", urlbase + "Connect", "PowerCord_top_menu.svg");
            RegisterMenuItem(gsn, menuName + "/Disconnect", urlbase + "Disconnect", "CrosslinedPowerCord_top_menu.svg");
        }

        //========================================================
        public void UnregisterDriverMenuItem(IOzSMSNetConnection driver)
        {
            string cUrl = GetCUrl(driver as OzC);

            UnregisterMenuItem(_serviceProvidersMenu, cUrl);
            // The counter is lowered even when the menu does not exist or the item was never
            // registered, so it can drift below the number of entries actually shown.
            _driversCountInMenu --;
            RefreshMenu();
        }

        //========================================================
        public void UnregisterUserMenuItem(IOzSMSApplication user)
        {
            string cUrl = GetCUrl(user as OzC);
            UnregisterMenuItem(_usersAndApplicationsMenu, cUrl);
            _usersCountInMenu--;
            RefreshMenu();
        }

        //========================================
        // Registeres the specific menu item.
        // It returns that menu item.
        //========================================
        private OzGSN RegisterMenuItem(OzGSN gsn, string name, string url, string icon)
        {
            if (gsn == null)
            {
                return null;
            }

            // Registering an existing name returns the existing node untouched, which makes
            // repeated registration idempotent; a changed URL or icon under the same name is not
            // applied.
            OzGSN menuItem = gsn.FindChild(name);
            if (menuItem != null)
            {
                return menuItem;
            }

            // Returns null when gsn is null, so callers that use the result, such as the uninstall
            // item, depend on the menu already existing.
            return gsn.AddLink(name, url, icon, OzTargetPage._self);
        }

        //========================================================
        private void UnregisterMenuItem(OzGSN gsn, string childName)
        {
            if (gsn == null)
            {
                return;
            }
            gsn.RemoveChild(childName);
        }

        //========================================================
        private string GetCUrl(OzC driver)
        {
            // The name is HTML-encoded before being wrapped in bold tags, so the menu label can
            // hold markup of its own without the connection name adding any. The same label string
            // is the menu child key, so GetCUrl must give the same result at register and at
            // unregister time.
            string cName = WebUtility.HtmlEncode(driver.Name);
            string cType = driver.EntityDescription.NiceTypeNameShort;
            // For a connection named "SMPP1" whose short type name is "SMPP", the label is
            // "<b>SMPP1</b> (SMPP)".
            return "<b>" + cName + "</b>" + " (" + cType + ")";
        }

        //========================================================
        // Escapes text for a single-quoted JavaScript string literal
        // placed inside a double-quoted HTML attribute.
        //========================================================
        private static string jsStringForAttribute(string text)
        {
            StringBuilder sb = new StringBuilder();
            // A null text produces an empty string instead of throwing.
            foreach (char ch in text ?? string.Empty)
            {
                if (char.IsLetterOrDigit(ch) || ch == ' ')
                {
                    sb.Append(ch);
                }
                else
                {
                    sb.Append("\\u").Append(((int)ch).ToString("x4"));
                }
            }
            return sb.ToString();
        }

        //========================================================
        private string GetCIcon(OzC driver)
        {
            OzA_Icon icon = OzReflection.GetCustomAttribute<OzA_Icon>(driver.GetType());
            // The 16x16 mini icon is preferred; the general icon name is used when it is empty,
            // and a power-cord icon when both are empty.
            string iconString = !string.IsNullOrEmpty(icon.Mini16x16) ? icon.Mini16x16 : icon.Name;
            if(string.IsNullOrEmpty(iconString))
            {
                iconString = "PowerCord_top_menu.svg";
            }
            return iconString;
        }

        //========================================================
        private void RefreshMenu()
        {
            OzGPC gpc = base.AppSitemap.GetMenu();
            // Only the application menu control can regenerate its items; any other or missing
            // menu control is skipped.
            if (gpc == null || !(gpc is OzGPC_AppMenu))
            {
                return;
            }
            ((OzGPC_AppMenu)gpc).RegenerateMenu(null);
            gpc.Refresh();
        }

        //================================================================
        private void regMenuItems(OzC c)
        {
            // A connection that is both an application and a network connection is treated only as
            // a user, because the user check comes first and returns.
            var user = c as IOzSMSApplication;
            if (user != null)
            {
                RegisterUserMenuitem(user);
                return;
            }
            var driver = c as IOzSMSNetConnection;
            if(driver != null)
            {
                RegisterDriverMenuitem(driver);
                return;
            }
        }

        //================================================================
        private void unRegMenuItems(OzC c)
        {
            var user = c as IOzSMSApplication;
            if (user != null)
            {
                UnregisterUserMenuItem(user);
                return;
            }
            var driver = c as IOzSMSNetConnection;
            if (driver != null)
            {
                UnregisterDriverMenuItem(driver);
                return;
            }
        }

        #endregion

        #region anyConnections
        //========================================================
        // Creates all Any_SMS_Connections.
        //========================================================
        private void createAnySMSConnections()
        {
            C_AnySMSServiceProvider = OzC_AnySMSServiceProvider.CreateAnySMSConnection();
            createAnySMSUser();
        }

        //===============================
        private void createAnySMSUser()
        {
            if (OzConnectionManager.Instance.ContainsKey("Any_SMS_User"))
            {
                C_AnySMSUser = OzConnectionManager.Instance["Any_SMS_User"] as OzC_AnySMSUser;
                return;
            }
         
            C_AnySMSUser = new OzC_AnySMSUser();
            // This check repeats the one above for the new object's own ID, which covers an ID
            // other than "Any_SMS_User".
            if (!OzConnectionManager.Instance.ContainsKey(C_AnySMSUser.ID))
            {
                OzConnectionManager.Instance.Add(C_AnySMSUser);
                OzConnectionManager.Instance.AddProtectedItem(C_AnySMSUser);    
            }
            
        }

        #endregion

        #region subscribeConnectionManagerEvents

        #region createDefaultRoutes

        //===================================================================
        // Creates two default routes.
        // This method calls separated createDefaultInboundRoute and
        // createDefaultOutboundRoute methods to create default routes.
        //===================================================================
        public void AddDefaultRoute(OzC c)
        {
            // Create inbound route
            createDefaultInboundRoute(c);

            // If it is admin then create outbound route too
            if (c.ID == "admin@localhost")
            {
                createDefaultOutboundRoute();
            }
        }

        private void addConditionToRoutingRule(OzRoutingRule rule, OzRoutingCondition_ContainsTag cond)
        {
            if (rule.ConditionManager == null)
            {
                return;
            }
            // Any existing contains-tag condition is removed first so the rule holds exactly one,
            // and the new one is inserted at position 0 to be evaluated first.
            rule.ConditionManager.Remove(x => x.GetType() == typeof(OzRoutingCondition_ContainsTag));
            rule.ConditionManager.Insert(0, cond);
        }

        //=================================================================
        private void createDefaultInboundRoute(OzC c)
        {
            if (c.GetVisiblity() == OzVisibility.Hidden)
            {
                return;
            }

            if (c.GetDefaultRouteOption() == OzDefaultRouteOption.Disabled)
            {
                return;
            }

            if (c.GetDefaultRouteOption() == OzDefaultRouteOption.Create_Destination_Only)
            {
                return;
            }

            // A route is not created when either the "defin_" or the "in_" named rule for this
            // connection already exists, so restarts and repeated adds do not duplicate it.
            if (OzRoutingRuleManager.Instance.ContainsKey("defin_" + c.Name) )
            {
                return;
            }

            if(OzRoutingRuleManager.Instance.ContainsKey("in_" + c.Name) )
            {
                return;
            }

            // The route sends from the any-provider connection to this connection;
            // C_AnySMSServiceProvider must already be set, which StartApp does before connections
            // are added at runtime.
            OzRoutingRule route = new OzRoutingRule(
                                "in_" + c.Name,
                                C_AnySMSServiceProvider,
                                c,
                                OzRoutingAction.Move,
                                false,
                                false);

            // Inserted at position 0 so the new inbound route precedes existing rules.
            OzRoutingRuleManager.Instance.Insert(0, route);
        }

        //====================================================
        private bool canCreateDefaultInboundRoute(OzC c)
        {
            if(!(c is IOzSMSApplication))
            {
                return false;
            }

            if(c is OzC_AnySMSUser)
            {
                return false;
            }

            // Local users get a default inbound route; users of other domains do not.
            if(c is OzUser && c.Domain != "localhost")
            {
                return false;
            }
            return true;
        }

        //========================================================
        // Creates route for outbound messages.
        //======================================================== 
        private void createDefaultOutboundRoute()
        {
            string name = "defout_sms";
            // As with inbound routes, either the "defout_" or the "out_" named rule blocks
            // creating another.
            if (OzRoutingRuleManager.Instance.ContainsKey(name) )
            {
                return;
            }

            if (OzRoutingRuleManager.Instance.ContainsKey("out_sms"))
            {
                return;
            }

            OzRoutingRule routeOut = new OzRoutingRule(
                                "out_sms",
                                C_AnySMSUser,
                                C_AnySMSServiceProvider,
                                OzRoutingAction.Move,
                                false,
                                false
                                );

            // Appended at the end, unlike inbound routes which go to the front, with Move so the
            // message leaves the any-user queue.
            OzRoutingRuleManager.Instance.Add(routeOut);
        }
        #endregion

        //============================================================
        // Subscribes connection manager events.
        //============================================================
        private void subscribeConnectionManagerEvents()
        {
            // Register Menuitems of Existing Connections
            registerMenuItemsOfExistingConnections();

            // Register Connection Manager events
            OzConnectionManager.Instance.OnItemAdded += connMan_OnItemAdded;
            OzConnectionManager.Instance.OnItemDeleted += connMan_OnItemDeleted;
            OzConnectionManager.Instance.OnItemsLoaded += connMan_OnItemLoaded;
            OzConnectionManager.Instance.OnItemUpdated += connMan_OnItemUpdated;
        }

        //=========================================
        private void registerMenuItemsOfExistingConnections()
        {
            OzQuery<OzC> q = OzConnectionManager.Instance.Select();
            foreach (OzC connection in q
                .Where(c => (c is IOzSMSNetConnection || c is IOzSMSApplication) && !(c is OzC_AnySMSServiceProvider || c is OzC_AnySMSUser))
                .Query()
                .OrderBy(c => c.EntityDescription.NiceTypeName)
                .ThenBy(c => c.Name))
            {
                regMenuItems(connection);
            }
        }

        //============================================================
        private void unSubscribeConnectionManagerEvents()
        {
            OzConnectionManager.Instance.OnItemAdded -= connMan_OnItemAdded;
            OzConnectionManager.Instance.OnItemDeleted -= connMan_OnItemDeleted;
            OzConnectionManager.Instance.OnItemsLoaded -= connMan_OnItemLoaded;
            OzConnectionManager.Instance.OnItemUpdated -= connMan_OnItemUpdated;
        }

        //===================================================
        private void connMan_OnItemUpdated(object sender, OzEventArgs<OzC> e)
        {
            // An update is handled as remove then add so the menu entry follows a changed name or
            // type, since the entry is keyed by the label built from both.
            unRegMenuItems(e.Item);
            regMenuItems(e.Item);
        }

        //===================================================
        private void connMan_OnItemLoaded(object sender, OzEventArgs<IEnumerable<OzC>> e)
        {
            foreach (OzC c in e.Item)
            {
                regMenuItems(c);
            }
        }

        //===================================================
        void connMan_OnItemDeleted(object sender, OzEventArgs<OzC> e)
        {
            unRegMenuItems(e.Item);
        }

        //========================================================
        void connMan_OnItemAdded(object sender, OzEventArgs<OzC> e)
        {
            var newItem = e.Item;
            // Update menu of application
            regMenuItems(newItem);

            // Create inbound routes for all user added.
            if(canCreateDefaultInboundRoute(newItem))
            {
                createDefaultInboundRoute(newItem);
            }
        }
        #endregion

        #region StartApp
        //==============
        protected override void StartApp()
        {
            // The pending lists must exist before connection events are subscribed, because menu
            // registration can queue into them.
            _userPages = new List<IOzSMSApplication>();
            _driverPages = new List<IOzSMSNetConnection>();

            registerMessageQueueExportGPC();
            setupAdminPowers();
            // Event subscription registers existing connections' menus first; the Any connections
            // are created next so routes created afterwards have valid endpoints.
            subscribeConnectionManagerEvents();
            createAnySMSConnections();
            createDefaultRouteForAdmin();
            // Replays connections queued while the menu was missing.
            createDriverAndUserMenu();
            startAlarmEvents();
            subscribeForLicenseNotifications();

            OzDeliverySuccessSystem.Instance.LogSource = M.LogSource;
            OzDeliverySuccessSystem.Instance.Start();

        }
        #endregion

        #region StopApp
        //=============
        protected override void StopApp()
        {
            OzDeliverySuccessSystem.Instance.Stop();
            // Stops the delivery system before unsubscribing, mirroring StartApp's order in
            // reverse.
            unSubscribeConnectionManagerEvents();
        }
        #endregion

        //================================================================
        private void setupAdminPowers()
        {
            OzUserAdmin.Instance.CreatePower(typeof(OzPowerMessaging_Compose));
            OzUserAdmin.Instance.CreatePower(typeof(OzPowerFolderListNice));
        }

#if URL_REWRITER
        //==============================================================
        // Page Url Rewriter.
        // This handles urls that should be redirected from the default 
        // page.
        //==============================================================
        private string urlRewriter(IOzHttpListenerContext context)
        {
            // Original URL
            string url        = context.Request.RawUrl;
            string redirectUrl = "";

            // The queue-view and routing checks run on the raw URL before "/default" is rebuilt
            // from POST parameters.
            if(redirectToQueueView(context, url, out redirectUrl))
            {
                return redirectUrl;
            }

            if(redirectToRouting(context, url, out redirectUrl))
            {
                return redirectUrl;
            }

            // When we get:
            // http://localhost:9509/default
            // The input url is put together from the post query params
            if (url == "/default")
            {
                // Create input url from Post parameters.
                url = createInputURLFromPostParams(context);
            }

            // Matching is by prefix and the first match wins, so a longer address must appear
            // before any shorter address that is its prefix.
            if (redirectTo(url, "/" + NameEncoded + "/reporting.csv", PageName_SMSGateway_Reporting, out redirectUrl))
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/driverprops", PageName_SMSGateway_DriverProps, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/ozmsgexport", PageName_SMSGateway_UserPropsExport, out redirectUrl))
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=DRIVERMENU&MAIN=DRIVERMAIN", PageName_SMSGateway_DriverProps, out redirectUrl) )
            {
                return redirectUrl;
            }
            
            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=DRIVERS&MAIN=DRIVERINSTALL", PageName_SMSGateway_DriverInstall, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=DRIVERS&MAIN=DRIVERMAIN", PageName_SMSGateway_DriverUninstall, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/userprops", PageName_SMSGateway_UserProps, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU", PageName_SMSGateway_UserProps, out redirectUrl) )
            {
                return redirectUrl;
            }

            if ( redirectTo(url, "/default?layout=MENUVIEW&MENU=USERS&MAIN=USERMAIN", PageName_SMSGateway_UserInstallName, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=USERS&MAIN=USERINSTALL", PageName_SMSGateway_UserInstall, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=ROUTINGMENU&MAIN=ROUTINGINBOUND", PageName_SMSGateway_InboundRouting, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=ROUTINGMENU&MAIN=ROUTINGOUTBOUND", PageName_SMSGateway_OutboundRouting, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=ROUTINGMENU&MAIN=LISTMANAGEMENT", PageName_SMSGateway_ListManagement, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=EMPTY&MENU=ROUTINGMENU&MAIN=LISTMANAGEMENT", PageName_SMSGateway_ListManagement, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=SINGLEWINDOW&CONTENT=SERVERPREFERENCES", PageName_SMSGateway_ServerPreferences, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=SINGLEWINDOW&CONTENT=USERQUEUE", PageName_SMSGateway_UserQueueList, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=SINGLEWINDOW&CONTENT=DELIVERYREFERENCES", PageName_SMSGateway_SubmitReferences, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=SINGLEWINDOW&CONTENT=MULTIPARTREGISTRY", PageName_SMSGateway_MultipartRegistry, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=SINGLEWINDOW&CONTENT=MESSAGELIMITATION", PageName_SMSGateway_MessageLimitation, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=SINGLEWINDOW&CONTENT=SERVEREVENTS", PageName_SMSGateway_ServerEvents, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=SINGLEWINDOW&CONTENT=HEALTH", PageName_SMSGateway_ServerLoad, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=SINGLEWINDOW&CONTENT=ERRORCODES", PageName_SMSGateway_ErrorCodes, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=COMPOSEMENU&MAIN=COMPOSE", PageName_SMSGateway_Compose, out redirectUrl) )
            {
                return redirectUrl;
            }
        
            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=COMPOSEMENU2&MAIN=COMPOSE", PageName_SMSGateway_Compose, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/compose", PageName_SMSGateway_Compose, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=COMPOSEMENU2&MAIN=ADDRESSBOOK", PageName_SMSGateway_Addressbook, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=MENUVIEW&MENU=COMPOSEMENU&MAIN=ADDRESSBOOK", PageName_SMSGateway_Addressbook, out redirectUrl)  )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/default?layout=EMPTY&MAIN=COMPOSEMENU2&groupmode=delitems", PageName_SMSGateway_Addressbook, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/desktop?layout=MENUVIEW&MENU=COMPOSEMENU2&MAIN=ADDRESSBOOKIMPORT", PageName_SMSGateway_AddressbookImport, out redirectUrl) )
            {
                return redirectUrl;
            }

            // This prefix match sends every address beginning with "/default?user=" to the address
            // book configuration page.
            if (redirectTo(url, "/default?user=", PageName_SMSGateway_AddressbookConfig, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/admin_addressbook_all_contacts", PageName_SMSGateway_Compose, out redirectUrl) )
            {
                return redirectUrl;
            }

            if (redirectTo(url, "/ajax/ajax", PageName_SMSGatewayAjaxNG, out redirectUrl) )
            {
                return redirectUrl;
            }

            // If we need to continue processing
            return null;
        }


        //==================================================================
        private bool redirectToRouting(IOzHttpListenerContext context, string inputURL, out string redirectURL)
        {
            string agsRoutingRuleName = "/" + NameEncoded + "/?a=Home&Settings_NavigationPanel_SelectedPanel=Routes&name=";
            // This method always returns false; when a rule is found it redirects the response
            // itself instead of returning a rewritten address.
            if (inputURL.StartsWith(agsRoutingRuleName))
            {
                string name = OzHttpUtility.UrlDecode(inputURL.Substring(agsRoutingRuleName.Length));
                // First throws when no rule has that name, so the null check below is never
                // reached with a missing rule.
                OzRoutingRule rule = OzRoutingRuleManager.Instance.Select().Where(x => x.Name == name).First();
                if (rule != null)
                {
                    string redirectURL2 = "/" + OzHttpUtility.UrlEncode(AppName) + "/?a=";
                    // A rule whose source is an application is shown as outbound routing; any
                    // other source is shown as inbound.
                    if (rule.Source is IOzSMSApplication)
                    {
                        redirectURL2 += PageName_SMSGateway_NavPanelOutboundRouting + "&name=" + OzHttpUtility.UrlEncode(name);
                    }
                    else
                    {
                        redirectURL2 += PageName_SMSGateway_NavPanelInboundRouting + "&name=" + OzHttpUtility.UrlEncode(name);
                    }
                    context.Response.Redirect(redirectURL2);
                }
            }
            redirectURL = "";
            return false;
        }

        //==============================================================
        private bool redirectToQueueView(IOzHttpListenerContext context, string inputURL, out string redirectURL)
        {
            if (inputURL.StartsWith("/default?layout=MENUVIEW&MAIN=USERMAIN&MENU=USERMENU") )
            {
                if (inputURL.Contains("folder"))
                {
                    // The old query is carried as one "ngp" parameter: "?" becomes "&" and the
                    // leading "/" is dropped, for example "/default?layout=X" becomes
                    // "default&layout=X".
                    string agsParamStr = inputURL.ReplaceFirst("?", "&").Substring(1);
                    // An old "a" parameter is renamed "ang" so it does not collide with the new
                    // page's "a" parameter.
                    agsParamStr = agsParamStr.ReplaceFirst("&a=", "&ang=");

                    redirectURL = "/" + NameEncoded + "/?a=" + CyneTraStrings.UrlEncode(PageName_SMSGateway_UserQueueView) + "&ngp=" + agsParamStr;

                    return true;
                }
            }
            redirectURL = "";
            return false;
        }

        //==============================================================
        private string createInputURLFromPostParams(IOzHttpListenerContext context)
        {
            Dictionary<string, string> queryParams = OzHttpRequestQueue.ProcessRequestParams(context);

            // Any request missing the parameters needed to rebuild the address keeps the bare
            // "/default", which then matches no specific rule.
            if (!queryParams.ContainsKey("layout"))
            {
                return "/default";
            }

            if (queryParams["layout"] == "SINGLEWINDOW")
            {
                if (!queryParams.ContainsKey("CONTENT"))
                {
                    return "/default";
                }

                return "/default?layout=SINGLEWINDOW&CONTENT=" + queryParams["CONTENT"];

            }
            else if (queryParams["layout"] == "MENUVIEW")
            {
                if (!queryParams.ContainsKey("MENU"))
                {
                    return "/default";
                }

                if (!queryParams.ContainsKey("MAIN"))
                {
                    return "/default";
                }

                return "/default?layout=MENUVIEW&MENU=" + queryParams["MENU"] + "&MAIN=" + queryParams["MAIN"];
            }
            return "/default";
        }

        //===========================================================================
        // Check if input url starts with match and replace it with real page name.
        //===========================================================================
        private bool redirectTo(string inputURL, string match, string toPage, out string redirectUrl)
        {
            // Inputurl differ from match
            if (!inputURL.StartsWith(match))
            {
                redirectUrl = "";
                return false;
            }

            // Same carrying of the old query as in redirectToQueueView, with "a" renamed to "ang".
            string agsParamStr = inputURL.ReplaceFirst("?", "&").Substring(1);
            agsParamStr = agsParamStr.ReplaceFirst("&a=", "&ang=");

            // http://localhost:9509/SMS Gateway/?a=Compose&ngp=layout=MENUVIEW&MENU=COMPOSEMENU2&MAIN=COMPOSE
            redirectUrl = "/" + NameEncoded + "/?a=" + CyneTraStrings.UrlEncode(toPage) + "&ngp=" + agsParamStr;
            return true;
        }
#endif

        #region public strings
        #region Name
        public override string AppName
        {
            get { return "SMS Gateway"; }
        }
        public string NameEncoded
        {
            get
            {
                // The encoded name is computed once and cached; AppName is constant so the cache
                // never goes stale.
                if (string.IsNullOrEmpty(_nameEncoded))
                {
                    _nameEncoded = CyneTraStrings.UrlEncode(AppName);
                }
                return _nameEncoded;
            }
        }
        #endregion

        #region slogen, desktopicon
        public override string Slogen
        {
            get { return ""; }
        }

        public override string Icon
        {
            get
            {
                return Desktop_icon;
            }
        }
        #endregion
        #endregion

        #region mutual labels about pages

        // Top level pages
        public const string PageName_SMSGatewayHome = "Home";
        public const string PageName_Services = "Services";
        public const string PageName_SMSGatewayHomeF2 = "HomeF2";
        public const string PageName_SMSGatewayHomeNG = "HomeNG";
        public const string PageName_SMSGatewayAjaxNG = "AjaxNG";
        public const string PageName_SMSGatewaySettings = "Preferences";
        public const string PageName_SMSGatewaySend = "Send new message";
        public const string PageName_SMSGatewayAbout = "About";

        public const string PageName_InstallSoloApplication = "InstallSoloUser";
        public const string PageName_InstallSoloConnection = "InstallSoloDriver";

        public const string PageName_ConnectionList = "ConnectionList";
        
        public const string PageName_SMSGateway_Routing = "Routing";
          public string PageName_SMSGateway_NavPanelInboundRouting;
          public string PageName_SMSGateway_NavPanelOutboundRouting;
          public string PageName_SMSGateway_NavPanelListManagement;
            public const string PageName_SMSGateway_InboundRouting = "Inbound routing";
            public const string PageName_SMSGateway_OutboundRouting = "Outbound routing";
        public const string PageName_SMSGateway_DriverProps = "Driver props";
        public const string PageName_SMSGateway_UserProps = "User props";
        public const string PageName_SMSGateway_UserQueueView = "User queue";
        public const string PageName_SMSGateway_UserPropsExport = "User message export";
        public const string PageName_SMSGateway_DriverInstall = "Driver install";
        public const string PageName_SMSGateway_DriverUninstall = "Driver uninstall";
        public const string PageName_SMSGateway_UserInstall = "User install";
        public const string PageName_SMSGateway_UserInstallName = "User install name";
        public const string PageName_SMSGateway_ListManagement = "List management";
        public const string PageName_SMSGateway_ServerPreferences = "Server preferences";
        public const string PageName_SMSGateway_MessageLimitation = "Message limitation";
        public const string PageName_SMSGateway_Messages = "Messages";
        public const string PageName_SMSGateway_ManagementConsole = "Management console";
        public const string PageName_SMSGateway_ServerLoad = "Server load";
        public const string PageName_SMSGateway_UserQueueList = "User queue overview";
        public const string PageName_SMSGateway_SubmitReferences = "Submit references";
        public const string PageName_SMSGateway_ScheduledJobs = "Scheduled jobs";
        public const string PageName_SMSGateway_MultipartRegistry = "Multipart SMS registry";
        public const string PageName_SMSGateway_ServerEvents = "Server events";
        public const string PageName_SMSGateway_ErrorCodes = "Error codes";
        public const string PageName_SMSGateway_Compose = "Compose";
        public const string PageName_SMSGateway_ComposeOld = "ComposeOld";
        public const string PageName_SMSGateway_Addressbook = "Addressbook";
        public const string PageName_SMSGateway_ServiceProviders = "Service provider connections";
        public const string PageName_SMSGateway_UsersAndApplications = "Users and applications";
        public const string Label_SMSGateway_DriverInstall = "Add service provider connection";
        public const string Label_SMSGateway_AddUserOrApplication = "Add user or application";
        public const string PageName_SMSGateway_HTTPAPI = "smsgatewayapi";

        public const string PageName_SMSGateway_AddressbookImport = "Addressbook import";
        public const string PageName_SMSGateway_AddressbookConfig = "Addressbook config";
        public const string PageName_SMSGateway_Reporting = "Reporting";
        public const string PageName_SMSGateway_Alarms = "Alarms";
        public const string PageName_SMSGateway_ConnectionDetails = "connection_details";
        public const string PageName_SMSGateway_Activation = "Activation";
        #endregion

        #region label
        protected override OzAppLabeling DefaultLabel()
        {
            return OzAppLabeling_SMSGw.Instance;
        }
        #endregion

        #region CreateMenu
        public override OzGSN CreateMenu()
        {
            OzGSN mainMenu = new OzGSN(PageName_SMSGatewayHome);
            mainMenu.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            mainMenu.Prefix = AppName;

            createFileMenu(mainMenu);
            createEditMenu(mainMenu);
            createServiceProvidersMenu(mainMenu);
            createUsersAndApplicationsMenu(mainMenu);
            createViewMenu(mainMenu);
            createHelpMenu(mainMenu);
            return mainMenu;
        }

        //====================================================================================
        private OzGSN createFileMenu(OzGSN mainMenu)
        {
            OzGSN fileMenu = mainMenu.AddChild("File");
            fileMenu.AddLink(PageName_SMSGateway_Compose, "?a=" + CyneTraStrings.UrlEncode(PageName_SMSGateway_ConnectionDetails), "MessageBubble_top_menu.svg");
            return fileMenu;
        }

        //===================================================================================
        private OzGSN createEditMenu(OzGSN mainMenu)
        {
            OzGSN editMenu = mainMenu.AddChild("Edit");
            editMenu.AddChildType(PageName_SMSGateway_Routing, typeof(Page_NG_RoutingAll), OzVisibility.Visible, "RouteLeftToRight_top_menu.svg");
            // The reporting page is found by name and added only when that type is present, here
            // and in CreatePages.
            Type reportingPage = OzReflection.FindTypeByName("Page_MessageReporting");
            if (reportingPage != null)
            {
                editMenu.AddChildType(PageName_SMSGateway_Reporting, reportingPage, OzVisibility.Visible, "databases_top_menu.svg");
            }
#if ALARMS
            editMenu.AddChildType(PageName_SMSGateway_Alarms, typeof(Page_Alarms), OzVisibility.Visible, "Alerts_top_menu.png");
#endif
            editMenu.AddSeparator();
            editMenu.AddChildType(PageName_SMSGatewaySettings, typeof(Page_SystemSettings), OzVisibility.Visible, "OzGPC_SmartWelcome_Cog.svg");
            return editMenu;
        }

        //=====================================================================================
        private OzGSN createServiceProvidersMenu(OzGSN mainMenu)
        {
            _serviceProvidersMenu = mainMenu.AddChild(PageName_SMSGateway_ServiceProviders, OzVisibility.Visible);
            _serviceProvidersMenu.AddChildType(PageName_SMSGateway_DriverInstall, Label_SMSGateway_DriverInstall, typeof(Page_Install_Connections), OzVisibility.Visible, "PowerCord_top_menu.svg");
            _serviceProvidersMenu.AddSeparator();

            return _serviceProvidersMenu;
        }

        //=========================================================================================
        private OzGSN createUsersAndApplicationsMenu(OzGSN mainMenu)
        {
            _usersAndApplicationsMenu = mainMenu.AddChild(PageName_SMSGateway_UsersAndApplications, OzVisibility.Visible);
            _usersAndApplicationsMenu.AddChildType(PageName_SMSGateway_UserInstall, Label_SMSGateway_AddUserOrApplication, typeof(Page_Install_Applications), OzVisibility.Visible, "AddFriend_top_menu.svg");
            _usersAndApplicationsMenu.AddSeparator();

            return _usersAndApplicationsMenu;
        }

        //==================================================================================
        private OzGSN createViewMenu(OzGSN mainMenu)
        {
            _viewMenu = mainMenu.AddChild("View");
            _viewMenu.AddLink("Messages", "?a=" + CyneTraStrings.UrlEncode(PageName_SMSGateway_ConnectionDetails), "MessageBubble_top_menu.svg");
            _viewMenu.AddLink(PageName_SMSGateway_ManagementConsole, HomeURL, "Wrench_top_menu.svg");
            _viewMenu.AddChildType(PageName_SMSGateway_SubmitReferences, typeof(Page_SubmitReferences), OzVisibility.Visible, "RouteLeftToRight_top_menu.svg");
            _viewMenu.AddChildType(PageName_SMSGateway_ScheduledJobs, typeof(Page_ScheduledJobs), OzVisibility.Visible, "OzTimerTypeIcon.png");
            _viewMenu.AddChildType(PageName_SMSGateway_ServerEvents, typeof(Page_SystemEvents), OzVisibility.Visible, "PC_top_menu.svg");
            return _viewMenu;
        }

        //======================================================================================
        private OzGSN createHelpMenu(OzGSN mainMenu)
        {
            OzGSN helpMenu = mainMenu.AddChild("Help");
            helpMenu.AddLink("Online documentation", "http://www.sms-docs.example", "onlineDocumentation_top_menu.png", OzTargetPage._blank);
#if PRODUCT_ACTIVATION
            helpMenu.AddChildType(PageName_SMSGateway_Activation, typeof(Page_ProductActivation), OzVisibility.Visible, "ProductActivation_top_menu.svg");
#endif
            helpMenu.AddSeparator();
            helpMenu.AddChildType(PageName_SMSGatewayAbout, typeof(Page_About), OzVisibility.Visible, "Info.svg").AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            return helpMenu;
        }
        #endregion


        #region CreatePages
        public override void CreatePages()
        {
            // These are set here rather than as constants because redirectToRouting appends them
            // after "?a=", and they already carry an extra query parameter.
            PageName_SMSGateway_NavPanelInboundRouting = "Routing&ViewRoutes=Inbound";
            PageName_SMSGateway_NavPanelOutboundRouting = "Routing&ViewRoutes=Outbound";

            createRootNode();
            // The rewriter is registered when pages are created, so old addresses are redirected
            // from then on.
#if URL_REWRITER
            OzHttpRequestFilterURLRewriter.Instance.AddRewriter(urlRewriter);
#endif

            AppSitemap.AddChildType(PageName_SMSGatewayHome, typeof(Page_SMSGateway_Home), OzVisibility.Hidden);
            AppSitemap.AddChildType(PageName_SMSGatewaySend, typeof(Page_Composer), OzVisibility.Hidden);
            AppSitemap.AddChildType(PageName_SMSGatewaySettings, typeof(Page_SystemSettings), OzVisibility.Hidden);
#if ALARMS
            AppSitemap.AddChildType(PageName_SMSGateway_Alarms, typeof(Page_Alarms), OzVisibility.Hidden);
#endif

            AppSitemap.AddChildType(PageName_SMSGateway_Routing, typeof(Page_NG_RoutingAll), OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            AppSitemap.AddChildType(PageName_SMSGateway_DriverInstall, typeof(Page_Install_Connections), OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators); ;
            AppSitemap.AddChildTypeWithInitParam("Connections", typeof(Page_Manager<OzC>), new object[] { OzConnectionManager.Instance }, OzVisibility.Hidden);

            AppSitemap.AddChildType(PageName_InstallSoloConnection, typeof(Page_Install_Solo_SMS_Connection), OzVisibility.Hidden);
            AppSitemap.AddChildType(PageName_ConnectionList, typeof(Page_NG_Connections), OzVisibility.Hidden);
            
            AppSitemap.AddChildType(PageName_SMSGateway_UserInstall, typeof(Page_Install_Applications), OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            AppSitemap.AddChildType(PageName_InstallSoloApplication, typeof(Page_Install_Solo_Application), OzVisibility.Hidden);
            AppSitemap.AddChildType(PageName_SMSGateway_SubmitReferences, typeof(Page_SubmitReferences), OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            AppSitemap.AddChildType(PageName_SMSGateway_ScheduledJobs, typeof(Page_ScheduledJobs), OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            AppSitemap.AddChildType(PageName_Services, typeof(Page_NG_Advanced), OzVisibility.Hidden);
            Type reportingPage = OzReflection.FindTypeByName("Page_MessageReporting");
            if (reportingPage != null)
            {
                AppSitemap.AddChildType(PageName_SMSGateway_Reporting, reportingPage, OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            }
            AppSitemap.AddChildType(PageName_SMSGateway_ServerEvents, typeof(Page_SystemEvents), OzVisibility.Hidden).AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
#if PRODUCT_ACTIVATION
            AppSitemap.AddChildType(PageName_SMSGateway_Activation, typeof(Page_ProductActivation), OzVisibility.Hidden);
#endif
            AppSitemap.AddChildTypeWithInitParam(PageName_SMSGatewayAbout, typeof(Page_About), new OzAppSMSGw[] { this }, OzVisibility.Visible, "Info.svg");

            createDetailsPages();
        }



        //==========================================================
        private void createDetailsPages()
        {
            Type reporterType = OzReflection.FindTypeByName("OzMessageReporter");
            if (reporterType != null)
            {
                AppSitemap.AddDetailsPage(reporterType, true);
            }
            AppSitemap.AddDetailsPage<OzC>(typeof(Page_ConnectionDetails), true);
            AppSitemap.AddDetailsPage<OzSrv>(typeof(Page_SrvDetails), true);
#if HLR
            AppSitemap.AddDetailsPage<OzHLRRecord>(true);
#endif
            AppSitemap.AddDetailsPage<OzScheduledJob>(true);
#if ALARMS
            AppSitemap.AddDetailsPage<OzAlarm>(true);
#endif
        }

        //==========================================================
        // Creates the root node of the application sitemap.
        //==========================================================
        private void createRootNode()
        {
            // AppSitemap must be set before the menu is created, since RefreshMenu reads the menu
            // from it.
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Hidden);
            AppSitemap.Prefix = AppName;
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);

            OzGPC_SessionContainer<OzGPC_TitleBarWithX> title = new OzGPC_SessionContainer<OzGPC_TitleBarWithX>();
            title.InitParam = new object[] { this };
            AppSitemap.SetTitle(title);
            // CreateMenu fills _serviceProvidersMenu, _usersAndApplicationsMenu and _viewMenu;
            // until this runs, connection menu items are only queued.
            AppSitemap.SetMenu(new OzGPC_AppMenuNG(CreateMenu()));
            AppSitemap.SetToolbar(new OzGPC_ToolbarForSMSGw(this, new OzGPC_NGTabControl()));

        }
        #endregion
    }
}
