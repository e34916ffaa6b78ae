/*
 * Builds a full-page control with tabs on the left. The first tab holds a grid-with-form admin of
 * the port manager's items, restricted to the serial-port description. The second tab holds a form
 * for the manager's shared OzConf_Port settings.
 */
using Ozeki;

namespace Ozeki
{
	/// <summary>
	/// Configuration page for serial ports
	/// </summary>
	[OzA_Icon("serial_usb.svg")]
	[OzA_NiceTypeName("Serial ports")]
	[OzA_Description("Configure the ports in your system")]
	public class Page_SerialPortConfig : OzGPC_TabControl
	{
		/// <summary>
		/// The default constructor of this class
		/// </summary>
		public Page_SerialPortConfig()
			: base(TabPosition.Left, TabControlStyle.Fullpage, OzContentStoreMode.ServerSide)
		{
			CSS.Box.Width = "100%";
			CSS.Box.Height = "100%";
			CSSUpdate();

			ID = "SerialPortConfig_TabControl";

			// Giving the description the serial type selector makes the admin below offer serial
			// port types when items are created.
			OzEntityDescription pd = OzEntityDescription.Create(typeof(IOzSerialPort));
			pd.TypeSelector = typeof(OzGPC_EntityTypeSelector_Serial);

			OzGPC phyList = OzGPC_Image.CreateIconWithName("serial_ports_top_menu.svg", "Ports");
			OzGPC phyAdmin = OzPortManager.Instance.Admin(pd, OzAdminType.GridWithForm);
			phyAdmin.CSS.Box.Width = "100%";
			phyAdmin.CSS.Box.Height = "100%";
			phyAdmin.CSSUpdate();
			// AddTab returns a wrapper, which is stretched as well so that the admin fills the
			// whole tab.
			OzGPC g = AddTab(phyList, phyAdmin);
			g.CSS.Box.Width = "100%";
			g.CSS.Box.Height = "100%";
			g.CSSUpdate();


			OzGPC_List portconfigGPC = OzGPC_Image.CreateIconWithName("OzGPC_SmartWelcome_Cog.svg", "Config");
			// This form edits the same PortConfig instance the port manager reads, so changing
			// Autoconnect here affects startup connection and newly plugged-in ports.
			AddTab(portconfigGPC, OzGFormAdmin.Admin(OzPortManager.Instance.PortConfig));
		}
	}
}
