/*
 * Registers a diagnostics app with the host framework. A labeling singleton supplies brand,
 * product, version and description text. The app class uses OzApp overrides to build its sitemap
 * pages, toolbar and log source. The toolbar's Enable and Disable buttons are kept in two fields,
 * so each click handler can switch both buttons' enabled state and refresh them together. Both
 * classes create a static instance lazily under a lock, and the app class also points its instance
 * at whichever object the framework loads or creates.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki{
	/// <summary>
	/// Supplies fixed labeling strings for the diagnostics app. Its constructor is private, so code
	/// outside the class gets it through Instance.
	/// </summary>
	[DataContract(Name="FenreRaLabeling_Diagnostics", Namespace="Ozeki")]
	public class FenreRaLabeling_Diagnostics:OzAppLabeling
	{ 
		//Properties
		private string _version;
		public override string BrandName
		{get{ return "OZEKI"; }}
		public override string ProductName
		{get{ return "Diagnostics"; }}
		public override Type AppType
		{get{ return typeof(FenreRaDiagnostics); }}
		public override string Version
		{get{ 
				
				// After the first read the cached string is returned, so MasterVersion is
				// formatted only once, using ToString(3) for three version fields.
				if(_version!=null) return _version;
				_version = OzFeatureMyComputer.MasterVersion.ToString(3);					
					
				return _version;
				
			}
		}
		public override string Website
		{get{ return "www.vendor.example"; }}
		public override string Email
		{get{ return "info@vendor.example"; }}
		public override string ProductDescription
		{
			get
			{
				return  "The Ozeki Diagnostics app allows you to monitor your system's performance. It can be used to track running threads, to see which assemblies are loaded, and it makes it possible for you to monitor CPU, System Memory and Network traffic information in real time";
			}
		}
		//Singleton Pattern (by threadsafe lazy)
		private static FenreRaLabeling_Diagnostics _instance; //singleton
		private static readonly object _sync = new object(); //(lock)
		public static FenreRaLabeling_Diagnostics Instance
		{
            get 
            {
                // The outer null check skips the lock once the instance exists. The inner check
                // stops a thread that was waiting on the lock from building a second instance.
                if (_instance == null)
                {
                    lock (_sync) //Only one thread can enter this code, others must wait
                    {
						if (_instance == null) {      
                         	_instance = new FenreRaLabeling_Diagnostics();
                    	}
                    }
                }
                return _instance;
			}
        }
		/// <summary>
		/// Private, so other code reaches the labeling through Instance.
		/// </summary>
		private FenreRaLabeling_Diagnostics(){ }
	}

	/// <summary>
	/// The diagnostics app itself. Its overrides link the labeling, build pages and toolbar, and
	/// set up logging on start.
	/// </summary>
	[DataContract(Name="FenreRaDiagnostics", Namespace="Ozeki")]
	public  class FenreRaDiagnostics : OzApp
	{ 
		//Content
		public const string SystemSubMenu = "Home&System_SelectedPanel";
		public const string PageName_Refresh = "Refresh";
		public const string PageName_Update = "Update";
		public const string PageName_Preview = "Preview";
		/// <summary>
		/// Hardware and Engine serve as sitemap child names, toolbar icon keys and button labels,
		/// so the same string ties a button to its page.
		/// </summary>
		public const string PageName_Hardware = "Hardware";
		public const string PageName_Engine = "Engine";
		public const string PageName_Account = "Account";
		public const string Desktop_icon = "BarChart_top_menu.svg";
		//Properties	
		public override string AppName
		{ get { return "Diagnostics"; } }
		public override string Icon { get { return Desktop_icon; } }
		public override OzMessagingModeType MessagingMode => OzMessagingModeType.NonMessaging;
		/// <summary>
		/// Returns the shared labeling singleton rather than building a new labeling object for
		/// each app.
		/// </summary>
		protected override OzAppLabeling DefaultLabel()
		{
			return FenreRaLabeling_Diagnostics.Instance;
		}
		//Member_functions
		#region Member_functions
		private void addResourcesMonitorMenuItems(OzGSN systemMenu)
		{
			// Returns before adding anything when running on Xamarin, so that platform gets none
			// of these entries. Otherwise thirteen entries are added with keys "=0" to "=12".
			// Every entry except index 7, "Message engine", opens Page_SystemInformation, so the
			// number after "=" selects which panel it shows.
			if (CyneTraWindows.IsRunningOnXamarin()) return;
			
			systemMenu.AddChildType(SystemSubMenu+"=0",		"CPU",						typeof(Page_SystemInformation), OzVisibility.Visible, "CPU_top_menu.svg");
			systemMenu.AddChildType(SystemSubMenu+"=1",		"Memory",					typeof(Page_SystemInformation), OzVisibility.Visible, "RAM_top_menu.svg");
			systemMenu.AddChildType(SystemSubMenu+"=2",		"Network",					typeof(Page_SystemInformation), OzVisibility.Visible, "www_icon.svg");
			systemMenu.AddChildType(SystemSubMenu+"=3",		"Disk",						typeof(Page_SystemInformation), OzVisibility.Visible, "CD_top_menu.svg");
			systemMenu.AddChildType(SystemSubMenu+"=4",		"Environment details",		typeof(Page_SystemInformation), OzVisibility.Visible, "environment_top_menu.svg");
			systemMenu.AddChildType(SystemSubMenu+"=5",		"Used ports",				typeof(Page_SystemInformation), OzVisibility.Visible, "UsedPorts_top_menu.svg");
			systemMenu.AddChildType(SystemSubMenu+"=6",		"TCP connections",			typeof(Page_SystemInformation), OzVisibility.Visible, "UsedPorts_top_menu.svg");
			systemMenu.AddChildType(SystemSubMenu+"=7",		"Message engine",			typeof(Page_ControlPanel_Home), OzVisibility.Visible, "Page_Engine_top_menu.svg");
			systemMenu.AddChildType(SystemSubMenu+"=8",		"Threads",					typeof(Page_SystemInformation), OzVisibility.Visible, "Threads_TypeIcon.svg");
			systemMenu.AddChildType(SystemSubMenu+"=9",		"Item managers",			typeof(Page_SystemInformation), OzVisibility.Visible, "grid.svg");
			systemMenu.AddChildType(SystemSubMenu+"=10",	"Scheduled events",			typeof(Page_SystemInformation), OzVisibility.Visible, "Clock_TypeIcon.svg");
			systemMenu.AddChildType(SystemSubMenu+"=11",	"Http sessions",			typeof(Page_SystemInformation), OzVisibility.Visible, "Cloud_TypeIcon.svg");
			systemMenu.AddChildType(SystemSubMenu+"=12",	"Loaded assemblies",		typeof(Page_SystemInformation), OzVisibility.Visible, "Extension_TypeIcon.svg");

		}
		/// <summary>
		/// Builds a File node with Home, Hardware and Engine pages, and a Help node with an About
		/// page, then calls createDetailsPages.
		/// </summary>
		protected override void CreateGuiPages()
		{
			OzGSN home = AppSitemap.AddChild("File");
			home.AddChildType("Home", typeof(Page_SystemInformation), OzVisibility.Visible, "Home.svg");
			home.AddChildType(PageName_Hardware, typeof(Page_Hardware), OzVisibility.Visible, "OzIcon_tech_support/038-cd.svg");
			home.AddChildType(PageName_Engine,typeof(Page_RouterSubmitRefs), OzVisibility.Visible, "Page_Engine_top_menu.svg");
			//Help
			OzGSN help = AppSitemap.AddChild("Help");
			// The About page receives a one-element array holding this app as its init parameter.
			help.AddChildTypeWithInitParam("About", typeof(Page_About), new FenreRaDiagnostics[]{ this}, OzVisibility.Visible,"Info.svg");
			//Present Details pages
			createDetailsPages();
		}
		private void createDetailsPages()
		{
		}
		/// <summary>
		/// Starting the app only sets up logging, and StopApp does nothing.
		/// </summary>
		protected override void StartApp()
		{
			setupLogging();
		}
		private void setupLogging()
		{
			// Creates the Diagnostics log source, excludes it from the syslog and writes it to
			// Diagnostics/AppStore.txt. Path.Combine joins the path with the platform's separator.
			M.LogSource = OzLogSource.Create("Diagnostics");
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
			OzLogConsumerFile.CreateLogFile(M.LogSource, System.IO.Path.Combine("Diagnostics", "AppStore.txt"));
		}
		protected override void StopApp()
		{
		}
		protected override void CreateToolbarButtons()
		{
			// s is the app's root path, for example "/Diagnostics". It is passed with
			// OzTargetPage._self to each navigation button.
			string s = "/" + AppName;

			// Toolbar order: Home, Hardware and Engine, a separator, the Enable/Disable pair, a
			// separator, then About, with the clock placed on the right.
			Toolbar.AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home"), false, false, s, OzTargetPage._self);
			Toolbar.AddIcon(PageName_Hardware, new OzGPC_ToolbarButton("OzIcon_tech_support/038-cd.svg", PageName_Hardware), false, false, s, OzTargetPage._self);
			Toolbar.AddIcon(PageName_Engine, new OzGPC_ToolbarButton("Page_Engine_top_menu.svg", PageName_Engine), false, false, s, OzTargetPage._self);
			Toolbar.AddSeparator(false);
			AddOnOffButton();
			Toolbar.AddSeparator(false);
			Toolbar.AddIcon("About", new OzGPC_ToolbarButton("Info.svg", "About", "About"), false, true, s, OzTargetPage._self);
			Toolbar.SetRightContent(createClock());
			
		}
		/// <summary>
		/// Creates both buttons before either click can happen, because each click handler reads
		/// both fields.
		/// </summary>
		private void AddOnOffButton(){
			Toolbar.AddIcon(createButtonOn(),false,false);
			Toolbar.AddIcon(createButtonOff(),false,false);
		}
		/// <summary>
		/// Kept so both click handlers can enable, disable and refresh it.
		/// </summary>
		private OzGPC_ToolbarButton _buttonOn;
		private OzGPC_ToolbarButton createButtonOn()
		{
			_buttonOn = new OzGPC_ToolbarButton("Play_Icon.svg","Enable");
			// Starts disabled when diagnostics are already on, so only the button that changes the
			// current state can be clicked.
			if(OzFeatureMyComputer.EnableDiagnostics)
				_buttonOn.Enabled = false;
			// Sets up the click script before the server-side OnClick handler is attached.
			_buttonOn.JS.InitScript(OzScriptType.OnClick);
			_buttonOn.JS.OnClick += buttonEnable_Click;
			return _buttonOn;
		}
		/// <summary>
		/// Turns diagnostics on, shows an info dialog asking for a service restart, and stores the
		/// flag. It then swaps which button is enabled and refreshes both so the page shows the new
		/// state.
		/// </summary>
		private void buttonEnable_Click(Object sender,OzAjaxUpdateArgs e)
		{
			OzFeatureMyComputer.TurnOnDiagnostics();
			OzGPC_ListDialog.ShowMessage(Toolbar,OzDialogType.Info,"Diagnostics Enabled. Please restart the Ozeki service for changes to take effect");	
			OzFeatureMyComputer.EnableDiagnostics = true;
			_buttonOn.Enabled = false;
			_buttonOff.Enabled = true;
			_buttonOn.Refresh();
			_buttonOff.Refresh();
		}
		private OzGPC_ToolbarButton _buttonOff;
		private OzGPC_ToolbarButton createButtonOff()
		{
			_buttonOff = new OzGPC_ToolbarButton("Pause_Icon.svg","Disable");
			// Mirror of createButtonOn: Disable starts greyed out while diagnostics are off.
			if(!OzFeatureMyComputer.EnableDiagnostics)
				_buttonOff.Enabled = false;
			_buttonOff.JS.InitScript(OzScriptType.OnClick);
			_buttonOff.JS.OnClick += buttonDisable_Click;
			return _buttonOff;
		}
		/// <summary>
		/// Mirror of the enable handler: turns diagnostics off, stores false, re-enables Enable and
		/// disables Disable.
		/// </summary>
		private void buttonDisable_Click(Object sender,OzAjaxUpdateArgs e)
		{
			OzFeatureMyComputer.TurnOffDiagnostics();
			OzGPC_ListDialog.ShowMessage(Toolbar,OzDialogType.Info,"Diagnostics Disabled. Please restart the Ozeki service for changes to take effect");	
			OzFeatureMyComputer.EnableDiagnostics = false;
			_buttonOn.Enabled = true;
			_buttonOff.Enabled = false;
			_buttonOn.Refresh();
			_buttonOff.Refresh();
		}
		
		/// <summary>
		/// Date and time clock for the toolbar's right side. It is hidden on small screens and
		/// shifted up by a -20px top margin, and CSSUpdate applies the style changes.
		/// </summary>
		private OzGPC createClock(){
			OzGPC c = new OzGPC_DateTimeClock();
			c.HideIfScreenSmall = true;
			c.CSS.Box.MarginTop = "-20px";
			c.CSSUpdate();
			return c;
		}
		#endregion
		
		//Singleton Pattern (by threadsafe lazy)
		private static FenreRaDiagnostics _instance; //singleton
		private static readonly object sync = new object(); //(lock)
		public static FenreRaDiagnostics Instance
		{
            get  
            {
                // Same double-checked pattern as the labeling singleton: the lock is taken only
                // while no instance exists.
                if (_instance == null)
                {
                    lock (sync) //Only one thread can enter this code, others must wait
                    {
						if (_instance == null) { 
                        	_instance = new FenreRaDiagnostics();
						}
                    }
                }
                return _instance;
			}
        }
		private FenreRaDiagnostics(){}
		protected override void SafeDispose()
		{
			base.SafeDispose();
		}
		/// <summary>
		/// Whenever the framework loads or creates this app, Instance is pointed at that object,
		/// replacing any instance built earlier through the lazy getter.
		/// </summary>
		protected override sealed void PerformInitLoadedOrCreated2(OzCreateAction createAction)
		{
			_instance = this;
		}
	}
}
