/*
 * Runs the P2P chat feature as a lazily created singleton whose current operation mode (None,
 * Client or Server) decides whether initialization, start and stop do any work. Server upgrades
 * are counted, so nested upgrade and downgrade calls act only on the outermost pair. When a
 * downgrade ends, the mode goes back to the one captured at construction. Starting is queued as a
 * background job, which starts account powers on connections and grants the chat users group
 * access to the help sitemaps. Chat user and chat service item types, their type selectors and a
 * network mode enum are also declared here.
 */
namespace Ozeki;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

[OzA_NiceTypeName("P2P")]
public class OzFeatureP2P : OzFeature
{
    public const string ProductCode_Chat = "OZ2CHT";
    public const string ProductCode_ChatServer = "OZ2CHS";
    /// <summary>
    /// Cache for the shared chat network; it is filled on the first read of ChatNetwork.
    /// </summary>
    private static OzChatNetwork _ChatNetwork;
    public static bool IsSimpleClient = false;
    public const string DefaultDomain = "chat.example";
    public static bool CenteralizedMessageDistribution = false;
    public static OzChatOperationModeType P2PMode = OzChatOperationModeType.Client;
    public static bool UpdateDNSwhenRelayStarted = true;
    public static bool AllowConversationRecording = false;
    public static bool UseEncryption = true;
    public static OzLogSource LogSourceS2S;
    /// <summary>
    /// Every read goes through createChatNetwork, so only the first read registers log pages, sets
    /// IsSimpleClient and builds the network; later reads return the cached instance.
    /// </summary>
    public static OzChatNetwork ChatNetwork
    {
        get
        {
            return createChatNetwork();
        }
    }
    private static OzChatNetwork createChatNetwork()
    {
        if (_ChatNetwork != null)
        {
            return _ChatNetwork;
        }
        // Runs only when the network is first created, so log pages depend on LoggingEnabled as it
        // stands at that moment.
        registerLogPagesInControlPanel();
        IsSimpleClient = true;
        _ChatNetwork = new OzChatNetwork();
        return _ChatNetwork;
    }
    private static void registerLogPagesInControlPanel()
    {
        if (!OzChatClientSimple.LoggingEnabled)
        {
            return;
        }
        OzChatClientSimple.SetupLogging();
        Page_SystemEvents.RegisterLogSource("P2P Client", OzChatClientSimple.LogSource);
        Page_SystemEvents.RegisterLogSource("P2P Http", OzChatClientSimple.LogSourceCom);
        Page_SystemEvents.RegisterLogSource("P2P UDP", OzChatClientSimple.LogSourceUdp);
    }
    public const string PageName_Chat_DNS = "DNS";
    public const string PageName_Chat_Window = "Chat window";
    public const string PageName_Chat_MyComputer = "Chat station";
    public const string PageName_Chat_ClientLocal = "Chat client local";
    public const string PageName_Chat_Menu = "Chat";
    public const string PageName_Chat_ServerSetup = "Chat server setup";
    public const string PageName_Chat_AddFriend = "Add friend";
    public const string PageName_Chat_CreateGroup = "Create group";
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
    public const string PageName_ChatClientCreateGroup = "Chat client create group";
    private static OzConf_P2P _config;
    public const string ChatClientNamePrefix = "ChatClient";
    public const string DomainControllerPrefix = "DomainController";
    public const string RelayControllerPrefix = "RelayController";
    public static bool FeatureStarted = false;
    public static bool ServicesStarted = false;
    public static bool ServicesStopRequtested = false;
    /// <summary>
    /// Matches only the directory and relay prefixes. The chat client prefix is not matched, so
    /// "RelayController1" gives true and "ChatClient1" gives false.
    /// </summary>
    public static bool IsChatService(OzC c)
    {
        if (c.ID.StartsWith(OzFeatureP2P.DomainControllerPrefix))
        {
            return true;
        }
        if (c.ID.StartsWith(OzFeatureP2P.RelayControllerPrefix))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Does nothing in None mode. The featureInitialized flag makes the body run at most once per
    /// instance.
    /// </summary>
    protected override void DoInitialize()
    {
        if (OperationMode == OzChatOperationModeType.None)
        {
            return;
        }
        if (featureInitialized)
        {
            return;
        }
        featureInitialized = true;
        OzLogger.Log(LogSource, LogLevel.Information, "------------------- BOOT -------------------");
        // Must come before the first ChatNetwork read, because that read decides whether the P2P
        // log pages get registered.
        OzChatClientSimple.LoggingEnabled = Config.LogCommunication;
        ChatNetwork.Initialize();
        // Creates the "Chat" user group ahead of time, so later lookups by the same name find it.
        OzUserGroupManager.Instance.FindOrCreateGroup(PageName_Chat_Menu, true);
    }
    /// <summary>
    /// Mode taken from P2PMode at construction, or set to Client by UpgradeToClient;
    /// DowngradeFromServer reverts OperationMode to this value.
    /// </summary>
    private OzChatOperationModeType OperationModeOfKernelSetup;
    private OzChatOperationModeType OperationMode;
    private bool featureInitialized;
    /// <summary>
    /// Number of UpgradeToServer calls not yet matched by DowngradeFromServer.
    /// </summary>
    private int ServerUpgradeRequests;
    /// <summary>
    /// Only the call that brings the counter to 1 can act: with the counter at 0 the first call
    /// upgrades, and a second call raises it to 2 and returns. The mode is set before DoInitialize
    /// and DoStart, because both return early in None mode.
    /// </summary>
    public void UpgradeToServer()
    {
        ServerUpgradeRequests++;
        if (ServerUpgradeRequests > 1)
        {
            return;
        }
        if (OperationMode == OzChatOperationModeType.Server)
        {
            return;
        }
        this.OperationMode = OzChatOperationModeType.Server;
        if (!featureInitialized)
        {
            DoInitialize();
        }
        if (!OzFeatureP2P.FeatureStarted)
        {
            DoStart();
        }
    }
    /// <summary>
    /// Reverts only when the counter drops to 0 or below. For example, after two upgrades one
    /// downgrade leaves 1 and returns, and the second downgrade reverts.
    /// </summary>
    public void DowngradeFromServer()
    {
        ServerUpgradeRequests--;
        if (ServerUpgradeRequests > 0)
        {
            return;
        }
        if (OperationMode != OzChatOperationModeType.Server)
        {
            return;
        }
        // DoStop runs while OperationMode is still Server, because DoStop returns at once in None
        // mode; reassigning the mode first would skip the stop.
        if (OperationModeOfKernelSetup == OzChatOperationModeType.None)
        {
            DoStop();
        }
        this.OperationMode = OperationModeOfKernelSetup;
    }
    /// <summary>
    /// Records Client as the setup mode when it was None, so a later DowngradeFromServer reverts to
    /// Client instead of stopping. The mode itself changes only from None, since Client and Server
    /// both return early.
    /// </summary>
    public void UpgradeToClient()
    {
        if (OperationModeOfKernelSetup == OzChatOperationModeType.None)
        {
            this.OperationModeOfKernelSetup = OzChatOperationModeType.Client;
        }
        if (this.OperationMode == OzChatOperationModeType.Client)
        {
            return;
        }
        if (OperationMode == OzChatOperationModeType.Server)
        {
            return;
        }
        this.OperationMode = OzChatOperationModeType.Client;
        if (!featureInitialized)
        {
            DoInitialize();
        }
        if (!OzFeatureP2P.FeatureStarted)
        {
            DoStart();
        }
    }
    protected override void DoAddSitemapNodes()
    {
        OzFeature.RedirectDetailsPagesOfChildTypes(typeof(OzUser));
    }
    /// <summary>
    /// Loads the "P2P" configuration once from the config manager and then serves the cached
    /// object.
    /// </summary>
    public static OzConf_P2P Config
    {
        get
        {
            return _config ?? loadConfig();
        }
    }
    private static OzConf_P2P loadConfig()
    {
        bool created;
        // The created flag is not used; a new or existing configuration is treated the same way.
        _config = OzConfigManager.Instance.Select<OzConf_P2P>("P2P", out created);
        return _config;
    }
    /// <summary>
    /// Empty or null names give false. "Guest" and "admin" must match exactly, so "guest" gives
    /// false, while any name starting with one of the three prefixes, such as "ChatClient7", gives
    /// true.
    /// </summary>
    public static bool IsP2PSystemUser(string username)
    {
        if (string.IsNullOrEmpty(username))
        {
            return false;
        }
        if (username == "Guest")
        {
            return true;
        }
        if (username == "admin")
        {
            return true;
        }
        if (username.StartsWith(DomainControllerPrefix))
        {
            return true;
        }
        if (username.StartsWith(RelayControllerPrefix))
        {
            return true;
        }
        if (username.StartsWith(ChatClientNamePrefix))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Features this one relies on, returned as a fresh array on each call.
    /// </summary>
    protected override OzFeature[] DoGetDependencies()
    {
        return new OzFeature[]
        {
            OzFeatureMyComputer.Instance,
            OzFeatureEncryption.Instance,
            OzFeatureAuthentication.Instance,
            OzFeatureCommunication.Instance,
            OzFeatureServers.Instance
        };
    }
    /// <summary>
    /// Links the chat power base type to its own type selector and registers chat and remote-friend
    /// powers under their base power types.
    /// </summary>
    protected override void DoRegisterTypes()
    {
        OzEntityDescription<OzPowerChatBase>.Get.TypeSelector = typeof(OzTypeSelector_PowerChat);
        OzTypeSelector_Reg<OzPower>.RegisterType(typeof(OzPowerChatBase));
        OzTypeSelector_Reg<OzPowerSecurity>.RegisterType(typeof(OzPowerRemoteFriends));
    }
    /// <summary>
    /// Skipped in None mode or once started. The work is queued on the background CPU thread, so
    /// FeatureStarted stays false until that job runs.
    /// </summary>
    protected override void DoStart()
    {
        if (OperationMode == OzChatOperationModeType.None)
        {
            return;
        }
        if (FeatureStarted)
        {
            return;
        }
        OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzFeatureP2P/DoStart", startInBackground);
    }
    /// <summary>
    /// FeatureStarted is set before startAvailabilities, so the account powers it calls already see
    /// the feature as started.
    /// </summary>
    private void startInBackground()
    {
        FeatureStarted = true;
        ServicesStarted = false;
        ServicesStopRequtested = false;
        ServicesStarted = true;
        startAvailabilities();
        assignViewRightsForChatUsersToHelpApp();
    }
    /// <summary>
    /// Calls StartIfFeatureP2PStarted on the OzPowerAccount of each connection that has one.
    /// </summary>
    private void startAvailabilities()
    {
        foreach (OzC connection in OzConnectionManager.Instance.Select().Where(x => x.PowerHost.HasPower<OzPowerAccount>()).Query())
        {
            connection.PowerHost.GetPower<OzPowerAccount>().StartIfFeatureP2PStarted();
        }
    }
    /// <summary>
    /// The group is resolved now, while adding it to each app's allowed groups is deferred until
    /// that app has started.
    /// </summary>
    private void assignViewRightsForChatUsersToHelpApp()
    {
        OzUserGroup groupChatUsers = OzUserGroupManager.Instance.FindOrCreateGroup(PageName_Chat_Menu, true);
        OzAppHelp.Instance.ExecuteWhenStarted(delegate ()
        {
            OzAppHelp.Instance.AppSitemap.AllowedUserGroups.Add(groupChatUsers);
        });
        OzAppControlPanel.Instance.ExecuteWhenStarted(delegate ()
        {
            // Targets the first control panel sitemap child named "Help".
            OzAppControlPanel.Instance.AppSitemap.Children.FirstOrDefault(x => x.Name == "Help").AllowedUserGroups.Add(groupChatUsers);
        });
    }
    /// <summary>
    /// Walks every connection and calls StartIfFeatureP2PStarted on each account power found,
    /// skipping connections without one; this can repeat the call already made by
    /// startAvailabilities.
    /// </summary>
    protected override void DoStartCompleted()
    {
        foreach (OzC conn in OzConnectionManager.Instance.Select().Query())
        {
            OzPowerAccount power = conn.PowerHost.GetPower<OzPowerAccount>();
            if (power != null)
            {
                power.StartIfFeatureP2PStarted();
            }
        }
    }
    /// <summary>
    /// Skipped in None mode. The stop request flag is set before stopClient, and FeatureStarted is
    /// cleared only afterwards; ServicesStarted is left unchanged.
    /// </summary>
    protected override void DoStop()
    {
        if (OperationMode == OzChatOperationModeType.None)
        {
            return;
        }
        OzFeatureP2P.ServicesStopRequtested = true;
        stopClient();
        FeatureStarted = false;
    }
    /// <summary>
    /// Does nothing unless services were started by the background start job.
    /// </summary>
    private void stopClient()
    {
        if (!ServicesStarted)
        {
            return;
        }
        stopP2PAuthentication();
    }
    private void stopP2PAuthentication()
    {
    }
    /// <summary>
    /// Double-checked locking on _sync, so concurrent first reads create exactly one instance.
    /// </summary>
    public static OzFeatureP2P Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new OzFeatureP2P();
                    }
                }
            }
            return _instance;
        }
    }
    /// <summary>
    /// Both mode fields are copied from the static P2PMode at first Instance access, so later
    /// changes to P2PMode do not affect the existing instance.
    /// </summary>
    private OzFeatureP2P()
    {
        setupLogging();
        M.LogSource = OzLogSource.Create("P2P");
        OperationModeOfKernelSetup = P2PMode;
        OperationMode = P2PMode;
        FeatureStarted = false;
        ServerUpgradeRequests = 0;
        featureInitialized = false;
    }
    /// <summary>
    /// The S2S log source writes to its own file under a "P2P" folder and is kept out of the system
    /// log.
    /// </summary>
    private void setupLogging()
    {
        LogSourceS2S = OzLogSource.Create("P2PS2S");
        OzLogConsumerFile.CreateLogFile(LogSourceS2S, Path.Combine("P2P", "P2P S2S"));
        OzSystemLogger.ExcludeFromSyslog(LogSourceS2S);
        OzLogger.Log(LogSourceS2S, LogLevel.Debug, "--------------- Boot --------------------");
    }
    private static readonly object _sync = new object();
    private static OzFeatureP2P _instance;
}

/// <summary>
/// The data contract name is fixed as "OzChatUserBase", so serialized data does not depend on the
/// CLR type name.
/// </summary>
[OzA_NiceTypeName("Chat user")]
[OzA_Icon("User_TypeIcon.svg")]
[DataContract(Name = "OzChatUserBase", Namespace = "Ozeki")]
[OzA_FormHeader(DescriptionLabel = "A chat user can participate in conversations and can be a friend of other users.")]
public class OzChatUserBase : OzManagedItem { }

[OzA_NiceTypeName("Chat service")]
[OzA_Icon("OzAppChat_desktop.svg")]
[DataContract(Name = "OzC_ChatService", Namespace = "Ozeki")]
[OzA_Description("A chat service is an automated user who can perform various tasks in your chat network.")]
[OzA_FormHeader(DescriptionLabel = "A chat service can host a conversation and can provide services to users through a dialog.")]
public class OzC_ChatService : OzManagedItem { }

/// <summary>
/// Uses the solo type selector display to offer the registered chat service types.
/// </summary>
[OzA_FormHeader(DescriptionLabel = "A chat service is a program, that can interact with users through the chat network. Select the chat service you wish to install.")]
public class OzTypeSelector_ChatService : OzTypeSelector_Reg<OzC_ChatService>
{
    public OzTypeSelector_ChatService() : base() { this.TypeSelectorGPC = typeof(OzGPC_TypeSelectorDisplay_Solo); }
}

/// <summary>
/// Uses the solo type selector display to offer the registered chat user types.
/// </summary>
[OzA_FormHeader(DescriptionLabel = "Setup a chat user account, or create a chat service by selecting one of the following options.")]
public class OzTypeSelector_ChatUserBase : OzTypeSelector_Reg<OzChatUserBase>
{
    public OzTypeSelector_ChatUserBase() : base() { this.TypeSelectorGPC = typeof(OzGPC_TypeSelectorDisplay_Solo); }
}

/// <summary>
/// Transport choice for the chat network, shown as "HTTP" or "TCP" through the nice type names.
/// </summary>
public enum OzChatNetworkMode
{
    [OzA_NiceTypeName("HTTP")]
    HttpBased,
    [OzA_NiceTypeName("TCP")]
    TcpBased
};
