using System.Runtime.Serialization;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the Sonofon Denmark connection ("SONOFON"); the keys are the ones its driver reads.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverSonofonDenmark : ConfigDriver
    {
        [DataMember]
        [ConfigName("ReceiveURL")]
        public string ReceiveUrl;

        [DataMember]
        [ConfigName("SubmitURL")]
        public string SubmitUrl;

        [DataMember]
        [ConfigName("deliveryPostURL")]
        public string DeliveryPostUrl;

        [DataMember]
        [ConfigName("PushUsername")]
        public string PushUsername;

        [DataMember]
        [ConfigName("PushIP")]
        public string PushIp;

        [DataMember]
        [ConfigName("PushPort")]
        public int PushPort;
    }
}
