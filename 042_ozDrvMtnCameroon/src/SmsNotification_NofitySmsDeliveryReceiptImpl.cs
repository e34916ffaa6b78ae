using System.ServiceModel;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Hands the delivery reports the SMSC pushes to the driver's server, as GetSmsDeliveryStatus
	/// does for the polled ones.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class SmsNotification_NofitySmsDeliveryReceiptImpl : ISmsNotification_NofitySmsDeliveryReceipt
	{
		private readonly Main _main;

		public SmsNotification_NofitySmsDeliveryReceiptImpl(Main main)
		{
			_main = main;
		}

		public notifySmsDeliveryReceiptResponse notifySmsDeliveryReceipt(notifySmsDeliveryReceiptRequest request)
		{
			if (request == null || request.deliveryStatus == null)
			{
				_main.Logger.Report(OzMtnError.OZDRVMTN_ERROR_EMPTYREQUEST);
				return new notifySmsDeliveryReceiptResponse();
			}

			Utilities.ProcessDeliveryInformation(_main, request.deliveryStatus, request.correlator);
			return new notifySmsDeliveryReceiptResponse();
		}
	}
}
