/*
 * Sends one encoded RADIUS request over a UDP socket connected to Host:Port and waits for the
 * answer with the same identifier, resending the same bytes after each timeout. With the defaults
 * it makes up to three attempts of 5000 ms each, about 15 seconds, before returning null.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Ozeki
{
    /// <summary>
    /// Sends RADIUS requests to one server over UDP with the shared secret, and returns its
    /// answer or null when none came in time.
    /// </summary>
    public class OzRadiusClient
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Secret { get; set; }
        public int TimeoutMs { get; set; } = 5000;
        public int Retries { get; set; } = 2;

        public OzRadiusClient(string host, int port, string secret)
        {
            Host = host;
            Port = port;
            Secret = secret;
        }

        public OzRadiusResponse Send(OzRadiusRequest request)
        {
            byte[] data = request.Packet.ToByteArray();
            using (var udp = new UdpClient())
            {
                // Applies to each Receive call, so every unmatched answer restarts the wait of the
                // current attempt.
                udp.Client.ReceiveTimeout = TimeoutMs;
                udp.Connect(Host, Port);
                // Retries counts resends: Retries 2 gives attempts 0, 1 and 2, all sending the
                // bytes encoded once above, with the same identifier.
                for (int attempt = 0; attempt <= Retries; attempt++)
                {
                    udp.Send(data, data.Length);
                    try
                    {
                        while (true)
                        {
                            IPEndPoint remote = null;
                            byte[] answer = udp.Receive(ref remote);
                            OzRadiusResponse response = OzRadiusResponse.Parse(answer);
                            // Answers to earlier requests are skipped.
                            if (response.Packet.Identifier == request.Packet.Identifier)
                                return response;
                        }
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
                    {
                        // Sent again.
                    }
                }
            }
            return null;
        }
    }
}
