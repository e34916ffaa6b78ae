/*
 * Builds a new outgoing message for a conversation. It is stamped with the current local time, the
 * sender's connection, station and address, and the conversation's connection as target, and it
 * carries a fixed signature tag.
 */
using System;

namespace Ozeki {
	public static class OzConversationMessageCreator {
		public static OzMessage CreateOzMessage(OzConversation conversation, OzFriend myself) {
			OzMessage response = new OzMessage() {
				CreateDate = DateTime.Now,
				FromConnection = myself.ConnectionID,
				FromStation = myself.StationID,
				FromAddress = myself.Address,
				ToConnection = conversation.ConnectionID
			};
			response.Tags.AddTag("Signature", "- Sent from Ozeki Chat (www.chat.example) -");

			return response;
		}
	}
}
