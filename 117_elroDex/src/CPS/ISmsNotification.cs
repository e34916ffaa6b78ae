using System.ServiceModel;
using System.ServiceModel.Channels;

namespace elroDex.CPS
{
	/// <summary>
	/// The Parlay X SmsNotification port the connection serves to the operator. Operators send
	/// both notifications with an empty SOAP action, so one operation takes every message and
	/// tells them apart by the body element.
	/// </summary>
	[ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms/notification/v2_2/interface")]
	public interface ISmsNotification
	{
		[OperationContract(Action = "*", ReplyAction = "*")]
		Message Notify(Message request);
	}
}
