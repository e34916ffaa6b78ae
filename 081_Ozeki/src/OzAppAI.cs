/*
 * Registers the AI application with the gateway host by supplying its labels, icons, menu captions
 * and site map of pages. While the app runs, it watches for connections being added. When the
 * first chat account is added and a connection with ID "admin@localhost" exists, two move routes
 * are put at the top of the routing table, one in each direction between the two. StartApp2
 * subscribes to the connection manager and StopApp2 unsubscribes, so the handler only fires
 * between those calls. One instance is kept in a static field: Instance creates it lazily, and the
 * framework replaces it when it loads or creates the app.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[DataContract(Name = "OzAppAI", Namespace = "Ozeki")]
public class OzAppAI : OzAppGw
{
	public const string App_icon = "OzIcon_tech_support/083-video-call.svg";
	public const string PageName_AIBots = "AIBots";
	public const string PageName_AIModels = "AIModels";
	public const string PageName_AITools = "AITools";
	public const string PageName_AIGPU = "AIGPU";
	public const string PageName_AIChat = "AIChat";
	public const string PageName_AIAgents = "AIAgents";
	public const string PageName_AIGateway = "AIGateway";
	/// <summary>
	/// Lock object for the first creation of _instance inside Instance.
	/// </summary>
	private static readonly object sync = new object();
	private static OzAppAI _instance;

	/// <summary>
	/// Gets the name of the application.
	/// </summary>
	public override string AppName { get { return "AI"; } }

	/// <summary>
	/// Gets the subtitle text of the slogen displayed on the banner
	/// </summary>
	public override string Slogen { get { return string.Empty; } }

	public override string Icon
	{
		get
		{
			return App_icon;
		}
	}

	protected override OzAppLabeling DefaultLabel()
	{
		return OzAppLabeling_AI.Instance;
	}

	public override OzItemManager<OzConf> GetConfigManager()
	{
		return OzChatGwConfigManager.Instance;
	}

	public override bool DisplayMPMLabels()
	{
		return false;
	}

	public override OzTypeSelectorWithIcon AvailableConnectionsForInstall()
	{
		return new OzTypeSelector_AI_Agents();
	}

	public override OzTypeSelectorWithIcon AvailableAppsForInstall()
	{
		return new OzTypeSelector_AI_Applications();
	}

	protected override void createEditMenuItems(OzGSN editMenu)
	{
		editMenu.AddChildType(PageName_AIModels, typeof(Page_AIStudio_Models), OzVisibility.Visible, "OzIcon_manufacturing/040-manufacturing.svg");
	}

	protected override void createHelpMenuItems(OzGSN helpMenu)
	{
		helpMenu.AddLink("Online documentation", "http://aichat.example", "onlineDocumentation_top_menu.png");
		helpMenu.AddSeparator();
	}

	protected override void AddHome()
	{
		AppSitemap.AddChildType("Home", typeof(Page_AI_Home));
	}

	/// <summary>
	/// Builds the File, Edit and Help menus in that order under the app's site map, each holding
	/// page types that are created when the page is opened.
	/// </summary>
	public override void CreateGatewayPages()
	{
		// File Menu //
		var fileMenu = AppSitemap.AddChild("File", OzVisibility.Visible, "");
		fileMenu.AddChildType(PageName_AIChat, typeof(Page_AI_Home), OzVisibility.Visible, "MessageSettings_top_menu.svg");
		// Hidden from the menu, so this page is reached only by its page name; it receives this
		// app as its constructor argument, which matches Page_AI_Gateway(OzAppGw).
		fileMenu.AddChildTypeWithInitParam(PageName_AIGateway, typeof(Page_AI_Gateway), new object[] { this }, OzVisibility.Hidden, "");

		// Edit Menu
		var editMenuChild = AppSitemap.AddChild("Edit", OzVisibility.Visible, "");
		editMenuChild.AddChildType(PageName_AIAgents, typeof(Page_AI_Agents), OzVisibility.Visible, Icon_Toolbar_Connections());
		editMenuChild.AddChildType(PageName_AIBots, typeof(Page_AI_Chatbots), OzVisibility.Visible, "OzIcon_social_media/038-chat.svg");
		editMenuChild.AddChildType(PageName_AIModels, typeof(Page_AIStudio_Models), OzVisibility.Visible, "OzIcon_manufacturing/040-manufacturing.svg");
		editMenuChild.AddChildType(PageName_AITools, typeof(Page_AIStudio_Tools), OzVisibility.Visible, "OzIcon_manufacturing/040-manufacturing.svg");
		editMenuChild.AddChildType(PageName_AIGPU, typeof(Page_AI_GPU), OzVisibility.Visible, "OzIcon_web_hosting/analytics-1.svg");
		editMenuChild.AddSeparator();
		editMenuChild.AddChildType("Advanced", typeof(Page_AI_Advanced), OzVisibility.Visible, "OzGPC_SmartWelcome_Cog.svg");

		// Help Menu
		var helpMenu = AppSitemap.AddChild("Help", OzVisibility.Visible, "");
		helpMenu.AddChildTypeWithInitParam("About", typeof(Page_About), new object[] { this },
			OzVisibility.Visible, "Info.svg");
	}

	protected override void createDetailsPages()
	{
		AppSitemap.AddDetailsPage<OzAIModel>(true);
		AppSitemap.AddDetailsPage<OzC>(true);
		AppSitemap.AddDetailsPage<OzAIModel>(true);
		AppSitemap.AddDetailsPage<OzAINode>(true);
		AppSitemap.AddDetailsPage<OzC_ChatBotAI_Chat>(true);
	}

	private void startAccountMonitor()
	{
		// From here on, every item added to the connection manager calls
		// Instance_OnConnectionConnected, until stopAccountMonitor removes the same delegate.
		OzConnectionManager.Instance.OnItemAdded += Instance_OnConnectionConnected;
	}

	private void stopAccountMonitor()
	{
		OzConnectionManager.Instance.OnItemAdded -= Instance_OnConnectionConnected;
	}

	/// <summary>
	/// Non-chat connections return before any query. The count is taken after the add, so 1 means
	/// the new item is the only chat account. For example, adding a second chat account gives 2,
	/// and no routes are created.
	/// </summary>
	private void Instance_OnConnectionConnected(object sender, OzEventArgs<OzC> e)
	{
		var item = e.Item;
		if (item is not IOzChatAccount) return;
		var chatAccountCount = OzConnectionManager.Instance.Select().Where(x => x is IOzChatAccount).Query().Count;
		if (chatAccountCount != 1) return;

		createDefaultRouteForAdmin(item);
	}

	private void createDefaultRouteForAdmin(OzC c)
	{
		// When no connection has this ID, the null check ends without creating routes.
		var admin = OzConnectionManager.Instance.Select().Where(x => x.ID == "admin@localhost").First();
		if (admin == null) return;

		// The first rule has the new account as its first endpoint and the admin as its second;
		// the second rule reverses them.
		createDefaultRoute("in_admin", c, admin);
		createDefaultRoute("out_admin", admin, c);
	}

	private void createDefaultRoute(string name, OzC a, OzC b)
	{
		var route = new OzRoutingRule(name, a, b, OzRoutingAction.Move, false, false);
		// Insertion at index 0 puts each rule ahead of existing ones, so "out_admin", inserted
		// after "in_admin", ends up first in the table.
		OzRoutingRuleManager.Instance.Insert(0, route);
	}

	protected override void StartApp2()
	{
		// Logging is set up before the monitor is started.
		OzChatClientSimple.SetupLogging();
		startAccountMonitor();
	}

	protected override void StopApp2()
	{
		stopAccountMonitor();
	}

	public override string Icon_Toolbar_Connections()
	{
		return "OzIcon_business_and_people/008-connection.svg";
	}

	public override string Icon_ConnectionPanelTitle()
	{
		return Icon_Toolbar_Connections();
	}

	public override string Text_Connection()
	{
		return "AI agent";
	}

	public override string Text_ConnectionPanelTitle()
	{
		return "AI agents";
	}

	public override string Text_ConnectionPanelAdd()
	{
		return "Add new AI agent...";
	}

	public override string Icon_AppPanelTitle()
	{
		return "OzIcon_social_media/038-chat.svg";
	}

	public override string Text_Application()
	{
		return "AI chat bot";
	}

	public override string Text_AppPanelTitle()
	{
		return "AI chat bots";
	}

	public override string Text_AddPanelAdd()
	{
		return "Add new AI chat bot...";
	}

	protected override string menuNameOfConnections()
	{
		return "AI Agents";
	}

	protected override string menuNameOfConnectionInstall()
	{
		return "Install AI Agent";
	}

	protected override string menuNameOfApps()
	{
		return "AI Chat Bots";
	}

	protected override string menuNameOfAppInstall()
	{
		return "Install AI chatbot";
	}

	protected override OzGPC CreateToolBar()
	{
		return new OzGPC_ToolbarForAIStudio(this, new OzGPC_AIStudio_TopRightTabControl());
	}

	/// <summary>
	/// Gets the single instance of the class.
	/// </summary>
	public static OzAppAI Instance
	{
		// Double-checked locking: the outer test skips the lock once the instance exists, and the
		// inner test stops two threads that both passed the outer test from constructing twice.
		get
		{
			if (_instance == null)
			{
				lock (sync)
				{
					if (_instance == null)
					{
						_instance = new OzAppAI();
					}
				}
			}

			return _instance;
		}
	}

	protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
	{
		// The loaded or created object overwrites _instance, so Instance returns it from then on
		// instead of building its own.
		_instance = this;
	}

	/// <summary>
	/// Private, so code outside the class gets the app through Instance.
	/// </summary>
	private OzAppAI() : base()
	{
	}
}
