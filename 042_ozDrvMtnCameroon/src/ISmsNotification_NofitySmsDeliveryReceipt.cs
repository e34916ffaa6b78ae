using System.ServiceModel;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// The SmsNotification port for delivery reports that the driver serves to the SMSC.
	/// </summary>
	[ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms/notification/v2_2/interface")]
	[XmlSerializerFormat]
	public interface ISmsNotification_NofitySmsDeliveryReceipt
	{
		[OperationContract(Action = "", ReplyAction = "*")]
		[XmlSerializerFormat]
		notifySmsDeliveryReceiptResponse notifySmsDeliveryReceipt(notifySmsDeliveryReceiptRequest request);
	}
}
