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

			return string.Join("&", prms.Where(x => !String.IsNullOrEmpty(x.Value)).Select(x =>
				x.Key + "=" + x.Value));
		}

		private string getMessage(string sep)
		{
			var sb = new System.Text.StringBuilder();

			sb.Append($"Message ID: {MessageID}{sep}");
			sb.Append($"Originator: {Originator}{sep}");
			sb.Append($"Recipient: {Recipient}{sep}");
			sb.Append($"Messagedata: {MessageData}{sep}");
			sb.Append($"SentTime: {SentTime}{sep}");
			sb.Append($"ReceivedTime: {ReceivedTime}{sep}");

			return sb.ToString();
		}
		#endregion STRINGS.
	}
}
