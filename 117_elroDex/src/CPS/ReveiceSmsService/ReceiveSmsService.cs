/*
 * SOAP client for polling incoming messages; each call returns the messages waiting for one
 * registration identifier.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace elroDex.CPS.ReveiceSmsService
{
	/// <summary>
	/// SOAP client of the operator's Parlay X ReceiveSms service, used for polling.
	/// </summary>
	[WebServiceBinding(Name = "ReceiveSmsBinding", Namespace = "http://www.csapi.org/wsdl/parlayx/sms/receive/v2_2/service")]
	public class ReceiveSmsService : SoapHttpClientProtocol
	{
		private const string Local = "http://www.csapi.org/schema/parlayx/sms/receive/v2_2/local";

		[SoapDocumentMethod("", RequestNamespace = Local, ResponseNamespace = Local, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("result")]
		public SmsMessage[] getReceivedSms(string registrationIdentifier)
		{
			// Invoke sends a wrapped document-literal request with an empty SOAPAction. The first
			// element of the result array holds the deserialized message array.
			object[] results = this.Invoke("getReceivedSms", new object[] { registrationIdentifier });
			return (SmsMessage[])results[0];
		}
	}
}
