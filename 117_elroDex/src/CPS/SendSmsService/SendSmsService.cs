using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace elroDex.CPS.SendSmsService
{
	/// <summary>
	/// SOAP client of the operator's Parlay X SendSms service, with its binary message extension.
	/// </summary>
	[WebServiceBinding(Name = "SendSmsBinding", Namespace = "http://www.csapi.org/wsdl/parlayx/sms/send/v2_2/service")]
	public class SendSmsService : SoapHttpClientProtocol
	{
		private const string Local = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local";

		[SoapDocumentMethod("", RequestNamespace = Local, ResponseNamespace = Local, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("result")]
		public string sendSms([XmlElement("addresses", DataType = "anyURI")] string[] addresses, string senderName, ChargingInformation charging, string message, SimpleReference receiptRequest)
		{
			object[] results = this.Invoke("sendSms", new object[] { addresses, senderName, charging, message, receiptRequest });
			return (string)results[0];
		}

		/// <summary>
		/// Sends a binary message: user data header and user data as hex, with the optional data
		/// coding scheme, protocol identifier and validity period (each sent only when its
		/// Specified flag is set).
		/// </summary>
		[SoapDocumentMethod("", RequestNamespace = Local, ResponseNamespace = Local, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("result")]
		public string sendSmsBinary([XmlElement("addresses", DataType = "anyURI")] string[] addresses, string senderName, ChargingInformation charging, string udh, string ud, int dataCodingScheme, [XmlIgnore] bool dataCodingSchemeSpecified, int protocolIdentifier, [XmlIgnore] bool protocolIdentifierSpecified, int validityPeriod, [XmlIgnore] bool validityPeriodSpecified, SimpleReference receiptRequest)
		{
			object[] results = this.Invoke("sendSmsBinary", new object[] { addresses, senderName, charging, udh, ud, dataCodingScheme, dataCodingSchemeSpecified, protocolIdentifier, protocolIdentifierSpecified, validityPeriod, validityPeriodSpecified, receiptRequest });
			return (string)results[0];
		}
	}
}
