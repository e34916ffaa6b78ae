using System.ServiceModel;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Parlay X notifySmsDeliveryReceipt call the SMSC makes for a delivery report; the correlator
	/// is the one sent in the receipt request of sendSms.
	/// </summary>
	[MessageContract(WrapperName = "notifySmsDeliveryReceipt", WrapperNamespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", IsWrapped = true)]
	public class notifySmsDeliveryReceiptRequest
	{
		[MessageBodyMember(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", Order = 0)]
		public string correlator;

		[MessageBodyMember(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", Order = 1)]
		public DeliveryInformation deliveryStatus;
	}
}
