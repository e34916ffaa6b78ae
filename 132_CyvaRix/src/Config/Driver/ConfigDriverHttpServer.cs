using System.Runtime.Serialization;
using CyvaRix.Config.Types;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the built-in HTTP server connection ("HTTPSERVER"), which takes messages posted to it.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverHttpServer : ConfigDriver
    {
        [DataMember]
        [ConfigName("ListenURL")]
        public string ListenUrl;

        [DataMember]
        [ConfigName("Username")]
        public string Username;

        [DataMember]
        [ConfigName("Password")]
        public string Password;

        [DataMember]
        [ConfigName("AuthMethod")]
        public WebAuthMethod AuthMethod;

        [DataMember]
        [ConfigName("DeliveryReportAction")]
        public DeliveryReportAction DeliveryReportAction;
    }
}
