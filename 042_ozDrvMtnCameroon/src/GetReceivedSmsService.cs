/*
 * Sends getReceivedSms as a document/literal SOAP request with bare parameters. The Header field
 * goes out as a SOAP header, and the response's result elements are read back as an array of
 * SmsMessage.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// SOAP client of the Parlay X ReceiveSms service, used to fetch incoming messages in Get mode.
	/// </summary>
	[WebServiceBinding(Name = "ReceiveSmsBinding", Namespace = "http://www.csapi.org/wsdl/parlayx/sms/receive/v2_2/service")]
	public class GetReceivedSmsService : SoapHttpClientProtocol
	{
		/// <summary>
		/// The SoapHeader attribute names this field, so whatever it holds at call time is
		/// serialized into the request's SOAP header.
		/// </summary>
		public RequestSOAPHeader Header;

		[SoapHeader("Header")]
		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlArray("getReceivedSmsResponse", Namespace = "http://www.csapi.org/schema/parlayx/sms/receive/v2_2/local")]
		[return: XmlArrayItem("result", IsNullable = false)]
		public SmsMessage[] getReceivedSms([XmlElement(Namespace = "http://www.csapi.org/schema/parlayx/sms/receive/v2_2/local")] getReceivedSms getReceivedSms)
		{
			object[] results = this.Invoke("getReceivedSms", new object[] { getReceivedSms });
			// Invoke returns the deserialized outputs, and the return value is the first element,
			// built from the result items.
			return (SmsMessage[])results[0];
		}
	}
}
