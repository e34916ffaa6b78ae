/*
 * Lego EV3 connection that reaches the brick over TCP. Its stored protocol config is turned into a
 * TCP client port, and once connected it sends a text request naming the brick's serial number
 * before normal handling continues. The discovery service fills in the config and the "Lego_" name
 * that this class reads back.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Lego Wifi", ShortName = "Lego Wifi")]
    [OzA_Icon("EV3_Connection_TypeIcon.svg", Mini16x16 = "EV3_Connection.svg")]
    [OzA_FormHeader(
        DescriptionLabel = "Setup your Lego EV3 connection using wifi. " +
        "You need to specify the IP address and port of the lego brick")]
    [DataContract(Name = "OzC_LegoConnWifi", Namespace = "Ozeki")]
    [OzA_Description("The Lego EV3 wifi connection allows you to communicate with the EV3 brick over the network.")]
    public class OzC_LegoConnWifi : OzC_LegoConn
    {
        public override OzConnectionMode ConnectionMode => OzConnectionMode.Network;

        protected override OzP identifyPort()
        {
            var protocolConfig = ConfigOfCLegoConn.SerialConfig;
            // Enabling logging changes the stored config object itself, so the setting stays on
            // that config.
            protocolConfig.CanLogCommunication = true;

            var p = new OzP_TCPClient(protocolConfig);
            // Traffic is logged as hex plus plain text under this connection's log source.
            p.LogFormatter = new OzLogFormatter_HexBytesAndPlainText();
            p.LogSource = this.LogSource;

            return p;
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_LegoConn();
            ConfigOfCLegoConn.SerialConfig= 
                new OzConf_P_TCPClient("LegoTcp", "your.lego.brick.ip", 5555, false);
            ConfigOfCLegoConn.ConnectOnStartup = false;
        }

        protected override void Port_OnConnected(object sender, OzConnEventArgs e)
        {
            //We begin the communication with the port.
            string httpRequest = "GET /target?sn=" + Name.Replace("Lego_","") + "VMTP1.0\n" + 
                "Protocol:EV3";
            // The request goes out before the base handler runs, so it is the first data the brick
            // receives; the serial is the Name with "Lego_" removed.
            Port.SendData(new OzPDUString(httpRequest));
            base.Port_OnConnected(sender, e);
        }
    }
}
