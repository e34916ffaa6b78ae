/*
 * Represents a received message with its ID, originator, recipient, text and sent and received
 * times. It is XML-serialized as a message element with lowercase child elements. The same fields
 * can be rendered as an HTML fragment with one labelled, HTML-encoded line per field, or as a
 * URL-encoded form string of key=value pairs.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Ozeki
{
	[XmlType("message")]
	public class OzHttpReceive
	{
		#region MEMBERS.
		[XmlElement("messageid")]
		public string MessageID;
		[XmlElement("originator")]
		public string Originator;
		[XmlElement("recipient")]
		public string Recipient;
		[XmlElement("messagedata")]
		public string MessageData;
		[XmlElement("senttime")]
		public string SentTime;
		[XmlElement("receivedtime")]
		public string ReceivedTime;
		#endregion MEMBERS.

		#region STRINGS.
		/// <summary>
		/// Html-String.
		/// </summary>
		public string HtmlString()
		{
			// Each labelled line ends with <BR>, including the last one.
			return getMessage("<BR>");
		}

		/// <summary>
		/// URL encoded string format.
		/// </summary>
		public string UrlEncoded()
		{
			var prms = new Dictionary<string, string>();

			prms.Add("messageid", CyneTraStrings.UrlEncode(MessageID));
			prms.Add("originator", CyneTraStrings.UrlEncode(Originator));
			prms.Add("recipient", CyneTraStrings.UrlEncode(Recipient));
			prms.Add("messagedata", CyneTraStrings.UrlEncode(MessageData));
			prms.Add("senttime", CyneTraStrings.UrlEncode(SentTime));
			prms.Add("receivedtime", CyneTraStrings.UrlEncode(ReceivedTime));

			// Pairs whose encoded value is null or empty are left out, so absent fields add no key
			// and no stray "&".
			return string.Join("&", prms.Where(x => !String.IsNullOrEmpty(x.Value)).Select(x =>
				x.Key + "=" + x.Value));
		}

		/// <summary>
		/// Every value is HTML-encoded, so markup in message text shows as literal text; a null
		/// value prints as an empty label, and the separator follows every line.
		/// </summary>
		private string getMessage(string sep)
		{
			var sb = new System.Text.StringBuilder();

			sb.Append($"Message ID: {System.Net.WebUtility.HtmlEncode(MessageID)}{sep}");
			sb.Append($"Originator: {System.Net.WebUtility.HtmlEncode(Originator)}{sep}");
			sb.Append($"Recipient: {System.Net.WebUtility.HtmlEncode(Recipient)}{sep}");
			sb.Append($"Messagedata: {System.Net.WebUtility.HtmlEncode(MessageData)}{sep}");
			sb.Append($"SentTime: {System.Net.WebUtility.HtmlEncode(SentTime)}{sep}");
			sb.Append($"ReceivedTime: {System.Net.WebUtility.HtmlEncode(ReceivedTime)}{sep}");

			return sb.ToString();
		}
		#endregion STRINGS.
	}
}
