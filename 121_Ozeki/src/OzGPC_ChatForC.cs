/*
 * Builds, on first render, a chat view between the session's user and the admin account behind the
 * given connection. IndexB resolves the session's connection and makes sure a chat account, a
 * friendship and a two-party conversation exist. It then stores a conversation view in Content and
 * records the conversation ID. Once Content is set, later calls return at once. If the session has
 * no connection, Content stays null and the next call tries again.
 */
using System.Collections.Generic;

namespace Ozeki {
	public class OzGPC_ChatForC : OzGPC_Container {
		public OzC friendC;
		public string ConversationID;

		public OzGPC_ChatForC(OzC c) {
			friendC = c;
			CSS.Box.Width = "100%";
			CSS.Box.Flex = "1";
			CSS.Box.Display = BoxDisplay.Block;
			CSSUpdate();
		}

		public override void IndexB(OzHttpRequestParams requestParams) {
			if (Content != null)
				return;
			OzC c = OzConnectionManager.Instance[requestParams.Session.UserID];
			if (c == null)
				return;
			// User
			string serverID = c.ID;
			OzFriend serverFriend = OzChatAccountManager.Instance.FindOrCreateChatAccount(serverID, null).ToFriend();
			// Admin
			OzFriend adminFriend = friendC.PowerHost.GetPower<OzPowerAccount>().Account.ToFriend();
			// Friendship
			bool isNew;
			OzFriendshipManagerOfClient.Instance.FindOrCreateFriendship(serverFriend, adminFriend, out isNew);
			// Conversation
			List<OzFriend> conversParticipants = new List<OzFriend> { serverFriend, adminFriend };
			OzConversation conversation = OzConversationManagerLocal.Instance.FindOrCreateConversation(conversParticipants, true);
			OzGPC_Conversation c2 = OzGPC_Conversation.CreateView(serverFriend, conversation, "", true);
			ConversationID = conversation.ConvID;
			Content = c2;
		}
	}
}
