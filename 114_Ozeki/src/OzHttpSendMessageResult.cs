/*
 * Records the outcome of sending one message: a status code and text, plus a snapshot of the
 * message's fields, filled in by CreateSendMessageResult.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
	public class OzHttpSendMessageResult
	{
		public int StatusCode;
		public string StatusMessage;
		public OzMessage Message;
		public string MessageID;
		public string From;
		public string To;
		public string MessageData;
		public DateTime CreateDate;
		public DateTime TimeToSend;
		public DateTime ValidUntil;
		public Dictionary<string, string> Tags;
		public string CustomString;
	}
}
