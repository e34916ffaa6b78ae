using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace prireFen.SendSmsService
{
    /// <summary>
    /// SOAP client of the operator's Parlay X 1.0 SendSms service (RPC/encoded, as the service
    /// describes it); Url is set by the caller.
    /// </summary>
    [WebServiceBinding(Name = "SendSmsServiceSoapBinding", Namespace = "http://www.csapi.org/wsdl/parlayx/sms/v1_0/service")]
    [SoapInclude(typeof(EndUserIdentifier))]
    public class SendSmsService : SoapHttpClientProtocol
    {
        [SoapRpcMethod("", RequestNamespace = "http://www.csapi.org/wsdl/parlayx/sms/v1_0/service", ResponseNamespace = "http://www.csapi.org/wsdl/parlayx/sms/v1_0/service")]
        [return: SoapElement("result")]
        public string sendSms(EndUserIdentifier[] destinationAddressSet, string senderName, string charging, string message)
        {
            object[] results = this.Invoke("sendSms", new object[] { destinationAddressSet, senderName, charging, message });
            return (string)results[0];
        }
    }
}
