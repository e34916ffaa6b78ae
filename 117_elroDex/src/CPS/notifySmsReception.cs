using System.ServiceModel;
using elroDex.CPS.ReveiceSmsService;

namespace elroDex.CPS
{
	/// <summary>
	/// Parlay X notifySmsReception call the operator makes for an incoming message; the
	/// correlator is the one the connection subscribed with.
	/// </summary>
	[MessageContract(WrapperName = "notifySmsReception", WrapperNamespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", IsWrapped = true)]
	public class notifySmsReception
	{
		[MessageBodyMember(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", Order = 0)]
		public string correlator;

		[MessageBodyMember(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", Order = 1)]
		public SmsMessage message;
	}
}
