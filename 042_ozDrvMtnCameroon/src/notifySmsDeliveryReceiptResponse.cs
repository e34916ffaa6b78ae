/*
 * Empty WCF reply whose body is only the wrapper element in the Parlay X notification namespace.
 */
using System.ServiceModel;

namespace ozDrvMtnCameroon
{
	[MessageContract(WrapperName = "notifySmsDeliveryReceiptResponse", WrapperNamespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", IsWrapped = true)]
	public class notifySmsDeliveryReceiptResponse
	{
	}
}
