using System;
using Ozeki;

namespace Ozeki
{
	/// <summary>
	/// The class that describes the SerialPorts feature
	/// </summary>
	[OzA_NiceTypeName("Serial ports")]
	public class OzFeatureSerialPorts : OzFeature
	{
		/// <summary>
		/// Query parameter name read by Page_SerialPortDetails and written by the details button
		/// URL. These must stay equal.
		/// </summary>
		public const string SerialPortID = "SerialPortID";


		public const string PageName_SerialPorts = "Serial ports";

		public const string PageName_SerialPortDiscovery = "Serial port discovery";
		/// <summary>
		/// Also set as the details page name of OzSerialPort in DoAddSitemapNodes.
		/// </summary>
		public const string PageName_SerialPortDetails = "Serial port details";

		public const string PageName_SerialPort_GUIPort = "Virtual serial port";

		protected override void DoInitialize()
		{
			// Selecting the config here makes sure OzConf_Port exists before the port manager
			// constructor reads it.
			OzConfigManager.Instance.SelectByType<OzConf_Port>();

			// Creates the manager during initialize so DoStart and the admin pages share one
			// instance.
			OzPortManager.CreateInstance();
		}

		/// <summary>
		/// Create a TCP or UDP server port
		/// </summary>
		/// <param name="port">TCP port</param>
		public void CreateTCPServerSerial(int port)
		{
			// Each call registers a new port. Calling twice with the same number creates two
			// entries.
			OzSerialPortTCPServer vp = new OzSerialPortTCPServer(new OzConf_P_Server("TCP Server", port, true));
			OzSerialPortFactory.RegisterPort(vp);
		}

		/// <summary>
		/// Create a TCP or UDP server port
		/// </summary>
		/// <param name="port">UDP port</param>
		public void CreateUDPServerSerial(int port)
		{
			OzSerialPortUDPServer vp = new OzSerialPortUDPServer(new OzConf_P_Server("UDP Server", port, true));
			OzSerialPortFactory.RegisterPort(vp);
		}


		/// <summary>
		/// Creates a virtual serial port on the system.
		/// </summary>
		/// <param name="portName">sets the name of the new virtual port</param>
		/// <returns>a new virtual port object</returns>
		public OzSerialPortVirtual CreateVirtualPort(string portName)
		{
			// A null or empty name falls back to "VirtualCom10", so two unnamed calls ask for the
			// same name.
			OzConfigOfSerialPort conf = new OzConfigOfSerialPort(string.IsNullOrEmpty(portName) ? "VirtualCom10" : portName);
			OzSerialPortVirtual vsp = new OzSerialPortVirtual(conf);
			OzSerialPortFactory.RegisterPort(vsp);
			return vsp;
		}

		/// <summary>
		/// Add a detail: pages to the sitemap
		/// </summary>
		protected override void DoAddSitemapNodes()
		{
			OzAppControlPanel.RegisterSettingsPage(typeof(Page_SerialPorts));


			// The details page name is set before the page is registered, so links built from the
			// entity description point to this page.
			OzEntityDescription<OzSerialPort>.Get.DetailsPageName = PageName_SerialPortDetails;
			OzSiteMap.Instance.AddDetailsPage<OzSerialPort>(typeof(Page_SerialPortDetails), true);

		}
		protected override void DoRegisterTypes()
		{
		}

		/// <summary>
		/// Singleton implementation of the class
		/// </summary>
		public static OzFeatureSerialPorts Instance
		{
			get
			{
				// Double-checked locking: the fast path needs no lock, and the second check inside
				// the lock stops two threads from both creating an instance.
				if (_instance != null)
				{
					return _instance;
				}

				lock (_sync)
				{
					if (_instance != null)
					{
						return _instance;
					}
					_instance = new OzFeatureSerialPorts();
					return _instance;
				}
			}
		}
		protected override void DoStart()
		{
			OzPortManager.Instance.Start();
		}
		protected override void DoStop()
		{
			OzPortManager.Instance.Stop();
		}

		private static readonly Object _sync = new object();

		private static OzFeatureSerialPorts _instance;

		/// <summary>
		/// Protected so the instance is normally obtained through Instance.
		/// </summary>
		protected OzFeatureSerialPorts()
		{
		}
	}
}
