/*
 * Provides the serial port details page and the types that link to it and list ports.
 * Page_SerialPortDetails reads the SerialPortID request parameter and looks the port up in
 * OzPortManager. It rebuilds its entity-details view only when the ID differs from the port
 * already shown. OzGPC_SerialPortDetailsButton builds the URL that carries that parameter.
 * OzPortDescription and Page_SerialPorts describe and list the ports in a grid admin.
 */
using System.Text;
using Ozeki;

namespace Ozeki
{
	public class Page_SerialPortDetails : OzGPC_List
	{
		private OzGPC_Container Container;

		/// <summary>
		/// Sentinel meaning no port has been shown yet. Any real ID replaces it on the first valid
		/// request.
		/// </summary>
		private string currentID = "_NOTDEFINED_";

		public Page_SerialPortDetails()
		{
			CSS.Box.Width = "100%";
			CSSUpdate();
			Container = new OzGPC_Container();
			Container.CSS.Box.Width = "100%";
			Container.CSS.Box.Flex = "1";
			Container.CSSUpdate();

			Add(Container, "100%", "auto");
		}


		/// <summary>
		/// Three early exits fall through to base rendering and leave the current content in place:
		/// the parameter is missing, the ID is not in the port manager, or the ID equals the port
		/// already shown. For example, a repeated request for ID "COM3" reuses the existing details
		/// instead of rebuilding them.
		/// </summary>
		public override void IndexB(OzHttpRequestParams r = null)
		{
			if (!r.RequestParamList.ContainsKey(OzFeatureSerialPorts.SerialPortID))
			{
				base.IndexB(r);
				return;
			}

			string ID = r.RequestParamList[OzFeatureSerialPorts.SerialPortID];
			if (!OzPortManager.Instance.ContainsKey(ID))
			{
				base.IndexB(r);
				return;
			}

			if (currentID == ID)
			{
				base.IndexB(r);
				return;
			}

			if (currentID != "_NOTDEFINED_")
			{
				Container.Content.Dispose();
			}
			currentID = ID;
			IOzSerialPort port = OzPortManager.Instance[ID] as IOzSerialPort;


			OzGPC_EntityDetails vsd = new OzGPC_EntityDetails(r, port);

			// Clears the container before the new details view is installed. Refresh then pushes
			// the replacement to the page.
			if (Container.Content != null)
			{
				Container.Content.Dispose();
				Container.Content = null;
			}

			Container.Content = vsd;
			Container.Refresh();

			base.IndexB(r);
		}
	}

	public class OzGPC_SerialPortDetailsButton : OzGPC_Button_Details
	{
		/// <summary>
		/// Constructor: construct the item.
		/// </summary>
		/// <param name="vsi">The serial port</param>
		public OzGPC_SerialPortDetailsButton(IOzSerialPort vsi)
			: base(vsi as OzManagedItem)
		{
		}

		/// <summary>
		/// Builds the url of the details page of the port
		/// </summary>
		/// <param name="mi">The port for which the url is built</param>
		protected override string GetUrl(OzManagedItem mi)
		{
			// Produces the encoded details page name followed by "&SerialPortID=" and the encoded
			// ID. For an ID of COM3 this ends in "&SerialPortID=COM3", which is the key IndexB
			// reads back.
			return OzHttpUtility.UrlEncode(OzFeatureSerialPorts.PageName_SerialPortDetails, System.Text.Encoding.Default) + "&" + OzFeatureSerialPorts.SerialPortID + "=" + OzHttpUtility.UrlEncode(mi.ID, System.Text.Encoding.Default);
		}

	}
	public class OzPortDescription : OzEntityDescription
	{
		public OzPortDescription() : base(typeof(IOzSerialPort))
		{
			NiceTypeNameShort = "Port";
			NiceTypeName = "Serial port";
			NiceTypeNamePlural = "Serial ports";
			DetailsPageName = "serial_port_details";
			Description = "The serial ports are connectors on your PC, that allow you to send and receive data. Originally they were called RS232, now USB offers similar functionality. A serial port is often called a COM port in Windows or /dev/ttyS0 in Linux";
			IDName = "serialPort_id";
			TypeSelector = typeof(OzGPC_EntityTypeSelector_Serial);
		}

	}

	public class Page_SerialPorts : OzGPC_List
	{
		public Page_SerialPorts()
		{
			Orientation = OzListItemType.Vertical_Stretched;

			OzGPC_SectionTitle title = new OzGPC_SectionTitle("Serial ports");
			title.Content = new OzGPC_Label("On this page you may configure the physical serial ports \r\n            " +
				"connected to your system and you may add and configure virtual serial ports and network ports.");
			Add(title);
			// Lists the manager's ports using OzPortDescription, so the grid uses its serial
			// names, texts and type selector.
			OzGPC list = OzPortManager.Instance.Admin(new OzPortDescription(), OzAdminType.GridWithForm);
			Add(list);
		}
	}
}
