/*
 * Describes the socket to create. The host-and-port constructor selects the send role, and the
 * port-only constructor selects the receive role, leaving Host null.
 */
namespace dorlaNex
{
	internal class OzMm4SocketInformation
	{
		public ClientRole Role;
		public string Host;
		public int Port;

		public OzMm4SocketInformation(string host, int port)
		{
			Role = ClientRole.Send;
			Host = host;
			Port = port;
		}

		public OzMm4SocketInformation(int port)
		{
			Role = ClientRole.Receive;
			Port = port;
		}

		public override string ToString()
		{
			return string.Format("Role: {0}; Host: {1}; Port: {2}", Role, Host, Port);
		}
	}
}
