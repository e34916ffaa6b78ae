/*
 * Serializable settings object that groups the proxy and HTTPS client settings under one
 * form-bound configuration. The constructor creates both sub-configurations with their own
 * defaults and sets the CanLogMessagingEvents and CanLogMessageDetails flags to true.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[Serializable]
[OzA_NiceTypeName("Http client config")]
[DataContract(Name = "OzConf_HttpClient", Namespace = "Ozeki")]
public class OzConf_HttpClient : OzConf_C
{
    [DataMember]
    [OzA_Form("Proxy")]
    public OzConf_Proxy Proxy { get; set; }

    [DataMember]
    [OzA_Form("HttpsClient")]
    public OzConf_HttpsClient HttpsClient { get; set; }

    public OzConf_HttpClient()
    {
        Proxy = new OzConf_Proxy();
        HttpsClient = new OzConf_HttpsClient();
        CanLogMessagingEvents = true;
        CanLogMessageDetails = true;
    }
}
