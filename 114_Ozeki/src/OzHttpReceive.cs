/*
 * Holds one received message as XML-serializable fields with lowercase element names. It renders
 * the fields either as HTML text or as a URL-encoded query string whose keys match the XML element
 * names.
 */
using System.Linq;
using System.Net;
using System.Xml.Serialization;

namespace Ozeki {
	[XmlType("message")]
	public class OzHttpReceive
	{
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
		
		/// <summary>
		/// Each field is HTML-encoded and followed by &lt;BR&gt;, including the last one.
		/// </summary>
		public string HtmlString() { return getMessage("<BR>"); }

		public string UrlEncoded()
		{
			var dict = new System.Collections.Generic.Dictionary<string, string>();
			dict.Add("messageid", CyneTraStrings.UrlEncode(this.MessageID));
			dict.Add("originator", CyneTraStrings.UrlEncode(this.Originator));
			dict.Add("recipient", CyneTraStrings.UrlEncode(this.Recipient));
			dict.Add("messagedata", CyneTraStrings.UrlEncode(this.MessageData));
			dict.Add("senttime", CyneTraStrings.UrlEncode(this.SentTime));
			dict.Add("receivedtime", CyneTraStrings.UrlEncode(this.ReceivedTime));
			
			// A field whose encoded value is null or empty gives an empty piece, but its '&'
			// separator stays, so an empty senttime yields "...messagedata=x&&receivedtime=y".
			return string.Join("&", dict.Select(x => string.IsNullOrEmpty(x.Value) ? string.Empty : x.Key + "=" + x.Value));
		}

		private string getMessage(string sep) {
			var sb = new System.Text.StringBuilder();
			sb.Append(string.Format("Message ID: {0}{1}", WebUtility.HtmlEncode(this.MessageID), sep));
			sb.Append(string.Format("Originator: {0}{1}", WebUtility.HtmlEncode(this.Originator), sep));
			sb.Append(string.Format("Recipient: {0}{1}", WebUtility.HtmlEncode(this.Recipient), sep));
			sb.Append(string.Format("Messagedata: {0}{1}", WebUtility.HtmlEncode(this.MessageData), sep));
			sb.Append(string.Format("SentTime: {0}{1}", WebUtility.HtmlEncode(this.SentTime), sep));
			sb.Append(string.Format("ReceivedTime: {0}{1}", WebUtility.HtmlEncode(this.ReceivedTime), sep));
			return sb.ToString();
		}
	}
}
