/*
 * Connects the application's chat accounts to chat servers through one OzChatClientSimple per
 * account domain, held in a concurrent dictionary. Initialize creates that dictionary, so it has
 * to run before ConnectNetwork, which creates and subscribes a client for a domain. Login then
 * stores the account's server-side OzChatUser in account.StateObjects. Most public operations
 * resolve the client and user through GetChatClientAndUser, reduce local connection IDs to bare
 * server usernames and call the client. Client events carry bare user IDs: the handlers append "@"
 * plus the domain and look up local accounts with determineAccount, so a message or friendship
 * between two local accounts on one domain is applied to both. Incoming file messages are
 * downloaded and moved into a per-conversation uploads directory, and their system-message
 * parameters are rewritten to match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Concurrent;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The DataContract name and namespace set the serialized identity of this network type,
    /// separate from its CLR name.
    /// </summary>
    [OzA_NiceTypeName("Chat network", ShortName = "Network")]
    [System.Runtime.Serialization.DataContract(Name = "OzChatNetworkSimple", Namespace = "Ozeki")]
    public class OzChatNetworkSimple : OzChatNetwork
    {
        /// <summary>
        /// Key for the logged-in OzChatUser in account.StateObjects. login writes it and
        /// GetChatClientAndUser reads it, so both must use this same constant.
        /// </summary>
        private const string ChatClientUser = "ChatClientUser";

        //Dictionaries
        ConcurrentDictionary<string, OzChatClientSimple> ChatClients;

        /// <summary>
        /// Only the username part of the friend's connection ID reaches the server, and the domain
        /// and station parts are dropped. Local friend lists are changed by Client_OnFriendDeleted
        /// when the client reports the deletion, not here.
        /// </summary>
        public override bool FriendDel(OzChatAccount account, OzFriend friend, out string errorMessage)
        {
            OzChatClientSimple client;
            OzChatUser chatClientUser;

            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                return false;
            }

            string username;
            string domain;
            string station;
            CyneTraStrings.GetUsernameAndDomainAndStation(friend.ConnectionID, out username, out domain, out station);


            return client.FriendDel(chatClientUser, username, out errorMessage);
        }

        /// <summary>
        /// Item1 and Item2 are the two users of the ended friendship. Each one that maps to a local
        /// account on this client's domain removes the other, so when both are local accounts both
        /// lists are updated.
        /// </summary>
        private void Client_OnFriendDeleted(object sender, OzEventArgs<OzChatUser, OzChatUser> e)
        {
            OzChatClientSimple client = (OzChatClientSimple)sender;

            OzChatAccount accA;
            if (determineAccount(client, e.Item1.UserID, out accA))
            {
                string accConnectionID = e.Item2.UserID + "@" + accA.Domain;

                OzFriend friend = new OzFriend(accConnectionID);

                accA.RemoveFriendshipLocally(accA.ToFriend(), friend);
            }

            OzChatAccount accB;
            if (determineAccount(client, e.Item2.UserID, out accB))
            {
                string accConnectionID = e.Item1.UserID + "@" + accB.Domain;
                OzFriend friend = new OzFriend(accConnectionID);

                accB.RemoveFriendshipLocally(accB.ToFriend(), friend);
            }
        }


        /// <summary>
        /// Returns the server's answer only. The local friend record is created later by
        /// Client_OnFriendAdded when the client reports the new friendship.
        /// </summary>
        public override bool FriendAdd(OzChatAccount account, OzFriend friend, out string errorMessage)
        {
            OzChatClientSimple client;
            OzChatUser chatClientUser;

            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                return false;
            }

            string username;
            string domain;
            string station;
            CyneTraStrings.GetUsernameAndDomainAndStation(friend.ConnectionID, out username, out domain, out station);

            if (!client.FriendAdd(chatClientUser, username, out errorMessage))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the same steps for each side of the new friendship that is a local account. It
        /// builds an OzFriend named after the other user's nick, reports it to the account, then
        /// feeds the pair into the availability handler so the friend's online state is recorded at
        /// once.
        /// </summary>
        private void Client_OnFriendAdded(object sender, OzEventArgs<OzChatUser, OzChatUser> e)
        {
            OzChatClientSimple client = (OzChatClientSimple)sender;

            OzChatAccount account1;
            if (determineAccount(client, e.Item1.UserID, out account1))
            {
                string accConnectionID = e.Item2.UserID + "@" + account1.Domain;

                OzFriend friend = new OzFriend(accConnectionID);
                friend.Name = e.Item2.NickOrFullName;

                reportFriendAddedToAccount(account1, friend);

                // The availability handler treats Item1 as the local account and Item2 as the
                // friend. It returns early if the friend manager has no record for the friend, and
                // it is called here only after the friendship has been reported.
                Client_OnFriendAvailabilityUpdated(sender, new OzEventArgs<OzChatUser, OzChatUser>(e.Item1, e.Item2));
            }

            OzChatAccount account2;
            if (determineAccount(client, e.Item2.UserID, out account2))
            {
                string accConnectionID = e.Item1.UserID + "@" + account2.Domain;

                OzFriend friend = new OzFriend(accConnectionID);
                friend.Name = e.Item1.NickOrFullName;

                reportFriendAddedToAccount(account2, friend);

                // The pair is swapped so account2's user is Item1, the side the availability
                // handler resolves as the account.
                Client_OnFriendAvailabilityUpdated(sender, new OzEventArgs<OzChatUser, OzChatUser>(e.Item2, e.Item1));
            }
        }

        /// <summary>
        /// Hands a server-side friendship to the account as a friendship request. Only when the
        /// account reports it as managed by the network does the friendship go into the list used
        /// to flush pending messages; otherwise an empty list is passed.
        /// </summary>
        private void reportFriendAddedToAccount(OzChatAccount acc, OzFriend friend)
        {
            //Send messages to friend who requested friendship!
            List<OzFriendship> newFriendList = new List<OzFriendship>();
            OzFriendship friendship = new OzFriendship(acc.ToFriend(), friend);

            bool friendShipAccepted;
            bool friendshipManagedByNetwork;
            acc.HandleFriendShipRequested(friendship, out friendShipAccepted, out friendshipManagedByNetwork);

            if (friendshipManagedByNetwork)
            {
                newFriendList.Add(friendship);
            }

            // Called even when the list is empty, after HandleFriendShipRequested has run.
            acc.SendPendingMessagesToNewFriends(newFriendList);
        }

        /// <summary>
        /// Item1 is the local user who sees the change and Item2 is the friend whose status
        /// changed. The handler does nothing unless Item1 maps to a local account and the friend's
        /// connection ID is already known to OzFriendManagerOfClient.
        /// </summary>
        private void Client_OnFriendAvailabilityUpdated(object sender, OzEventArgs<OzChatUser, OzChatUser> e)
        {
            OzChatClientSimple client = (OzChatClientSimple)sender;

            OzChatUser user = e.Item1;

            OzChatAccount account;
            if (!determineAccount(client, user.UserID, out account))
            {
                return;
            }

            // Same "userID@domain" form as the friend IDs created in Client_OnFriendAdded, so the
            // lookup can find them.
            string connID = e.Item2.UserID + "@" + account.Domain;
            OzFriend friend; ;
            if (!OzFriendManagerOfClient.Instance.FindFriend(connID, out friend))
            {
                return;
            }

            // Only OzChatUserAvailabilty.Available counts as connected; every other value is
            // recorded as disconnected.
            OzAvailability avail = new OzAvailability(friend);
            if (e.Item2.Availability == OzChatUserAvailabilty.Available)
            {
                avail.SetConnected();
            }
            else
            {
                avail.SetDisconnected();
            }

            bool createdNew;
            bool updatedExisting;
            OzAvailabilityManagerOfClient.Instance.UpdateAvailability(avail, out createdNew, out updatedExisting);
        }

        /// <summary>
        /// Uses the OzChatUser overload of determineAccount for the observer. It then makes two
        /// separate updates: the friend's own local account, if the friend has one on this domain,
        /// and the friend record held by the observing account.
        /// </summary>
        private void Client_OnFriendDetailsUpdated(object sender, OzEventArgs<OzChatUser, OzChatUser> e)
        {
            OzChatClientSimple client = (OzChatClientSimple)sender;

            OzChatUser user = e.Item1;


            OzChatAccount account;
            if (!determineAccount(client, user, out account))
            {
                return;
            }

            OzChatUser friend = e.Item2;


            //Update Account
            OzChatAccount friendAccount;
            // The changed user may be a local account too. Its nickname is refreshed independently
            // of whether the observer's friend record exists.
            if (determineAccount(client, friend.UserID, out friendAccount))
            {
                updateAccountDetails(friendAccount, friend);
            }


            //Update Friend
            string connID = e.Item2.UserID + "@" + account.Domain;
            OzFriend foundFriend;
            // Runs only when the observer's account was found above, because connID uses that
            // account's domain.
            if (OzFriendManagerOfClient.Instance.FindFriend(connID, out foundFriend))
            {
                updateFriendDetails(account, foundFriend, friend);
            }
        }

        /// <summary>
        /// No-op when the nickname already matches, so unchanged details cause no manager write.
        /// </summary>
        private void updateAccountDetails(OzChatAccount account, OzChatUser userUpdated)
        {
            if (account.NickName == userUpdated.NickOrFullName)
            {
                return;
            }

            account.NickName = userUpdated.NickOrFullName;
            OzChatAccountManager.Instance.UpdateItem(account);
        }

        /// <summary>
        /// Renames and saves the friend record. It then finds the account's first friendship
        /// matching that friend and saves it again before raising the friend-list event. If no such
        /// friendship exists, it returns after saving the friend and no event is raised.
        /// </summary>
        private void updateFriendDetails(OzChatAccount account, OzFriend friend, OzChatUser userUpdated)
        {
            if (friend.Name == userUpdated.NickOrFullName)
            {
                return;
            }

            friend.Name = userUpdated.NickOrFullName;

            OzFriendManagerOfClient.Instance.UpdateItem(friend);

            // FirstOrDefault yields null when no friendship of the account matches, which the next
            // check handles.
            var friendship = OzFriendshipManagerOfClient.Instance.GetFriendshipsOf(account.ToFriend()).FirstOrDefault(f => f.Matches(friend));

            if (friendship == null)
            {
                return;
            }

            // The friendship object is not changed here; it is saved again after its friend was
            // renamed.
            OzFriendshipManagerOfClient.Instance.UpdateItem(friendship);

            account.CallOnFriendListUpdated();
        }

        /// <summary>
        /// Marks the server-side conversation with the first other participant as viewed. It
        /// resolves that participant to a server user, opens or finds the two-party conversation
        /// and calls ConversationView on it.
        /// </summary>
        public override bool NotifySenderAboutViewedConversation(OzChatAccount account, OzConversation conv, out string errorMessage)
        {
            OzChatClientSimple client;
            OzChatUser chatClientUser;
            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                OzLogger.Log(account.LogSource, LogLevel.Error, "Cannot send message. " + errorMessage);
                return false;
            }

            // Only others[0] is used. A conversation with several other participants is still
            // treated as the one-to-one conversation with that participant.
            var others = conv.ParticipantsWithout(account.ToFriend());

            if (others.Count == 0)
            {
                OzLogger.Log(account.LogSource, LogLevel.Error, "Cannot find outher participiant in conversation. " + errorMessage);
                return false;
            }

            OzFriend friend = others[0];


            OzChatUser chatFriend;
            if (!getFriend(client, chatClientUser, friend.ConnectionID, out chatFriend, out errorMessage))
            {
                OzLogger.Log(account.LogSource, LogLevel.Error, "Cannot find friend. " + errorMessage);
                return false;
            }


            OzChatConversation convSimple;
            if (!client.ConversationOpenWithFriend(chatClientUser, chatFriend, out convSimple, out errorMessage))
            {
                OzLogger.Log(account.LogSource, LogLevel.Error, "Cannot open conversation. " + errorMessage);
                return false;
            }

            if (!client.ConversationView(chatClientUser, convSimple.ConversationID, out errorMessage))
            {
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Handles one batch in a fixed order: new messages are delivered to local accounts first,
        /// then submit reports are built for the same new messages, then delivery reports and view
        /// reports are forwarded.
        /// </summary>
        private void Client_OnConversationUpdated(object sender, OzChatConversationUpdateResult e)
        {
            OzChatClientSimple client = (OzChatClientSimple)sender;

            foreach (OzMessage newMessage in e.NewMessages)
            {
                string errorMessage;
                if (!dispatchNewMessageToAccount(client, newMessage, out errorMessage))
                {
                    OzLogger.Log(OzChatClientSimple.LogSource, LogLevel.Error, "Cannot deliver new message. " + errorMessage);
                }
            }

            // This loop runs for every new message, including those whose delivery failed in the
            // loop above.
            foreach (OzMessage submittedMessage in e.NewMessages)
            {
                dispatchSubmitReport(client, submittedMessage);
            }

            foreach (var pair in e.DeliveredMessages)
            {
                dispatchDeliveryReport(client, pair.Key, pair.Value);
            }

            foreach (var pair in e.ViewedMessages)
            {
                dispatchViewReport(client, pair.Key, pair.Value);
            }
        }

        private bool dispatchNewMessageToAccount(OzChatClientSimple client, OzMessage message, out string errorMessage)
        {
            OzChatAccount acc;
            if (determineAccount(client, message.FromConnection, out acc))
            {
                OzMessage messageA = message.Fork();
                messageA.FromConnection = message.FromConnection + "@" + acc.Domain;
                messageA.ToConnection = message.ToConnection + "@" + acc.Domain;

                bool isFileMessage;
                // downloadFileMessage also returns false for ordinary messages, but then
                // isFileMessage is false. Only a file message that could not be downloaded or
                // moved stops delivery.
                if (!downloadFileMessage(acc, messageA, out isFileMessage, out errorMessage) && isFileMessage)
                {
                    return false;
                }

                acc.processFromUser_ChatMessageDecoded(messageA, true);
            }

            if (determineAccount(client, message.ToConnection, out acc))
            {
                OzMessage messageA = message.Fork();
                messageA.FromConnection = message.FromConnection + "@" + acc.Domain;
                messageA.ToConnection = message.ToConnection + "@" + acc.Domain;

                bool isFileMessage;
                if (!downloadFileMessage(acc, messageA, out isFileMessage, out errorMessage) && isFileMessage)
                {
                    return false;
                }
                acc.processFromUser_ChatMessageDecoded(messageA, true);
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Returns false with isFileMessage false for non-system messages and for system messages
        /// other than FILE_MESSAGE. In those cases nothing is downloaded and the message passes
        /// through unchanged. For a file message it downloads the file into a temporary path and
        /// then moves it into local storage, which rewrites message.Text. It runs once per local
        /// side, so a file sent between two local accounts is downloaded twice.
        /// </summary>
        private bool downloadFileMessage(OzChatAccount account, OzMessage message, out bool isFileMessage, out string errorMessage)
        {
            if (!message.IsSystemMessage())
            {
                isFileMessage = false;
                errorMessage = "This is not a system message";
                return false;
            }

            // Decode can yield null, and that case is treated like a non-file system message.
            OzMessageSystem sysmsg = OzMessageSystem.Decode(message);
            if (sysmsg == null || sysmsg.Command != "FILE_MESSAGE")
            {
                isFileMessage = false;
                errorMessage = "This is not a file system message";
                return false;
            }

            // From here on, any false return means a genuine file message failed, and
            // dispatchNewMessageToAccount then drops delivery.
            isFileMessage = true;


            string convID;
            // CONVID is the server-side conversation ID that the client needs in order to fetch
            // the file.
            if (!sysmsg.Params.TryGetValue("CONVID", out convID))
            {
                errorMessage = "Could not determine conversation";
                return false;
            }

            OzChatClientSimple client;
            OzChatUser chatClientUser;
            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                errorMessage = "Cannot clear conversation. " + errorMessage;
                return false;
            }

            string downloadedTempFilePath;
            if (!client.ConversationDownloadFile(convID, message, out downloadedTempFilePath, out errorMessage))
            {
                errorMessage = "Could not download file. " + errorMessage;
                return false;
            }



            if (!moveFileToConversationDir(message, sysmsg, downloadedTempFilePath, out errorMessage))
            {
                errorMessage = "Could not move file to conversation dir. " + errorMessage;
                return false;
            }

            errorMessage = null;
            return true;
        }


        /// <summary>
        /// Moves the downloaded file into ConversationUploadsDir under a directory named by
        /// OzConversation.CreateID(message). It then replaces the CONVID and StoredName parameters
        /// with that local directory name and the chosen file name and writes them back into
        /// message.Text, so the account receives a message that points at local storage.
        /// </summary>
        private bool moveFileToConversationDir(OzMessage message, OzMessageSystem sysmsg, string filePath, out string errorMessage)
        {
            string niceName;
            if (!sysmsg.Params.TryGetValue("NiceName", out niceName))
            {
                errorMessage = "Could not determine file name";
                return false;
            }

            string convDirName = OzConversation.CreateID(message);
            string convDirPath = Path.Combine(OzConversation.ConversationUploadsDir, convDirName);
            string destFilePath;

            try
            {
                // GetFileName drops any directory part of NiceName, so "../x/report.pdf" becomes
                // "report.pdf". A NiceName ending in a separator yields an empty name and is
                // rejected.
                string fileName = Path.GetFileName(niceName);
                if (string.IsNullOrEmpty(fileName))
                {
                    errorMessage = "Could not determine file name";
                    return false;
                }

                destFilePath = OzHttpRequestFilterFileUpload.UniqueFileNameFirstPossible(Path.Combine(convDirPath, fileName));

                // The final check that the chosen path resolves inside the conversation directory.
                // It is done before any directory is created or any file is touched.
                if (!isPathInsideDir(convDirPath, destFilePath))
                {
                    errorMessage = "Invalid file name " + niceName;
                    return false;
                }

                ZenbeNex.CreateDirIfNe(convDirPath);

                // File.Delete does not throw when the file is missing. Clearing the destination
                // first lets File.Move succeed, because File.Move(string, string) throws if the
                // destination exists.
                File.Delete(destFilePath);

                File.Move(filePath, destFilePath);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }

            string discardStr;
            // Removing and then adding replaces the value under each key, even when the key was
            // not present before.
            sysmsg.Params.TryRemove("CONVID", out discardStr);
            sysmsg.Params.TryAdd("CONVID", convDirName);

            string discardStr2;
            sysmsg.Params.TryRemove("StoredName", out discardStr2);
            sysmsg.Params.TryAdd("StoredName", Path.GetFileName(destFilePath));

            message.Text = sysmsg.ToString();

            errorMessage = null;
            return true;
        }

        private static bool isPathInsideDir(string dirPath, string filePath)
        {
            string fullDir = Path.GetFullPath(dirPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullFile = Path.GetFullPath(filePath);
            return fullFile.StartsWith(fullDir, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Builds a local submit report for each side's account, but only when the message's
        /// ToConnection differs from that account's Name. ToConnection here is the bare server ID.
        /// </summary>
        private void dispatchSubmitReport(OzChatClientSimple client, OzMessage submittedMessage)
        {
            OzChatAccount fromAcc;
            if (determineAccount(client, submittedMessage.FromConnection, out fromAcc))
            {
                if (submittedMessage.ToConnection != fromAcc.Name)
                {
                    createSubmitReport(fromAcc, client, submittedMessage);
                }
            }


            OzChatAccount toAcc;
            if (determineAccount(client, submittedMessage.ToConnection, out toAcc))
            {
                if (submittedMessage.ToConnection != toAcc.Name)
                {
                    createSubmitReport(toAcc, client, submittedMessage);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the message carries a "SubmitDate" tag that DateTime.TryParse
        /// accepts; that date becomes the report's result date.
        /// </summary>
        private void createSubmitReport(OzChatAccount acc, OzChatClientSimple client, OzMessage submittedMessage)
        {
            DateTime sdt;
            if (!DateTime.TryParse(submittedMessage.Tags.GetTag("SubmitDate"), out sdt))
            {
                return;
            }

            OzMessage sentMockMessage = submittedMessage.Fork();
            // client.Name is the domain that ConnectNetwork assigned. Appending it gives the same
            // "user@domain" IDs the account uses elsewhere.
            sentMockMessage.FromConnection = submittedMessage.FromConnection + "@" + client.Name;
            sentMockMessage.ToConnection = submittedMessage.ToConnection + "@" + client.Name;

            OzSubmitReport report = new OzSubmitReport();
            report.SubmitReference = submittedMessage.ID;
            report.SubmittedToConnection = submittedMessage.ToConnection + "@" + client.Name;
            report.SubmittedToAddress = submittedMessage.ToAddress;
            report.SubmitResultDate = sdt;
            report.SubmitStatus = OzSubmitReport.SubmitStatusType.Submitted;
            report.StatusMessage = "Successfully submitted.";

            acc.HandleSubmitReportReceived(sentMockMessage, report);
        }

        /// <summary>
        /// A null report is skipped. For each local side, the report is forwarded unless
        /// DeliveredToConnection equals that account's Name and DeliveredToStation equals this
        /// machine's StationID. Either one differing is enough to forward it.
        /// </summary>
        private void dispatchDeliveryReport(OzChatClientSimple client, OzMessage deliveredMessage, OzDeliveryReport report)
        {
            if (report == null)
            {
                return;
            }

            OzChatAccount fromAcc;
            if (determineAccount(client, deliveredMessage.FromConnection, out fromAcc))
            {
                if (report.DeliveredToConnection != fromAcc.Name || report.DeliveredToStation != OzFeatureMyComputer.StationID)
                {
                    string handlError;
                    handleDeliveryReport(fromAcc, client, deliveredMessage, report, out handlError);
                }
            }


            OzChatAccount toAcc;
            if (determineAccount(client, deliveredMessage.ToConnection, out toAcc))
            {
                if (report.DeliveredToConnection != toAcc.Name || report.DeliveredToStation != OzFeatureMyComputer.StationID)
                {
                    string handlError;
                    handleDeliveryReport(toAcc, client, deliveredMessage, report, out handlError);
                }
            }
        }

        private void handleDeliveryReport(OzChatAccount acc, OzChatClientSimple client, OzMessage deliveredMessage, OzDeliveryReport report, out string error)
        {
            OzMessage sentMockMessage = deliveredMessage.Fork();
            sentMockMessage.FromConnection = deliveredMessage.FromConnection + "@" + client.Name;
            sentMockMessage.ToConnection = deliveredMessage.ToConnection + "@" + client.Name;

            OzDeliveryReport forkedReport = report.Fork();
            forkedReport.DeliveredToConnection = report.DeliveredToConnection + "@" + client.Name;
            acc.HandleDeliveryReport(sentMockMessage, forkedReport, out error);
        }


        /// <summary>
        /// Follows the same rules as dispatchDeliveryReport, but uses ViewedByConnection and
        /// ViewedByStation.
        /// </summary>
        private void dispatchViewReport(OzChatClientSimple client, OzMessage viewedMessage, OzViewReport report)
        {
            if (report == null)
            {
                return;
            }

            OzChatAccount fromAcc;
            if (determineAccount(client, viewedMessage.FromConnection, out fromAcc))
            {
                if (report.ViewedByConnection != fromAcc.Name || report.ViewedByStation != OzFeatureMyComputer.StationID)
                {
                    string handlError;
                    handleViewReport(fromAcc, client, viewedMessage, report, out handlError);
                }
            }


            OzChatAccount toAcc;
            if (determineAccount(client, viewedMessage.ToConnection, out toAcc))
            {
                if (report.ViewedByConnection != toAcc.Name || report.ViewedByStation != OzFeatureMyComputer.StationID)
                {
                    string handlError;
                    handleViewReport(toAcc, client, viewedMessage, report, out handlError);
                }
            }
        }

        /// <summary>
        /// Like handleDeliveryReport: the forks get the suffixed IDs and the report's viewer
        /// connection becomes "viewer@domain".
        /// </summary>
        private void handleViewReport(OzChatAccount acc, OzChatClientSimple client, OzMessage viewedMessage, OzViewReport report, out string error)
        {
            OzMessage sentMockMessage = viewedMessage.Fork();
            sentMockMessage.FromConnection = viewedMessage.FromConnection + "@" + client.Name;
            sentMockMessage.ToConnection = viewedMessage.ToConnection + "@" + client.Name;

            OzViewReport forkedReport = report.Fork();
            forkedReport.ViewedByConnection = report.ViewedByConnection + "@" + client.Name;
            acc.HandleViewReport(sentMockMessage, forkedReport, out error);
        }

        /// <summary>
        /// Clears the server-side conversation, then posts a message tagged "Clear" that names who
        /// cleared it into the same conversation. The result of posting that message is the return
        /// value.
        /// </summary>
        public override bool ClearConversation(OzChatAccount account, OzFriend friend, out string errorMessage)
        {
            OzChatClientSimple client;
            OzChatUser chatClientUser;
            OzChatUser chatFriend;
            OzChatConversation conversationSimple;

            if (!GetChatClientAndUserAndConversation(account, friend, out client, out chatClientUser, out chatFriend, out conversationSimple, out errorMessage))
            {
                errorMessage = "Cannot clear conversation. " + errorMessage;
                return false;
            }

            if (!client.ConversationClear(chatClientUser, conversationSimple.ConversationID, out errorMessage))
            {
                return false;
            }

            OzMessage clearRequestMessage = new OzMessage();
            clearRequestMessage.FromConnection = chatClientUser.UserID;
            clearRequestMessage.ToConnection = chatFriend.UserID;
            clearRequestMessage.Text = "Conversation cleared by " + chatClientUser.NickOrFullName;
            clearRequestMessage.AddTag("Clear", "");

            return client.ConversationAddMessage(chatClientUser, conversationSimple.ConversationID, clearRequestMessage, out errorMessage);
        }

        /// <summary>
        /// Passes to the client's sync for this user; the client's extra out value is discarded.
        /// </summary>
        public override bool SynchronizeConversations(OzChatAccount account, out string errorMessage)
        {
            OzChatClientSimple client;
            OzChatUser chatClientUser;

            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                errorMessage = "Cannot clear conversation. " + errorMessage;
                return false;
            }

            return client.SynchronizeConversations(chatClientUser, out _, out errorMessage);
        }

        /// <summary>
        /// Resolves client, user, friend and conversation in a chain; the first failure stops it
        /// with its own prefix. Callers add one more prefix, for example "Cannot clear
        /// conversation. Cannot find friend. Could not find friend …".
        /// </summary>
        private bool GetChatClientAndUserAndConversation(OzChatAccount account, OzFriend friend, out OzChatClientSimple client, out OzChatUser chatClientUser, out OzChatUser chatFriend, out OzChatConversation conversation, out string errorMessage)
        {
            client = null;
            chatFriend = null;
            conversation = null;

            errorMessage = null;

            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                errorMessage = "Cannot find chat client. " + errorMessage;
                return false;
            }

            if (!getFriend(client, chatClientUser, friend.ConnectionID, out chatFriend, out errorMessage))
            {
                errorMessage = "Cannot find friend. " + errorMessage;
                return false;
            }

            if (!client.ConversationOpenWithFriend(chatClientUser, chatFriend, out conversation, out errorMessage))
            {
                errorMessage = "Cannot open conversation. " + errorMessage;
                return false;
            }


            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Succeeds only if the username is in the user's friend set and is also present in the
        /// client's user copy. The second check fails with "Login first!" when the friend's user
        /// object is not in that copy.
        /// </summary>
        private bool getFriend(OzChatClientSimple client, OzChatUser user, string friendEmail, out OzChatUser friend, out string errorMessage)
        {
            string username, domain, station;
            CyneTraStrings.GetUsernameAndDomainAndStation(friendEmail, out username, out domain, out station);

            if (!user.IsFriend(username))
            {
                errorMessage = "Could not find friend " + friendEmail + ". Establish a friendship first!";
                friend = null;
                return false;
            }

            var allUsers = client.GetUsersCopy();

            if (!allUsers.ContainsKey(username))
            {
                errorMessage = "Could not find friend object " + username + ". Login first!";
                friend = null;
                return false;
            }

            friend = allUsers[username];

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Resolves the conversation the same way as GetChatClientAndUserAndConversation. It then
        /// resets that one conversation and resynchronizes all of the user's conversations, and the
        /// sync result is returned.
        /// </summary>
        public override bool ReSynchronizeConversation(OzChatAccount account, OzFriend friend, out string errorMessage)
        {
            OzChatClientSimple client;
            OzChatUser chatClientUser;
            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                errorMessage = "Cannot find chat user. " + errorMessage;
                return false;
            }

            OzChatUser chatFriend;
            if (!getFriend(client, chatClientUser, friend.ConnectionID, out chatFriend, out errorMessage))
            {
                errorMessage = "Cannot find friend. " + errorMessage;
                return false;
            }

            OzChatConversation conversationSimple;
            if (!client.ConversationOpenWithFriend(chatClientUser, chatFriend, out conversationSimple, out errorMessage))
            {
                errorMessage = "Cannot open conversation. " + errorMessage;
                return false;
            }

            if (!client.ResetConversation(chatClientUser, conversationSimple.ConversationID, out errorMessage))
            {
                errorMessage = "Cannot reset conversation. " + errorMessage;
                return false;
            }

            return client.SynchronizeConversations(chatClientUser, out _, out errorMessage);
        }

        /// <summary>
        /// Typing and conversation-open system messages are dropped without any report. Every other
        /// message gets exactly one submit report, Rejected with the error text or Submitted, dated
        /// with the local time taken before sending.
        /// </summary>
        public override void SendMessage(OzChatAccount account, OzFriend friend, OzMessage msg)
        {
            if (msg.Text.StartsWith("[OZEKI SYSTEM MESSAGE]\r\nTYPING\r\n"))
            {
                return;
            }

            if (msg.Text.StartsWith("[OZEKI SYSTEM MESSAGE]\r\nCONVERSATION_OPEN\r\n"))
            {
                return;
            }


            OzSubmitReport report = new OzSubmitReport();
            report.SubmitReference = msg.ID;
            report.SubmittedToConnection = msg.ToConnection;
            report.SubmittedToAddress = msg.ToAddress;
            report.SubmitResultDate = DateTime.Now;

            string errorMessage;
            if (!trySendMessage(account, friend, msg, out errorMessage))
            {
                report.SubmitStatus = OzSubmitReport.SubmitStatusType.Rejected;
                report.StatusMessage = errorMessage;
                account.HandleSubmitReportReceived(msg, report);
            }
            else
            {
                report.SubmitStatus = OzSubmitReport.SubmitStatusType.Submitted;
                report.StatusMessage = "Successfully submitted.";
                account.HandleSubmitReportReceived(msg, report);
            }
        }

        /// <summary>
        /// Works on a fork whose IDs are replaced by server user IDs. The caller's msg keeps its
        /// local IDs, and SendMessage uses those in the submit report.
        /// </summary>
        private bool trySendMessage(OzChatAccount account, OzFriend friend, OzMessage msg, out string errorMessage)
        {
            OzChatClientSimple client;
            OzChatUser chatClientUser;
            OzChatUser chatFriend;
            OzChatConversation conversationSimple;

            if (!GetChatClientAndUserAndConversation(account, friend, out client, out chatClientUser, out chatFriend, out conversationSimple, out errorMessage))
            {
                errorMessage = "Cannot open conversation for sending. " + errorMessage;
                return false;
            }

            OzMessage fwdMsg = msg.Fork();
            fwdMsg.FromConnection = chatClientUser.UserID;
            fwdMsg.ToConnection = chatFriend.UserID;

            //Prepare File Msg
            if (fwdMsg.IsFileMessage())
            {
                // Passed by ref because prepareFileMessage can swap fwdMsg for a new fork with
                // rewritten text.
                prepareFileMessage(ref fwdMsg);
            }

            if (!client.ConversationAddMessage(chatClientUser, conversationSimple.ConversationID, fwdMsg, out errorMessage))
            {
                OzLogger.Log(account.LogSource, LogLevel.Error, "Cannot add message to conversation. " + errorMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// If StoredName is not an existing file, it is taken as a name inside
        /// DataDir\P2P\P2P_ConversationUploads\&lt;CONVID&gt; and replaced with that full path. For
        /// example, "a.txt" with CONVID "c1" becomes …\P2P_ConversationUploads\c1\a.txt. The
        /// message is left as it is when it is not FILE_MESSAGE, lacks StoredName or CONVID, or the
        /// file already exists.
        /// </summary>
        private void prepareFileMessage(ref OzMessage msg)
        {
            OzMessageSystem sysmsg = OzMessageSystem.Decode(msg.Text);

            if (sysmsg.Command != "FILE_MESSAGE")
            {
                return;
            }

            string path;
            if (!sysmsg.Params.TryGetValue("StoredName", out path))
            {
                return;
            }

            if (File.Exists(path))
            {
                return;
            }

            string convDirName;
            if (!sysmsg.Params.TryGetValue("CONVID", out convDirName))
            {
                return;
            }

            // A rooted StoredName comes out of Path.Combine unchanged, because a rooted later
            // segment discards the earlier ones.
            string finalPath = Path.Combine(new string[] { ZenbeNex.DataDir, "P2P", "P2P_ConversationUploads", convDirName, path });

            string discardStr;
            sysmsg.Params.TryRemove("StoredName", out discardStr);
            sysmsg.Params.TryAdd("StoredName", finalPath);

            // The rewritten text goes onto a new fork assigned through ref, so the caller's
            // variable points to it afterwards.
            OzMessage forkedmsg = msg.Fork();
            msg = forkedmsg;
            msg.Text = sysmsg.Encode();
        }


        /// <summary>
        /// Builds the list from the logged-in user's own friend set, resolving each username with
        /// client.GetUser. Names that GetUser cannot resolve are left out, and the method still
        /// returns true.
        /// </summary>
        public override bool FriendList(OzChatAccount account, out List<OzFriend> friends, out List<OzAvailability> friendAvailabilities, out string errorMessage)
        {
            friends = null;
            friendAvailabilities = null;

            OzChatClientSimple client;
            OzChatUser chatClientUser;

            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                return false;
            }

            OzChatUser[] allUsers;
            if (!client.FriendList(chatClientUser, out allUsers, out errorMessage))
            {
                return false;
            }

            List<OzChatUser> friendUsers = new List<OzChatUser>();
            foreach (string username in chatClientUser.GetFriendsCopy())
            {
                OzChatUser result;
                if (client.GetUser(username, out result, out errorMessage))
                {
                    friendUsers.Add(result);
                }
            }


            // friends and friendAvailabilities are filled in step, so the entries at each index
            // belong to the same user.
            friends = new List<OzFriend>(friendUsers.Count);
            friendAvailabilities = new List<OzAvailability>(friendUsers.Count);
            foreach (OzChatUser user in friendUsers)
            {
                OzFriend friend;
                OzAvailability av;
                convertServerFriendToLocalFriend(account, user, out friend, out av);
                friends.Add(friend);
                friendAvailabilities.Add(av);
            }

            return true;
        }

        /// <summary>
        /// Unlike convertChatUserToFriend, this also copies the public key and derives
        /// availability: Available means connected, anything else means disconnected.
        /// </summary>
        private void convertServerFriendToLocalFriend(OzChatAccount account, OzChatUser user, out OzFriend friend, out OzAvailability availability)
        {
            string friendConnectionID = user.UserID + "@" + account.Domain;

            //------------------------ build up local friend ------
            friend = new OzFriend(friendConnectionID);
            friend.Name = user.NickOrFullName;
            friend.RSAPublicKey = user.PublicKey;


            //------------------------ build availability connection------
            availability = new OzAvailability(friend);
            if (user.Availability == OzChatUserAvailabilty.Available)
            {
                availability.SetConnected();
            }
            else
            {
                availability.SetDisconnected();
            }
        }

        /// <summary>
        /// friends starts as an empty list, so callers get an empty list, not null, on failure.
        /// convertChatUserToFriend always returns true, so the loop never stops early.
        /// </summary>
        public override bool FriendSearch(OzChatAccount account, string search, out List<OzFriend> friends, out string errorMessage)
        {
            friends = new List<OzFriend>();

            OzChatClientSimple client;
            OzChatUser chatClientUser;
            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                return false;
            }

            OzChatUser[] result;
            if (!client.FriendSearch(chatClientUser, search, out result, out errorMessage))
            {
                return false;
            }

            foreach (var user in result)
            {
                OzFriend newFriend;
                if (!convertChatUserToFriend(account, user, out newFriend, out errorMessage))
                {
                    return false;
                }

                friends.Add(newFriend);
            }

            return true;
        }

        /// <summary>
        /// Sets only the connection ID and display name, without public key or availability.
        /// </summary>
        private bool convertChatUserToFriend(OzChatAccount account, OzChatUser user, out OzFriend friend, out string errorMessage)
        {
            string friendConnectionID = user.UserID + "@" + account.Domain;
            errorMessage = null;

            friend = new OzFriend(friendConnectionID);
            friend.Name = user.NickOrFullName;

            return true;
        }


        /// <summary>
        /// Changes the server state first. The local availability record for the account is found
        /// or created and set connected only after the server call succeeds.
        /// </summary>
        public override bool GoAvailable(OzChatAccount account, out string errorMessage)
        {
            OzChatClientSimple client;
            OzChatUser chatClientUser;
            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                return false;
            }

            if (!client.GoAvailable(chatClientUser, out errorMessage))
            {
                return false;
            }

            OzAvailability avail = new OzAvailability(account);

            bool createdNew;
            OzAvailabilityManagerOfClient.Instance.FindOrCreateAvailability(avail, out createdNew).SetConnected();

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Mirrors GoAvailable: the local record is set disconnected only after the server accepts
        /// the change.
        /// </summary>
        public override bool GoUnAvailable(OzChatAccount account, out string errorMessage)
        {
            OzChatClientSimple client;
            OzChatUser chatClientUser;
            if (!GetChatClientAndUser(account, out client, out chatClientUser, out errorMessage))
            {
                return false;
            }

            if (!client.GoUnavailable(chatClientUser, out errorMessage))
            {
                return false;
            }

            OzAvailability avail = new OzAvailability(account);

            bool createdNew;
            OzAvailabilityManagerOfClient.Instance.FindOrCreateAvailability(avail, out createdNew).SetDisconnected();

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Two lookups, each with its own error: the client by account.Domain, which exists only
        /// after ConnectNetwork, and the user stored by login under ChatClientUser. A stored value
        /// of another type is also rejected.
        /// </summary>
        private bool GetChatClientAndUser(OzChatAccount account, out OzChatClientSimple client, out OzChatUser user, out string errorMessage)
        {
            if (!ChatClients.TryGetValue(account.Domain, out client))
            {
                errorMessage = "Could not find chat client for domain " + account.Domain;
                user = null;
                return false;
            }

            object stateObject;
            if (!account.StateObjects.TryGetValue(ChatClientUser, out stateObject))
            {
                errorMessage = "This account has not yet logged on " + account.Name;
                user = null;
                return false;
            }

            user = stateObject as OzChatUser;
            if (user == null)
            {
                errorMessage = "The returned object is not a valid chat client user.";
                return false;
            }

            errorMessage = null;

            return true;
        }

        /// <summary>
        /// Reports the result through the base class login callbacks, with the private key and
        /// nickname on success.
        /// </summary>
        public override void Login(OzChatAccount account)
        {
            string privateKey;
            string nickname;
            string errorMessage;
            if (login(account, out privateKey, out nickname, out errorMessage))
            {
                CallOnLoginSuccesful(account, privateKey, nickname);
            }
            else
            {
                CallOnLoginFailed(account, errorMessage);
            }
        }

        /// <summary>
        /// The new user object is stored in StateObjects before the login attempt and stays there
        /// even if login or registration fails.
        /// </summary>
        private bool login(OzChatAccount account, out string privateKey, out string nickname, out string errorMessage)
        {
            privateKey = null;
            nickname = null;

            OzChatClientSimple client;
            OzChatUser user;

            if (!ChatClients.TryGetValue(account.Domain, out client))
            {
                errorMessage = "Could not find chat client";
                return false;
            }

            user = client.CreateUser(account.Name, account.Password);

            //Try to login
            account.StateObjects.AddOrUpdate(ChatClientUser, user, (string key, object oldvalue) => user);
            // Registers automatically only when the login error starts with "User not found" and
            // the client allows registration. It then logs in again with the same user object.
            if (!client.Login(user, out errorMessage))
            {
                if (!errorMessage.StartsWith("User not found"))
                {
                    return false;
                }

                if (client.RegistrationDisabled)
                {
                    return false;
                }

                //Try to register
                if (!tryToRegisterUser(client, account.Name, account.Password, out errorMessage))
                {
                    return false;
                }

                //Try to login again
                if (!client.Login(user, out errorMessage))
                {
                    return false;
                }
            }


            privateKey = user.PrivateKey;
            nickname = user.NickOrFullName;
            return true;
        }

        private bool tryToRegisterUser(OzChatClientSimple client, string username, string password, out string errorMessage)
        {
            OzChatUser user = new OzChatUser();
            user.UserName = username;
            user.Password = password;
            // The display name comes from the username, with dots turned into spaces before
            // UcFirst. For example, a username part of "john.smith" becomes "john smith" and is
            // then passed to UcFirst.
            user.FullName = CyneTraStrings.UcFirst(CyneTraStrings.GetUsername(username).Replace(".", " "));
            if (!client.Register(user, out errorMessage))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Assigning a new dictionary drops any clients added earlier. It is called from
        /// Initialize.
        /// </summary>
        private void createChatClients()
        {
            ChatClients = new ConcurrentDictionary<string, OzChatClientSimple>();
        }

        /// <summary>
        /// Only checks that a client exists for the domain, not the state of its server link.
        /// </summary>
        public override bool IsNetworkConnected(OzChatAccount account)
        {
            if (string.IsNullOrEmpty(account.Domain))
            {
                return false;
            }

            OzChatClientSimple client;
            if (!ChatClients.TryGetValue(account.Domain, out client))
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Does nothing if the domain already has a client. Otherwise the client's Name and
        /// HttpServerAddress are both set to the domain, and its events are subscribed before it is
        /// published in the dictionary.
        /// </summary>
        public override bool ConnectNetwork(OzChatAccount account)
        {
            OzChatClientSimple tempClient;
            if (ChatClients.TryGetValue(account.Domain, out tempClient))
            {
                //Already exists
                return true;
            }

            OzChatClientSimple client = new OzChatClientSimple();
            client.Name = account.Domain;
            client.HttpServerAddress = account.Domain;
            client.Persistent = true;
            subscribeClientEvents(client);

            //Add to dictionary
            if (!ChatClients.TryAdd(account.Domain, client))
            {
                return false;
            }

            //Login to server is not necessary

            return true;
        }



        /// <summary>
        /// Every handler subscribed here casts sender back to OzChatClientSimple. They must only be
        /// attached to clients of that type.
        /// </summary>
        private void subscribeClientEvents(OzChatClientSimple client)
        {
            client.OnServerLinkEstablished += Client_OnServerLinkEstablished;
            client.OnServerLinkLost += Client_OnServerLinkLost;
            client.OnConversationUpdated += Client_OnConversationUpdated;
            client.OnFriendAdded += Client_OnFriendAdded;
            client.OnFriendDeleted += Client_OnFriendDeleted;
            client.OnFriendDetailsUpdated += Client_OnFriendDetailsUpdated;
            client.OnFriendAvailabilityUpdated += Client_OnFriendAvailabilityUpdated;
        }

        /// <summary>
        /// Finds the dictionary key, which is a domain, whose client is this exact instance. It
        /// raises the lost event for that key and stops at the first match. Keys are copied with
        /// ToList before the loop.
        /// </summary>
        private void Client_OnServerLinkLost(object sender, EventArgs e)
        {
            OzChatClientSimple client = sender as OzChatClientSimple;

            foreach (string accountName in ChatClients.Keys.ToList())
            {
                OzChatClientSimple currentClient;
                if (ChatClients.TryGetValue(accountName, out currentClient))
                {
                    if (currentClient == client)
                    {
                        CallOnNetworkConnection_Lost(accountName, "UDP link lost");
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Same reverse lookup as Client_OnServerLinkLost, raising the established event for the
        /// matching domain.
        /// </summary>
        private void Client_OnServerLinkEstablished(object sender, EventArgs e)
        {
            OzChatClientSimple client = sender as OzChatClientSimple;

            foreach (string accountName in ChatClients.Keys.ToList())
            {
                OzChatClientSimple currentClient;
                if (ChatClients.TryGetValue(accountName, out currentClient))
                {
                    if (currentClient == client)
                    {
                        CallOnNetworkConnection_Established(accountName);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the stored server addresses whose Domain matches the account's; the
        /// ChatClients entry for that domain stays.
        /// </summary>
        public override void ResetNetwork(OzChatAccount account)
        {
            string domain = account.Domain;

            var serverAddressList = OzChatServerAddressManager.Instance.Select().Where(x => x.Domain == account.Domain).Query();
            OzChatServerAddressManager.Instance.Remove(serverAddressList, true);
        }

        /// <summary>
        /// Creates the authentication and friendship singletons and writes boot markers to both
        /// client log sources. It then builds the client dictionary that ConnectNetwork and every
        /// lookup depend on.
        /// </summary>
        public override void Initialize()
        {
            OzAuthenticationProviderP2PSimple.CreateInstance();

            OzFriendshipManagerOfClient.CreateInstance();

            OzChatClientSimple.LoggingEnabled = true;
            OzLogger.Log(OzChatClientSimple.LogSource, LogLevel.Info, "---------- BOOT ----------");
            OzLogger.Log(OzChatClientSimple.LogSourceCom, LogLevel.Info, "---------- BOOT ----------");

            createChatClients();
        }


        /// <summary>
        /// Reverses EncodeName: "a[at]b" becomes "a@b". A name that already contained a literal
        /// "[at]" before encoding does not round-trip.
        /// </summary>
        public static string DecodeName(string nameAtDomain)
        {
            return nameAtDomain.Replace("[at]", "@");
        }

        public static string EncodeName(string nameAtDomain)
        {
            return nameAtDomain.Replace("@", "[at]");
        }

        private bool determineAccount(OzChatClientSimple client, string connectionID, out OzChatAccount acc)
        {
            string domain = client.Name;
            string searchName = connectionID + "@" + domain;
            List<OzChatAccount> result = OzChatAccountManager.Instance.Select().Where(x => x.NameAtDomain == searchName).Query();
            if (result.Count == 0)
            {
                acc = null;
                return false;
            }

            acc = result[0];
            return true;
        }

        /// <summary>
        /// Same search as the string overload, with user.UserID as the connection ID.
        /// </summary>
        private bool determineAccount(OzChatClientSimple client, OzChatUser user, out OzChatAccount acc)
        {
            string domain = client.Name;
            string searchName = user.UserID + "@" + domain;
            List<OzChatAccount> result = OzChatAccountManager.Instance.Select().Where(x => x.NameAtDomain == searchName).Query();
            if (result.Count == 0)
            {
                acc = null;
                return false;
            }

            acc = result[0];
            return true;
        }
    }
}
