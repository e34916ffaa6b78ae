/*
 * Listens for UDP broadcast packets from Lego bricks and turns each parsed announcement into a
 * TCP-based Lego wifi connection entry. Start builds the UDP server on the synchronous background
 * thread. Each connecting UDP client gets a data handler, and each datagram it delivers is parsed,
 * mapped to a connection named after the brick's serial number, and acknowledged. A cleanup job
 * can disconnect UDP clients that have been idle for ten minutes. The server field is set by Start
 * and read by Stop and cleanup, so Start must run first.
 */
using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzBrickWifiDiscovery
    {
        /// <summary>
        /// Handle returned by Schedule; Unschedule needs it to cancel that same job.
        /// </summary>
        private OzHeartBeatEntry cleanupHandle;
        private OzP_UDPServer udpServer;

        private void registerCleanup()
        {
            this.cleanupHandle = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                "OzBrickWifiDiscovery/registerCleanup",
                performCleanup,
                TimeSpan.FromMinutes(10),
                false);
        }

        private void unregisterCleanup()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(this.cleanupHandle);
        }

        private void performCleanup()
        {
            // Any exception, including one from the server field still being null, is swallowed so
            // the background job itself never throws.
            try
            {
                foreach (OzP_UDPClient client in this.udpServer.GetConnectedClientList())
                {
                    removeClientIfInactive(client);
                }
            }
            catch
            {        
            }
        }

        private void removeClientIfInactive(OzP_UDPClient client)
        {
            try
            {
                // Clients active within the last ten minutes are kept; for the others the handler
                // is detached before Disconnect, so no later datagram reaches
                // Client_OnDataReceived.
                if (client.TickWasActiveInLast(TimeSpan.FromMinutes(10)))
                    return;
                client.OnDataReceived -= Client_OnDataReceived;
                client.Disconnect();
            }
            catch
            {
            }
        }

        public void Start()
        {
            // Server creation is handed to the synchronous CPU background thread instead of
            // running on the caller's thread.
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync(
                "OzBrickWifiDiscovery/Start",
                startUDPServer);
        }

        private void startUDPServer() 
        {
            OzConf_P_Server conf = new OzConf_P_Server(
                "Lego Brick Discovery",
                3015,
                true);

            this.udpServer = new OzP_UDPServer(conf);
            // Subscribing before Connect means no client that arrives once the server is listening
            // is missed.
            this.udpServer.OnUDPClientConnecting += UdpServer_OnUDPClientConnecting;
            this.udpServer.Connect();
        }

        public void Stop()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync(
                "OzBrickWifiDiscovery/Start",
                stopUDPServer);
        }

        private void stopUDPServer()
        {
            // Detaching first stops new clients from being wired up while the server shuts down.
            this.udpServer.OnUDPClientConnecting -= UdpServer_OnUDPClientConnecting;
            this.udpServer.Disconnect();
        }

        private void UdpServer_OnUDPClientConnecting(object sender, OzClientConnectingArgs e)
        {
            // Only UDP client handlers can be hooked; any other handler type is ignored.
            var client = e.ConnHandler as OzP_UDPClient;
            if (client == null)
                return;

            try
            {
                OzLogger.Log(
                    OzFeatureLego.Instance.LogSource,
                    LogLevel.Info,
                    "Broadcast UDP packet received at Lego discovery service. Packet came from " + 
                    client.Config.RemoteEndPointName);

                client.OnDataReceived += Client_OnDataReceived;
            }
            catch
            {            
            }
        }

        private void Client_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            var pdu = e.PDU as OzPDU;
            // The whole datagram is decoded as UTF-8 text and parsed; a packet that fails to parse
            // gets no reply and creates nothing.
            var message = new OzLegoBrickBroadcastMessage(Encoding.UTF8.GetString(pdu.Bytes));

            if (!message.SuccessfullyParsed)
                return;
            
            var protocol = e.Protocol as OzP_UDPClient;

            // The brick's address comes from the UDP sender, while its TCP port comes from the
            // message, so the TCP config targets RemoteHost with message.Port.
            var clientConfig = e.Protocol.Config as OzConf_P_Client;

            // Keying on the serial number makes repeated broadcasts from one brick map to the same
            // connection; serial 0016 gives "Lego_0016".
            string deviceName = "Lego_" + message.SerialNumber;
            bool knownDevice;

            OzConf_P_TCPClient legoTcpConfig = new OzConf_P_TCPClient(
                "Lego " + message.Name,
                clientConfig.RemoteHost,
                message.Port,
                false);

            OzC_LegoConnWifi legoConnection = findOrCreateLegoC(deviceName, out knownDevice);

            // Only an already existing connection in state 1 is skipped; new connections and all
            // others get the fresh TCP config and an acknowledgement.
            if (knownDevice && legoConnection.ConnectionState == 1)  //no reason to modify the config now
                return;

            legoConnection.ConfigOfCLegoConn.SerialConfig = legoTcpConfig;

            //acknowledge receiving the packet
            OzPDU ackPdu = new OzPDU(Encoding.UTF8.GetBytes(" "));
            // The reply is a single UTF-8 space sent back through the same UDP client.
            protocol.SendData(ackPdu);
        }

        private OzC_LegoConnWifi findOrCreateLegoC(string deviceName, out bool known)
        {
            OzQuery<OzC> query = OzConnectionManager.Instance.Select();
            // Matches by type and exact name; if several entries match, the first one is used.
            var query2 = query.Where(c => c is OzC_LegoConnWifi 
                && c.Name == deviceName) 
                .Query();

            if (query2.Count > 0)
            {
                known = true;
                return query2[0] as OzC_LegoConnWifi;
            }

            known = false;
            OzC_LegoConnWifi legoConn = new OzC_LegoConnWifi();
            legoConn.Name = deviceName;
            // New entries are registered with ConnectOnStartup off, so they connect only when
            // asked to.
            legoConn.ConfigOfCLegoConn.ConnectOnStartup = false;
            OzConnectionManager.Instance.Add(legoConn);
            return legoConn;
        }
    }
}
