/*
 * Registers the Diagnostics app with the application framework: its name, icon, labeling, a log
 * file, the File and Help sitemap, and a toolbar of page icons, an on/off pair for diagnostics and
 * a clock. StartApp sets up logging, CreateGuiPages builds the sitemap and CreateToolbarButtons
 * builds the toolbar. The Enable and Disable buttons share the two button fields and
 * OzFeatureMyComputer.EnableDiagnostics, so each click updates both buttons together. Instance is
 * a lazily built singleton, but PerformInitLoadedOrCreated2 replaces it with whatever object the
 * framework loads or creates.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Admin.Setup;
using Ozeki.Admin.Status;
using Ozeki.ApplicationFramework;
using Ozeki.BasicControls;
using Ozeki.Gui;
using Ozeki.Libs.Ajax;
using Ozeki.Libs.BasicSecurity;
using Ozeki.Libs.Common;
using Ozeki.Libs.MessageRouter;
using Ozeki.Libs.Rtp;
using Ozeki.Terminal;

namespace Ozeki
{
	/// <summary>
	/// The data contract name and namespace are given explicitly, so serialized app state keeps
	/// this contract name even if the class is renamed.
	/// </summary>
	[DataContract(Name = "FenreRaDiagnostics", Namespace = "Ozeki")]
	public class FenreRaDiagnostics : OzApp
	{
		#region Constants

		//--------------------------------------------------------------------
		//		CONSTANTS
		//--------------------------------------------------------------------
		public const string SystemSubMenu = "Home&System_SelectedPanel";
		public const string PageName_Refresh = "Refresh";
		public const string PageName_Update = "Update";
		public const string PageName_Preview = "Preview";
		/// <summary>
		/// Hardware and Engine serve both as File sitemap child names in CreateGuiPages and as
		/// toolbar icon keys and captions in CreateToolbarButtons, so changing one value changes
		/// both places.
		/// </summary>
		public const string PageName_Hardware = "Hardware";
		public const string PageName_Engine = "Engine";
		public const string PageName_Account = "Account";

		//--------------------------------------------------------------------
		//		ICONS
		//--------------------------------------------------------------------
		public const string Desktop_icon = "BarChart_top_menu.svg";

        #endregion Constants

		//--------------------------------------------------------------------
		//		OzApp base class elements
		//--------------------------------------------------------------------
		#region OzApp base class elements

		//--------------------------------------------------------------------
		//		If necessary, add resouces to System / Hardware monitor
		//--------------------------------------------------------------------
		private void addResourcesMonitorMenuItems(OzGSN systemMenu)
		{

			// At the moment, these tools are not available for UWP
			if (CyneTraWindows.IsRunningOnXamarin()) return;

			// Each key is SystemSubMenu, "=", and the panel enum cast to int. For example, the CPU
			// entry is "Home&System_SelectedPanel=" followed by the CPU member's integer value. On
			// Xamarin the method returns early, so none of these entries are added.
			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.CPU, "CPU", typeof(Page_SystemInformation), OzVisibility.Visible, "CPU_top_menu.svg");

			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.Ram, "Memory", typeof(Page_SystemInformation), OzVisibility.Visible, "RAM_top_menu.svg");
			
			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.Network, "Network", typeof(Page_SystemInformation), OzVisibility.Visible, "www_icon.svg");

			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.Hdd, "Disk", typeof(Page_SystemInformation), OzVisibility.Visible, "CD_top_menu.svg");

			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.Environment, "Environment details", typeof(Page_SystemInformation), OzVisibility.Visible, "environment_top_menu.svg");

			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.UsedPorts, "Used ports", typeof(Page_SystemInformation), OzVisibility.Visible, "UsedPorts_top_menu.svg");
			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.TCPConnections, "TCP connections", typeof(Page_SystemInformation), OzVisibility.Visible, "UsedPorts_top_menu.svg");
			// Unlike the other entries, the Message engine key opens Page_ControlPanel_Home rather
			// than Page_SystemInformation, while still carrying a SelectedPanelType value.
			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.MessageMonitor, "Message engine", typeof(Page_ControlPanel_Home), OzVisibility.Visible, "Page_Engine_top_menu.svg");
			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.Threads, "Threads", typeof(Page_SystemInformation), OzVisibility.Visible, "Threads_TypeIcon.svg");
			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.ItemManagers, "Item managers", typeof(Page_SystemInformation), OzVisibility.Visible, "grid.svg");
			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.ScheduledEvents, "Scheduled events", typeof(Page_SystemInformation), OzVisibility.Visible, "Clock_TypeIcon.svg");
			systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.HttpSessions, "Http sessions", typeof(Page_SystemInformation), OzVisibility.Visible, "Cloud_TypeIcon.svg");
            systemMenu.AddChildType(SystemSubMenu + "=" + (int)Page_SystemInformation_Base.SelectedPanelType.LoadedAssemblies, "Loaded assemblies", typeof(Page_SystemInformation), OzVisibility.Visible, "Extension_TypeIcon.svg");
        }
		#endregion OzApp base class elements

		#region OzApp Common particulars
		//--------------------------------------------------------------------
		//		AppName
		//--------------------------------------------------------------------
		//---------------------------------------------------------------
		public override string AppName
		//---------------------------------------------------------------
		{
			get
			{
				// CreateToolbarButtons also builds its link from this value, so every toolbar icon
				// points at "/Diagnostics".
				return "Diagnostics";
			}
		}


		//--------------------------------------------------------------------
		//		Icon
		//--------------------------------------------------------------------
		//---------------------------------------------------------------
		public override string Icon
		//---------------------------------------------------------------
		{
			get
			{
				return Desktop_icon;
			}
		}

		//--------------------------------------------------------------------
		//		MessagingMode
		//--------------------------------------------------------------------
		//---------------------------------------------------------------
		public override OzMessagingModeType MessagingMode
		//---------------------------------------------------------------
		{
			get
			{
				// The app is reported to the framework as NonMessaging.
				return OzMessagingModeType.NonMessaging;
			}
		}

		#endregion OzApp Common particulars


		//--------------------------------------------------------------------
		//		DefaultLabel
		//--------------------------------------------------------------------
		//---------------------------------------------------------------
		protected override OzAppLabeling DefaultLabel()
		//---------------------------------------------------------------
		{
			// Pairs the app with the labeling singleton, whose AppType in turn returns this class.
			return FenreRaLabeling_Diagnostics.Instance;
		}
		
		//--------------------------------------------------------------------
		//		Start and stop services
		//--------------------------------------------------------------------
		//---------------------------------------------------------------
		protected override void StartApp()
		//---------------------------------------------------------------
		{
			// Logging is the only work done at start; StopApp has nothing to undo.
			setupLogging();

		}

		private void setupLogging()
		{
			// The log source is created first because the next two calls take it as an argument.
			// It is kept off the system log and written to its own file, which Path.Combine places
			// under a "Diagnostics" folder.
			M.LogSource = OzLogSource.Create("Diagnostics");
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
			OzLogConsumerFile.CreateLogFile(M.LogSource, System.IO.Path.Combine("Diagnostics", "AppStore.txt"));
		}

		//---------------------------------------------------------------
		protected override void StopApp()
		//---------------------------------------------------------------
		{

		}


		//--------------------------------------------------------------------
		//		CreateGuiPages
		//--------------------------------------------------------------------
		//---------------------------------------------------------------
		protected override void CreateGuiPages()
		//---------------------------------------------------------------
		{
			//----------------------------
			//	FILE
			//----------------------------
			OzGSN file = AppSitemap.AddChild("File", OzVisibility.Hidden);
			// The File node itself is hidden, but its three children are visible pages: Home and
			// Hardware, plus Engine, which uses the page type Page_RouterSubmitRefs.
			file.AddChildType("Home", typeof(Page_SystemInformation), OzVisibility.Visible, "Home.svg");
			file.AddChildType(PageName_Hardware, typeof(Page_Hardware), OzVisibility.Visible, "OzIcon_tech_support/038-cd.svg");
			file.AddChildType(PageName_Engine, typeof(Page_RouterSubmitRefs), OzVisibility.Visible, "Page_Engine_top_menu.svg");

            //----------------------------
            // HELP 
            //----------------------------
            OzGSN help = AppSitemap.AddChild("Help", OzVisibility.Hidden);
			// The About page receives this app object as its constructor parameter, so it can read
			// the app's own properties.
			help.AddChildTypeWithInitParam("About", typeof(Page_About), new object[] { this }, OzVisibility.Visible, "Info.svg");
			createDetailsPages();
		}

		private void createDetailsPages()
		{

		}

		#region OzWebPage
		//--------------------------------------------------------------------
		//		CreateToolbarButtons
		//--------------------------------------------------------------------
		//---------------------------------------------------------------
		protected override void CreateToolbarButtons()
		//---------------------------------------------------------------
		{
			// Every toolbar icon below uses this same URL and opens it in the current page
			// (_self). The icons are told apart by their keys, not by their links.
			string URL = "/" + this.AppName;

			//---------------------
			// Default settings
			//---------------------
			Toolbar.AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home"), false, false, URL, OzTargetPage._self);

			// Add icon to the toolbar
			Toolbar.AddIcon(PageName_Hardware, new OzGPC_ToolbarButton("OzIcon_tech_support/038-cd.svg", PageName_Hardware), false, false, URL, OzTargetPage._self);
			Toolbar.AddIcon(PageName_Engine, new OzGPC_ToolbarButton("Page_Engine_top_menu.svg", PageName_Engine), false, false, URL, OzTargetPage._self);

			Toolbar.AddSeparator();

			//	Turn on/off status engine
			AddOnOffButton();

			Toolbar.AddSeparator();

			// About differs from the other icons in passing true as its second flag.
			Toolbar.AddIcon("About", new OzGPC_ToolbarButton("Info.svg", "About", "About"), false, true, URL, OzTargetPage._self);

			// The clock goes in the right-hand toolbar area instead of the icon list.
			Toolbar.SetRightContent(createClock());

		}

		/// <summary>
		/// Add turn on/off button
		/// </summary>
		private void AddOnOffButton()
		{
			// The on button is created and added before the off button. Both fields must be set
			// before either click handler runs, because each handler toggles both buttons.
			Toolbar.AddIcon(createButtonOn(), false, false);
			Toolbar.AddIcon(createButtonOff(), false, false);
		}

		/// <summary>
		/// Set by createButtonOn and read by both click handlers.
		/// </summary>
		OzGPC_ToolbarButton _buttonOn;
		/// <summary>
		/// Create turn on button
		/// </summary>
		private OzGPC_ToolbarButton createButtonOn()
        {
			_buttonOn = new OzGPC_ToolbarButton("Play_Icon.svg", "Enable");

			// The starting states follow EnableDiagnostics. When it is true, Enable starts
			// disabled; createButtonOff disables Disable when it is false. As a result, exactly
			// one of the two buttons starts enabled.
			if (OzFeatureMyComputer.EnableDiagnostics)
				_buttonOn.Enabled = false;

			// The script type is set before OnClick is attached, so the click is sent as an Ajax
			// GET and handled by buttonEnable_Click on the server.
			_buttonOn.JS.InitScript(Ozeki.Libs.Ajax.OzScriptType.jQueryGetAjax);

			_buttonOn.JS.OnClick += buttonEnable_Click;

			return _buttonOn;
        }

        private void buttonEnable_Click(object sender, Libs.Ajax.OzAjaxUpdateArgs e)
        {
			// The setting is saved first, then the user is told that a service restart is needed.
			// After that, the in-memory flag is set and the buttons are swapped.
			OzFeatureMyComputer.TurnOnDiagnostics();

			OzGPC_ListDialog.ShowMessage(Toolbar, OzDialogType.Info, "Diagnostics Enabled. Please restart the Ozeki service for changes to take effect");

			OzFeatureMyComputer.EnableDiagnostics = true;
			_buttonOn.Enabled = false;
			_buttonOff.Enabled = true;
			// Both buttons are refreshed so the browser shows the swapped enabled states without
			// reloading the page.
			_buttonOn.Refresh();
			_buttonOff.Refresh();
		}

		/// <summary>
		/// Set by createButtonOff; it mirrors _buttonOn.
		/// </summary>
		OzGPC_ToolbarButton _buttonOff;

		/// <summary>
		/// Create turn off button
		/// </summary>
		private OzGPC_ToolbarButton createButtonOff()
        {
			_buttonOff = new OzGPC_ToolbarButton("Pause_Icon.svg", "Disable");
			if(!(OzFeatureMyComputer.EnableDiagnostics))
				_buttonOff.Enabled = false;

			_buttonOff.JS.InitScript(Ozeki.Libs.Ajax.OzScriptType.jQueryGetAjax);
			_buttonOff.JS.OnClick += buttonDisable_Click;

			return _buttonOff;
        }

        private void buttonDisable_Click(object sender, Libs.Ajax.OzAjaxUpdateArgs e)
        {
			// Mirror of buttonEnable_Click: the feature is turned off and the user is told to
			// restart the service. Then the flag is cleared, Enable becomes active again, and
			// Disable is greyed out.
			OzFeatureMyComputer.TurnOffDiagnostics();


			OzGPC_ListDialog.ShowMessage(Toolbar, OzDialogType.Info, "Diagnostics Disabled. Please restart the Ozeki service for changes to take effect");

			OzFeatureMyComputer.EnableDiagnostics = false;
			_buttonOn.Enabled = true;
			_buttonOff.Enabled = false;
			_buttonOn.Refresh();
			_buttonOff.Refresh();
		}

		/// <summary>
		/// Builds the clock shown on the right of the toolbar. It is hidden on small screens and
		/// pulled up 20px with a negative top margin. CSSUpdate applies both CSS changes.
		/// </summary>
		private OzGPC createClock()
        {
			OzGPC gpc = new OzGPC_DateTimeClock();
            gpc.HideIfScreenSmall = true;
            gpc.CSS.Box.MarginTop = "-20px";
            gpc.CSSUpdate();

            return gpc;
        }
		#endregion OzWebPage
		#region Singelton

		//Singleton
		private static readonly object sync = new object();
		/// <summary>
		/// Backing field for Instance. PerformInitLoadedOrCreated2 can also overwrite it.
		/// </summary>
		private static FenreRaDiagnostics _instance;

		//---------------------------------------------------------------
		public static FenreRaDiagnostics Instance
		//---------------------------------------------------------------
		{
			get
			{
				// Double-checked creation: the outer null test skips the lock once the field is
				// set, and the inner test stops a second thread from creating another object after
				// it gets the lock.
				if (_instance == null)
				{
					lock (sync)
					{
						if (_instance == null)
						{
							_instance = new FenreRaDiagnostics();
						}
					}
				}
				return _instance;
			}
		}


		//---------------------------------------------------------------
		private FenreRaDiagnostics() { }
		/// <summary>
		/// Adds no cleanup of its own and passes disposal straight to the base class.
		/// </summary>
		protected override void SafeDispose()
		{
			base.SafeDispose();
		}

        #endregion Singelton

        /// <summary>
        /// Runs when the framework loads or creates the app. Whichever object it has becomes the
        /// one returned by Instance, replacing any object Instance created earlier.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }
    }
}
