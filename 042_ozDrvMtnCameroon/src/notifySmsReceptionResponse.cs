/*
 * Empty wrapped reply that notifySmsReception returns to acknowledge a pushed message.
 */
using System.ServiceModel;

namespace ozDrvMtnCameroon
{
	[MessageContract(WrapperName = "notifySmsReceptionResponse", WrapperNamespace = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local", IsWrapped = true)]
	public class notifySmsReceptionResponse
	{
	}
}
