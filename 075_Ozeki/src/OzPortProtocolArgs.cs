using System;

namespace Ozeki
{
	/// <summary>
	/// Event argument for serial port - port protocol connection events.
	/// </summary>
	public class OzPortProtocolArgs : EventArgs
	{
		/// <summary>
		/// Wraps the port protocol handler that an event refers to.
		/// </summary>
		public OzPortProtocolArgs(OzP portHandler)
		{
			this.PortProtocol = portHandler;
		}

		/// <summary>
		/// Data handler attached to the serial port.
		/// </summary>
		public OzP PortProtocol { get; private set; }
	}
}
