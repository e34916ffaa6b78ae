/*
 * Defines the chat gateway as a singleton app that supplies its name, icon, labeling, menu and
 * panel texts, configuration manager, and the selector of installable connection types. Starting
 * the app subscribes to connection additions, and stopping it unsubscribes. When an added
 * connection is a chat account and exactly one chat account is counted, two routing rules linking
 * that account with the admin connection in both directions are inserted at the head of the rule
 * list. The instance is created lazily under a lock and is replaced by whichever object runs
 * load-or-create initialization.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzAppChatGw")]
    public class OzAppChatGw : OzAppGw
    {
        private static readonly object sync = new object();

        // icons

        public const string App_icon = "OzIcon_business_and_people/074-transfer-1.svg";

        private static OzAppChatGw _instance;
        // publics

        public override string AppName
        {
            get
            {
                return "Chat Gateway";
            }
        }

        public override string Slogen
        {
            get
            {
                return String.Empty;
            }
        }

        public override string Icon
        {
            get
            {
                return App_icon;
            }
        }

        protected override OzAppLabeling DefaultLabel()
        {
            return OzAppLabeling_ChatGw.Instance;
        }

        /// <summary>
        /// Installing a connection offers the chat account connection types through this selector.
        /// </summary>
        public override OzTypeSelectorWithIcon AvailableConnectionsForInstall()
        {
            return new OzTypeSelector_C_ChatAccount();
        }

        protected override string menuNameOfConnections()
        {
            return "Chat accounts";
        }

        protected override string menuNameOfConnectionInstall()
        {
            return "Install chat account";
        }

        protected override string menuNameOfApps()
        {
            return "Apps and Bots";
        }

        protected override string menuNameOfAppInstall()
        {
            return "Add application or chatbot";
        }

        protected override void createHelpMenuItems(OzGSN helpMenu)
        {
            helpMenu.AddLink("Online documentation", "http://docs.chatgw-vendor.example",
                "onlineDocumentation_top_menu.png", OzTargetPage._blank);
            helpMenu.AddSeparator();
        }

        /// <summary>
        /// The file name of toolbar connection-icons.
        /// </summary>
        /// <returns></returns>
        public override string Icon_Toolbar_Connections()
        {
            return "OzIcon_business_and_people/008-connection.svg";
        }

        public override string Text_ConnectionPanelTitle()
        {
            return "Chat accounts";
        }

        public override string Text_ConnectionPanelAdd()
        {
            return "Add new chat account...";
        }

        public override string Text_AppPanelTitle()
        {
            return "Apps and Bots";
        }

        public override string Text_AddPanelAdd()
        {
            return "Add application or chatbot...";
        }

        public override string Text_Connection()
        {
            return "chat account";
        }

        public override string Text_Application()
        {
            return "app/bot";
        }

        protected override void StartApp2()
        {
            startAccountMonitor();
        }

        protected override void StopApp2()
        {
            stopAccountMonitor();
        }

        // Used for default route setup
        private void startAccountMonitor()
        {
            // Subscribing with the method group lets the matching removal in stopAccountMonitor
            // detach the same handler; starting twice without stopping would attach it twice.
            OzConnectionManager.Instance.OnItemAdded += Instance_OnConnectionConnected;

        }

        private void stopAccountMonitor()
        {
            OzConnectionManager.Instance.OnItemAdded -= Instance_OnConnectionConnected;
        }

        private void Instance_OnConnectionConnected(object sender, OzEventArgs<OzC> e)
        {
            OzC connection = e.Item;

            // Connections other than chat accounts never trigger default routing.
            if (!(connection is IOzChatAccount))
            {
                return;
            }

            // Default routes are made only when the count of chat accounts is exactly one; with
            // two or more, for example when a second account is added, the handler returns without
            // routing.
            int c = OzConnectionManager.Instance.Select().Where(x => x is IOzChatAccount).Query().Count;

            if (c != 1)
            {
                return;
            }
            createDefaultRouteForAdmin(connection);
        }

        private void createDefaultRouteForAdmin(OzC c)
        {
            OzC adminConnection = OzConnectionManager.Instance.Select().Where(x => x.ID == "admin@localhost").First();

            // Routing goes ahead only if the lookup for the fixed admin ID yields a non-null
            // connection.
            if(adminConnection == null)
            {
                return;
            }
            // Both directions get a rule: in_admin takes the chat account first and the admin
            // connection second, and out_admin takes the reverse.
            createDefaultRoute("in_admin", c, adminConnection);
            createDefaultRoute("out_admin", adminConnection, c);
        }

        private void createDefaultRoute(string name, OzC a, OzC b)
        {
            OzRoutingRule default_from = new OzRoutingRule(name, a, b, OzRoutingAction.Move, false, false);
            // Inserting at index 0 puts each rule ahead of all existing rules, so out_admin,
            // inserted last, ends up first and in_admin second.
            OzRoutingRuleManager.Instance.Insert(0, default_from);
        }

        public static OzAppChatGw Instance
        {
            get
            {
                // Double-checked locking: the unlocked check avoids taking the lock once the
                // instance exists, and the check inside the lock keeps two threads from both
                // constructing it.
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppChatGw();
                        }
                    }
                }
                return _instance;
            }
        }


        private OzAppChatGw()
            : base()
        {
        }

        protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Points the singleton at this object, so an instance produced by loading or creation
            // replaces any instance the getter built earlier.
            _instance = this;
        }

        public override OzItemManager<OzConf> GetConfigManager()
        {
            return OzChatGwConfigManager.Instance;
        }
    }
}
