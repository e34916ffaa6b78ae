/*
 * TCP client settings for reaching the Android phone, with fixed arguments passed to the base
 * constructor. RemoteHost and RemotePort are re-declared as overrides so each can carry its own
 * form label and grouping, and the port is checked by OzValidator_Port.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzConf_P_TCPClientAndroid")]
    class OzConf_P_TCPClientAndroid : OzConf_P_TCPClient
    {
        public OzConf_P_TCPClientAndroid()
            : base("TCP Client", "", 9610, false)
        {
        }

        [OzA_Form("RemoteHost", Label = "Host", InitParameters = new object[] { "", "", "hostname or ip address" }, Description = "Please enter the hostname or IP address and the port of the Android phone. You will find this information in the Ozeki SMS Client app on your Android phone.", Popup = "You may use IPv4 or or IP6 addresses.", TabPage = "General", GroupBox = "Connect to phone")]
        [DataMember]
        public override string RemoteHost { get;  set; }

        [OzA_Validator(typeof(OzValidator_Port)), OzA_Form("RemotePort", Label = "Port", Type = typeof(OzGPC_PortEditor), TabPage = "General", GroupBox = "Connect to phone")]
        [DataMember]
        public override int RemotePort { get; set; }
    }
}
