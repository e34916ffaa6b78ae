/*
 * Carries conversations and messages between local accounts and the chat server, using the client
 * and user that getChatClientAndUser resolves for an account. Public calls send messages and
 * manage one-to-one and group conversations. Outgoing IDs pass through CyneTraStrings.GetUsername,
 * and incoming server names get "@" plus the account domain appended. Server update events fan out
 * per participant: each participant that maps to a local account receives its own fork of every
 * new message, delivery report and view report, while submit reports go only to the sending
 * account. File messages are downloaded and moved into a per-conversation upload directory before
 * the message is passed on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
    public partial class OzChatNetwork
    {
        /// <summary>
        /// Clears the conversation on the server, then adds a "Conversation cleared." message
        /// tagged Clear, so the result reflects both steps. The clearing message is addressed with
        /// bare server names, not domain-qualified IDs.
        /// </summary>
        public bool ClearConversation(OzChatAccount account, OzConversation conversation, out string errorMessage)
        {
            if (!getChatClientAndUser(account, out OzChatClientSimple client, out OzChatUser user, out errorMessage)) {
                return false;
            }

            string remoteUsername = CyneTraStrings.GetUsername(conversation.ConnectionID);
            if (!client.ConversationClear(user, remoteUsername, out errorMessage)) {
                return false;
            }

            // need to also add a message
            OzMessage msg = new OzMessage();
            msg.FromConnection = user.UserID;
            msg.ToConnection = remoteUsername;
            msg.Text = "Conversation cleared.";
            msg.AddTag("Clear", "");
            return client.ConversationAddMessage(user, remoteUsername, msg, out errorMessage);
        }

        public bool AddParticipantsToGroupConversation(OzChatAccount account, OzConversation conversation, List<OzFriend> participants, out string errorMessage)
        {
            if (!getChatClientAndUser(account, out OzChatClientSimple client, out OzChatUser user, out errorMessage)) {
                return false;
            }

            // The conversation is named by GetUsername of its ConnectionID, and each participant
            // by GetUsername of its ID.
            string displayName = CyneTraStrings.GetUsername(conversation.ConnectionID);
            string[] usernames = participants.Select(p => CyneTraStrings.GetUsername(p.ID)).ToArray();

            if (!client.ConversationGroupAddParticipants(user, displayName, usernames, out errorMessage)) {
                return false;
            }

            return true;
        }

        public bool CreateConversationGroup(OzChatAccount account, List<OzFriend> participants, string displayName, out OzConversation conversation, out string errorMessage)
        {
            conversation = null;

            if (!getChatClientAndUser(account, out OzChatClientSimple client, out OzChatUser user, out errorMessage)) {
                return false;
            }

            string[] usernames = participants.Select(p => CyneTraStrings.GetUsername(p.ID)).ToArray();
            if (!client.ConversationGroupCreate(user, usernames, displayName, out OzChatConversation convGroupCreated, out errorMessage)) {
                return false;
            }

            // The created server conversation is converted right away, so the caller gets an
            // OzConversation whose ID carries the account's domain.
            conversation = convertChatConvToConv(convGroupCreated, account, client);
            return true;
        }

        public bool EditConversationGroupName(OzChatAccount account, OzConversation conversation, string displayName, out string errorMessage)
        {
            if (!getChatClientAndUser(account, out OzChatClientSimple client, out OzChatUser user, out errorMessage)) {
                return false;
            }

            string convID = CyneTraStrings.GetUsername(conversation.ConnectionID);
            if (!client.ConversationGroupEditDisplayName(user, convID, displayName, out errorMessage)) {
                return false;
            }

            return true;
        }

        public bool ExitFromConversationGroup(OzChatAccount account, OzConversation conversation, out string errorMessage)
        {
            if (!getChatClientAndUser(account, out OzChatClientSimple client, out OzChatUser user, out errorMessage)) {
                return false;
            }

            string convID = CyneTraStrings.GetUsername(conversation.ConnectionID);
            if (!client.ConversationGroupExit(user, convID, out errorMessage)) {
                return false;
            }

            return true;
        }

        public bool ConversationList(OzChatAccount account, out OzConversation[] conversations, out OzFriend[] knownUsers, out string errorMessage)
        {
            conversations = null;
            knownUsers = null;

            if (!getChatClientAndUser(account, out OzChatClientSimple client, out OzChatUser user, out errorMessage)) {
                return false;
            }

            if (!client.ConversationList(user, out OzChatConversation[] convs, out errorMessage)) {
                return false;
            }

            // The conversations and the distinct participants across all of them come from the
            // same server list. Each distinct participant costs one client.GetUser call.
            conversations = convs.Select(cc => convertChatConvToConv(cc, account, client)).ToArray();
            knownUsers = collectParticipants(account, client, convs);
            return true;
        }

        /// <summary>
        /// Builds an OzConversation whose ID and ConnectionID are the server conversation ID plus
        /// "@" and the account domain; "c7" on domain "d" gives "c7@d". Each participant is turned
        /// into a friend with the same suffix.
        /// </summary>
        private OzConversation convertChatConvToConv(OzChatConversation chatConv, OzChatAccount acc, OzChatClientSimple client)
        {
            OzFriend[] participants = chatConv.Participants.Select(p => convertConvParticipantToFriend(p, acc, client)).ToArray();

            OzConversation conv = new(chatConv.ConversationID + "@" + acc.Domain);
            conv.ConnectionID = chatConv.ConversationID + "@" + acc.Domain;
            conv.IsGroup = chatConv.IsGroup;
            conv.DisplayName = chatConv.DisplayName;
            conv.Participants.Add(participants.ToList());
            return conv;
        }

        /// <summary>
        /// Deduplicates participants by server ID across all given conversations. For participant
        /// lists [a, b] and [b, c], b is converted once and three friends are returned.
        /// </summary>
        private OzFriend[] collectParticipants(OzChatAccount acc, OzChatClientSimple client, params OzChatConversation[] chatConvs)
        {
            Dictionary<string, OzFriend> friends = new();
            foreach (OzChatConversation ccItem in chatConvs) {
                foreach (string partIcpant in ccItem.Participants) {
                    if (!friends.ContainsKey(partIcpant)) {
                        OzFriend friend = convertConvParticipantToFriend(partIcpant, acc, client);
                        friends.Add(partIcpant, friend);
                    }
                } //foreach
            } //foreach

            return friends.Values.ToArray();
        }

        private OzFriend convertConvParticipantToFriend(string participantId, OzChatAccount acc, OzChatClientSimple client)
        {
            OzFriend friend = new(participantId + "@" + acc.Domain);
            // When the user lookup fails, the friend keeps only its ID and no name is set.
            if (client.GetUser(participantId, out OzChatUser user, out _)) {
                friend.Name = user.NickOrFullName;
            }

            return friend;
        }

        public bool SynchronizeConversations(OzChatAccount account, out OzConversation[] conversations, out OzFriend[] knownUsers, out string errorMessage)
        {
            conversations = null;
            knownUsers = null;

            if (!getChatClientAndUser(account, out OzChatClientSimple client, out OzChatUser user, out errorMessage)) {
                return false;
            }

            if (!client.SynchronizeConversations(user, out OzChatConversation[] convs, out errorMessage)) {
                return false;
            }

            conversations = convs.Select(cc => convertChatConvToConv(cc, account, client)).ToArray();
            knownUsers = collectParticipants(account, client, convs);
            return true;
        }

        public bool ResynchronizeConversation(OzChatAccount account, OzConversation conversation, out string errorMessage)
        {
            if (!getChatClientAndUser(account, out OzChatClientSimple client, out OzChatUser user, out errorMessage)) {
                return false;
            }

            string convID = CyneTraStrings.GetUsername(conversation.ConnectionID);

            if (!client.ResetConversation(user, convID, out errorMessage)) {
                return false;
            }

            // After the server reset, a full synchronize runs and its conversation list is
            // discarded. Only its success and error text are returned.
            return client.SynchronizeConversations(user, out OzChatConversation[] _, out errorMessage);
        }

        /// <summary>
        /// Runs four passes over one update in a fixed order. First all new messages are
        /// dispatched, then submit reports for those same messages, then delivery reports, and
        /// finally view reports.
        /// </summary>
        private void client_OnConversationUpdated(object sender, OzChatConversationUpdateResult e)
        {
            OzChatClientSimple client = (OzChatClientSimple)sender;

            // NEW messages
            foreach (OzMessage newMsg in e.NewMessages) {
                dispatchNewMessage(client, e.Conversation, newMsg);
            }

            // submit reports
            foreach (OzMessage newMsg in e.NewMessages) {
                dispatchSubmitReport(client, e.Conversation, newMsg);
            }

            // delivery reports
            foreach (KeyValuePair<OzMessage, OzDeliveryReport> pair in e.DeliveredMessages) {
                dispatchDeliveryReport(client, e.Conversation, pair.Key, pair.Value);
            }

            // view reports
            foreach (KeyValuePair<OzMessage, OzViewReport> pair in e.ViewedMessages) {
                dispatchViewReport(client, e.Conversation, pair.Key, pair.Value);
            }
        }

        private void client_OnConversationAddedOrUpdated(object sender, OzEventArgs<OzChatUser, OzChatConversation> e)
        {
            OzChatClientSimple client = (OzChatClientSimple)sender;

            if (!determineAccount(client, e.Item1.UserID, out OzChatAccount acc)) {
                return;
            }

            // The conversation and its participants are both rebuilt from the server object. The
            // conversation is added or updated on the account before its participant list is
            // refreshed.
            OzConversation conv = convertChatConvToConv(e.Item2, acc, client);
            OzFriend[] partis = collectParticipants(acc, client, e.Item2);

            acc.ProcessFromUser_Conversation_AddOrUpdate(conv);
            acc.UpdateConversationParticipants(partis);
        }

        private void client_OnConversationDeleted(object sender, OzEventArgs<OzChatUser, OzChatConversation> e)
        {
            OzChatClientSimple client = (OzChatClientSimple)sender;

            if (!determineAccount(client, e.Item1.UserID, out OzChatAccount acc)) {
                return;
            }

            // The deletion is reported only to the account of the event's first user, not to every
            // participant.
            OzConversation conv = convertChatConvToConv(e.Item2, acc, client);
            acc.ProcessFromUser_Conversation_Delete(conv);
        }

        private void dispatchNewMessage(OzChatClientSimple client, OzChatConversation conv, OzMessage newMsg)
        {
            // Works on a copy of the participant list. Each participant that is a local account
            // gets its own fork with From and To extended by its domain, for example "alice" to
            // "alice@d".
            foreach (string participantItem in conv.Participants.ToArray()) {
                if (!determineAccount(client, participantItem, out OzChatAccount acc)) {
                    continue;
                }

                OzMessage clone = newMsg.Fork();
                clone.FromConnection = newMsg.FromConnection + "@" + acc.Domain;
                clone.ToConnection = newMsg.ToConnection + "@" + acc.Domain;

                // Handle file messages: Download file if it is a file message
                if (!downloadFileMessage(acc, clone, out bool isFileMessage, out string errorMessage) && isFileMessage) {
                    // a file message that could not be downloaded is not handled further
                    continue;
                }

                // Ordinary messages reach this point too, because downloadFileMessage reports them
                // as not being file messages. File messages that get here carry the moved file in
                // their text.
                acc.processFromUser_ChatMessageDecoded(clone, true);
            }
        }

        // call if in need of the file
        private bool downloadFileMessage(OzChatAccount account, OzMessage message, out bool isFileMessage, out string errorMessage)
        {
            // Non-system messages, and system messages with another command, return false with
            // isFileMessage false. From the FILE_MESSAGE check on, isFileMessage is true, so any
            // later failure marks a file message that could not be downloaded.
            if (!message.IsSystemMessage()) {
                isFileMessage = false;
                errorMessage = "This is not a system message";
                return false;
            }

            OzMessageSystem sysmsg = OzMessageSystem.Decode(message);
            if (sysmsg == null || sysmsg.Command != "FILE_MESSAGE") {
                isFileMessage = false;
                errorMessage = "This is not a file system message";
                return false;
            }
            isFileMessage = true;

            // CONVID from the incoming message names the server conversation to download from.
            // moveFileToConversationDir later replaces it with the local conversation ID.
            if (!sysmsg.Params.TryGetValue("CONVID", out string conversID)) {
                errorMessage = "Could not determine conversation";
                return false;
            }

            if (!getChatClientAndUser(account, out OzChatClientSimple client, out OzChatUser user, out errorMessage)) {
                errorMessage = "Cannot clear conversation. " + errorMessage;
                return false;
            }

            if (!client.ConversationDownloadFile(conversID, message, out string filePath, out errorMessage)) {
                errorMessage = "Could not download file. " + errorMessage;
                return false;
            }

            // Move to conversation directory
            if (!moveFileToConversationDir(message, sysmsg, filePath, out errorMessage)) {
                errorMessage = "Could not move file to conversation dir. " + errorMessage;
                return false;
            }

            errorMessage = null;
            return true;
        }

        private bool moveFileToConversationDir(OzMessage message, OzMessageSystem sysmsg, string filePath, out string errorMessage)
        {
            if (!sysmsg.Params.TryGetValue("NiceName", out string niceName)) {
                errorMessage = "Could not determine file name";
                return false;
            }

            // The local conversation ID is derived from the message, and the file goes into a
            // directory of that name under ConversationUploadsDir.
            string convID = OzConversation.CreateID(message);

            string uploadDir = Path.Combine(OzConversation.ConversationUploadsDir, convID);
            // UniqueFileNameFirstPossible is applied to the combined path, and its result is the
            // path that gets checked, deleted and moved to.
            string newFilePath = OzHttpRequestFilterFileUpload.UniqueFileNameFirstPossible(Path.Combine(uploadDir, niceName));
            try {
                // Both checks must pass: the conversation directory must lie inside the uploads
                // root, and the final file inside the conversation directory. A NiceName such as
                // "../x" that resolves above the directory is refused.
                if (!isPathInsideDir(OzConversation.ConversationUploadsDir, uploadDir) || !isPathInsideDir(uploadDir, newFilePath)) {
                    errorMessage = "Invalid file name " + niceName;
                    return false;
                }

                ZenbeNex.CreateDirIfNe(uploadDir);
                // Any file already at the target path is deleted before the move. Exceptions from
                // creating, deleting or moving become the error message.
                File.Delete(newFilePath);
                File.Move(filePath, newFilePath);
            }
            catch (Exception ex) {
                errorMessage = ex.Message;
                return false;
            }

            // conversation id in message system
            sysmsg.Params.TryRemove("CONVID", out _);
            sysmsg.Params.TryAdd("CONVID", convID);

            sysmsg.Params.TryRemove("StoredName", out _);
            sysmsg.Params.TryAdd("StoredName", Path.GetFileName(newFilePath));

            // message text to the uploaded location
            message.Text = sysmsg.ToString();

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Resolves both paths to full form, treating null or empty as the current directory, and
        /// takes the path relative to the base. The path counts as outside when that result is
        /// exactly "..", starts with ".." and either separator, or is still rooted (as on another
        /// drive). For example, base "/u" with path "/u/c/f" gives "c/f", which is inside; path
        /// "/x" gives "../x", which is outside.
        /// </summary>
        private static bool isPathInsideDir(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            string relative = Path.GetRelativePath(fullBase, fullPath);
            return relative != ".."
                && !relative.StartsWith(".." + Path.DirectorySeparatorChar)
                && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar)
                && !Path.IsPathRooted(relative);
        }

        private void dispatchDeliveryReport(OzChatClientSimple client, OzChatConversation conv, OzMessage deliveredMsg, OzDeliveryReport report)
        {
            foreach (string participantItem in conv.Participants.ToArray()) {
                if (!determineAccount(client, participantItem, out OzChatAccount acc)) {
                    continue;
                }

                // not for itself, though it doesn't matter as the account class does the same check in the end
                // it saves here however the copying of the 2 messages if we are sending it back to ourselves.
                if (report.DeliveredToConnection == acc.Name
                    && report.DeliveredToStation == OzFeatureMyComputer.StationID) {
                    continue;
                }

                handleDeliveryReport(acc, deliveredMsg, report);
            }
        }

        /// <summary>
        /// Works on forks of the message and the report, qualifying From, To and
        /// DeliveredToConnection with the account domain, so "bob" becomes "bob@d".
        /// </summary>
        private void handleDeliveryReport(OzChatAccount acc, OzMessage deliveredMsg, OzDeliveryReport report)
        {
            OzMessage deliveredClone = deliveredMsg.Fork();
            deliveredClone.FromConnection = deliveredMsg.FromConnection + "@" + acc.Domain;
            deliveredClone.ToConnection = deliveredMsg.ToConnection + "@" + acc.Domain;

            OzDeliveryReport reportClone = report.Fork();
            reportClone.DeliveredToConnection = report.DeliveredToConnection + "@" + acc.Domain;

            acc.HandleDeliveryReport(deliveredClone, reportClone);
        }

        private void dispatchSubmitReport(OzChatClientSimple client, OzChatConversation conv, OzMessage submittedMsg)
        {
            foreach (string participantItem in conv.Participants.ToArray()) {
                if (!determineAccount(client, participantItem, out OzChatAccount acc)) {
                    continue;
                }

                // NOTE: submit reports are managed at the sending account only
                if (submittedMsg.FromConnection != acc.Name) {
                    continue;
                }

                createSubmitReport(acc, submittedMsg);
            }
        }

        private void createSubmitReport(OzChatAccount acc, OzMessage submittedMsg)
        {
            // No report is made when the SubmitDate tag is missing or does not parse as a date.
            // The parsed value becomes the report's result date.
            if (!DateTime.TryParse(submittedMsg.Tags.GetTag("SubmitDate"), out DateTime submitDate)) {
                return;
            }

            var clone = submittedMsg.Fork();
            clone.FromConnection = submittedMsg.FromConnection + "@" + acc.Domain;
            clone.ToConnection = submittedMsg.ToConnection + "@" + acc.Domain;

            OzSubmitReport report = new OzSubmitReport();
            // The report references the message by its server ID and names the recipient with the
            // domain-qualified connection. Status is always Submitted here.
            report.SubmitReference = submittedMsg.ID;
            report.SubmittedToConnection = submittedMsg.ToConnection + "@" + acc.Domain;
            report.SubmittedToAddress = submittedMsg.ToAddress;
            report.SubmitResultDate = submitDate;
            report.SubmitStatus = OzSubmitReport.SubmitStatusType.Submitted;
            report.StatusMessage = "Successfully submitted.";

            acc.HandleSubmitReport(clone, report);
        }

        private void dispatchViewReport(OzChatClientSimple client, OzChatConversation conv, OzMessage viewedMsg, OzViewReport report)
        {
            foreach (string participantItem in conv.Participants.ToArray()) {
                if (!determineAccount(client, participantItem, out OzChatAccount acc)) {
                    continue;
                }

                // not for itself, though it doesn't matter as the account class does the same check in the end
                // it saves here however the copying of the 2 messages if we are sending it back to ourselves.
                if (report.ViewedByConnection == acc.Name
                    && report.ViewedByStation == OzFeatureMyComputer.StationID) {
                    continue;
                }

                handleViewReport(acc, viewedMsg, report);
            }
        }

        /// <summary>
        /// Works like handleDeliveryReport, with ViewedByConnection as the field qualified by the
        /// domain.
        /// </summary>
        private void handleViewReport(OzChatAccount acc, OzMessage viewedMsg, OzViewReport report)
        {
            OzMessage viewedClone = viewedMsg.Fork();
            viewedClone.FromConnection = viewedMsg.FromConnection + "@" + acc.Domain;
            viewedClone.ToConnection = viewedMsg.ToConnection + "@" + acc.Domain;

            OzViewReport reportClone = report.Fork();
            reportClone.ViewedByConnection = report.ViewedByConnection + "@" + acc.Domain;

            acc.HandleViewReport(viewedClone, reportClone);
        }

        public void SendMessage(OzChatAccount account, OzConversation conversation, OzMessage msg)
        {
            // If the application wants to send typing sytem messages, we ignore that now.
            if (msg.Text.StartsWith("[OZEKI SYSTEM MESSAGE]\r\nTYPING\r\n")) {
                return;
            }

            // Conversation open messages will be sent anyway from the ChatMessageManager. Ignore here.
            if (msg.Text.StartsWith("[OZEKI SYSTEM MESSAGE]\r\nCONVERSATION_OPEN\r\n")) {
                return;
            }

            // The report is built from the caller's message before sending, so it keeps that
            // message's ToConnection and a local send time. On failure the status is Rejected with
            // the send error, otherwise Submitted, and the account receives the report either way.
            var sendResult = new OzSubmitReport();
            sendResult.SubmitReference = msg.ID;
            sendResult.SubmittedToConnection = msg.ToConnection;
            sendResult.SubmittedToAddress = msg.ToAddress;
            sendResult.SubmitResultDate = DateTime.Now;

            if (!trySendMessage(account, conversation, msg, out string errorMessage)) {
                sendResult.SubmitStatus = OzSubmitReport.SubmitStatusType.Rejected;
                sendResult.StatusMessage = errorMessage;
                account.HandleSubmitReport(msg, sendResult);
                return;
            }

            sendResult.SubmitStatus = OzSubmitReport.SubmitStatusType.Submitted;
            sendResult.StatusMessage = "Successfully submitted.";
            account.HandleSubmitReport(msg, sendResult);
        }

        private bool trySendMessage(OzChatAccount account, OzConversation conversation, OzMessage msg, out string errorMessage)
        {
            if (!getChatClientAndUser(account, out OzChatClientSimple client, out OzChatUser user, out errorMessage)) {
                return false;
            }

            // MESSAGE
            OzMessage chatMessage = msg.Fork();
            // Only the fork is readdressed, to the bare user ID and the conversation username; the
            // caller's msg keeps its own From and To.
            chatMessage.FromConnection = user.UserID;
            chatMessage.ToConnection = CyneTraStrings.GetUsername(conversation.ConnectionID);

            // BIG MESSAGE: if file message
            if (chatMessage.IsFileMessage()) {
                // A file message may have its StoredName rewritten to a data-directory path before
                // it is sent.
                prepareFileMessage(ref chatMessage);
            }

            // Send
            string convID = CyneTraStrings.GetUsername(conversation.ConnectionID);
            if (!client.ConversationAddMessage(user, convID, chatMessage, out errorMessage)) {
                OzLogger.Log(account.LogSource, LogLevel.Error, "Cannot add message to conversation. " + errorMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rewrites only FILE_MESSAGE system messages that carry CONVID and whose StoredName is not
        /// an existing file. StoredName becomes
        /// DataDir/P2P/P2P_ConversationUploads/CONVID/StoredName, and in every other case msg is
        /// left as it came in.
        /// </summary>
        private void prepareFileMessage(ref OzMessage msg)
        {
            OzMessageSystem sysMsg = OzMessageSystem.Decode(msg.Text);
            if (sysMsg.Command != "FILE_MESSAGE") {
                return;
            }

            if (!sysMsg.Params.TryGetValue("StoredName", out string fileLocation)) {
                return;
            }

            if (File.Exists(fileLocation)) {
                return;
            }

            if (!sysMsg.Params.TryGetValue("CONVID", out string convID)) {
                return;
            }

            string newPath = Path.Combine(ZenbeNex.DataDir, "P2P", "P2P_ConversationUploads", convID, fileLocation);

            sysMsg.Params.TryRemove("StoredName", out _);
            sysMsg.Params.TryAdd("StoredName", newPath);

            // The ref argument is replaced by a new fork carrying the re-encoded text, so the
            // caller continues with that fork.
            var forked = msg.Fork();

            msg = forked;
            msg.Text = sysMsg.Encode();
        }
    }
}
