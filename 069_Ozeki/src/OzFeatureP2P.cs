/*
 * Singleton feature that sets up and runs the peer-to-peer chat: it registers its power types,
 * lazily builds a chat network chosen by the configured mode, and starts the chat client, account
 * availabilities and relay link manager in a background job. An instance operation mode, copied
 * from the static P2PMode at construction, gates initialize, start and stop; in Off mode each of
 * them returns at once. UpgradeToServer and DowngradeFromServer share a request counter, so only
 * the first upgrade switches to Server and only the matching last downgrade restores the mode
 * captured at construction. Started state lives in public static flags shared by all callers, and
 * Config and ChatNetwork are cached in static fields on first read.
 */
using System;
using System.IO;
using System.Linq;

namespace Ozeki {
    [OzA_NiceTypeName("P2P")]
    public class OzFeatureP2P : OzFeature {
        #region Product codes
        public const string ProductCode_Chat = "OZ2CHT";
        public const string ProductCode_ChatServer = "OZ2CHS";
        #endregion

        #region Static fields
        /// <summary>
        /// Overwritten by createChatNetwork: true for the HTTP-based network. startInBackground
        /// reads it to skip the relay link manager.
        /// </summary>
        public static bool IsSimpleClient = false;
        public static bool CenteralizedMessageDistribution = false;
        /// <summary>
        /// Read only by the constructor, which copies it into both mode fields, so changing it
        /// after Instance is first built has no effect on that instance.
        /// </summary>
        public static OzChatOperationModeType P2PMode = OzChatOperationModeType.Client;
        public static bool UpdateDNSwhenRelayStarted = true;
        public static bool AllowConversationRecording = false;
        public static bool UseEncryption = true;
        /// <summary>
        /// Filled once by createChatNetwork and then returned on every later read of ChatNetwork.
        /// </summary>
        private static OzChatNetwork _ChatNetwork = null;
        public static IOzP2P_S2S S2S_Layer;
        /// <summary>
        /// When this is null, startInBackground stops after resetting the flags, so no client,
        /// availability or relay service is started.
        /// </summary>
        public static IOzP2P_S2S_LinkAvailability S2S_LinkAvailability;
        public static IOzP2P_ServiceProvider S2S_ServiceProvider;
        public const string DefaultDomain = "chat.example";
        #endregion

        #region Instance internals
        /// <summary>
        /// The mode captured at construction. DowngradeFromServer falls back to it, and
        /// UpgradeToClient raises it from Off to Client.
        /// </summary>
        private OzChatOperationModeType OperationModeOfKernelSetup;
        private OzChatOperationModeType OperationMode;
        #endregion
        
        #region Properties
        /// <summary>
        /// Sets the type selector used for OzPowerChatBase entities and registers OzPowerChatBase
        /// as a selectable OzPower and OzPowerRemoteFriends as a selectable OzPowerSecurity.
        /// </summary>
        protected override void DoRegisterTypes() {
            OzEntityDescription<OzPowerChatBase>.Get.TypeSelector = typeof(OzTypeSelector_PowerChat);

            OzTypeSelector_Reg<OzPower>.RegisterType(typeof(OzPowerChatBase));
            OzTypeSelector_Reg<OzPowerSecurity>.RegisterType(typeof(OzPowerRemoteFriends));
        }
        public static OzChatNetwork ChatNetwork { get { return createChatNetwork(); } }
        /// <summary>
        /// The network kind is fixed by Config.OperationMode at the first call: HttpBased gives
        /// OzChatNetworkSimple and sets IsSimpleClient true, and any other mode gives
        /// OzChatNetworkClassic. A later change of mode does not replace the cached network.
        /// </summary>
        private static OzChatNetwork createChatNetwork() {
            if (_ChatNetwork != null) {
                return _ChatNetwork;
            }
            if (Config.OperationMode == OzChatNetworkMode.HttpBased) {
                IsSimpleClient = true;
                _ChatNetwork = new OzChatNetworkSimple();
            } else {
                IsSimpleClient = false;
                _ChatNetwork = new OzChatNetworkClassic();
            }
            return _ChatNetwork;
        }
        #endregion
        #region Effective methods
        /// <summary>
        /// Prefix test on the ID: "RelayController1" and "DomainController" give true, while
        /// "ChatClient7" gives false here, although IsP2PSystemUser counts it as a system user.
        /// </summary>
        public static bool IsChatService(OzC c) {
            if (c.ID.StartsWith(DomainControllerPrefix)) return true;
            if (c.ID.StartsWith(RelayControllerPrefix)) return true;
            return false;
        }
        private bool featureInitialized;
        /// <summary>
        /// Returns in Off mode without setting featureInitialized, so a later UpgradeToClient or
        /// UpgradeToServer can still run it once. Reading ChatNetwork here creates the network and
        /// loads Config if neither exists yet.
        /// </summary>
        protected override void DoInitialize() {
            if (OperationMode == OzChatOperationModeType.Off) return;
            if (featureInitialized) return;
            featureInitialized = true;
            OzLogger.Log(LogSource, LogLevel.Information, "------------------- BOOT -------------------");
            
            ChatNetwork.Initialize();
            OzUserGroupManager.Instance.FindOrCreateGroup("Chat", true);
        }
        /// <summary>
        /// The counter rises before any check, so every call counts and must be balanced by one
        /// DowngradeFromServer. First call: count 1, mode becomes Server. Second call: count 2,
        /// returns at once.
        /// </summary>
        public void UpgradeToServer() {
            ServerUpgradeRequests++;
            if (ServerUpgradeRequests > 1) return;
            if (OperationMode == OzChatOperationModeType.Server) return;
            OperationMode = OzChatOperationModeType.Server;
            // The mode is set to Server before these calls because DoInitialize and DoStart return
            // immediately while the mode is Off.
            if (!featureInitialized) DoInitialize();
            if (!FeatureStarted) DoStart();
        }


        private int ServerUpgradeRequests;
        /// <summary>
        /// Only the call that brings the counter back to 0 (or below) restores the setup mode. With
        /// two upgrades and one downgrade the count is 1 and the mode stays Server.
        /// </summary>
        public void DowngradeFromServer() {
            ServerUpgradeRequests--;
            if (ServerUpgradeRequests > 0) return;
            if (OperationMode != OzChatOperationModeType.Server) return;
            // DoStop returns early once the mode is Off, so when the setup mode is Off the stop
            // has to run here, while OperationMode is still Server.
            if (OperationModeOfKernelSetup == OzChatOperationModeType.Off) {
                DoStop();
            }
            OperationMode = OperationModeOfKernelSetup;
            
            if (OperationMode == OzChatOperationModeType.Off) {
                DoStop();
            }
        }

        /// <summary>
        /// Does not lower a Server mode. Raising an Off setup mode to Client means a later
        /// DowngradeFromServer falls back to Client instead of Off.
        /// </summary>
        public void UpgradeToClient() {
            if (OperationModeOfKernelSetup == OzChatOperationModeType.Off) {
                OperationModeOfKernelSetup = OzChatOperationModeType.Client;
            }

            if (OperationMode == OzChatOperationModeType.Client) return;
            if (OperationMode == OzChatOperationModeType.Server) return;
            OperationMode = OzChatOperationModeType.Client;
            if (!featureInitialized) DoInitialize();
            if (!FeatureStarted) DoStart();
        }
        /// <summary>
        /// Of these page names, PageName_Chat_Menu ("Chat") is also used as the config key in
        /// loadConfig and as the user group name in assignViewRightsForChatUsersToHelpApp.
        /// </summary>
        public const string PageName_Chat_DNS = "DNS";
        public const string PageName_Chat_Window = "Chat window";
        public const string PageName_Chat_MyComputer = "Chat station";
        public const string PageName_Chat_ClientLocal = "Chat client local";
        public const string PageName_Chat_Menu = "Chat";
        public const string PageName_Chat_ServerSetup = "Chat server setup";
        public const string PageName_Chat_AddFriend = "Add friend";
        public const string PageName_Chat_DomainController = "Directory server";
        public const string PageName_Chat_Relay = "Super node";
        public const string PageName_Chat_PostOffice = "Post office";
        public const string PageName_Chat_Account = "Chat account";
        public const string PageName_ChatClient_FriendList = "Chat client home";
        public const string PageName_ChatClient_Conversation = "Chat client conversation";
        public const string PageName_Config = "Config";
        public const string PageName_Desktop = "Desktop";
        public const string PageName_Chat_Desktop = "Chat desktop";
        public const string PageName_ShareConnection = "Share connection";
        public const string PageName_ChatClientAbout = "Chat client about";
        public const string PageName_ChatClientAddFriend = "Chat client add friend";
        protected override void DoAddSitemapNodes() {
            OzFeature.RedirectDetailsPagesOfChildTypes(typeof(OzUser));
        }
        #endregion
        /// <summary>
        /// Set true only when the background job begins, not when DoStart queues it, and set false
        /// by DoStop.
        /// </summary>
        public static bool FeatureStarted = false;
        /// <summary>
        /// True only after the chat client has started. stopClient uses it to skip the client
        /// teardown, and DoStop does not reset it.
        /// </summary>
        public static bool ServicesStarted = false;
        public static bool ServicesStopRequtested = false;
        protected override OzFeature[] DoGetDependencies() {
            return new OzFeature[] { 
                OzFeatureMyComputer.Instance,
                OzFeatureEncryption.Instance,
                OzFeatureAuthentication.Instance,
                OzFeatureCommunication.Instance,
                OzFeatureLicensing.Instance,
                OzFeatureServers.Instance,
                OzFeatureP2PS2S.Instance
            };
        }
        #region Selector
        private static OzConf_Chat _config;
        public const string ChatClientNamePrefix = "ChatClient";
        public const string DomainControllerPrefix = "DomainController";
        public const string RelayControllerPrefix = "RelayController";
        #endregion
        #region Start and Stop
        /// <summary>
        /// Returns before the services are up: the actual start runs as the background CPU job
        /// "OzFeatureP2P/DoStart".
        /// </summary>
        protected override void DoStart() {
            if (OperationMode == OzChatOperationModeType.Off) return;
            if (FeatureStarted) return;
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzFeatureP2P/DoStart", startInBackground);
        }
        /// <summary>
        /// Order matters: the flags are reset first, then the client is started and ServicesStarted
        /// is set before the account availabilities. The relay link manager runs only for the
        /// classic network, and view rights are assigned last. If S2S_LinkAvailability is null,
        /// FeatureStarted stays true while ServicesStarted stays false.
        /// </summary>
        private void startInBackground() {
            FeatureStarted = true;
            ServicesStarted = false;
            ServicesStopRequtested = false;
            if (S2S_LinkAvailability == null) return;
            OzChatClient.Instance.Start();
            ServicesStarted = true;
            startAvailabilities();
            if (!IsSimpleClient) OzRelayLinkManager.Instance.Start();
            OzChatClient.CreateInstance();
            OzChatClient.Instance.Connect();
            assignViewRightsForChatUsersToHelpApp();
        }

        /// <summary>
        /// Only connections whose power host has an OzPowerAccount are chosen, and each of them is
        /// asked to start.
        /// </summary>
        private void startAvailabilities() {
            var chatUsers = OzConnectionManager.Instance.Select().Where(x => x.PowerHost.HasPower<OzPowerAccount>()).Query();
            foreach (var chatUser in chatUsers) {
                chatUser.PowerHost.GetPower<OzPowerAccount>().StartIfFeatureP2PStarted();
            }
        }
        /// <summary>
        /// Grants the "Chat" user group access to the Help app sitemap and to the Control Panel
        /// child node named "Help". Each grant is deferred until the respective app has started.
        /// </summary>
        private void assignViewRightsForChatUsersToHelpApp() {
            OzUserGroup groupChatUsers = OzUserGroupManager.Instance.FindOrCreateGroup(OzFeatureP2P.PageName_Chat_Menu, true);
            OzAppHelp.Instance.ExecuteWhenStarted(() => {
                OzAppHelp.Instance.AppSitemap.AllowedUserGroups.Add(groupChatUsers);
            });
            OzAppControlPanel.Instance.ExecuteWhenStarted(() => {
                OzAppControlPanel.Instance.AppSitemap.Children.FirstOrDefault(x => x.Name == "Help").AllowedUserGroups.Add(groupChatUsers);
            });
        }
        /// <summary>
        /// Covers every connection and skips those whose GetPower returns null, instead of
        /// filtering by HasPower as startAvailabilities does.
        /// </summary>
        protected override void DoStartCompleted() {
            var chatUsers = OzConnectionManager.Instance.Select().Query();
            foreach (var chatUser in chatUsers) {
                OzPowerAccount account = chatUser.PowerHost.GetPower<OzPowerAccount>();
                if (account == null) continue;
                account.StartIfFeatureP2PStarted();
            }
        }

        /// <summary>
        /// The stop-requested flag is raised before the client is disconnected. FeatureStarted is
        /// cleared last, so a later DoStart can queue the start again.
        /// </summary>
        protected override void DoStop() {
            if (OperationMode == OzChatOperationModeType.Off) return;
            ServicesStopRequtested = true;
            stopClient();
            FeatureStarted = false;
        }
        private void stopClient() {
            if (!ServicesStarted) return;
            stopP2PAuthentication();
            stopP2PClient();
        }
        private void stopP2PAuthentication() {
        }
        private void stopP2PClient() {
            OzChatClient.Instance.Disconnect("");
        }
        #endregion
        #region Config
        /// <summary>
        /// Loaded on first read from OzConfigManager under the "Chat" key. If that returns null,
        /// _config stays null and every read tries again.
        /// </summary>
        public static OzConf_Chat Config {
            get { return (_config == null) ? loadConfig() : _config; }
        }

        private static OzConf_Chat loadConfig() {
            _config = OzConfigManager.Instance.Select<OzConf_Chat>(OzFeatureP2P.PageName_Chat_Menu, out bool _);
            return _config;
        }
        #endregion
        #region Helper methods

        /// <summary>
        /// Null or empty gives false. "Guest" and "admin" must match exactly and case-sensitively,
        /// so "guest" gives false. Any name starting with one of the three prefixes, such as
        /// "ChatClient42", gives true.
        /// </summary>
        public static bool IsP2PSystemUser(string username) {
            if (string.IsNullOrEmpty(username)) return false;
            if (username == "Guest") return true;
            if (username == "admin") return true;
            if (username.StartsWith(DomainControllerPrefix)) return true;
            if (username.StartsWith(RelayControllerPrefix)) return true;
            if (username.StartsWith(ChatClientNamePrefix)) return true;
            return false;
        }
        #endregion
        #region Singleton pattern
        /// <summary>
        /// Double-checked locking: the first check avoids the lock once the instance exists, and
        /// the second check under the lock ensures only one instance is built.
        /// </summary>
        private static readonly object _sync = new object();
        private static OzFeatureP2P _instance;
        public static OzFeatureP2P Instance {
            get {
                if (_instance != null) return _instance;
                lock (_sync) {
                    if (_instance != null) return _instance;
                    _instance = new OzFeatureP2P();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Logging is set up first, then the P2P log source is assigned. After that, P2PMode is
        /// copied into both mode fields and the counter and flags are reset.
        /// </summary>
        private OzFeatureP2P() {
            setupLogging();
            M.LogSource = OzLogSource.Create("P2P");
            OperationModeOfKernelSetup = P2PMode;
            OperationMode = P2PMode;
            
            FeatureStarted = false;
            ServerUpgradeRequests = 0;
            featureInitialized = false;
        }
        public static OzLogSource LogSourceS2S;
        /// <summary>
        /// Creates the S2S log source with its own file under the "P2P" folder, keeps it out of
        /// syslog, and writes a boot marker at Error level.
        /// </summary>
        private void setupLogging() {
            LogSourceS2S = OzLogSource.Create("P2PS2S");
            OzLogConsumerFile.CreateLogFile(LogSourceS2S, Path.Combine("P2P", "P2P S2S"));
            OzSystemLogger.ExcludeFromSyslog(LogSourceS2S);
            OzLogger.Log(LogSourceS2S, LogLevel.Error, "--------------- Boot --------------------");
        }
        #endregion
    }
}
