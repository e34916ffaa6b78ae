/*
 * Keeps a chat account's conversations in line with the chat network and the local conversation
 * manager. Network synchronisation diffs the downloaded conversation list against the local one
 * and feeds every change through ProcessFromUser_Conversation_AddOrUpdate or
 * ProcessFromUser_Conversation_Delete, which update the local store and raise the conversation
 * events. Incoming messages and delivery, submit and view reports find their conversation by the
 * MD5 of the message's ToConnection. Group commands ask the network first and only then change
 * local state, except leaving a group, which changes local state first. Outgoing messages without
 * a conversation are stored and a friendship request is sent; they go out once the conversation is
 * added.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    public partial class OzChatAccount : OzManagedItem, IOzAccount
        , IOzConnectionManagement, IOzLogSource
    {

        /// <summary>
        /// These raisers pass the account itself as sender; the conversation raisers further down
        /// carry the conversation as payload instead.
        /// </summary>
        void callOnConnecting()
        {
            OnConnecting.Raise(this, new OzConnEventArgs(this));
        }

        void callOnConnected()
        {
            OnConnected.Raise(this, new OzConnEventArgs(this));
        }

        void callOnDisconnecting()
        {
            OnDisconnecting.Raise(this, new OzConnEventArgs(this));
        }

        void callOnDisconnected()
        {
            OnDisconnected.Raise(this, new OzConnEventArgs(this));
        }

        void callOnStatusTextChanged(string stateText, string previousState)
        {
            OnStatusTextChanged.Raise(this, new OzConnStateTextArgs(stateText, previousState));
        }

        void callOnDisposed()
        {
            OnDisposed.Raise(this, new EventArgs());
        }

        void chatNetwork_SynchronizeConversations()
        {
            OzConversation[] convs;
            OzFriend[] participants;
            string errorMessage;
            // When the download fails the error is logged and the local conversations stay
            // untouched.
            if (!OzFeatureP2P.ChatNetwork.SynchronizeConversations(this, out convs, out participants, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not download conversation list. " + errorMessage);
                return;
            }

            synchronizeConversationList(convs);
            // Participant names are refreshed after the conversation list, so the update events
            // reach conversations that are already in place.
            UpdateConversationParticipants(participants);
        }

        /// <summary>
        /// A three-way diff. Example: remote {A, B} and local {B', C}, where B matches B'. B is
        /// passed on as an update, A is added and C is deleted. Matched remote conversations always
        /// go through AddOrUpdate, which does nothing if nothing changed.
        /// </summary>
        void synchronizeConversationList(OzConversation[] convsNew)
        {
            List<OzConversation> convsLocal = OzConversationManagerLocal.Instance.FindConversationsOf(ToFriend());

            List<OzConversation> toAdd = convsNew.ToList();
            List<OzConversation> toDel = convsLocal.ToList();

            foreach (OzConversation remote in convsNew)
                foreach (OzConversation local in convsLocal)
                    if (local.Matches(remote))
                    {
                        toAdd.Remove(remote);
                        toDel.Remove(local);

                        ProcessFromUser_Conversation_AddOrUpdate(remote);
                    }

            foreach (OzConversation conv in toAdd)
                ProcessFromUser_Conversation_AddOrUpdate(conv);

            foreach (OzConversation conv in toDel)
                ProcessFromUser_Conversation_Delete(conv);
        }

        /// <summary>
        /// Only participants that are already known and whose name changed are updated; unknown
        /// participants are skipped. Conversations containing the updated participants then raise
        /// an update event.
        /// </summary>
        public void UpdateConversationParticipants(OzFriend[] participants)
        {
            List<OzFriend> updated = new List<OzFriend>();
            foreach (OzFriend newFriend in participants)
            {
                OzFriend oldFriend = OzConversationParticipantManager.Instance.FindItem(newFriend.ID);
                if (oldFriend == null || (oldFriend.Name == newFriend.Name))
                    continue;

                oldFriend.Name = newFriend.Name;
                OzConversationParticipantManager.Instance.UpdateItem(oldFriend);
                updated.Add(newFriend);
            }

            updateAffectedConversations(updated);
        }

        void updateAffectedConversations(List<OzFriend> participants)
        {
            // An empty list raises no events and skips the conversation scan.
            if (participants.Count == 0)
                return;

            List<OzConversation> convs = new List<OzConversation>();
            foreach (OzConversation conv in OzConversationManagerLocal.Instance.FindConversationsOf(ToFriend()))
            {
                foreach(OzFriend fr in participants)
                {
                    if (conv.ParticipantExists(fr))
                    {
                        convs.Add(conv);
                        // Each conversation is added only once, even when several renamed
                        // participants are in it.
                        break;
                    }
                }
            }

            foreach (OzConversation conv in convs)
                callOnConversationUpdated(conv);
        }

        bool _networkConnected;
        bool _loggedIn;

        public bool AddMessageToConversation(OzMessage message)
        {
            // The local conversation ID is the MD5 of the message's ToConnection, the same key the
            // report handlers use.
            string convID = CyneTraStrings.md5(message.ToConnection);

            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(convID);
            if (conv == null)
                return false;

            // In groups, sender tags are added before the message is stored, so the stored copy
            // carries them.
            if (conv.IsGroup)
                addTagsSenderInfo(message, conv);

            // System messages are stored too, before their command is checked.
            conv.AddIfNotAdded_FromP2PNetwork(message);


            if (message.IsSystemMessage())
            {
                OzMessageSystem sysMessage = OzMessageSystem.Decode(message.Text);
                if (sysMessage != null)
                    if (processSystemCommand(message, sysMessage, conv))
                        return true;
            }



            // True only when a system command was decoded and handled. Ordinary messages return
            // false even though they were stored.
            return false;
        }

        /// <summary>
        /// The FromConnection tag is always added. FromName is added only when the sender is one of
        /// the conversation's participants.
        /// </summary>
        void addTagsSenderInfo(OzMessage msg, OzConversation conv)
        {
            msg.AddTag("FromConnection", msg.FromConnection);

            OzFriend sender = new OzFriend(msg.FromConnection);
            OzFriend cp = conv.Participants.FirstOrDefault(p => p.Matches(sender));
            if (cp == null)
                return;

            msg.AddTag("FromName", cp.Name);
        }



        //=============================================  CONVERSATION MANAGEMENT  =============================================//



        internal void ProcessFromUser_Conversation_AddOrUpdate(OzConversation conversation)
        {
            OzConversation convExists = OzConversationManagerLocal.Instance.FindConversation(conversation.ConvID);
            if (convExists == null)
            {
                OzConversationManagerLocal.Instance.Add(conversation);
                OzLogger.Log(LogSource, LogLevel.Information, "Conversation added. Conv: " + conversation.ConvID);
                sendMessagesStoredForLaterDelivery(conversation);
                callOnConversationAdded(conversation);
                return;
            }

            if (conversationMatches(convExists, conversation))
                return;

            convExists.DisplayName = conversation.DisplayName;
            convExists.Participants.Clear();
            convExists.Participants.Add(conversation.Participants.ToList());
            OzConversationManagerLocal.Instance.UpdateItem(convExists);
            OzLogger.Log(LogSource, LogLevel.Information, "Conversation updated. Conv: " + convExists.ID);

            callOnConversationUpdated(convExists);
        }

        /// <summary>
        /// Display name is compared on top of Matches, so a rename alone counts as a change.
        /// </summary>
        private bool conversationMatches(OzConversation conv1, OzConversation conv2)
        {
            if (!conv1.Matches(conv2))
                return false;

            if (conv1.DisplayName != conv2.DisplayName)
                return false;

            return true;
        }

        /// <summary>
        /// Deleting an unknown conversation only logs a warning and raises no event.
        /// </summary>
        internal void ProcessFromUser_Conversation_Delete(OzConversation conversation)
        {
            OzConversation convExists = OzConversationManagerLocal.Instance.FindConversation(conversation.ConvID);
            if (convExists == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Could not delete conversation. Conversation does not exist. Conv: " + conversation.ConvID);
                return;
            }

            OzConversationManagerLocal.Instance.Remove(convExists);
            OzLogger.Log(LogSource, LogLevel.Information, "Conversation deleted. Conv: " + convExists.ID);

            callOnConversationDeleted(convExists);
        }

        public event EventHandler<OzEventArgs<OzConversation>> OnConversationAdded;
        public event EventHandler<OzEventArgs<OzConversation>> OnConversationUpdated;
        public event EventHandler<OzEventArgs<OzConversation>> OnConversationDeleted;

        void callOnConversationAdded(OzConversation conv)
        {
            OnConversationAdded.Raise(this, new OzEventArgs<OzConversation>(conv));
        }

        void callOnConversationUpdated(OzConversation conv)
        {
            OnConversationUpdated.Raise(this, new OzEventArgs<OzConversation>(conv));
        }

        void callOnConversationDeleted(OzConversation conv)
        {
            OnConversationDeleted.Raise(this, new OzEventArgs<OzConversation>(conv));
        }

        /// <summary>
        /// Returns false, with a warning, when the conversation or the stored message cannot be
        /// found. Otherwise the stored message is marked as received and listeners get a fork of it
        /// with the report.
        /// </summary>
        internal bool HandleDeliveryReport(OzMessage message, OzDeliveryReport report)
        {
            string convID = CyneTraStrings.md5(message.ToConnection);

            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(convID);
            if (conv == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Delivery report received. Could not find matching conversation. " + convID);
                return false;
            }

            OzMessage msg = findStoredMessage(conv, message);
            if (msg == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Delivery report received, but it does not belong to any message.");
                return false;
            }

            conv.MessageReceivedByOtherParticipant(msg.ID, report);
            callOnChatMessageDelivered(msg.Fork(), report);

            return true;
        }

        /// <summary>
        /// Unlike delivery and view reports, an unmatched submit report is dropped without logging.
        /// </summary>
        public void HandleSubmitReport(OzMessage message, OzSubmitReport report)
        {
            string convID = CyneTraStrings.md5(message.ToConnection);

            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(convID);
            if (conv == null)
                return;

            OzMessage msg = findStoredMessage(conv, message);
            if (msg == null)
                return;

            conv.MessageSubmitted(msg.ID, report);
        }

        public void HandleViewReport(OzMessage message, OzViewReport report)
        {
            string convID = CyneTraStrings.md5(message.ToConnection);

            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(convID);
            if (conv == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "View report received. Could not find matching conversation. " + convID);
                return;
            }

            OzMessage msg = findStoredMessage(conv, message);
            if (msg == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "View report received, but it does not belong to any message.");
                return;
            }

            conv.HandleViewReport(msg.ID, report);
        }

        /// <summary>
        /// Only one-to-one conversations flush stored messages. The queue is looked up by the
        /// conversation's ConnectionID, and each message is readdressed to it before sending.
        /// </summary>
        void sendMessagesStoredForLaterDelivery(OzConversation conv)
        {
            if (storedForLater == null)
                return;

            if (conv.IsGroup)
                return;

            OzFriend other = conv.OtherParticipant(ToFriend());
            if (other == null)
                return;

            List<OzMessage> messages;
            if (!storedForLater.TryGetValue(conv.ConnectionID, out messages))
                return;

            foreach (OzMessage msg in messages)
            {
                msg.ToConnection = conv.ConnectionID;
                SendChatMessageToConversation(msg);
            }

            messages.Clear();

            storedForLater.Remove(other.ID);
        }



        //=============================================  CONVERSATION COMMANDS  =============================================//

        public void ClearConversation(string conversationId)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationId);
            if (conv == null)
                return;

            // The local messages are cleared first; whatever the network reports afterwards is not
            // checked.
            clearLocalConversation(conv);

            string errorMessage;
            OzFeatureP2P.ChatNetwork.ClearConversation(this, conv, out errorMessage);
        }

        void clearLocalConversation(OzConversation conv)
        {
            conv.Messages.Clear(true, true);
        }

        public bool AddParticipantsToGroup(string conversationId, List<OzFriend> participants, out string errorMessage)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationId);
            if (conv == null)
            {
                errorMessage = "Conversation not found: " + conversationId;
                return false;
            }

            if (!conv.IsGroup)
            {
                errorMessage = "Conversation is not a group conversation: " + conversationId;
                return false;
            }

            // Local participants change only after the network accepted the addition; on failure
            // errorMessage comes from the network call.
            if (!OzFeatureP2P.ChatNetwork.AddParticipantsToGroupConversation(this, conv, participants, out errorMessage))
                return false;

            conv.Participants.Add(participants);

            ProcessFromUser_Conversation_AddOrUpdate(conv);
            return true;
        }

        public bool CreateGroup(List<OzFriend> participants, string displayName, out string error)
        {
            OzConversation conv;
            if (!OzFeatureP2P.ChatNetwork.CreateConversationGroup(this, participants, displayName, out conv, out error))
                return false;

            // The new group is stored locally only after the network created it.
            ProcessFromUser_Conversation_AddOrUpdate(conv);
            return true;
        }

        public bool EditGroupName(string conversationId, string displayName, out string errorMessage)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationId);
            if (conv == null)
            {
                errorMessage = "Conversation not found: " + conversationId;
                return false;
            }

            if (!conv.IsGroup)
            {
                errorMessage = "Conversation is not a group conversation: " + conversationId;
                return false;
            }

            if (!OzFeatureP2P.ChatNetwork.EditConversationGroupName(this, conv, displayName, out errorMessage))
                return false;

            // The local name changes only after the network accepted the rename.
            conv.DisplayName = displayName;

            ProcessFromUser_Conversation_AddOrUpdate(conv);
            return true;
        }

        public bool ExitFromGroup(string conversationId, out string errorMessage)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationId);
            if (conv == null)
            {
                errorMessage = "Conversation not found: " + conversationId;
                return false;
            }

            if (!conv.IsGroup)
            {
                errorMessage = "Conversation is not a group conversation: " + conversationId;
                return false;
            }

            OzFriend myself = ToFriend();
            OzFriend p = conv.Participants.FirstOrDefault(x => x.Matches(myself));
            if (p == null)
            {
                errorMessage = "User is not part of the conversation: " + conversationId;
                return false;
            }

            // Leaving is applied locally first. A failure on the network side is only logged, and
            // the method still returns true.
            conv.Participants.Remove(p);
            OzConversationManagerLocal.Instance.UpdateItem(conv);
            callOnConversationUpdated(conv);

            if (!OzFeatureP2P.ChatNetwork.ExitFromConversationGroup(this, conv, out errorMessage))
                OzLogger.Log(LogSource, LogLevel.Error, "Could not exit from group conversation: " + conversationId + ". " + errorMessage);

            return true;
        }

        public void SyncConversation(string conversationId)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationId);
            if (conv == null)
                return;

            // The local messages are cleared and the network is asked to send the conversation
            // again.
            clearLocalConversation(conv);

            string errorMessage;
            OzFeatureP2P.ChatNetwork.ResynchronizeConversation(this, conv, out errorMessage);
        }

        public void SendChatMessageToConversation(OzMessage msg)
        {
            // Sender fields are filled before signing, so the signature covers the final sender.
            updateAddress(msg);

            signMessage(msg);

            // A disconnected account is logged in before sending, and the send itself goes ahead
            // right away.
            if (ConnectionState == OzConnectionState.Disconnected)
                Login();

            // The network call gets a temporary conversation that carries only the target
            // ConnectionID.
            OzConversation conv = new OzConversation() { ConnectionID = msg.ToConnection };
            OzFeatureP2P.ChatNetwork.SendMessage(this, conv, msg);
        }

        private void updateAddress(OzMessage msg)
        {
            // An already set FromConnection is kept, so only messages without a sender get this
            // account's address.
            if (!string.IsNullOrEmpty(msg.FromConnection))
                return;

            OzFriend user = ToFriend();
            msg.FromConnection = user.ConnectionID;
            msg.FromAddress = user.Address;
        }

        public void SendChatMessage(OzFriend to, OzMessage msg)
        {
            OzConversation conv = findConversation(to);
            if (conv == null)
            {
                // Without a conversation the message is stored for later and a friendship request
                // goes out, named after the target address. It is sent once the conversation
                // arrives through ProcessFromUser_Conversation_AddOrUpdate.
                storePDUForLaterDelivery(to, msg);

                OzFriend friend = new OzFriend(to.ConnectionID);
                friend.Name = to.Address;
                SendFriendshipRequest(friend);
                return;
            }

            msg.ToConnection = conv.ConnectionID;
            SendChatMessageToConversation(msg);
        }

        /// <summary>
        /// A conversation matches either by ConnectionID, or as a non-group conversation with
        /// exactly two participants, this account and the friend. The first hit in query order
        /// wins.
        /// </summary>
        OzConversation findConversation(OzFriend friend)
        { 
            OzFriend me = ToFriend();
            foreach (OzConversation conv in OzConversationManagerLocal.Instance.Select().Query())
            {
                if (conv.ConnectionID == friend.ConnectionID)
                    return conv;

                if (!conv.IsGroup)
                    if (((conv.Participants.Count == 2) && conv.ParticipantExists(me) && conv.ParticipantExists(friend)))
                        return conv;
            }
            return null;
        }

        /// <summary>
        /// Builds a message from this account's chat ID and station to the friend's connection,
        /// station and address. The FromConnection tag combines the chat ID with the station ID.
        /// </summary>
        OzMessage createMessage(OzFriend to, string text, string html = null, Dictionary<string, string> tags = null)
        {
            OzMessage msg = new OzMessage();

            msg.FromConnection = NameAtDomain;
            msg.FromStation = OzFeatureMyComputer.StationID;
            msg.FromAddress = "";
            msg.ToConnection = to.ConnectionID;
            msg.ToStation = to.StationID;
            msg.ToAddress = to.Address;
            msg.Text = text;

            msg.Tags.AddTag("FromConnection", NameAtDomain + "@" + OzFeatureMyComputer.StationID);
            msg.Tags.AddTag("FromAddress", "");
            msg.Tags.AddTag("FromName", Name);


            // The HTML body and any extra tags are optional and are added after the standard
            // sender tags.
            if (html != null)
                msg.Tags.AddTag("HtmlBody", html);

            if (tags != null)
                foreach (var kp in tags)
                    msg.Tags.AddTag(kp.Key, kp.Value);

            return msg;
        }



    }
}
