using System.Net.Sockets;

namespace ozHttpListener
{
	/// <summary>
	/// One request read from a connection and the response that is written back on it.
	/// </summary>
	public class HttpListenerContext
	{
		public HttpListenerRequest Request { get; private set; }
		public HttpListenerResponse Response { get; private set; }

		internal HttpListenerContext(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			Request = new HttpListenerRequest(stream, client);
			Response = new HttpListenerResponse(client, Request.ProtocolVersion);
		}
	}
}
