/*
 * Groups a message callback, chat PDU, message, conversation, account and URL into one holder
 * object.
 */
using Ozeki.Common;
using System;

namespace Ozeki
{
	internal class OzDownloadDetails
	{
		public Func<OzChatAccount, OzPDU_U2U, bool> OnP2PMessageReceived;
		public OzPDU_U2U_ChatMessage pdu;
		public OzMessage msg;
		public OzMessageSystem sysmsg;
		public OzConversation conv;
		public OzChatAccount acc;
		public string url;
	}
}
