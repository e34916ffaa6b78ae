/*
 * Calls the sendSms and getSmsDeliveryStatus operations over SOAP, attaching the Header field to
 * each request and casting the single deserialized result.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// SOAP client of the Parlay X SendSms service (document/literal, with the operator's
	/// RequestSOAPHeader); Url is set by the caller.
	/// </summary>
	[WebServiceBinding(Name = "SendSmsBinding", Namespace = "http://www.csapi.org/wsdl/parlayx/sms/send/v2_2/service")]
	public class SendSmsService : SoapHttpClientProtocol
	{
		/// <summary>
		/// Set this before a call: the SoapHeader attributes name this field, so its value is
		/// serialized into the envelope of every operation.
		/// </summary>
		public RequestSOAPHeader Header;

		[SoapHeader("Header")]
		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("sendSmsResponse", Namespace = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local")]
		public sendSmsResponse sendSms([XmlElement(Namespace = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local")] sendSms sendSms)
		{
			// Invoke writes the body as the bare sendSms element in the local namespace and
			// returns the deserialized return values, of which there is only one.
			object[] results = this.Invoke("sendSms", new object[] { sendSms });
			return (sendSmsResponse)results[0];
		}

		[SoapHeader("Header")]
		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlArray("getSmsDeliveryStatusResponse", Namespace = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local")]
		[return: XmlArrayItem("result", IsNullable = false)]
		public DeliveryInformation[] getSmsDeliveryStatus([XmlElement(Namespace = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local")] getSmsDeliveryStatus getSmsDeliveryStatus)
		{
			// The reply's getSmsDeliveryStatusResponse element is read as a list of result
			// elements, one DeliveryInformation each.
			object[] results = this.Invoke("getSmsDeliveryStatus", new object[] { getSmsDeliveryStatus });
			return (DeliveryInformation[])results[0];
		}
	}
}
