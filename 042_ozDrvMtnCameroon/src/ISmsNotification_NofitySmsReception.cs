using System.ServiceModel;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// The SmsNotification port for incoming messages that the driver serves to the SMSC.
	/// </summary>
	[ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms/notification/v2_2/interface")]
	[XmlSerializerFormat]
	public interface ISmsNotification_NofitySmsReception
	{
		[OperationContract(Action = "", ReplyAction = "*")]
		[XmlSerializerFormat]
		notifySmsReceptionResponse notifySmsReception(notifySmsReceptionRequest request);
	}
}
