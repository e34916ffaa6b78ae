using System.ServiceModel;

namespace elroDex.CPS
{
	/// <summary>
	/// Parlay X notifySmsDeliveryReceipt call the operator makes for a delivery receipt; the
	/// correlator is the one given in the receipt request of the sent message.
	/// </summary>
	[MessageContract(WrapperName = "notifySmsDeliveryReceipt", WrapperNamespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", IsWrapped = true)]
	public class notifySmsDeliveryReceipt
	{
		[MessageBodyMember(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", Order = 0)]
		public string correlator;

		[MessageBodyMember(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", Order = 1)]
		public DeliveryInformation deliveryStatus;
	}
}
