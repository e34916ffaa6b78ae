/*
 * Sends startSmsNotification and stopSmsNotification over SOAP with the Header field attached;
 * OzSmsNotificationManagerService derives from this class to inspect each HTTP response.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// SOAP client of the Parlay X SmsNotificationManager service, which registers and removes
	/// the driver's endpoint for incoming messages.
	/// </summary>
	[WebServiceBinding(Name = "SmsNotificationManagerBinding", Namespace = "http://www.csapi.org/wsdl/parlayx/sms/notification_manager/v2_3/service")]
	public class SmsNotificationManagerService : SoapHttpClientProtocol
	{
		/// <summary>
		/// Because both operations carry SoapHeader attributes, this value is serialized as their
		/// SOAP header; set it before calling.
		/// </summary>
		public RequestSOAPHeader Header;

		[SoapHeader("Header")]
		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("startSmsNotificationResponse", Namespace = "http://www.csapi.org/schema/parlayx/sms/notification_manager/v2_3/local")]
		public startSmsNotificationResponse startSmsNotification([XmlElement(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification_manager/v2_3/local")] startSmsNotification startSmsNotification)
		{
			// The only element of the returned array is the deserialized
			// startSmsNotificationResponse; a reply of any other type fails this cast.
			object[] results = this.Invoke("startSmsNotification", new object[] { startSmsNotification });
			return (startSmsNotificationResponse)results[0];
		}

		[SoapHeader("Header")]
		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		public void stopSmsNotification([XmlElement(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification_manager/v2_3/local")] stopSmsNotification stopSmsNotification)
		{
			// No return element is declared, so the results of Invoke are discarded; a SOAP fault
			// still surfaces as an exception from Invoke.
			this.Invoke("stopSmsNotification", new object[] { stopSmsNotification });
		}
	}
}
