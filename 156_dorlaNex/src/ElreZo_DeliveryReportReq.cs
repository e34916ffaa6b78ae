using System;
using ozConnectionAPI;

namespace dorlaNex
{
	/// <summary>
	/// Delivery report (MM4_delivery_report.REQ) from the carrier for an MMS sent earlier.
	/// </summary>
	public class ElreZo_DeliveryReportReq : ElreZo_Message
	{
		public const String MessageType = "MM4_delivery_report.REQ";

		public String From { get; set; }

		public String To { get; set; }

		public override void ParseParameter(String key, String value)
		{
			switch (key = key.ToLower())
			{
				case "from":
					From = ParseAddress(value);
					break;
				case "to":
					To = ParseAddress(value);
					break;
				case "date":
				case "x-mms-ack-request":
				case "x-mms-status-text":
				case "sender":
				case "x-mms-originator-system":
					OptionalParameters[key] = value;
					break;
				default:
					base.ParseParameter(key, value);
					break;
			}
		}

		public Boolean NeedAck()
		{
			return OptionalParameters.ContainsKey("x-mms-ack-request") && OptionalParameters["x-mms-ack-request"].ToLower() == "yes";
		}

		/// <summary>
		/// The X-Mms-MM-Status-Code of the report as a delivery status: Retrieved is delivered,
		/// Rejected failed, Expired expired, Deferred and Forwarded still on the way.
		/// </summary>
		public DeliveryStatus ParseStatusCode()
		{
			switch ((RequestStatusCode ?? "").Trim().ToLower())
			{
				case "retrieved":
					return DeliveryStatus.Delivered;
				case "rejected":
					return DeliveryStatus.MessageRejected;
				case "expired":
					return DeliveryStatus.MessageExpired;
				case "deferred":
				case "forwarded":
					return DeliveryStatus.Accepted;
				default:
					return DeliveryStatus.Unknown;
			}
		}
	}
}
