/*
 * SOAP client that asks the remote side to start or stop pushing incoming messages.
 * startSmsNotification registers a reference with an activation number and criteria.
 * stopSmsNotification ends a registration by its correlator.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace elroDex.CPS.SmsNotificationManagerService
{
	/// <summary>
	/// SOAP client of the operator's Parlay X SmsNotificationManager service, which starts and
	/// stops the pushing of incoming messages to the connection's endpoint.
	/// </summary>
	[WebServiceBinding(Name = "SmsNotificationManagerBinding", Namespace = "http://www.csapi.org/wsdl/parlayx/sms/notification_manager/v2_3/service")]
	public class SmsNotificationManagerService : SoapHttpClientProtocol
	{
		private const string Local = "http://www.csapi.org/schema/parlayx/sms/notification_manager/v2_3/local";

		/// <summary>
		/// The activation number is serialized as an anyURI element, and all three arguments go
		/// inside one wrapped request element in the Local namespace.
		/// </summary>
		[SoapDocumentMethod("", RequestNamespace = Local, ResponseNamespace = Local, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void startSmsNotification(SimpleReference reference, [XmlElement(DataType = "anyURI")] string smsServiceActivationNumber, string criteria)
		{
			this.Invoke("startSmsNotification", new object[] { reference, smsServiceActivationNumber, criteria });
		}

		[SoapDocumentMethod("", RequestNamespace = Local, ResponseNamespace = Local, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void stopSmsNotification(string correlator)
		{
			// No result is returned; a SOAP fault from the server surfaces as an exception from
			// Invoke.
			this.Invoke("stopSmsNotification", new object[] { correlator });
		}
	}
}
