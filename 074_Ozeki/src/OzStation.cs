/*
 * Models a network station stored in the ozstation table, holding a hardware ID, a device name, an
 * OS and creation and last-seen times. Stations are kept by a singleton manager that persists them
 * and registers itself as the default manager for the station type. DeviceName and OS have no
 * DataMember attribute, so they map to SQL columns but are left out of data-contract
 * serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_SQLTable("ozstation")]
	[OzA_NiceTypeName("Station")]
	[OzA_Icon("computer-pc.svg")]
	[OzA_Description("This is an ozeki network station")]
	[OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Form, AddButtonVisible = OzVisibility.Hidden)]
	[DataContract(Name = "OzStation", Namespace = "Ozeki")]
	public class OzStation : OzManagedItemWithDetails
	{
		[OzA_SQLColumn("hardwareid", DataType = OzDataType.Text)]
		[OzA_List("Hardware ID")]
		[OzA_Details_ControlTable("Hardware ID", Section = "Computer")]
		[DataMember]
		public string HardwareID { get; set; }

		[OzA_SQLColumn("datecreated", DataType = OzDataType.DateTime)]
		[DataMember]
		[OzA_List("Created")]
		public DateTime CreateDate { get; set; }

		/// <summary>
		/// The list is ordered by this column in descending order, so the most recently seen
		/// station comes first.
		/// </summary>
		[OzA_SQLColumn("datelastseen", DataType = OzDataType.DateTime)]
		[DataMember]
		[OzA_List("LastSeen")]
		[OzA_Order(Direction = OzOrderDirection.Descending)]
		public DateTime LastSeen { get; set; }

		[OzA_SQLColumn("devicename", DataType = OzDataType.Text)]
		[OzA_List("Device name")]
		[OzA_Details_ControlTable("Device name", Section = "Computer")]
		public string DeviceName { get; set; }

		[OzA_SQLColumn("os", DataType = OzDataType.Text)]
		[OzA_List("OS")]
		[OzA_Details_ControlTable("OS", Section = "Computer", Type = typeof(OzGPC_LabelShortened_Expand))]
		public string OS { get; set; }

		public OzStation()
		{
			CreateDate = OzDateTime.Now;
			// Both timestamps start at construction time. LastSeen equals CreateDate until it is
			// updated.
			LastSeen = CreateDate;
		}
	}

	public class OzStationManager : OzItemManager<OzStation>
	{
		private static readonly object _sync = new object();

		private static OzStationManager _instance;

		public static OzStationManager Instance
		{
			get
			{
				CreateInstance();
				return _instance;
			}
		}

		public static void CreateInstance()
		{
			// The check before the lock lets later calls skip locking. The check inside the lock
			// stops a second manager from being built when two threads race past the first check.
			if (_instance != null)
				return;

			lock (_sync)
			{
				if (_instance == null)
					_instance = new OzStationManager();
			}
		}

		private OzStationManager()
		{
			MakePersistent("AppData", "CRM", "Stations", "Station_");
			// Registration happens in the private constructor, so it takes place on the first
			// access through Instance or CreateInstance.
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzStation), this);
		}
	}
}
