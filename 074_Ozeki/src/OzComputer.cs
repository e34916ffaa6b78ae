/*
 * Models a computer or mobile device record. Attributes map its scalar properties to SQL columns,
 * list columns, detail-table rows and data-contract members. The related collections are
 * connections, parts, log sources, logs and IP addresses; each is built on first access and cached
 * in a private field. Most of them are persisted under a path that contains the computer's ID, so
 * ID has to be set before any of them is first read. GetTabs assembles the detail page from these
 * collections, and the update and init overrides attach a log source to the instance.
 */
using System;
using System.CodeDom;
using System.Text;
using System.Collections.Generic;

namespace Ozeki
{
	[OzA_SQLTable("ozcomputer")]
	[OzA_NiceTypeName("Computer")]
	[OzA_Icon("computer-pc.svg")]
	[OzA_Description("This is a physical computer or mobile device on the Internet")]
	[OzA_ListHeader(
		AddButtonVisible =	OzVisibility.Hidden,
		RowClickBehaviour = OzEnum_RowClickBehaviour.None)]
	[System.Runtime.Serialization.DataContract(
		Name = "OzComputer",
		Namespace = "Ozeki")]
	public class OzComputer : OzManagedItemWithDetails, IOzLogSource, IOzUpdateNotification, IOzTabpageProvider,
		IOzConfigProvider
	{
		/// <summary>
		/// Backing fields for the lazily built collections. Each stays null until its property is
		/// first read, then holds that same instance for the object's lifetime.
		/// </summary>
		private OzItemManager<OzManagedItemWithVisibleName> _installedConnections;
		private OzItemManager<OzManagedItemWithVisibleName> _installedProducts;
		private OzItemManagerSelectionWithOwner<OzIpAddress> _IPAddresses;
		private OzItemManagerSelection<OzComputerLog> _ComputerLogs;
		private OzItemManager<OzManagedItemWithVisibleName> _logSources;

		/// <summary>
		/// Only this property and Comment carry an OzA_Form attribute, so these two are the fields
		/// placed on the edit form's General tab.
		/// </summary>
		[OzA_ComboOption]
		[OzA_SQLColumn("stationid", DataType = OzDataType.Varchar255)]
		[OzA_List("Station ID")]
		[OzA_Form("stationid", GroupBox = "Station", TabPage = "General")]
		[OzA_Details_ControlTable("Station ID", Section = "Computer", Type = typeof(OzGPC_LabelShort))]
		[System.Runtime.Serialization.DataMember]
		public string RemoteStationID { get; set; }

		/// <summary>
		/// DeviceName has no DataMember attribute, so data-contract serialization leaves it out
		/// even though it is stored as a column and listed.
		/// </summary>
		[OzA_SQLColumn("devicename", DataType = OzDataType.Varchar255)]
		[OzA_List("Device name")]
		[OzA_Details_ControlTable("Device name", Section = "Computer")]
		public string DeviceName { get; set; }

		[OzA_SQLColumn("devicenamefriendly", DataType = OzDataType.Varchar255)]
		[OzA_List("Friendly name")]
		[OzA_Details_ControlTable("Friendly name", Section = "Computer")]
		[System.Runtime.Serialization.DataMember]
		public string DeviceNameFriendly { get; set; }

		[OzA_SQLColumn("hardwareid", DataType = OzDataType.Varchar255)]
		[OzA_List("Hardware")]
		[OzA_Details_ControlTable("Hardware", Section = "Computer", Type = typeof(OzGPC_LabelShortened_Expand))]
		[System.Runtime.Serialization.DataMember]
		public string HardwareID { get; set; }

		[OzA_SQLColumn("os", DataType = OzDataType.Varchar255)]
		[OzA_List("OS")]
		[OzA_Details_ControlTable("OS", Section = "Computer", Type = typeof(OzGPC_LabelShortened_Expand))]
		[System.Runtime.Serialization.DataMember]
		public string OS { get; set; }

		[OzA_SQLColumn("rsapublickey", DataType = OzDataType.Binary)]
		[System.Runtime.Serialization.DataMember]
		public string RSAPublicKey { get; set; }

		[OzA_SQLColumn("hardwarecategory", DataType = OzDataType.Varchar255)]
		[System.Runtime.Serialization.DataMember]
		public string HardwareCategory { get; set; }

		[OzA_SQLColumn("version", DataType = OzDataType.Varchar255)]
		[OzA_List("Version")]
		[OzA_Details_ControlTable("Version", Section = "Computer", Type = typeof(OzGPC_Label))]
		[System.Runtime.Serialization.DataMember]
		public string Version { get; set; }

		[OzA_SQLColumn("datecreated", DataType = OzDataType.DateTime)]
		[System.Runtime.Serialization.DataMember]
		public DateTime DateCreated { get; set; }

		/// <summary>
		/// The Order attribute requests descending sorting on this column, so the most recently
		/// seen computers come first.
		/// </summary>
		[OzA_SQLColumn("datelastseen", DataType = OzDataType.DateTime)]
		[System.Runtime.Serialization.DataMember]
		[OzA_List("Last")]
		[OzA_Order(Direction = OzOrderDirection.Descending)]
		public DateTime DateLastSeen { get; set; }

		[OzA_SQLColumn("comment", DataType = OzDataType.Text)]
		[System.Runtime.Serialization.DataMember]
		[OzA_List("Comment")]
		[OzA_Form("comment",
			GroupBox = "Comment", TabPage = "General", Description = "You can add a custom comment to this computer", Label = "", LabelPosition = OzA.LabelPosition.Before,
			Type = typeof(OzGPC_TextArea_2Lines))]
		[OzA_Details_ControlTable("Comment", Section = "Comment", Order = 1000)]
		public string Comment { get; set; }

		/// <summary>
		/// Both timestamps start from the same OzDateTime.Now value, so a new computer reports
		/// being last seen at its creation moment until DateLastSeen is changed.
		/// </summary>
		public OzComputer()
		{
			DateCreated = OzDateTime.Now;
			DateLastSeen = DateCreated;
		}

		/// <summary>
		/// Computed rather than stored: it has no SQL column, and it queries the linked IP
		/// addresses again on every read.
		/// </summary>
		[OzA_Details_ControlTable("IP address(es)", Section = "Computer")]
		public string IpAddressList
		{
			get
			{
				return getIPAddressList();
			}
		}

		private string getIPAddressList()
		{
			List<OzIpAddress> ips = IPAddresses.Select().Query();
			StringBuilder ipListComma = new StringBuilder();
			bool first = true;
			foreach (OzIpAddress ip in ips)
			{
				if (!first)
					ipListComma.Append("<br>");
				first = false;
				ipListComma.Append(ip.IPAddress);
			}
			return ipListComma.ToString();
		}

		public OzItemManager<OzManagedItemWithVisibleName> InstalledConnections
		{
			get
			{
				return _installedConnections ?? createInstalledConnections();
			}
		}

		/// <summary>
		/// Creates and caches the manager, then binds it to a persistence path that embeds this
		/// computer's ID. The ID in force at first access is the one kept, because the field is
		/// never rebuilt.
		/// </summary>
		private OzItemManager<OzManagedItemWithVisibleName> createInstalledConnections()
		{
			_installedConnections = new OzItemManager<OzManagedItemWithVisibleName>();
			_installedConnections.MakePersistent("AppData", "CRM", "ComputerInstances", ID, "InstalledConnections", "ConnName_");
			return _installedConnections;
		}

		public OzItemManager<OzManagedItemWithVisibleName> InstalledParts
		{
			get
			{
				return _installedProducts ?? createInstalledParts();
			}
		}

		/// <summary>
		/// Same lazy pattern under the "InstalledProducts" segment; it backs the InstalledParts
		/// property.
		/// </summary>
		private OzItemManager<OzManagedItemWithVisibleName> createInstalledParts()
		{
			_installedProducts = new OzItemManager<OzManagedItemWithVisibleName>();
			_installedProducts.MakePersistent("AppData", "CRM", "ComputerInstances", ID, "InstalledProducts", "Product_");
			return _installedProducts;
		}

		public OzItemManagerSelectionWithOwner<OzIpAddress> IPAddresses
		{
			get
			{
				return _IPAddresses ?? createIPAddressReference();
			}
		}

		/// <summary>
		/// Built with this computer as owner, the shared IP address manager, and the link type and
		/// link manager, instead of being given a persistence path of its own.
		/// </summary>
		private OzItemManagerSelectionWithOwner<OzIpAddress> createIPAddressReference()
		{
			_IPAddresses = new OzItemManagerSelectionWithOwner<OzIpAddress>(this, OzIpAddressManager.Instance, typeof(OzComputerIpAddressLink), OzComputerIpAddressLinkManager.Instance);
			return _IPAddresses;
		}

		[OzA_SQLColumn("lastip", DataType = OzDataType.Varchar255)]
		[System.Runtime.Serialization.DataMember]
		[OzA_List("Last IP")]
		[OzA_Details_ControlTable("Last IP", Section = "Computer")]
		public string LastIP { get; set; }

		/// <summary>
		/// Returns whatever log source is currently stored on M; SetupLogging and
		/// InitLoadedOrCreated both assign it.
		/// </summary>
		public OzLogSource LogSource
		{
			get
			{
				return M.LogSource;
			}
		}

		/// <summary>
		/// Replaces M.LogSource with one named "Computer-" plus the ID (for example "Computer-42"
		/// for ID 42) and excludes it from syslog output.
		/// </summary>
		private void SetupLogging()
		{
			M.LogSource = OzLogSource.Create("Computer-" + ID);
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
		}

		public OzItemManagerSelection<OzComputerLog> ComputerLogs
		{
			get
			{
				return _ComputerLogs ?? createComputerLogsReference();
			}
		}

		/// <summary>
		/// Wraps the shared OzComputerLogManager.Instance in a selection persisted under this
		/// computer's "Logs" path segment.
		/// </summary>
		private OzItemManagerSelection<OzComputerLog> createComputerLogsReference()
		{
			_ComputerLogs = new OzItemManagerSelection<OzComputerLog>(OzComputerLogManager.Instance);
			_ComputerLogs.MakePersistent("AppData", "CRM", "ComputerInstances", ID, "Logs", "Log_");
			return _ComputerLogs;
		}

		public OzItemManager<OzManagedItemWithVisibleName> LogSources
		{
			get
			{
				return _logSources ?? createLogSources();
			}
		}

		/// <summary>
		/// Same lazy, ID-keyed persistence as the other item managers, under the "LogSources"
		/// segment.
		/// </summary>
		private OzItemManager<OzManagedItemWithVisibleName> createLogSources()
		{
			_logSources = new OzItemManager<OzManagedItemWithVisibleName>();
			_logSources.MakePersistent("AppData", "CRM", "ComputerInstances", ID, "LogSources", "LS_");
			return _logSources;
		}

		/// <summary>
		/// Tabs come out in a fixed order: configure (administrators only), events, IP, installed
		/// connections, installed parts, logs, log sources. Reading the collection properties here
		/// creates them if that has not happened yet.
		/// </summary>
		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			List<OzProvidedTabPage> ret = new List<OzProvidedTabPage>();
			createTabConfigForm(ret, r);
			ret.Add(OzGPC_EntityDetails.createTab_Events(this));
			ret.Add(createTabIPAddresses());
			ret.Add(createTabConnections());
			ret.Add(createTabParts());
			ret.Add(createTabLogs());
			ret.Add(createTabLogSources());
			return ret;
		}

		/// <summary>
		/// The IP and Logs tabs show their selections as grids with a null first argument to Admin,
		/// while the three item-manager tabs call the parameterless Admin. All five share one icon
		/// and CSS class string and hide the tab button.
		/// </summary>
		private OzProvidedTabPage createTabIPAddresses()
		{
			OzGPC c = IPAddresses.Admin(null, OzAdminTypeForSelection.Grid);
			return new OzProvidedTabPage("IP", c, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false) { ButtonVisible = OzVisibility.Hidden };
		}

		private OzProvidedTabPage createTabConnections()
		{

			OzGPC c = InstalledConnections.Admin();
			return new OzProvidedTabPage("Installed connections", c, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false) { ButtonVisible = OzVisibility.Hidden };
		}

		private OzProvidedTabPage createTabParts()
		{

			OzGPC c = InstalledParts.Admin();
			return new OzProvidedTabPage("Installed parts", c, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false) { ButtonVisible = OzVisibility.Hidden };
		}

		private OzProvidedTabPage createTabLogs()
		{
			OzGPC c = ComputerLogs.Admin(null, OzAdminTypeForSelection.Grid);
			return new OzProvidedTabPage("Logs", c, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false) { ButtonVisible = OzVisibility.Hidden };
		}

		private OzProvidedTabPage createTabLogSources()
		{

			OzGPC c = LogSources.Admin();
			return new OzProvidedTabPage("Log sources", c, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false) { ButtonVisible = OzVisibility.Hidden };
		}
		
		/// <summary>
		/// Adds the configure tab only when the session user is an administrator and
		/// createTab_Configure returns a tab. Otherwise the list is left as it was, so
		/// non-administrators get one tab fewer.
		/// </summary>
		private void createTabConfigForm(List<OzProvidedTabPage> ret, OzHttpRequestParams r)
		{
			if (!OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
				return;
			if (this == null)
				return;
			OzProvidedTabPage tab = OzGPC_EntityDetails.createTab_Configure(this);
			if (tab == null)
				return;
			ret.Add(tab);
		}

		/// <summary>
		/// On Loaded or Added, the log source is rebuilt with the "Computer-" prefix before the
		/// base handler runs. Other event types go straight to the base, whose result is returned
		/// unchanged.
		/// </summary>
		protected override bool HandleOnUpdated(OzUpdateEventType type)
		{
			if ((type == OzUpdateEventType.Loaded) || (type == OzUpdateEventType.Added))
				SetupLogging();
			return base.HandleOnUpdated(type);
		}

		/// <summary>
		/// Assigns a log source named by the bare ID before base initialization; a Loaded or Added
		/// update replaces it through SetupLogging with the prefixed name.
		/// </summary>
		protected override void InitLoadedOrCreated(OzCreateAction createAction)
		{
			M.LogSource = OzLogSource.Create(ID);
			base.InitLoadedOrCreated(createAction);
		}
	}
}
