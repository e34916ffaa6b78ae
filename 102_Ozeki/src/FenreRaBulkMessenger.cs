/*
 * Defines the bulk messaging application as a lazily created singleton that the hosting framework
 * sets up through overridable hooks. CreatePowers registers the enabled features, and CreateApp
 * builds the dialer job manager and makes it the default manager for OzDialerJob items.
 * CreatePages builds an administrator-only sitemap with File, Edit and Help menus, hidden home and
 * quick-start entries, and a details page per item type. Submit results for delivery tasks are
 * forwarded to the dialer job manager, so CreateApp must run before any of them arrive.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "FenreRaBulkMessenger", Namespace = "Ozeki")]
	public class FenreRaBulkMessenger : OzApp
	{
		/// <summary>
		/// Lock object that guards only the first creation of the singleton.
		/// </summary>
		private static readonly Object sync = new Object();
		/// <summary>
		/// Set either by Instance on first access or by the framework's load or create hook,
		/// whichever runs.
		/// </summary>
		private static FenreRaBulkMessenger _instance;

		public const string Desktop_icon = "FenreRaDialer_desktop.svg";

		public OzDialerJobManager<OzDialerJob> DialerJobManager;

		protected override bool IsLogToFile()
		{
			return true;
		}

		public static FenreRaBulkMessenger Instance
		{
			get
			{
				// The unlocked check skips the lock once the instance exists; the locked check
				// below stops two threads that both saw null from each creating an instance.
				if (null == _instance)
				{
					lock (FenreRaBulkMessenger.sync)
					{
						if (null == _instance)
						{
							_instance = new FenreRaBulkMessenger();
						}
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// Private, so code outside the class reaches the app through Instance.
		/// </summary>
		private FenreRaBulkMessenger() : base() { }

		protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
		{
			// Once the framework has loaded or created this object, it becomes the object Instance
			// returns, replacing any earlier one.
			_instance = this;
		}

		protected override void CreatePowers()
		{
			this.CreatePower(typeof(OzPowerFolderListNice));
			this.CreatePower(typeof(OzPowerEventLog));
			this.CreatePower(typeof(OzPowerMessaging_MPM));
			this.CreatePower(typeof(OzPowerMessaging_Odometer));
			this.CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
		}

		public override string ProductCode
		{
			// License lookups use this key, as the signature settings and the license text area do
			// through Instance.ProductCode.
			get { return "OZ2DLR"; }
		}

		public override string AppName
		{
			get { return "Bulk Messenger"; }
		}

		public override string Slogen
		{
			get { return "Professional Bulk SMS, E-mail and Voice call system"; }
		}

		public override string Icon
		{
			get { return FenreRaBulkMessenger.Desktop_icon; }
		}

		public override OzItemManager<OzConf> GetConfigManager()
		{
			return OzBulkMessengerConfigManager.Instance;
		}

		protected override void CreateApp()
		{
			// Must run before any ProcessSubmit* call below, because those dereference
			// DialerJobManager without a null check.
			this.DialerJobManager = new OzDialerJobManager<OzDialerJob>(this);
			// Registers the manager as the default for OzDialerJob, so jobs are stored and
			// resolved through this app's manager.
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzDialerJob), this.DialerJobManager, true);
		}

		protected override void StartApp() { }

		public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
		{
			// Forwards the accepted task to the job manager, which owns the job state.
			this.DialerJobManager.ProcessSubmitAccepted(task);
		}

		public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
		{
			this.DialerJobManager.ProcessSubmitRejected(task);
		}

		public override void ProcessSubmitProgress(OzMessageDeliveryTask task)
		{
			this.DialerJobManager.ProcessSubmitProgress(task);
		}

		public const string QuickStart = "QuickStart";
		public const string PageName_Jobs = "Send";

		public override void CreatePages()
		{
			// The root node is hidden, uses the app name as its URL prefix and admits only the
			// administrators group.
			this.AppSitemap = OzSiteMap.Instance.AddChild(this.AppName, OzVisibility.Hidden);
			this.AppSitemap.Prefix = this.AppName;
			this.AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			this.AppSitemap.SetTitle(new OzGPC_SessionContainer<OzGPC_TitleBarWithX>() { InitParam = new object[] { this } });
			this.AppSitemap.SetMenu(new OzGPC_AppMenu(this.CreateMenu()));
			this.AppSitemap.SetToolbar(new OzGPC_ToolbarForBulkMessenger(this, null));

			OzGSN file = this.AppSitemap.AddChild("File");
			file.AddChildType("Home", typeof(Page_Home_BulkMessenger), visibility: OzVisibility.Visible, icon: "Home.svg");

			OzGSN edit = this.AppSitemap.AddChild("Edit");
			edit.AddChildType("System settings", "System settings", typeof(Page_Settings_BulkMessenger), visibility: OzVisibility.Visible, icon: "OzGPC_SmartWelcome_Cog.svg");
			edit.AddChildType("Addressbook", typeof(Page_Addressbooks_BulkMessenger), visibility: OzVisibility.Visible, icon: "AddressBook_top_menu.svg");
			edit.AddChildType("Message templates", typeof(Page_Messages_BulkMessenger), visibility: OzVisibility.Visible, icon: "Envelope_top_menu.svg");
			edit.AddChildType("Connections", typeof(Page_HumanConnections_BulkMessenger), visibility: OzVisibility.Visible, icon: "PowerCord_top_menu.svg");
			// Uses the PageName_Jobs constant rather than a literal, so other code can refer to
			// this page by the same name.
			edit.AddChildType(FenreRaBulkMessenger.PageName_Jobs, typeof(Page_Send_BulkMessenger), visibility: OzVisibility.Visible, icon: "RunJobs_top_menu.svg");
			
			OzGSN help = this.AppSitemap.AddChild("Help");
			help.AddChildType("Help", typeof(Page_HelpApp_About), visibility: OzVisibility.Visible, icon: "Info.svg");
			help.AddChildTypeWithInitParam("About", typeof(Page_About), new FenreRaLabeling_BulkMessenger[] { FenreRaLabeling_BulkMessenger.Instance }, visibility: OzVisibility.Visible, icon: "OzekiLogo_top_menu.svg");

			// Hidden entries let the framework reach the home and quick-start page types without a
			// menu item.
			this.AppSitemap.AddChildType(OzA_NiceTypeName.Get(OzPageType.Home), typeof(Page_Home_BulkMessenger), OzVisibility.Hidden);
			this.AppSitemap.AddChildType(OzA_NiceTypeName.Get(OzPageType.QuickStart), typeof(Page_BulkMessenger_Home), OzVisibility.Hidden);

			this.createDetaisPages();
		}

		/// <summary>
		/// Maps each item type to the page that shows its details; contacts and dialer contacts
		/// share one page, and the address book and content entries give no page type.
		/// </summary>
		private void createDetaisPages()
		{
			this.AppSitemap.AddDetailsPage<OzC>(typeof(Page_ConnectionDetails));
			this.AppSitemap.AddDetailsPage<OzContact>(typeof(Page_ContactDetails));
			this.AppSitemap.AddDetailsPage<OzContactDialer>(typeof(Page_ContactDetails));
			this.AppSitemap.AddDetailsPage<OzAddressBook>();
			this.AppSitemap.AddDetailsPage<OzContent>();
			this.AppSitemap.AddDetailsPage<OzDialerJob>(typeof(Page_BulkMessenger_DialerJob_SendDetails));
			this.AppSitemap.AddDetailsPage<OzMessageDeliveryTask>(typeof(OzGPC_EnvelopeDeliveryTaskDetails));
		}
	}
}
