/*
 * Turns each pushed notifySmsReception call into an OzConnectionSMS, logs it and passes it to the
 * SmsServer of Main. A single service instance handles all calls, so they all share the injected
 * Main.
 */
using System;
using System.ServiceModel;
using ozConnectionAPI;

namespace ozDrvMtnCameroon
{
	/// <summary>
	/// Hands the messages the SMSC pushes to the driver's server, as GetReceivedSms does for the
	/// polled ones.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class SmsNotification_NotifySmsReceptionImpl : ISmsNotification_NofitySmsReception
	{
		private readonly Main _main;

		public SmsNotification_NotifySmsReceptionImpl(Main main)
		{
			_main = main;
		}

		public notifySmsReceptionResponse notifySmsReception(notifySmsReceptionRequest request)
		{
			// A missing request or message is only logged; an empty response still goes back, so
			// the call completes normally.
			if (request == null || request.message == null)
			{
				_main.Logger.Report(OzMtnError.OZDRVMTN_ERROR_EMPTYREQUEST);
				return new notifySmsReceptionResponse();
			}

			SmsMessage sms = request.message;
			OzConnectionSMS ozSms = new OzConnectionSMS();
			ozSms.MessageId = Guid.NewGuid().ToString();
			ozSms.Receiver = "";
			// A tel: prefix is stripped, so tel:12345 becomes 12345; other addresses and null pass
			// through unchanged.
			ozSms.Sender = sms.senderAddress != null && sms.senderAddress.StartsWith("tel:") ? sms.senderAddress.Substring(4) : sms.senderAddress;
			ozSms.MessageData = sms.message;
			ozSms.ReceivedTime = sms.dateTime;

			_main.Logger.Report(OzMtnError.OZDRVMTN_INFO_SMSRECEPTIONRECEIVED, "MSG", ozSms.MessageId);
			_main.SmsServer.MessageReceived(ozSms);
			return new notifySmsReceptionResponse();
		}
	}
}
