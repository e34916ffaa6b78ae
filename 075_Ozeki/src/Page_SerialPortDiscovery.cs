using System;
using System.Text;
using Ozeki;

namespace Ozeki
{
	/// <summary>
	/// This page shows how you can detect new ports or get notification 
	/// if ports are disconnected while your application is running.
	/// </summary>
	public class Page_SerialPortDiscovery : OzGPC_List
	{
		/// <summary>
		/// The constructor of the Page_SerialPortDiscovery class.
		/// This method is called when initializing the Page_SerialPortDiscovery.
		/// </summary>
		public Page_SerialPortDiscovery()
		{

			// The page is built once. The port list below is a snapshot taken when the page is
			// created, and later changes arrive as appended labels.
			this.Add_Title("Port discovery", "auto", "auto");
			this.Add_Label("This example demonstrates how you can detect new ports and how you can get notification about ports disconnected " +
				"from the system, while your applicaiton is still running", "auto", "auto");

			StringBuilder sb = new StringBuilder();
			// Each name is followed by a space, so the text ends with one trailing space. With no
			// ports only the prefix is shown.
			foreach (string s in OzSerialPortList.GetPortList())
			{
				sb.Append(s);
				sb.Append(" ");
			}
			Add(new OzGPC_Label("Connected port(s): " + sb.ToString()));

			// Handlers are attached before Start so changes found right after start are not
			// missed.
			OzSerialPortPresence.Instance.OnSerialPortRegistered += Presence_OnSerialPortRegistered;
			OzSerialPortPresence.Instance.OnSerialPortUnregistered += Presence_OnSerialPortUnregistered;
			// Start returns early if the monitor is already running, so opening this page again
			// does not start a second monitor.
			OzSerialPortPresence.Instance.Start();

		}

		/// <summary>
		/// Each event appends a label and never removes one, so the page keeps a running history of
		/// plug and unplug events.
		/// </summary>
		private void Presence_OnSerialPortRegistered(object sender, EventArgs e)
		{
			OzSerialPortPresenceArgs args = e as OzSerialPortPresenceArgs;
			Add(new OzGPC_Label(args.PortName + " connected"));
			this.Refresh();
		}
		private void Presence_OnSerialPortUnregistered(object sender, EventArgs e)
		{
			OzSerialPortPresenceArgs args = e as OzSerialPortPresenceArgs;
			Add(new OzGPC_Label(args.PortName + " disconnected"));
			this.Refresh();
		}

		/// <summary>
		/// Handlers are detached before the base dispose, because the presence singleton outlives
		/// the page and would keep calling a disposed page.
		/// </summary>
		public override void Dispose()
		{
			OzSerialPortPresence.Instance.OnSerialPortRegistered -= Presence_OnSerialPortRegistered;
			OzSerialPortPresence.Instance.OnSerialPortUnregistered -= Presence_OnSerialPortUnregistered;
			base.Dispose();
		}
	}
}
