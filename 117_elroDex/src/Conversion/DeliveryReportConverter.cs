/*
 * Maps an operator delivery receipt onto the server's delivery report. The receipt's correlator
 * becomes the referenced message id, and the receive time is the local clock at conversion. The
 * Parlay X status picks the status code, and a receipt without delivery information gives Unknown
 * with no receiver.
 */
using System;
using elroDex.CPS;
using ozConnectionAPI;

namespace elroDex.Conversion
{
	/// <summary>
	/// Turns the operator's delivery receipt into the server's delivery report; the correlator
	/// is the id of the sent message.
	/// </summary>
	public static class DeliveryReportConverter
	{
		/// <summary>
		/// Null for a null request.
		/// </summary>
		public static OzConnectionDeliveryReport ToOzConnectionDeliveryReport(notifySmsDeliveryReceipt request)
		{
			if (request == null)
				return null;

			OzConnectionDeliveryReport report = new OzConnectionDeliveryReport();
			report.ReferenceMessageId = request.correlator;
			report.ReceivedTime = DateTime.Now;
			if (request.deliveryStatus == null)
			{
				report.StatusCode = ozConnectionAPI.DeliveryStatus.Unknown;
				return report;
			}

			report.Receiver = SmsConverter.StripTel(request.deliveryStatus.address);
			// The Parlay X status name is kept as text, so MessageWaiting still reads as
			// MessageWaiting although its code becomes Accepted.
			report.StatusMessage = request.deliveryStatus.deliveryStatus.ToString();
			switch (request.deliveryStatus.deliveryStatus)
			{
				case CPS.DeliveryStatus.DeliveredToTerminal:
					report.StatusCode = ozConnectionAPI.DeliveryStatus.Delivered;
					break;
				case CPS.DeliveryStatus.DeliveryImpossible:
					report.StatusCode = ozConnectionAPI.DeliveryStatus.Failed;
					break;
				case CPS.DeliveryStatus.DeliveredToNetwork:
				case CPS.DeliveryStatus.MessageWaiting:
					report.StatusCode = ozConnectionAPI.DeliveryStatus.Accepted;
					break;
				// DeliveryUncertain and DeliveryNotificationNotSupported end here as Unknown.
				default:
					report.StatusCode = ozConnectionAPI.DeliveryStatus.Unknown;
					break;
			}
			return report;
		}
	}
}
