/*
 * Receives chat messages from another user. The pdu becomes an OzMessage, which is dropped unless
 * the sender is an accepted friend or the recipient is a relay or domain controller. A hosted
 * conversation may absorb it; otherwise file and message events are raised. Messages addressed to
 * this account are then forwarded to the local connection of that name.
 */
using System;
using Ozeki;
namespace Ozeki
{
    partial class OzChatAccount
    {
        public void processFromUser_ChatMessage(OzPDU_U2U_ChatMessage pdu, bool forwardToLocal = true)
        {
            OzMessage message = pdu.ToMessage();
            processFromUser_ChatMessageDecoded(message, forwardToLocal);
        }

        /// <summary>
        /// Runs the steps in this order: permission check; hosting accounts store the message and
        /// stop when it was a handled system command; echoes of this account's own messages from
        /// this station are dropped; the file event is raised before the general message event.
        /// </summary>
        public void processFromUser_ChatMessageDecoded(OzMessage message, bool forwardToLocal = true)
        {
            if (!canAcceptMessage(message))
                return;

            if ((IsConversationHost) && (AddMesageToConversation(message)))
                return;

            if ((message.FromConnection == NameAtDomain) && (message.FromStation == OzFeatureMyComputer.StationID))
                return;

            CallOnFileMessageReceived(message);
            CallOnMessageReceived(message);

            if ((forwardToLocal) && (message.ToConnection == NameAtDomain))
            {
                ForwardMessageToLocalConnection(message);
            }
        }

        /// <summary>
        /// Always accepts when the recipient's ConnectionID starts with RelayController or
        /// DomainController. Otherwise UpdateFriendship for the recipient and sender must return
        /// true, or the message is dropped with a warning.
        /// </summary>
        private bool canAcceptMessage(OzMessage message)
        {
            OzFriend t;
            OzFriend f;

            t = new OzFriend(message.ToConnection, message.ToAddress, message.ToStation);
            f = new OzFriend(message.FromConnection, message.FromAddress, message.FromStation);

            if (t.ConnectionID.StartsWith("RelayController"))
                return true;

            if (t.ConnectionID.StartsWith("DomainController"))
                return true;
            
            if (!OzFriendshipManagerOfClient.Instance.UpdateFriendship(t,f))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "A chat message was received, but it is dropped, because this user does not have remote friend power");
                return false;
            }

            return true;

        }

        /// <summary>
        /// Always stores the message in the conversation between recipient and sender, creating
        /// that conversation if needed. Returns true only for system messages that
        /// processSystemCommand handled.
        /// </summary>
        public bool AddMesageToConversation(OzMessage message)
        {
            OzFriend t = new OzFriend(message.ToConnection, message.ToAddress, message.ToStation);
            OzFriend f = new OzFriend(message.FromConnection, message.FromAddress, message.FromStation);
            OzConversation c = OzConversationManagerLocal.Instance.FindOrCreateConversation(t, f);
            c.AddIfNotAdded_FromP2PNetwork(message);

            if (message.IsSystemMessage())
            {
                var sysmsg = OzMessageSystem.Decode(message.Text);
                if (sysmsg != null)
                {
                    if (processSystemCommand(message, sysmsg, c))
                        return true;
                }
            }

            return false;
        }


        /// <summary>
        /// FILE_MESSAGE, MODIFY, DELETE, HIGHLIGHT and UNHIGHLIGHT leave the switch and are raised
        /// as received messages. CONVERSATION_OPEN raises its own event, while TYPING,
        /// CONVERSATION_CLOSE and GPC are consumed silently. Unknown commands return false, so the
        /// caller treats the message as ordinary.
        /// </summary>
        private bool processSystemCommand(OzMessage message, OzMessageSystem sysmsg, OzConversation conv)
        {
            switch (sysmsg.Command)
            {
                case "FILE_MESSAGE":
                    break;
                case "MODIFY":
                    break;
                case "DELETE":
                    break;
                case "HIGHLIGHT":
                    break;
                case "UNHIGHLIGHT":
                    break;
                case "CONVERSATION_OPEN":
                    CallOnConversationOpen(message, sysmsg);
                    return true;
                case "TYPING":
                    return true;
                case "CONVERSATION_CLOSE":
                    return true;
                case "GPC":
                    return true;
                default:
                    return false;
            }

            CallOnMessageReceived(message);
            return true;
        }

        /// <summary>
        /// Finds the stored message that a report or edit refers to. With a MessageIDOriginal tag,
        /// the original is accepted only if it has no MessageIDModifier or the modifier equals this
        /// message's ID; without the tag, the own ID is used and rejected if already modified.
        /// Example: m1 was modified by m2; a report for m2 tagged with m1 returns m1, a report for
        /// m1 returns null.
        /// </summary>
        private OzMessage findStoredMessage(OzConversation conversation, OzMessage message)
        {
            if (message.Tags.ContainsTag("MessageIDOriginal"))
            {
                string original = message.Tags.GetTag("MessageIDOriginal");
                OzMessage v = conversation.Messages.FindItem(original);
                if (v == null)
                    return null;
                if (!v.Tags.ContainsTag("MessageIDModifier"))
                    return v;
                string replacer = v.Tags.GetTag("MessageIDModifier");
                if (message.ID != replacer)
                    return null;
                return v;
            }


            OzMessage vv = conversation.Messages.FindItem(message.ID);
            if (vv == null)
                return null;
            if (vv.Tags.ContainsTag("MessageIDModifier"))
                return null;

            return vv;
        }
    }
}
