using System;
using System.Linq;
using Ozeki.PBX;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzAppPbx", Namespace = "Ozeki")]
	public class OzAppPbx : OzApp
	{
		// Page IDs
		public const string PageName_Extensions		= "Extensions";
		public const string PageName_OutsideLines	= "Outside lines";
		public const string PageName_DialPlan		= "Dial plan";
		public const string PageName_Calls			= "Calls";
		public const string PageName_Advanced		= "Advanced";

		public const string PageName_Services		= "Services";		// Advanced subpages
		public const string PageName_Users			= "Users";
		public const string PageName_Blacklist		= "IP Blacklist";	// Advanced subpages

		public const string PageName_Activation		= "Activation";
		public const string PageName_SystemStatus	= "System status";

		public const string PageName_InstallSoloWithInformation = "InstallSolo";
		public const string PageName_InstallOutsideLines        = "InstallOutsideLines";
		public const string PageName_InstallExtensions	        = "InstallExtensions";

		// IDs
		private const string PBXPanelHomeID = "PBX_Home_NavigationPanel";
		private const string PBXPanelAdvancedID = "PBX_Advanced_NavigationPanel";

		public const string Desktop_icon = "ozphone-system-desktop.svg";

		/// <summary>
		/// Also used as the site map node name, URL prefix and encoded path segment, so changing it
		/// changes every app link.
		/// </summary>
		public override string AppName { get { return @"Phone System"; } }

		private string _nameEncoded = null;
		/// <summary>
		/// Cached URL-encoded AppName used to match incoming raw URLs; an empty result is
		/// recomputed on each read.
		/// </summary>
		public string NameEncoded
		{
			get
			{
				if (String.IsNullOrEmpty(_nameEncoded))
					_nameEncoded = OzHttpUtility.UrlEncode(AppName);
				return _nameEncoded;
			}
		}

		public override string Slogen { get { return @"PBX system for people and devices."; } }

		public override string Icon { get { return Desktop_icon; } }

		#region Singleton
		private static readonly object sync = new object();
		private static OzAppPbx _instance = null;
		/// <summary>
		/// Double-checked lock. The instance may later be replaced by the one the host loads or
		/// creates.
		/// </summary>
		public static OzAppPbx Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (sync)
					{
						if (_instance == null)
							_instance = new OzAppPbx(); // empty constructor must be visible within this class
					}
				}
				return _instance;
			}
		}
		#endregion Singleton

		#region Construction
		/// <summary>
		/// The PBX app uses the shared labeling singleton, so brand and version come from one
		/// place.
		/// </summary>
		protected override OzAppLabeling DefaultLabel() { return OzAppLabeling_Pbx.Instance; }

		private OzAppPbx()
		{
		}

		/// <summary>
		/// Points the singleton at the object the host actually loaded or created, so Instance and
		/// the host share one app object.
		/// </summary>
		protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
		{
			_instance = this;
		}

		#endregion Construction

		#region IOzAppCreatePages
		/// <summary>
		/// The rewriter is registered first so redirects are active before any page of the app is
		/// reachable.
		/// </summary>
		public override void CreatePages()
		{
#if URL_REWRITER
			OzHttpRequestFilterURLRewriter.Instance.AddRewriter(urlRewriter);
#endif


			AppSitemap = OzSiteMap.Instance.AddChild(AppName);
			AppSitemap.Prefix = AppName;
			// Only administrators may open any page under this app.
			AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			AppSitemap.SetTitle(new OzGPC_SessionContainer<OzGPC_TitleBarWithX>() { InitParam = new object[] { this } });
			AppSitemap.SetToolbar(new OzGPC_SessionContainer<OzGPC_Toolbar_Pbx>() { InitParam = new object[] { this } });
			AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));
			addPages();
			addDetailsPages();
		}

		/// <summary>
		/// Tab links such as "Home&amp;PBX_Home_NavigationPanel_SelectedPanel=Extensions" open
		/// Page_PBX_Home with a given panel preselected. The suffix must equal a panel header added
		/// in Page_PBX_Home, and the panel ID must equal its PAGE_ID.
		/// </summary>
		private void addPages()
		{
			AppSitemap.AddChild("File", OzVisibility.Visible).AddChildType("Home", typeof(Page_PBX_Home), OzVisibility.Visible, "home.svg");
			OzGSN connectionsTabPage	= AppSitemap.AddChild("Connections", OzVisibility.Visible);
			string connectionsPage_tabLink = "Home" + "&" + PBXPanelHomeID + "_SelectedPanel=";
			connectionsTabPage.AddChildType(connectionsPage_tabLink + PageName_Extensions, PageName_Extensions, typeof(Page_PBX_Home),
				OzVisibility.Visible, "ozpbx-extension-type-icon.svg");
			connectionsTabPage.AddChildType(connectionsPage_tabLink + PageName_OutsideLines, PageName_OutsideLines, typeof(Page_PBX_Home),
				OzVisibility.Visible, "oz-outside-line-icon.svg");
			connectionsTabPage.AddChildType(connectionsPage_tabLink + PageName_DialPlan, PageName_DialPlan, typeof(Page_PBX_Home),
				OzVisibility.Visible, "Page_Routing_icon.svg");
			connectionsTabPage.AddChildType(connectionsPage_tabLink + PageName_Calls, PageName_Calls, typeof(Page_PBX_Home),
				OzVisibility.Visible, "OzTelephone_TypeIcon.svg");

			// Registered hidden so the Features links that name "Advanced" have a target without a
			// separate menu entry.
			AppSitemap.AddChildType(PageName_Advanced, typeof(Page_PBX_Advanced), OzVisibility.Hidden);
			// advanced is no smenu with parameter settings, because the navigation is placed inside page and because of the prefix is stored in both (hidden) the smenu and the form
			OzGSN advancedTabPage	= AppSitemap.AddChild("Features", OzVisibility.Visible);
			// The prefix must match Page_PBX_Advanced.PAGE_ID, and the suffix must match the
			// navigation entry names of its pages.
			string featuresPage_tabLink = "Advanced" + "&" + PBXPanelAdvancedID + "_SelectedPanel=";
			advancedTabPage.AddChildType("Events", "Events", typeof(Page_PBX_EventsTab), OzVisibility.Visible, "sysevents_top_menu.svg");
			advancedTabPage.AddChildType(featuresPage_tabLink + PageName_Services, PageName_Services, typeof(Page_PBX_Advanced), OzVisibility.Visible, "OzSystemConfig_icon.svg");
			advancedTabPage.AddChildType(PageName_Users, PageName_Users, typeof(Page_AuthenticationSettings), OzVisibility.Visible, "TwoUsers_top_menu.svg");
			advancedTabPage.AddChildType(featuresPage_tabLink + PageName_Blacklist, PageName_Blacklist, typeof(Page_PBX_Advanced), OzVisibility.Visible, "oz-list-icon.svg");

			OzGSN helpTabPage = AppSitemap.AddChild("Help", OzVisibility.Visible);
			helpTabPage.AddLink(@"Online help", @"http://www.pbxvendor.example/", "OzContactDetail_Webpage.svg");
#if PRODUCT_ACTIVATION
			helpTabPage.AddChildType(PageName_Activation, PageName_Activation, typeof(Page_ProductActivation), OzVisibility.Visible, "ProductActivation_top_menu.svg");
#endif
			helpTabPage.AddChildTypeWithInitParam(@"About", typeof(Page_About), new[] { this }, OzVisibility.Visible, "Info.svg");
		}

		private void addDetailsPages()
		{
			AppSitemap.AddDetailsPage<OzC>(true);
			AppSitemap.AddDetailsPage<OzSrv>(typeof(Page_SrvDetails), true);
		}

		#endregion IOzAppCreatePages

		#region URL Rewriting & Redirection
		/// <summary>
		/// Returning null leaves the request URL unchanged.
		/// </summary>
		private string urlRewriter(IOzHttpListenerContext context)
		{
			string rawUrl = context.Request.RawUrl;

			string url;
			if (redirectToRouting(context, rawUrl, out url))
			{
				return url;
			}


			return null;
		}

		/// <summary>
		/// Old routing-rule detail links are redirected to the dial plan page, but only for rules
		/// whose source is a PBX extension. Other rules and unknown names fall through.
		/// </summary>
		private bool redirectToRouting(IOzHttpListenerContext context, string inputURL, out string redirectURL)
		{
			string linkStart_RuleDetails = "/" + NameEncoded + "/?a=Home&Settings_NavigationPanel_SelectedPanel=Routes&name=";
			if (inputURL.StartsWith(linkStart_RuleDetails))
			{
				// The remainder of the URL is the URL-encoded rule name, for example "My%20rule"
				// becomes "My rule".
				string routeToRedirect = OzHttpUtility.UrlDecode(inputURL.Substring(linkStart_RuleDetails.Length));
				OzRoutingRule routerObject = OzRoutingRuleManager.Instance.FirstOrDefault(x => x.Name == routeToRedirect);
				if (routerObject != null)
				{
					string newUrl = "/" + OzHttpUtility.UrlEncode(AppName) + "/?a=";
					if ((routerObject.Source is IOzPbxExtension) || (routerObject.Source is OzC_AnyPbxExtension))
					{
						newUrl += "Dial plan" + "&name=" + OzHttpUtility.UrlEncode(routeToRedirect);
						context.Response.Redirect(newUrl);
					}
				}
			}
			redirectURL = "";
			return false;
		}

		#endregion URL Rewriting & Redirection
	}
}
