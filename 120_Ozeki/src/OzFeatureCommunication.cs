/*
 * Feature module that wires up connection handling. It is a lazily created singleton whose
 * OzFeature overrides register settings pages and navigation page names, and add connection
 * sitemap entries while help types load in the background. They also register connection, user,
 * application, messaging, sensor, content, routing and power types with their type selectors, and
 * start and stop the connection manager, delivery engine monitor and delivery engine.
 * DoGetDependencies names the logging, authentication, local computer and background features this
 * one depends on.
 */
using System;
using System.Security.Cryptography.X509Certificates;

#nullable enable

namespace Ozeki
{
    [OzA_NiceTypeName("Communication")]
    public class OzFeatureCommunication : OzFeature
    {
        #region Singleton
        /// <summary>
        /// Lock object used only while creating the singleton.
        /// </summary>
        static readonly object _sync = new object();
        static OzFeatureCommunication? _instance;

        /// <summary>
        /// Double-checked locking. The outer check skips the lock once the instance exists, and the
        /// inner check stops two threads that both saw null from each building an instance.
        /// </summary>
        public static OzFeatureCommunication Instance
        {
            get
            {
                if (_instance == null)
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzFeatureCommunication();
                    }

                return _instance;
            }
        }


        /// <summary>
        /// Protected, so outside code obtains the feature through Instance.
        /// </summary>
        protected OzFeatureCommunication() { }


        #endregion

        public const string PageName_Composer = "New message";
        public const string PageName_Conditions = "Match Conditions";
        /// <summary>
        /// URL-encoded form of PageName_Conditions, with the space written as '+'. Change the two
        /// together.
        /// </summary>
        public const string PageName_Conditions_URL_Encoded = "Match+Conditions";
        public const string PageName_MessageTemplates = "Message templates";
        public const string PageName_ConnectionsGeneral = "Connections";

        /// <summary>
        /// Location of the connection sitemap.
        /// </summary>
        public string PageName_Connections;
        /// <summary>
        /// PageName_Connections and PageName_Routing are assigned in DoInitialize and are null
        /// until it runs.
        /// </summary>
        public string PageName_Routing;
        public string PageName_ConditionsHelp;


        public const string AppName_ConnectionDetails = "Connection";


        static public string DataDir
        {
            get
            {
                // Joins the application data directory with "Connections". A data directory "X"
                // gives "X\Connections" on Windows.
                return System.IO.Path.Combine(ZenbeNex.DataDir, PageName_ConnectionsGeneral);
            }
        }

        /// <summary>
        /// Assigned as the OzC entity description's IDName in DoRegisterTypes.
        /// </summary>
        public const string IDName_C = "ConnectionID";

        protected override void DoInitialize()
        {
            // Adds manager pages for connections and routing rules to the control panel settings.
            OzAppControlPanel.RegisterSettingsPage(typeof(Page_Manager<OzC>));
            OzAppControlPanel.RegisterSettingsPage(typeof(Page_Manager<OzRoutingRule>));

            // Concatenates to
            // "Settings/Preferences&Settings_NavigationPanel_SelectedPanel=Connections". The
            // routing value below becomes "Home&Settings_NavigationPanel_SelectedPanel=Routes".
            PageName_Connections = "Settings/Preferences&" + "Settings_NavigationPanel_SelectedPanel" + "=" + "Connections";
            PageName_Routing = "Home&" + "Settings_NavigationPanel_SelectedPanel" + "=" + "Routes";

            OzConfigManager.Instance.SelectByType<OzConf_MessageLimit>();
        }

        protected override void DoAddSitemapNodes()
        {

            // This job is submitted to the background in order to minimize startup time
            OzFeatureBackground.Instance.Run(
                "OzFeatureCommunication/" + "DoAddSitemapNodes",
                OzJobClass.Computation,
                new Action(() => { Page_CHelp.LoadTypes(); })
            );

            // Runs without waiting for the background job above, so help types may still be
            // loading when this method returns.
            OzSiteMap.Instance.AddDetailsPage<OzC>(true);
            OzFeature.RedirectDetailsPagesOfChildTypes(typeof(OzC));
        }


        protected override void DoRegisterTypes()
        {
            // Sets the OzC entity's ID name, details page name and type selector before the
            // subtype registrations that follow.
            OzEntityDescription cd = OzEntityDescription<OzC>.Get;
            cd.IDName = IDName_C;
            cd.DetailsPageName = "connection_details";
            cd.TypeSelector = typeof(OzTypeSelector_C);

            registerInterfaceTypes();
            registerUserTypes();
            registerApplicationTypes();
            registerMessagingTypes();
            registerSensorTypes();
            registerContentTypes();
            registerRoutingTypes();

            // RegisterPowerTypes is public and guarded by a flag, so calling it here and from
            // elsewhere registers the power types only once.
            RegisterPowerTypes();

            return;
        }

        void registerInterfaceTypes()
        {
            // The SMS network connection interface gets its own type selector.
            var sd = OzEntityDescription<IOzSMSNetConnection>.Get;
            sd.TypeSelector = typeof(OzTypeSelector_SMSNetConnection);
        }

        void registerRoutingConditions()
        {
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_ContainsTag));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_Text));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_From));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_To));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_Time));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_ConnectionOffline));
        }

        void registerUserTypes()
        {
            // OzUserGhost is offered under OzC. OzUser and the network-users application are
            // registered beneath OzUserGhost, so both appear as user types.
            OzEntityDescription<OzUserGhost>.Get.TypeSelector = typeof(OzTypeSelector_C_User);
            OzTypeSelector_Reg<OzC>.RegisterType(typeof(OzUserGhost));
            OzTypeSelector_Reg<OzUserGhost>.RegisterType(typeof(OzUser));

            OzEntityDescription<OzC_Application__NetworkUsers>.Get.TypeSelector = typeof(OzTypeSelector_C_User__NetworkUsers);
            OzTypeSelector_Reg<OzUserGhost>.RegisterType(typeof(OzC_Application__NetworkUsers));
        }

        void registerApplicationTypes()
        {
            // Application connections are offered under OzC through their own selector.
            OzEntityDescription<OzC_Application>.Get.TypeSelector = typeof(OzTypeSelector_C_Application);
            OzTypeSelector_Reg<OzC>.RegisterType(typeof(OzC_Application));
        }

        void registerMessagingTypes()
        {
            OzEntityDescription<OzC_Messaging>.Get.TypeSelector = typeof(OzTypeSelector_C_Messaging);
            OzTypeSelector_Reg<OzC>.RegisterType(typeof(OzC_Messaging));
        }

        void registerSensorTypes()
        {
            OzEntityDescription<OzC_Sensor>.Get.TypeSelector = typeof(OzTypeSelector_C_Sensor);
            OzTypeSelector_Reg<OzC>.RegisterType(typeof(OzC_Sensor));
            // The sensor browser uses the generic registry selector for its own type as its
            // selector.
            OzEntityDescription<OzC_SensorBrowser>.Get.TypeSelector = typeof(OzTypeSelector_Reg<OzC_SensorBrowser>);
            OzTypeSelector_Reg<OzC>.RegisterType(typeof(OzC_SensorBrowser));
        }

        void registerContentTypes()
        {
            // OzTextMessage is registered as a content type. Picture files only get a selector.
            OzEntityDescription<OzContent>.Get.TypeSelector = typeof(OzTypeSelector_Content);
            OzTypeSelector_Reg<OzContent>.RegisterType(typeof(OzTextMessage));
            OzEntityDescription<OzPictureFile>.Get.TypeSelector = typeof(OzGPC_TypeSelector_PictureFile);
        }

        void registerRoutingTypes()
        {


            // Routing modifiers
            OzEntityDescription.Create(typeof(OzRoutingModifier)).TypeSelector = typeof(OzTypeSelector_RoutingModifier);
            // Each modifier registered here is offered when a routing modifier is chosen.
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_MessageLimitByDest));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_MPM));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_SwapSenderAndReceiver));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_ReplaceFrom));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_ReplaceTo));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_ReplaceTag));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_ReplaceText));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_Decryption));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_Encryption));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_ReplaceFromRandom));

            // Routing conditions
            OzEntityDescription.Create(typeof(OzRoutingCondition)).TypeSelector = typeof(OzTypeSelector_RoutingCondition);
            // These registrations make the listed conditions selectable for routing rules.
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_Text));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_From));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_To));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_ContainsTag));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_ConnectionOffline));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_Day));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_TimeOfDay));
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_ServicePeriod));
            // The time condition gets a dedicated type selector of its own.
            OzEntityDescription.Create(typeof(OzRoutingCondition_Time)).TypeSelector = typeof(OzGPC_TypeSelector_RoutingCondition_Time);
        }

        /// <summary>
        /// Records whether RegisterPowerTypes has already run.
        /// </summary>
        static bool _powerTypesRegistered;
        public static void RegisterPowerTypes()
        {
            if (_powerTypesRegistered)
                return;

            // The flag is set before any registration, so a repeated or re-entrant call returns at
            // once.
            _powerTypesRegistered = true;

            // Power types are arranged in groups. Security, diagnostics and messaging powers each
            // get a selector, are registered under OzPower, and have their own members registered
            // beneath them.
            OzEntityDescription<OzPower>.Get.TypeSelector = typeof(OzTypeSelector_Power);
            OzTypeSelector_Reg<OzPower>.RegisterType(typeof(OzPowerEventLog));

            OzEntityDescription<OzPowerSecurity>.Get.TypeSelector = typeof(OzTypeSelector_PowerSecurity);
            OzTypeSelector_Reg<OzPower>.RegisterType(typeof(OzPowerSecurity));
            OzTypeSelector_Reg<OzPowerSecurity>.RegisterType(typeof(OzPowerGroupMemberEditor));
            OzTypeSelector_Reg<OzPowerSecurity>.RegisterType(typeof(OzPowerMessaging_Encryption));
            OzTypeSelector_Reg<OzPowerSecurity>.RegisterType(typeof(OzPowerGUIAccess));


            OzTypeSelector_Reg<OzPowerSecurity>.RegisterType(typeof(OzPowerDesktopAccess));

            OzEntityDescription<OzPowerDiagnostics>.Get.TypeSelector = typeof(OzTypeSelector_PowerDiagnostics);
            OzTypeSelector_Reg<OzPower>.RegisterType(typeof(OzPowerDiagnostics));
            OzTypeSelector_Reg<OzPowerDiagnostics>.RegisterType(typeof(OzPowerTesting));
            OzTypeSelector_Reg<OzPowerDiagnostics>.RegisterType(typeof(OzPowerHttpSessions));

            OzEntityDescription<OzPowerMessaging>.Get.TypeSelector = typeof(OzTypeSelector_PowerMessaging);
            OzTypeSelector_Reg<OzPower>.RegisterType(typeof(OzPowerMessaging));
            OzTypeSelector_Reg<OzPowerMessaging>.RegisterType(typeof(OzPowerMessaging_Compose));
            OzTypeSelector_Reg<OzPowerMessaging>.RegisterType(typeof(OzPowerFolderListNice));
            OzTypeSelector_Reg<OzPowerMessaging>.RegisterType(typeof(OzPowerMessaging_MPM));
            OzTypeSelector_Reg<OzPowerMessaging>.RegisterType(typeof(OzPowerMessaging_Odometer));
            OzTypeSelector_Reg<OzPowerMessaging>.RegisterType(typeof(OzPowerMessaging_SourcesDestinations));

            // The subscribers power is registered under OzPowerChatBase rather than OzPower.
            // OzC_Chat checks for this power before handling subscription commands.
            OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerSubscribers));
        }

        protected override OzFeature[] DoGetDependencies()
        {
            // The logging, authentication, local computer and background features this one depends
            // on.
            return new OzFeature[] { OzFeatureLogging.Instance, OzFeatureAuthentication.Instance, OzFeatureMyComputer.Instance, OzFeatureBackground.Instance };
        }

        protected override void DoStart()
        {
            // Start order: connection manager first, then the engine monitor, then the delivery
            // engine.
            OzConnectionManager.Instance.Start();

            OzMessageDeliveryEngineMonitor.Instance.Start(System.Threading.ThreadPriority.Normal);
            OzMessageDeliveryEngine.Instance.Start();
        }

        protected override void DoStop()
        {
            // Stop runs roughly in reverse order: delivery engine, then connection manager. The
            // monitor is only asked to stop, through RequestStop.
            OzMessageDeliveryEngine.Instance.Stop();
            OzConnectionManager.Instance.Stop();

            OzMessageDeliveryEngineMonitor.Instance.RequestStop();
        }


    }


}
