/*
 * Maps OzDataFieldEnum values to the "$"-prefixed keywords that stand for message fields in text
 * templates, and back. It also fills those keywords in a template from an OzMessage or an SMS PDU.
 * Both mapping methods cover the same six named fields; any other value maps to an empty string or
 * to Custom. ReplaceKeywords replaces text plainly and in order, passing the message-level values
 * through a caller-supplied encoder.
 */
namespace Ozeki
{
	using global::System;

	/// <summary>
	/// OzDataField class for help handle datafields between DataField and string format.
	/// </summary>
	public class OzDataField
	{
		/// <summary>
		/// Enum "Dataproducer" identifier is Recipient.
		/// </summary>
		public const string KEYWORD_RECIPIENT = "$recipient";

		/// <summary>
		/// Enum "Dataproducer" identifier is Originator.
		/// </summary>
		public const string KEYWORD_ORIGINATOR = "$originator";

		/// <summary>
		/// Enum "Dataproducer" identifier is Message Id.
		/// </summary>
		public const string KEYWORD_MESSAGE_ID = "$messageid";

		/// <summary>
		/// Enum "Dataproducer" identifier is Received Time.
		/// </summary>
		public const string KEYWORD_RECEIVED_TIME = "$receivedtime";

		/// <summary>
		/// Enum "Dataproducer" identifier is Sent Time.
		/// </summary>
		public const string KEYWORD_SENT_TIME = "$senttime";

		/// <summary>
		/// Enum "Dataproducer" identifier is Message Data.
		/// </summary>
		public const string KEYWORD_MESSAGE_DATA = "$messagedata";

		/// <summary>
		/// Convert OzDataFieldEnum to string.
		/// </summary>
		/// <param name="dataField">Enum for casting.</param>
		/// <returns>String, the string version of Enum.</returns>
		public static string EnumToKeyword(OzDataFieldEnum dataField)
		{
			// Custom and any unlisted value give "". Since KeywordToEnum("") gives Custom, Custom
			// round-trips.
			return dataField switch
			{
				OzDataFieldEnum.Recipient => KEYWORD_RECIPIENT, 
				OzDataFieldEnum.Originator => KEYWORD_ORIGINATOR, 
				OzDataFieldEnum.MessageId => KEYWORD_MESSAGE_ID, 
				OzDataFieldEnum.ReceivedTime => KEYWORD_RECEIVED_TIME, 
				OzDataFieldEnum.SentTime => KEYWORD_SENT_TIME, 
				OzDataFieldEnum.MessageData => KEYWORD_MESSAGE_DATA, 
				_ => "", 
			};
		}

		/// <summary>
		/// Convert string to OzDataField.
		/// </summary>
		/// <param name="keyword">Keyword string.</param>
		/// <returns>OzDataField.</returns>
		public static OzDataFieldEnum KeywordToEnum(string keyword)
		{
			// Matching is exact and case-sensitive, so "$Recipient" or " $recipient" gives Custom.
			return keyword switch
			{
				KEYWORD_RECIPIENT => OzDataFieldEnum.Recipient, 
				KEYWORD_ORIGINATOR => OzDataFieldEnum.Originator, 
				KEYWORD_MESSAGE_ID => OzDataFieldEnum.MessageId, 
				KEYWORD_RECEIVED_TIME => OzDataFieldEnum.ReceivedTime, 
				KEYWORD_SENT_TIME => OzDataFieldEnum.SentTime, 
				KEYWORD_MESSAGE_DATA => OzDataFieldEnum.MessageData, 
				_ => OzDataFieldEnum.Custom, 
			};
		}

		public static string ReplaceKeywords(string text, OzMessage msg, Func<string, string> encoder)
		{
			// Each Replace works on the result of the one before it. Any encoded value that
			// contains a later keyword, for example a recipient containing "$messagedata", is
			// replaced again by the later step. text must not be null.
			return text.Replace(KEYWORD_RECIPIENT, encoder(msg.ToAddress)).Replace(KEYWORD_ORIGINATOR, encoder(msg.FromAddress)).Replace(KEYWORD_MESSAGE_ID, encoder(msg.ID))
				.Replace(KEYWORD_RECEIVED_TIME, encoder(msg.ReceivedDateString))
				.Replace(KEYWORD_SENT_TIME, encoder(msg.SubmittedOrFailedDateString))
				.Replace(KEYWORD_MESSAGE_DATA, encoder(msg.Text));
		}

		public static string ReplaceKeywords(string text, OzPDU_SMS pdu, Func<string, string> encoder)
		{
			// Longer keywords are replaced before their prefixes: "$udhitext" and "$udhiint"
			// before "$udh", and "$udlint" before "$udl" before "$ud". Replacing "$ud" first would
			// turn "$udlint" into the user-data hex followed by "lint". Only the six message
			// fields and "$mttext" go through the encoder. The int forms take the first byte in
			// decimal, so a TP_UDL byte 0x0A gives "10" while "$udl" gives its hex, and each such
			// field needs at least one byte.
			return text.Replace(KEYWORD_RECIPIENT, encoder(pdu.TP_DA.Address)).Replace(KEYWORD_ORIGINATOR, encoder(pdu.TP_OA.Address)).Replace(KEYWORD_MESSAGE_ID, encoder(pdu.ID))
				.Replace(KEYWORD_RECEIVED_TIME, encoder(pdu.ReceivedTime.ToString()))
				.Replace(KEYWORD_SENT_TIME, encoder(pdu.SentTime.ToString()))
				.Replace(KEYWORD_MESSAGE_DATA, encoder(pdu.TP_UD.PayloadOriginalUnencoded))
				.Replace("$udhitext", CyneTraStrings.BoolToStringTrueFalse(pdu.FirstOctet.TP_UDHI.BoolValue))
				.Replace("$udhiint", pdu.FirstOctet.TP_UDHI.BoolValue ? "1" : "0")
				.Replace("$udh", CyneTraStrings.ToHexString(pdu.TP_UD.Udh.Bytes))
				.Replace("$udlint", pdu.TP_UDL.Bytes[0].ToString())
				.Replace("$udl", CyneTraStrings.ToHexString(pdu.TP_UDL.Bytes))
				.Replace("$ud", CyneTraStrings.ToHexString(pdu.TP_UD.PayloadBytes))
				.Replace("$dcsint", pdu.TP_DCS.Bytes[0].ToString())
				.Replace("$dcs", CyneTraStrings.ToHexString(pdu.TP_DCS.Bytes))
				.Replace("$pidint", pdu.TP_PID.Bytes[0].ToString())
				.Replace("$pid", CyneTraStrings.ToHexString(pdu.TP_PID.Bytes))
				.Replace("$mrint", pdu.TP_MR.Bytes[0].ToString())
				.Replace("$mr", CyneTraStrings.ToHexString(pdu.TP_MR.Bytes))
				.Replace("$srrtext", CyneTraStrings.BoolToStringTrueFalse(pdu.DeliveryReportReqested))
				.Replace("$srrint", pdu.DeliveryReportReqested ? "1" : "0")
				.Replace("$rptext", CyneTraStrings.BoolToStringTrueFalse(pdu.FirstOctet.TP_RP.BoolValue))
				.Replace("$rpint", pdu.FirstOctet.TP_RP.BoolValue ? "1" : "0")
				.Replace("$vpfint", pdu.FirstOctet.TP_VPF.IntValue.ToString())
				.Replace("$vpftext", OzA_NiceTypeName.Get(pdu.FirstOctet.TP_VPF.Value))
				.Replace("$vp", CyneTraStrings.ToHexString(pdu.TP_VP.Bytes))
				.Replace("$rdint", pdu.FirstOctet.TP_RD.BoolValue ? "1" : "0")
				.Replace("$rdtext", CyneTraStrings.BoolToStringTrueFalse(pdu.FirstOctet.TP_RD.BoolValue))
				.Replace("$mtint", pdu.FirstOctet.TP_MT.IntValue.ToString())
				.Replace("$mttext", encoder(OzA_NiceTypeName.Get(pdu.FirstOctet.TP_MT.Value)));
		}
	}
}
