using System;
using elroDex.CPS;
using ozConnectionAPI;
using ReceivedSms = elroDex.CPS.ReveiceSmsService.SmsMessage;

namespace elroDex.Conversion
{
	/// <summary>
	/// Converts between the server's messages and the operator's Parlay X messages.
	/// </summary>
	public static class SmsConverter
	{
		public const int ERROR_NO_RECEIVER = 1;
		public const int ERROR_NO_CONTENT = 2;

		/// <summary>
		/// 0 when the message can go out: it has a receiver, and text or (for a binary message)
		/// user data.
		/// </summary>
		public static int IsSendableOnTDC(OzConnectionSMS sms)
		{
			if (string.IsNullOrEmpty(sms.Receiver))
				return ERROR_NO_RECEIVER;
			if (sms.Encoded ? string.IsNullOrEmpty(sms.Ud) : string.IsNullOrEmpty(sms.MessageData))
				return ERROR_NO_CONTENT;
			return 0;
		}

		public static OzConnectionSMS ToOzConnectionSMS(notifySmsReception request)
		{
			return ToOzConnectionSMS(request.message);
		}

		public static OzConnectionSMS ToOzConnectionSMS(ReceivedSms message)
		{
			OzConnectionSMS sms = new OzConnectionSMS();
			sms.MessageId = Guid.NewGuid().ToString();
			sms.MessageType = "SMS:TEXT";
			sms.Sender = StripTel(message.senderAddress);
			sms.Receiver = StripTel(message.smsServiceActivationNumber);
			sms.MessageData = message.message;
			sms.Encoded = false;
			if (message.dateTimeSpecified)
				sms.SentTime = message.dateTime;
			sms.ReceivedTime = DateTime.Now;
			return sms;
		}

		/// <summary>
		/// "tel:+4512345678" gives "+4512345678"; null gives "".
		/// </summary>
		internal static string StripTel(string address)
		{
			if (address == null)
				return "";
			return address.StartsWith("tel:", StringComparison.OrdinalIgnoreCase) ? address.Substring(4) : address;
		}
	}
}
