using System.Runtime.Serialization;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the T-Mobile Croatia Parlay X connection ("TMOBILE"); the keys are the ones its
    /// driver reads. UsePolling is text, as in ConfigDriverVip.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverTMobileCroatia : ConfigDriver
    {
        [DataMember]
        [ConfigName("UsernameHTTP")]
        public string HttpUsername;

        [DataMember]
        [ConfigName("PasswordHTTP")]
        public string HttpPassword;

        [DataMember]
        [ConfigName("SubmitURL")]
        public string SubmitUrl;

        [DataMember]
        [ConfigName("SubmitWAPURL")]
        public string SubmitWapUrl;

        [DataMember]
        [ConfigName("ReceiveURL")]
        public string ReceiveUrl;

        [DataMember]
        [ConfigName("usePolling")]
        public string UsePolling;

        [DataMember]
        [ConfigName("PollingInterval")]
        public int PollingInterval;

        [DataMember]
        [ConfigName("maxMessageAge")]
        public int MaxMessageAge;
    }
}
