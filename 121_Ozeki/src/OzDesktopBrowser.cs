/*
 * Builds desktop status hints and chat URLs for the embedded browser. notifyCEFAboutNewMessage
 * passes an incoming message through a chain of early returns: too old, its conversation page
 * already open and active, sent by the account itself, unknown conversation, or no displayable
 * text. A message that survives becomes a status hint. The hint is encoded as JavaScript and
 * handed to the account to run in its embedded browser. The URL helpers build addresses under
 * /Chat/ on the web service URL and end each one with a no-cache string.
 */
namespace Ozeki {
	public class OzDesktopBrowser {

		public static void ExecuteIfOurEmbeddedBrowser(OzChatAccount account, string jsScript) {
			account.ExecuteIfOurEmbeddedBrowser(jsScript);
		}

		public static void notifyCEFAboutNewMessage(OzChatAccount account, OzEventArgs<OzMessage> e) {
			// A message created 11 minutes ago gives 11.0 and is dropped, while one exactly 10
			// minutes old still passes.
			if ((OzDateTime.Now - e.Item.CreateDate).TotalMinutes > 10.0)
				return; // no need to notify about outdated messages
			// Both parts of the pair must match to suppress the hint, so a page for the same
			// conversation that is not flagged active still gets one.
			bool hasActiveConvPage = Page_ChatClient_Conversation.LastActiveConversation.Value;
			string lastActiveConvID = Page_ChatClient_Conversation.LastActiveConversation.Key;
			string msgConvID = OzConversation.CreateID(e.Item);
			if (hasActiveConvPage && lastActiveConvID == msgConvID)
				return; // already have an open conversation page
			if (e.Item.FromConnection == account.NameAtDomain)
				return; // dont read own messages
			OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(msgConvID);
			if (conv == null)
				return;
			// An empty result here is the signal from getMessageText that this message should
			// produce no hint.
			string msgText = getMessageText(conv, e.Item);
			if (string.IsNullOrEmpty(msgText))
				return; // no status hint
			OzBCM_ShowStatusHint bcm = createStatusHint(account, conv, e.Item, msgText);
			string jsScript = bcm.EncodeToJS();
			ExecuteIfOurEmbeddedBrowser(account, jsScript);
		}

		private static OzBCM_ShowStatusHint createStatusHint(OzChatAccount account, OzConversation conv, OzMessage msg, string msgText) {
			string convName = conv.GetDisplayName(account.ToFriend());
			OzBCM_ShowStatusHint bcm = new OzBCM_ShowStatusHint(convName, msgText) {
				Sender = msg.FromConnection,
				HostURL = GetConversationURL(conv)
			};
			// The hash input is the host URL after NoCacheRandomStringRemove, so the ID does not
			// take in the suffix that GetConversationURL appends through NoCacheRandomString.
			bcm.BlinkWindowID = CyneTraStrings.md5(CyneTraStrings.NoCacheRandomStringRemove(bcm.HostURL));
			return bcm;
		}

		/// <summary>
		/// In group conversations the message is prefixed with "name: " from the FromName tag. A
		/// system message that cannot be decoded is shown as its raw text. A decoded one yields ""
		/// unless its command is FILE_MESSAGE with a CONTENT parameter, which becomes "New file: "
		/// plus that value.
		/// </summary>
		private static string getMessageText(OzConversation conv, OzMessage msg) {
			string senderPrefix = "";
			string s;
			if (conv.IsGroup && msg.Tags.TryGetTag("FromName", out s))
				senderPrefix = s + ": ";
			if (msg.IsSystemMessage()) {
				OzMessageSystem systemMessage = OzMessageSystem.Decode(msg.Text);
				if (systemMessage == null)
					return msg.Text;
				if (systemMessage.Command != "FILE_MESSAGE")
					return "";
				string fileName;
				if (!systemMessage.Params.TryGetValue("CONTENT", out fileName))
					return "";
				return senderPrefix + "New file: " + fileName;
			}
			return senderPrefix + msg.Text;
		}

		/// <summary>
		/// Each participant's text is URL-encoded on its own before joining, so only the separator
		/// commas stay unencoded. Localhost connections include the StationID, others use "%". A
		/// named friend gets the quoted name in front, giving "\"name\" id@% (address)". No
		/// participants gives an empty string.
		/// </summary>
		public static string CreateFriendURL(params OzFriend[] participants) {
			if (participants.Length == 0)
				return string.Empty;
			string serviceUrlPart = "/Chat/";
			string url = OzWebserverGui.Instance.GetServiceURL() + serviceUrlPart + "?a=" + CyneTraStrings.UrlEncode("Chat client conversation");
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			foreach (OzFriend friend in participants) {
				if (stringBuilder.Length > 0)
					stringBuilder.Append(",");
				string text;
				if (CyneTraStrings.GetDomain(friend.ConnectionID) == "localhost")
					text = friend.ConnectionID + "@" + friend.StationID + " (" + friend.Address + ")";
				else
					text = friend.ConnectionID + "@% (" + friend.Address + ")";
				if (!string.IsNullOrEmpty(friend.Name))
					text = "\"" + friend.Name + "\" " + text;
				stringBuilder.Append(CyneTraStrings.UrlEncode(text));
			}
			return url + "&participants=" + stringBuilder.ToString() + CyneTraStrings.NoCacheRandomString();
		}

		/// <summary>
		/// The conversation is identified by its encoded ID in the convid parameter, which
		/// Page_ChatClient_ConversationHost uses to pick its page.
		/// </summary>
		public static string GetConversationURL(OzConversation conv) {
			string serverUrl = OzWebserverGui.Instance.GetServiceURL();
			string urlPart = CyneTraStrings.UrlEncode("Chat client conversation");
			string str = CyneTraStrings.UrlEncode(conv.ConvID);
			return serverUrl + "/Chat/?a=" + urlPart + "&convid=" + str + CyneTraStrings.NoCacheRandomString();
		}
	}
}
