/*
 * Base for MM4 messages. Header key/value pairs are fed one at a time into ParseParameter, which
 * lowercases the key, moves the message id, transaction id and status code into properties, and
 * keeps every other header in a dictionary. Derived classes handle their own headers and fall back
 * to it. ParseDateTime reads values back from that dictionary.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace dorlaNex
{
	public abstract class ElreZo_Message
	{
        #region Properties

        /// <summary>
        /// Static, so one value is shared by every message instance.
        /// </summary>
        public static string MmsVersion { get; set; }

        public string MessageId { get; protected set; }

        public string TransactionId { get; protected set; }

		Dictionary<string, string> m_optionalParameters;
		public Dictionary<string, string> OptionalParameters
		{
			get
			{
				return m_optionalParameters;
			}
		}

		string m_requestStatusCode;
		public string RequestStatusCode
		{
			get
			{
				return m_requestStatusCode;
			}
		}
		#endregion

		#region Ctor

		public ElreZo_Message()
		{
			m_optionalParameters = new Dictionary<string, string>();
		}
		#endregion

		#region Parse methods

		public virtual void ParseParameter(string key, string value)
		{
			switch(key = key.ToLower())
			{
				case "x-mms-message-id":
					// Quotes are removed before trimming, so "\"abc\" " yields abc.
					MessageId = value.Replace("\"", string.Empty).Trim();
					break;
				case "x-mms-transaction-id":
					TransactionId = value.Replace("\"", string.Empty).Trim();
					break;
				case "x-mms-mm-status-code":
				// Both status header names feed the same field, and whichever arrives last wins.
				case "x-mms-request-status-code":
					m_requestStatusCode = value;
					break;
				default:
					// The indexer overwrites, so a repeated header keeps its last value, stored
					// under the lowercased key.
					m_optionalParameters[key] = value;
					break;
			}
		}
        
		protected string GetDateTime(DateTime date)
		{
			string dateText = date.ToString("ddd, dd MMM yyyy HH:mm:ss zzz", CultureInfo.InvariantCulture);
			// The zzz specifier renders the offset as, for example, +02:00, so the last colon in
			// the text is the one inside the offset.
			return dateText.ReplaceLastOccurrence(":", "");
		}

		public DateTime ParseDateTime()
		{
			try
			{
				if(OptionalParameters.ContainsKey("date"))
				{
					// The pattern "ddd, dd MMM yyyy HH:mm:ss" is exactly 25 characters, so any
					// zone suffix is cut off. A shorter or malformed value throws inside the try
					// and yields default(DateTime).
					return DateTime.ParseExact(OptionalParameters["date"].Substring(0, 25), "ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture);
				}
			}
			catch(Exception)
			{
			}
			return default(DateTime);
		}

		protected string ParseAddress(string value)
		{
			// The search ignores case: "x/TYPE=PLMN" returns "x", and a value without "/type"
			// comes back unchanged.
			int index = value.ToLower().IndexOf("/type");
			if(index > -1)
			{
				return value.Substring(0, index);
			}
			return value;
        }
		#endregion
	}
}
