using System.ServiceModel;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Parlay X notifySmsReception call the SMSC makes for an incoming message.
	/// </summary>
	[MessageContract(WrapperName = "notifySmsReception", WrapperNamespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", IsWrapped = true)]
	public class notifySmsReceptionRequest
	{
		[MessageBodyMember(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", Order = 0)]
		public string correlator;

		[MessageBodyMember(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", Order = 1)]
		public SmsMessage message;
	}
}
