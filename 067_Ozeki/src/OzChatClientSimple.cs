using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ozeki.Network;
using Ozeki.Security;

namespace Ozeki
{
    public class OzChatClientSimple : IDisposable
    {
		/// <summary>
		/// Checked by SetupLogging and by every log and logCom call. While it is false,
		/// SetupLogging returns before creating any source, so it must be true when an instance is
		/// constructed (or SetupLogging is called) for log output to appear.
		/// </summary>
		public static bool LoggingEnabled = false;


		/// <summary>
		/// General client log, written through a file consumer to chatclient.txt under a ChatClient
		/// folder once SetupLogging has run.
		/// </summary>
		public static OzLogSource LogSource;
		static OzLogConsumerFile LogConsumer;

		/// <summary>
		/// Communication log: every JSON request and response body (login traffic masked) and the
		/// UDP connection events go here via logCom.
		/// </summary>
		public static OzLogSource LogSourceCom;
		static OzLogConsumerFile LogConsumerCom;

		/// <summary>
		/// Gets an in-memory cache consumer instead of a file consumer and is kept out of the
		/// system log.
		/// </summary>
		public static OzLogSource LogSourceUdp;
		static OzLogConsumer LogConsumerUdp;


		/// <summary>
		/// Makes SetupLogging do its work at most once per process. It is set only after
		/// LoggingEnabled has been checked, so a run with logging disabled leaves it false.
		/// </summary>
		static bool logInitiated = false;

		/// <summary>
		/// Keyed by ConversationID and shared by every user handled by this client instance, so
		/// removals check whether another logged-in user still needs a conversation.
		/// registerConversation keeps the first stored object and copies changed details into it,
		/// so references handed out earlier stay current.
		/// </summary>
		readonly Dictionary<string, OzChatConversation> _conversations = new Dictionary<string, OzChatConversation>();

		/// <summary>
		/// Keyed by UserID. It holds logged-in users together with their friends and conversation
		/// participants as learned from server responses. Locked on itself for every access in this
		/// class.
		/// </summary>
		readonly Dictionary<string, OzChatUser> _users = new Dictionary<string, OzChatUser>();

		/// <summary>
		/// Key is "userId-conversationId" and value is the last message ID reported as viewed.
		/// ConversationView uses it to skip sending the same view report twice.
		/// </summary>
		readonly Dictionary<string, string> _cacheLastMessageViewed = new Dictionary<string, string>();

		/// <summary>
		/// Server address mapped to a map from action/page name to URL. getPageCache creates it
		/// lazily, Login seeds it, and getUrl fills it through discovery.
		/// </summary>
		Dictionary<string, Dictionary<string, string>> _urlCache;

		public string Name = "Ozeki Chat Client";
		/// <summary>
		/// Login normalises this to start with "http" and end with "/index.php"; the login and
		/// chatinfo endpoints are built by appending a query string to it.
		/// </summary>
		public string HttpServerAddress = "http://server.example";
		/// <summary>
		/// Replaced by the "udp" listener address that the login response returns. It is also the
		/// key of _udpConnectionSubscribers and part of the _udpConnections key.
		/// </summary>
		public string UdpServerAddress = "server.example:9000";
        /// <summary>
        /// Overwritten with the server field of each successful login response.
        /// </summary>
        public string ServerVersion = "1.0.0";

        /// <summary>
        /// When false, loadConversationFromCache reports success without reading anything, so
        /// conversations start empty and are filled by download.
        /// </summary>
        public bool Persistent = true;
        /// <summary>
        /// trimConversation keeps at most this many newest messages and four times as many reports
        /// (200 and 800 by default) before a conversation is saved.
        /// </summary>
        public int CacheSize = 200;

        /// <summary>
        /// The state the caller asked for, as opposed to Connected and StationAccepted, which
        /// follow the UDP events. Connect and Disconnect return early when it already matches, and
        /// Dispose reads it.
        /// </summary>
        public OzConnectionState DesiredConnectionState;
        /// <summary>
        /// Created by ConnectAndWait. It is set by station acceptance, by link loss and by
        /// Disconnect, so a waiter is released on success and on failure.
        /// </summary>
        private ManualResetEvent _connectEvent;
        /// <summary>
        /// Set by the link-established handler when the shared UDP connection reports itself
        /// connected; cleared on link loss and on Disconnect.
        /// </summary>
        public bool Connected;
        /// <summary>
        /// Becomes true when the UDP server accepts this station. This is what
        /// ConversationAddMessage... ConnectAndWait returns; link loss and Disconnect clear it.
        /// </summary>
        public bool StationAccepted;

        public bool RegistrationDisabled;

        /// <summary>
        /// Serialises this instance's server operations. C# lock is re-entrant on the same thread,
        /// so operations that call other locked operations (FriendAdd opening a conversation, a
        /// download triggering ConversationList) do not deadlock.
        /// </summary>
        readonly object requestLock = new object();

        public OzChatClientSimple()
        {
            // Logging is set up before anything can log. Connection state starts as Disconnected,
            // so the first Connect call goes ahead.
            SetupLogging();
            resetConnectionStates();
        }

        #region Conversation

        /// <summary>
        /// The conversation is looked up before the lock is taken. Every participant ID must name a
        /// user already in _users who is a friend of user; the first unknown user or non-friend
        /// stops the call with that reason in error and nothing is sent.
        /// </summary>
        public bool ConversationGroupAddParticipants(OzChatUser user, string convId, string[] participantIds, out string error)
        {
            OzChatConversation conv;
            if (!tryGetConversation(convId, out conv, out error)) return false;

            // An empty list is rejected here because nothing would be sent to the server.
            if (participantIds.Length < 1)
            {
                error = $"Participants list is empty.";
                return false;
            }

            lock (requestLock)
            {

                var participants = new List<OzChatUser>(participantIds.Length);

                foreach (var p in participantIds)
                {
                    OzChatUser part;

                    // GetUser's "User not found" message is passed back unchanged through error.
                    if (!GetUser(p, out part, out error)) return false;

                    if (!user.IsFriend(part.UserID))
                    {
                        error = $"User '{user.NickOrFullName}' is not a friend of user '{part.NickOrFullName}'.";
                        return false;
                    }

                    participants.Add(part);
                }

                // Only the validated users reach the request; their IDs and display names are
                // taken from the stored user objects.
                return conversationGroupAddParticipantsNow(user, conv, participants.ToArray(), out error);

            }
        }

        /// <summary>
        /// Any failure, including an HTTP error turned into an exception, ends up in the catch
        /// block, so error and the log entry are filled in one place. The server replies with the
        /// whole conversation, which is parsed again and merged, so the new participant list lands
        /// in the stored object and OnConversationDetailsUpdated fires when something changed.
        /// </summary>
        bool conversationGroupAddParticipantsNow(OzChatUser user, OzChatConversation conv, OzChatUser[] participants, out string error)
        {
            try
            {
                string[] participantIds = (from p in participants select p.UserID).ToArray();
                string[] participantNames = (from p in participants select p.NickOrFullName).ToArray();

                OzConversationOpenResponse resp;
                if (!makeRequestConversationGroupAddParticipants(user, conv, participantIds, out resp, out error)) throw new Exception("HTTP request error. " + error);

                OzChatConversation update = parseConversationData(user, resp.conversation);
                OzUpdateEventType updateResult;
                // updateResult can be NoChange when the server returns the same participant list;
                // the call still counts as success.
                registerConversationAndFireEvents(user, ref update, out updateResult);

                log(LogLevel.Normal, "[GROUPADD] Participants added. Participants: [" + string.Join(",", participantNames) + "],", user, update);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                log(LogLevel.Error, "[GROUPADD] Participants add failed. " + ex.Message, user, conv);
                return false;
            }
        }

        /// <summary>
        /// Besides the new participant IDs, the request carries the conversation's current secret
        /// and display name. All group actions post to the same "conversationgroup" page, and the
        /// request type tells them apart.
        /// </summary>
        bool makeRequestConversationGroupAddParticipants(OzChatUser user, OzChatConversation conv, string[] participantIds, out OzConversationOpenResponse resp, out string error)
        {
            var req = new OzConversationGroupAddParticipants();
            req.conversationid = conv.ConversationID;
            req.participantids = participantIds;
            req.secret = conv.Secret;
            req.displayname = conv.DisplayName;

            return post<OzConversationOpenResponse>(user, "conversationgroup", req, out resp, out error);
        }

		/// <summary>
		/// Checks that every listed participant other than user is a known friend of user. The
		/// caller's own ID is skipped rather than rejected, so it may appear in participantIds. The
		/// size and name checks happen later in conversationGroupCreateNow.
		/// </summary>
		public bool ConversationGroupCreate(OzChatUser user, string[] participantIds, string displayName, out OzChatConversation conversation, out string error)
		{
			conversation = null;
			error = null;

            lock (requestLock)
            {

                foreach (string participantId in participantIds)
                {
                    // Skipping the caller's own ID means it still counts toward the
                    // three-participant minimum checked later.
                    if (participantId == user.UserID) continue;

                    OzChatUser participant;
                    if (!GetUser(participantId, out participant, out error)) return false;

                    if (!user.IsFriend(participant.UserID))
                    {
                        error = $"User '{user.NickOrFullName}' is not a friend of user '{participant.NickOrFullName}'.";
                        return false;
                    }
                }

                return conversationGroupCreateNow(user, participantIds, displayName, out conversation, out error);

            }
        }

		/// <summary>
		/// participantIds must have at least three entries, counting the creator if listed: {me, a,
		/// b} passes while {a, b} fails. displayName needs at least three characters; a null name
		/// throws inside the try and comes back through error.
		/// </summary>
		bool conversationGroupCreateNow(OzChatUser user, string[] participantIds, string displayName, out OzChatConversation conv, out string error)
		{
			try
			{
				if (participantIds.Length < 3) throw new Exception("At least 3 participants are required to create a group.");

				if (displayName.Length < 3) throw new Exception("Display name must be at least 3 characters long.");

				OzConversationOpenResponse resp;
				if (!makeRequestConversationGroupCreate(user, participantIds, displayName, out resp, out error)) throw new Exception("HTTP request error. " + error);

                // registerConversationAndFireEvents may swap conv for an object already stored
                // under the same ID, so the caller receives the instance kept in _conversations.
                conv = parseConversationData(user, resp.conversation);
                OzUpdateEventType updateResult;
                registerConversationAndFireEvents(user, ref conv, out updateResult);

                log(LogLevel.Normal, "[GROUPADD] Group created.", user, conv);
                return true;
			}
			catch (Exception ex)
			{
				conv = null;
				error = ex.Message;
				log(LogLevel.Error, "[GROUPADD] Group create failed. " + ex.Message, user);
				return false;
			}
		}

		bool makeRequestConversationGroupCreate(OzChatUser user, string[] participantIds, string displayName, out OzConversationOpenResponse resp, out string error)
		{
            var req = new OzConversationGroupCreate();
            req.participantids = participantIds;
            req.displayname = displayName;

            return post<OzConversationOpenResponse>(user, "conversationgroup", req, out resp, out error);
        }

        /// <summary>
        /// The conversation is looked up before requestLock is taken; an unknown ID fails with
        /// tryGetConversation's message.
        /// </summary>
        public bool ConversationGroupEditDisplayName(OzChatUser user, string convId, string displayName, out string error)
        {
            OzChatConversation conv;
            if (!tryGetConversation(convId, out conv, out error)) return false;

            lock (requestLock)
            {

                return conversationGroupEditDisplayNameNow(user, conv, displayName, out error);

            }
        }

        /// <summary>
        /// The minimum length is enforced locally before any request. On success the stored
        /// conversation's DisplayName is replaced in place through registerConversation.
        /// </summary>
        bool conversationGroupEditDisplayNameNow(OzChatUser user, OzChatConversation conv, string displayName, out string error)
		{
			try
			{
				if (displayName.Length < 3) throw new Exception("Display name must be at least 3 characters long.");

				// Captured before the request because conv is normally the stored object, and
				// registration overwrites its DisplayName with the new value.
				string oldDisplayName = conv.DisplayName;

				OzConversationOpenResponse resp;
				if (!makeRequestConversationGroupEditDisplayName(user, conv, displayName, out resp, out error)) throw new Exception("HTTP request error. " + error);

                OzChatConversation c = parseConversationData(user, resp.conversation);
                OzUpdateEventType updateResult;
                registerConversationAndFireEvents(user, ref c, out updateResult);

                log(LogLevel.Normal, "[GROUPNAME] Display name updated. New name: " + c.DisplayName + ", Old name: " + oldDisplayName + ",", user, c);
                return true;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				log(LogLevel.Error, "[GROUPNAME] Display name edit failed. " + ex.Message, user, conv);
				return false;
			}
		}

		/// <summary>
		/// Sends only the conversation ID and the new name; the reply is the full conversation,
		/// handled like the other group replies.
		/// </summary>
		bool makeRequestConversationGroupEditDisplayName(OzChatUser user, OzChatConversation conv, string displayName, out OzConversationOpenResponse resp, out string error)
		{
            var req = new OzConversationGroupEditDisplayName();
            req.conversationid = conv.ConversationID;
            req.displayname = displayName;

            return post<OzConversationOpenResponse>(user, "conversationgroup", req, out resp, out error);
        }


		/// <summary>
		/// Returns a snapshot, so callers can loop over the IDs while other code adds or removes
		/// conversations without holding the dictionary lock.
		/// </summary>
		string[] getConversationIDs()
		{
			lock (_conversations)
			{
				return _conversations.Keys.ToArray();
			}
		}

		/// <summary>
		/// On a miss, conv is null and error says which ID was not found; on a hit, error is null.
		/// </summary>
		bool tryGetConversation(string convId, out OzChatConversation conv, out string error)
		{
			lock (_conversations)
			{
				if (!_conversations.TryGetValue(convId, out conv))
				{
					error = $"Conversation not found: {convId}";
					return false;
				}
			}

			error = null;
			return true;
		}


		/// <summary>
		/// Gives the message recipient: "%" for group chats, otherwise the other participant's
		/// UserID. For a one-to-one conversation the other participant must therefore be present in
		/// _users.
		/// </summary>
		public string GetToConnection(OzChatUser user, OzChatConversation conv)
		{
			// Groupchat
			if (conv.IsGroup) return "%";

			// Single
			return otherParticipant(conv, user).UserID;
		}

		/// <summary>
		/// Returns the first listed participant who is not me and who is found in _users. It
		/// returns null when no such participant exists, for example when only me is listed or the
		/// others are unknown.
		/// </summary>
		OzChatUser otherParticipant(OzChatConversation conv, OzChatUser me)
		{
			foreach (string p in conv.Participants)
			{
				string error;
				OzChatUser user;
				if (p == me.UserID) continue;
				if (GetUser(p, out user, out error)) return user;
			}

			return null;
		}

		/// <summary>
		/// conv is both input and output. On entry it holds freshly parsed data; on exit it points
		/// to the instance stored in _conversations. On a match, only Instance, Secret, DisplayName
		/// and Participants are copied onto the stored object, so its Messages and Reports survive.
		/// The return value is true for Added or Updated.
		/// </summary>
		bool registerConversation(ref OzChatConversation conv, out OzUpdateEventType updateResult)
		{
            OzChatConversation update = conv;

			lock (_conversations)
			{
				// TryGetValue overwrites conv with the stored object, or with null on a miss;
				// update still holds the parsed data.
				if (!_conversations.TryGetValue(conv.ConversationID, out conv))
				{
					_conversations.Add(update.ConversationID, update);
					conv = update;
					updateResult = OzUpdateEventType.Added;
					return true;
				}
				else if (!convDetailsEqual(update, conv))
				{
					// The stored object is updated field by field instead of being replaced, so
					// event handlers and callers holding it see the new details.
					conv.Instance = update.Instance;
					conv.Secret = update.Secret;
					conv.DisplayName = update.DisplayName;
					conv.Participants = update.Participants;
					updateResult = OzUpdateEventType.Updated;
					return true;
				}
				updateResult = OzUpdateEventType.NoChange;
				return false;
			}
		}

		/// <summary>
		/// Returns false and leaves convDeleted null when the ID is unknown; otherwise the removed
		/// object is handed back for events and logging.
		/// </summary>
		bool removeConversation(string convID, out OzChatConversation convDeleted)
		{
			lock (_conversations)
			{
				if (!_conversations.TryGetValue(convID, out convDeleted)) return false;
				return _conversations.Remove(convID);
            }
		}

		/// <summary>
		/// Finds the first non-group conversation whose participant list contains both IDs, removes
		/// it and returns it. The dictionary values are copied to an array first, because removing
		/// from a Dictionary while enumerating its live values would throw.
		/// </summary>
		bool removeP2PConversation(string participant1, string participant2, out OzChatConversation convDeleted)
		{
			convDeleted = null;

			lock (_conversations)
			{
				foreach (var conv in _conversations.Values.ToArray())
				{
					// p2p conversation contains two IDs
					if (conv.IsGroup) continue;

					bool withParticipant1 = conv.Participants.Contains(participant1);
					bool withParticipant2 = conv.Participants.Contains(participant2);

					if (withParticipant1 && withParticipant2)
					{
						// p2pconv
						_conversations.Remove(conv.ConversationID);
						convDeleted = conv;
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Compares exactly the four fields registerConversation copies. Participant order matters
		/// because of SequenceEqual, so the same members listed in a different order count as an
		/// update.
		/// </summary>
		bool convDetailsEqual(OzChatConversation conv1, OzChatConversation conv2)
		{
			if (conv1 == conv2) return true;

			if (conv1.Instance != conv2.Instance) return false;

			if (conv1.Secret != conv2.Secret) return false;

			if (conv1.DisplayName != conv2.DisplayName) return false;

			// Cheap length check before the element-by-element comparison.
			if (conv1.Participants.Length != conv2.Participants.Length) return false;

			if (!conv1.Participants.SequenceEqual(conv2.Participants)) return false;

			return true;
		}

		/// <summary>
		/// Local only: clears messages, reports and the cache file without contacting the server.
		/// An unknown conversation returns false.
		/// </summary>
		public bool ResetConversation(OzChatUser user, string convId, out string error)
		{
			OzChatConversation conv;
			if (!tryGetConversation(convId, out conv, out error)) return false;

			lock (requestLock)
			{
				resetConversation(user, conv);
				return true;
			}
		}

		/// <summary>
		/// Clears everything the incremental download builds on. Setting
		/// LastMessageEnvelopeCreateDate to DateTime.MinValue makes the next download ask for the
		/// whole message history. Deleting the cache file stops an old copy from being loaded back.
		/// </summary>
		void resetConversation(OzChatUser user, OzChatConversation conv)
		{
			log(LogLevel.Warning, "[SYNC] Conversation reset.", user, conv);

			conv.Messages.Clear();
			conv.Reports.Clear();
            conv.LastMessageEnvelopeCreateDate = DateTime.MinValue;
            removeConversationFromCache(conv);

			callOnConversationCleared(user, conv);
		}

		/// <summary>
		/// Recognises the server's out-of-sync error by substring and returns false for any other
		/// error. It wipes the local copy and then relists conversations so that Instance and other
		/// details are refreshed, which lets the caller retry its request exactly once.
		/// </summary>
		bool resetConversation_IfOutOfSync(OzChatUser user, OzChatConversation conv, string respError)
		{
			if (string.IsNullOrEmpty(respError)) return false;

			if (!respError.Contains("Conversation out of sync")) return false;

			resetConversation(user, conv);

			string convRefreshError;
			OzChatConversation[] convs;
			// The outcome of the relist is ignored. ConversationList re-enters requestLock, which
			// the callers already hold.
			ConversationList(user, out convs, out convRefreshError);

			return true;
		}

		/// <summary>
		/// Added raises OnConversationAdded and Updated raises OnConversationDetailsUpdated.
		/// NoChange raises nothing and returns false, which callers use to skip loading the cache
		/// and other follow-up work.
		/// </summary>
		bool registerConversationAndFireEvents(OzChatUser user, ref OzChatConversation conv, out OzUpdateEventType updateResult)
		{
			if (!registerConversation(ref conv, out updateResult)) return false;

			switch (updateResult)
			{
				case OzUpdateEventType.Added:
					{
						callOnConversationAdded(user, conv);
					}
					break;
				case OzUpdateEventType.Updated:
					{
						callOnConversationDetailsUpdated(user, conv);
					}
					break;
			}

			return true;
		}

		/// <summary>
		/// Fires OnConversationDeleted only when something was actually removed.
		/// </summary>
		bool removeConversationAndFireEvents(OzChatUser user, string convId, out OzChatConversation convDeleted)
		{
			if (!removeConversation(convId, out convDeleted)) return false;

			callOnConversationDeleted(user, convDeleted);
			return true;
		}

		/// <summary>
		/// A single client can host both sides of a friendship, so each of the two participants who
		/// is known and logged in receives its own deletion event.
		/// </summary>
		void removeP2PConversationAndFireEvent(string participant1, string participant2)
		{
			OzChatConversation convDeleted;
			if (!removeP2PConversation(participant1, participant2, out convDeleted)) return;

			{
				string error;
				OzChatUser user1;
				if (GetUser(participant1, out user1, out error))
				{
					if (user1.LoggedIn) callOnConversationDeleted(user1, convDeleted);
				}
			}
			{
				string error;
				OzChatUser user2;
				if (GetUser(participant2, out user2, out error))
				{
					if (user2.LoggedIn) callOnConversationDeleted(user2, convDeleted);
				}
			}
		}

		/// <summary>
		/// A missing file, or Persistent set to false, counts as success with nothing loaded.
		/// Otherwise the file goes through the reverse of the save pipeline: read, AES-decrypt with
		/// conv.Secret, gunzip, UTF-8 decode, deserialize. Only Messages, Reports and
		/// LastMessageEnvelopeCreateDate are taken over, so server-provided details stay as
		/// registered.
		/// </summary>
		bool loadConversationFromCache(OzChatConversation conv, out string error)
		{
			try
			{
				string path = Path.Combine(DataDir, "Conversations", conv.ConversationID);

				if (!Persistent || !File.Exists(path))
				{
					error = null;
					return true;
				}

				byte[] data;
				if (!ZenbeNex.ReadFile(path, out data, out error)) throw new Exception(error + " File: " + path);

				// A null result is treated as a decryption failure, for example when the file was
				// written under a different secret.
				byte[] decDataArr = OzFeatureEncryption.DecryptAES(data.ToArray(), conv.Secret);
				if (decDataArr == null) throw new Exception("Could not decrypt conversation data.");

				byte[] jsonArr = OzGZIP.DecompressToBytes(decDataArr);

				string json = Encoding.UTF8.GetString(jsonArr).Trim();

				OzChatConversation cachedConv;
				if (!OzSerialize.DeserializeJSON(json, out cachedConv, out error)) throw new Exception("Could not deserialize conversation data. " + error);

				// Replaces whatever is in memory, so this runs right after a conversation is first
				// registered and before any download appends to it.
				conv.Messages = cachedConv.Messages;
				conv.Reports = cachedConv.Reports;
				conv.LastMessageEnvelopeCreateDate = cachedConv.LastMessageEnvelopeCreateDate;

				error = null;
				return true;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Pipeline: trim, serialize to JSON, UTF-8 encode, gzip, AES-encrypt with conv.Secret,
		/// then write to Conversations/&lt;ConversationID&gt; under DataDir. Trimming changes the
		/// in-memory conversation as well, not just the saved copy.
		/// </summary>
		bool saveConversationToCache(OzChatConversation conv, out string error)
		{
			try
			{
				// Trim the conversation to save storage
				trimConversation(conv);

				// Determine path
				string saveDir = Path.Combine(DataDir, "Conversations");
                // The Conversations folder is created on first save.
                ZenbeNex.CreateDirIfNe(saveDir);
                string path = Path.Combine(saveDir, conv.ConversationID);

				string json = OzSerialize.SerializeJsonToString(conv);
				byte[] compressedData = OzGZIP.CompressToBytes(Encoding.UTF8.GetBytes(json));
				byte[] encData = OzFeatureEncryption.EncryptAES(compressedData, conv.Secret);

				return ZenbeNex.WriteFile(path, encData, out error);
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Any exception is ignored, so a reset or group exit goes ahead even when the file is
		/// missing or cannot be deleted.
		/// </summary>
		void removeConversationFromCache(OzChatConversation conv)
		{
			try
			{
				string deleteFile = Path.Combine(DataDir, "Conversations", conv.ConversationID);
				ZenbeNex.DeleteFile(deleteFile);
			}
			catch (Exception) { /* Ignore exception */ }
		}

		/// <summary>
		/// Cuts the oldest entries from the front of each list, which relies on messages and
		/// reports being appended in arrival order. With CacheSize 200 and 250 messages,
		/// RemoveRange(0, 50) keeps the last 200; reports are capped at 800 the same way.
		/// </summary>
		void trimConversation(OzChatConversation conv)
		{
			if (conv.Messages.Count > CacheSize)
				conv.Messages.RemoveRange(0, conv.Messages.Count - CacheSize);

			int reportCacheSize = CacheSize * 4;

			if (conv.Reports.Count > reportCacheSize)
				conv.Reports.RemoveRange(0, conv.Reports.Count - reportCacheSize);
		}

		/// <summary>
		/// An unknown conversation returns true, although error still holds the not-found text from
		/// tryGetConversation. The local copy and its cache file are dropped only when no other
		/// user logged in on this client takes part. The removal request is sent in every case,
		/// after any local removal.
		/// </summary>
		public bool ConversationGroupExit(OzChatUser user, string convId, out string error)
		{
			OzChatConversation conv;
			if (!tryGetConversation(convId, out conv, out error)) return true; // It is okay, its already gone 

			lock (requestLock)
			{

				OzChatConversation convDeleted;
				// Another local participant still needs the conversation, so it stays in memory
				// and only this user's membership is removed on the server.
				if (!containsAnotherLoggedInUser(convId, user.UserID))
				{
					removeConversationAndFireEvents(user, convId, out convDeleted);
					removeConversationFromCache(conv);
				}

				OzJsonApiResponse resp;
				// A failed request comes after the local removal, so the conversation can be gone
				// locally while still listed for this user on the server.
				if (!makeRequestConversationGroupRemoveParticipant(user, conv, out resp, out error))
				{
					log(LogLevel.Error, "[GROUPEXIT] Group exit failed. " + error, user, conv);
					return false;
				}

				log(LogLevel.Normal, "[GROUPEXIT] Exited from group.", user, conv);
				return true;

			}
		}

		bool makeRequestConversationGroupRemoveParticipant(OzChatUser user, OzChatConversation conv, out OzJsonApiResponse resp, out string error)
		{
			var req = new OzConversationGroupRemoveParticipant();
			req.conversationid = conv.ConversationID;
			req.participantid = user.UserID;

			return post(user, "conversationgroup", req, out resp, out error);
		}

		/// <summary>
		/// Lists conversations from the server (which registers, prunes and synchronises them),
		/// then opens one-to-one conversations for friends who lack one. The combined list passes
		/// through Distinct, which uses the conversation type's default equality.
		/// </summary>
		public bool SynchronizeConversations(OzChatUser user, out OzChatConversation[] convs, out string error)
		{
            lock (requestLock)
            {

                OzChatConversation[] listed;
                if (!ConversationList(user, out listed, out error))
                {
                    error = "Could not list conversations. " + error;
                    convs = null;
                    return false;
                }

                // Runs after the list, so conversations the server just returned are already in
                // _conversations and are not opened a second time.
                var missing = createMissingConversations(user);

                var resultConversations = new List<OzChatConversation>(listed.Length + missing.Length);
                resultConversations.AddRange(listed);
                resultConversations.AddRange(missing);

                convs = resultConversations.Distinct().ToArray();

                return true;

            }
        }

		/// <summary>
		/// Skips the download when both the last message ID and the last report ID match what the
		/// server reported. A failed download is only logged, so listing carries on.
		/// </summary>
		void synchronizeConversation(OzChatUser user, OzChatConversation conv, string lastMessageId, string lastReportId)
		{
			if (conv.LastMessageID == lastMessageId && conv.LastReportID == lastReportId) return;

			OzChatConversationUpdateResult handler;
			string error;
			if (!ConversationDownload(user, conv.ConversationID, out handler, out error))
			{
				log(LogLevel.Warning, "[SYNC] Could not synchronize conversation. " + error, user, conv);
			}
		}

		/// <summary>
		/// For each friend found in _users, works out the deterministic one-to-one ID and opens the
		/// conversation when it is missing from the snapshot taken at the start. Unknown friends
		/// and failed opens are skipped silently.
		/// </summary>
		OzChatConversation[] createMissingConversations(OzChatUser user)
		{ 

			var createdConvs = new List<OzChatConversation>();
			string[] convIDs = getConversationIDs();

			string[] friendIDs = user.GetFriendsCopy();

			foreach (string friendID in friendIDs)
			{
				OzChatUser friend;
				string error;
				if (!GetUser(friendID, out friend, out error)) continue;

				string p2pConvId = createP2PConversationId(friend.UserID, user.UserID);
				if (convIDs.Contains(p2pConvId)) continue;

				OzChatConversation conv;
				if (ConversationOpenWithFriend(user, friend, out conv, out error))
				{
					createdConvs.Add(conv);
				}
			}

			return createdConvs.ToArray();
		}

		/// <summary>
		/// Downloads the server's list of this user's conversations and merges it into
		/// _conversations. On failure convs is an empty array rather than null.
		/// </summary>
		public bool ConversationList(OzChatUser user, out OzChatConversation[] convs, out string error)
		{
			lock (requestLock)
			{
				var req = new OzChatRequest("list");

				OzConversationListResponse resp;
				if (!post(user, "conversation", req, out resp, out error))
				{
					log(LogLevel.Error, "[SYNC] Conversation list download failed. " + error, user);
					convs = new OzChatConversation[] { };
					return false;
				}

				log(LogLevel.Normal, $"[SYNC] Conversation list downloaded. Conv count: {resp.conversations.Length},", user);
				convs = processConversationListResponse(user, resp);
				return true;
			}
		}

		/// <summary>
		/// Registers each listed conversation, then deletes any known conversation the server no
		/// longer lists, unless another user logged in on this client still takes part in it. The
		/// known IDs are read after registration, so newly added ones are found in the listed IDs
		/// and kept.
		/// </summary>
		OzChatConversation[] processConversationListResponse(OzChatUser user, OzConversationListResponse resp)
		{
			var listedConvs = new List<OzChatConversation>(resp.conversations.Length);

			foreach (OzConversationData data in resp.conversations)
			{
				var conv = processConversationListResponseItem(user, data);
				if (conv == null) continue;
				listedConvs.Add(conv);
			}

			// Remove the conversations the server does not list any more
			string[] knownIDs = getConversationIDs();
			// Taken from the raw response, so an item that failed to parse is still treated as
			// listed and is not deleted.
			string[] listedIDs = resp.conversations.Select(c => c.id).ToArray();

			foreach (string convId in knownIDs)
			{
				if (listedIDs.Contains(convId)) continue;
				if (containsAnotherLoggedInUser(convId, user.UserID)) continue;

				OzChatConversation convDeleted;
				if (removeConversationAndFireEvents(user, convId, out convDeleted))
					log(LogLevel.Normal, "[SYNC] Conversation deleted.", user, convDeleted);
			}

			return listedConvs.ToArray();
		}

		/// <summary>
		/// Participants are merged into _users first, so later lookups (otherParticipant,
		/// containsAnotherLoggedInUser) find them. Only a changed registration leads to
		/// handleConversationUpdateResult, and synchronizeConversation runs for every item. Any
		/// exception, such as a secret that cannot be decrypted, is logged and the item is skipped
		/// by returning null.
		/// </summary>
		OzChatConversation processConversationListResponseItem(OzChatUser user, OzConversationData data)
		{
			try
			{
				// addOrUpdateUser copies only the names onto users already known; new participants
				// are stored as these minimal objects.
				foreach (OzChatUser participant in parseConversationParticipants(data))
				{
					OzUpdateEventType participantUpdateResult;
					addOrUpdateUser(participant, out participantUpdateResult);
				}

				OzChatConversation conv = parseConversationData(user, data);
				OzUpdateEventType updateResult;
				if (registerConversationAndFireEvents(user, ref conv, out updateResult))
					handleConversationUpdateResult(user, conv, updateResult);

				// Runs after any cache load, so a conversation whose cached copy is current needs
				// no download.
				synchronizeConversation(user, conv, data.lastmessageid, data.lastreportid);
				return conv;
			}
			catch (Exception ex)
			{
				log(LogLevel.Error, "[SYNC] Could not process conversation list item. " + ex.Message + " Conv: " + data.id + ",", user);
				return null;
			}
		}

		/// <summary>
		/// True only if the conversation is known and some other participant is in _users with
		/// LoggedIn set.
		/// </summary>
		bool containsAnotherLoggedInUser(string convId, string userId)
		{
			OzChatConversation conv;
			string error;
			if (!tryGetConversation(convId, out conv, out error)) return false;

			foreach (string participantId in conv.Participants)
			{
				if (participantId == userId) continue;

				OzChatUser participant;
				if (GetUser(participantId, out participant, out error) && participant.LoggedIn) return true;
			}

			return false;
		}

		/// <summary>
		/// A newly added conversation first gets its cached messages loaded, so the following
		/// download only fetches what is newer than the cached LastMessageEnvelopeCreateDate.
		/// </summary>
		void handleConversationUpdateResult(OzChatUser user, OzChatConversation conv, OzUpdateEventType updateResult)
		{
			switch (updateResult)
			{
				case OzUpdateEventType.Added:
					{
						log(LogLevel.Normal, "[SYNC] Conversation added.", user, conv);

						string loadError;
						if (!loadConversationFromCache(conv, out loadError))
							log(LogLevel.Warning, "[SYNC] Could not load conversation data from cache. " + loadError, user, conv);
					}
					break;
				case OzUpdateEventType.Updated:
					log(LogLevel.Normal, "[SYNC] Conversation details updated.", user, conv);
					break;
				default:
					log(LogLevel.Normal, "[SYNC] Unknown update result: " + updateResult, user, conv);
					break;
			}
		}

		/// <summary>
		/// Builds lightweight users carrying only UserID and NickName from the participant records
		/// in the server data.
		/// </summary>
		List<OzChatUser> parseConversationParticipants(OzConversationData data)
		{
			var participants = new List<OzChatUser>(data.participants.Length);

			foreach (OzUserData userData in data.participants)
			{
				var participant = new OzChatUser();
				participant.UserID = userData.userid;
				participant.NickName = userData.username;
				participants.Add(participant);
			}

			return participants;
		}

		/// <summary>
		/// A display name that cannot be decrypted only produces a warning and falls back to
		/// participant names, but an undecryptable secret throws, so such a conversation is never
		/// registered. One-to-one conversations get an empty DisplayName, and log lines then show
		/// their ID instead.
		/// </summary>
		OzChatConversation parseConversationData(OzChatUser user, OzConversationData data)
		{
			string displayName, error;
			if (!tryDecryptConversationDisplayName(user, data, out displayName, out error))
			{
				log(LogLevel.Warning, "[CONV] Could not decrpyt conversation display name. " + error + " Conv: " + data.id + ",", user);
			}

			string secret;
			if (!tryDecryptConversationSecret(user, data, out secret, out error)) throw new Exception("Could not decrpyt conversation secret key. " + error);

			// Participants are taken from participantids, not from the participant records used
			// for users and the fallback name.
			return new OzChatConversation()
			{
				ConversationID = data.id,
				IsGroup = data.isgroup,
				Secret = secret,
				DisplayName = data.isgroup ? displayName : "",
				Instance = data.instance,
				Participants = data.participantids,
			};
		}

		/// <summary>
		/// Decrypts the name with the user's RSA private key. On any exception, error is set and
		/// displayName becomes the other participants' usernames joined by ", " (for example "u1,
		/// u2"), and the method returns false.
		/// </summary>
		bool tryDecryptConversationDisplayName(OzChatUser user, OzConversationData data, out string displayName, out string error)
		{
			try
			{
				var rsa = new OzRSAEncrypt(new OzRSAKeys(user.PrivateKey));
				displayName = rsa.DecryptJS(data.displayname);
				error = null;
				return true;
			}
			catch (Exception ex)
			{
				// A null PrivateKey or a malformed name both end up here.
				error = ex.Message;

				// Fall back to the names of the other participants
				var names = new List<string>();
				foreach (OzUserData participant in data.participants)
				{
					if (participant.userid == user.UserID) continue;
					names.Add(participant.username);
				}

				displayName = string.Join(", ", names);
				return false;
			}
		}

		/// <summary>
		/// A secret exactly 344 characters long is RSA-decrypted with the user's private key; any
		/// other length goes through OzFeatureEncryption.Decrypt with the same key. Failures give a
		/// null secret and the exception message.
		/// </summary>
		bool tryDecryptConversationSecret(OzChatUser user, OzConversationData data, out string secret, out string error)
		{
			try
			{
				if (data.secret.Length == 344)
				{
					var rsa = new OzRSAEncrypt(new OzRSAKeys(user.PrivateKey));
					secret = rsa.DecryptJS(data.secret);
				}
				else
				{
					secret = OzFeatureEncryption.Decrypt(data.secret, user.PrivateKey);
				}

				error = null;
				return true;
			}
			catch (Exception ex)
			{
				secret = null;
				error = ex.Message;
				return false;
			}
		}

		#endregion

		#region Friends

		/// <summary>
		/// Wraps friendAddNow in requestLock and logs the outcome, using the friend's nickname when
		/// known and the raw ID otherwise.
		/// </summary>
		public bool FriendAdd(OzChatUser user, string friendId, out string error)
		{
			lock (requestLock)
			{

				if (!friendAddNow(user, friendId, out error))
				{
					log(LogLevel.Error, "[SYNC] Friendship creation failed. " + error + " Friend: " + getUserNickName(friendId), user);
					return false;
				}

				log(LogLevel.Normal, "[SYNC] Friendship created. Friend: " + getUserNickName(friendId) + ",", user);
				return true;
			}
		}

		/// <summary>
		/// Returns true without a request when the friendship already exists. On success the friend
		/// from the server reply is merged into _users, the friendship is recorded on both user
		/// objects, OnFriendAdded fires, and a one-to-one conversation is opened. A failed open
		/// does not fail the add, although its message can be left in error.
		/// </summary>
		bool friendAddNow(OzChatUser user, string friendId, out string error)
		{
			error = null;
			try
			{
				if (user.IsFriend(friendId)) return true;

				OzFriendAddResponse resp;
				if (!makeRequestFriendAdd(user, friendId, out resp, out error)) throw new Exception("HTTP request error. " + error);

				OzChatUser friend = parseFriend(resp.availability);
				OzUpdateEventType update;
				addOrUpdateUser(friend, out update);

				// Both sides are updated because either user may be logged in on this client and
				// reads its own friend list.
				user.AddFriend(friend.UserID);
				friend.AddFriend(user.UserID);

				CallOnFriendAdded(user, friend);

                OzChatConversation conv;
				// Returns immediately when the conversation already exists; otherwise it is
				// created, loaded from cache and synchronised.
				ConversationOpenWithFriend(user, friend, out conv, out error);

				return true;
			}
			catch (Exception ex)
			{
				error = ex.Message;

				return false;
			}
		}

		bool makeRequestFriendAdd(OzChatUser user, string friendId, out OzFriendAddResponse resp, out string error)
		{
			var req = new OzChatRequest();
			req.action = "add";
			req.friendid = friendId;

			return post(user, "friends", req, out resp, out error);
		}

		/// <summary>
		/// The local friendship is removed only after the server confirms. The friend's side and
		/// the OnFriendDeleted event depend on the friend being in _users, and the one-to-one
		/// conversation is then removed with deletion events for whichever participants are logged
		/// in.
		/// </summary>
		public bool FriendDel(OzChatUser user, string friendId, out string error)
		{
			lock (requestLock)
			{

				if (!makeRequestFriendDel(user, friendId, out error))
				{
					log(LogLevel.Error, "[SYNC] Friendship deletion failed. " + error + " Friend: " + getUserNickName(friendId), user);
					return false;
				}

				log(LogLevel.Normal, "[SYNC] Friendship deleted. Friend: " + getUserNickName(friendId) + ",", user);

				// Runs before the friend lookup, so the user's own list is updated even when the
				// friend is unknown.
				user.RemoveFriend(friendId);
				string error2;
				OzChatUser friend;
				if (GetUser(friendId, out friend, out error2))
				{
					friend.RemoveFriend(user.UserID);
					CallOnFriendDeleted(user, friend);
				}

				// Removes the shared one-to-one conversation locally; no server request is made
				// for it here.
				removeP2PConversationAndFireEvent(user.UserID, friendId);

				return true;
			}
		}

		bool makeRequestFriendDel(OzChatUser user, string friendId, out string error)
		{
			var req = new OzChatRequest();
			req.action = "del";
			req.friendid = friendId;

			OzJsonApiResponse resp;
			return post(user, "friends", req, out resp, out error);
		}

		/// <summary>
		/// With fireEvents false the list is still reconciled, but no friend events fire and no
		/// conversations are opened for new friends.
		/// </summary>
		public bool FriendList(OzChatUser user, out OzChatUser[] friends, out string error, bool fireEvents = true)
		{
			lock (requestLock)
			{

				if (!friendListNow(user, out friends, out error, fireEvents))
				{
					log(LogLevel.Error, "[SYNC] Friend list download failed. " + error, user);
					return false;
				}

				log(LogLevel.Normal, $"[SYNC] Friend list downloaded. Friend count: {friends.Length},", user);
				return true;
			}
		}

		/// <summary>
		/// Every server entry becomes a user through parseFriend, and then
		/// processFriendListResponse reconciles users, availability and friendships. Any exception
		/// gives an empty array and the message in error.
		/// </summary>
		bool friendListNow(OzChatUser user, out OzChatUser[] friends, out string error, bool fireEvents)
		{
			try
			{
				OzFriendListResponse resp;
				if (!makeRequestFriendList(user, out resp, out error)) throw new Exception("HTTP request error. " + error);

				var userList = new List<OzChatUser>(resp.availabilities.Length);

				foreach (OzFriendData data in resp.availabilities)
				{
					var friend = parseFriend(data);
					if (friend == null) continue;
					userList.Add(friend);
				}

				friends = userList.ToArray();
				processFriendListResponse(user, friends, fireEvents);

				return true;
			}
			catch (Exception ex)
			{
				friends = new OzChatUser[] { };
				error = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// For a friend seen for the first time, addOrUpdateUser stores this very object, so
		/// updateAvailability then compares the object with itself and reports no change. New
		/// friends therefore raise OnFriendAdded later, but no availability event.
		/// </summary>
		void processFriendListResponse(OzChatUser user, OzChatUser[] friends, bool fireEvents)
		{
			foreach (OzChatUser friend in friends)
			{

				OzUpdateEventType updateResult1;
				addOrUpdateUser(friend, out updateResult1);

				// Only name changes count as Updated; availability is compared separately just
				// below.
				if (fireEvents && updateResult1 == OzUpdateEventType.Updated)
					callOnFriendDetailsUpdated(user, friend);

				bool updateResult2 = updateAvailability(friend);

				// Both flags are already computed, so the non-short-circuit & gives the same
				// result as &&.
				if (updateResult2 & fireEvents)
					CallOnFriendAvailabilityUpdated(user, friend);
			}

			updateFriendship(user, friends, fireEvents);
		}

		/// <summary>
		/// A set difference. Each listed friend is removed from a copy of the old friend IDs; a
		/// friend not found there is new. Whatever remains afterwards was dropped by the server.
		/// Example: old {a, b}, new {b, c} gives c added and a removed.
		/// </summary>
		void updateFriendship(OzChatUser user, OzChatUser[] newFriends, bool fireEvents)
		{
			var oldFriendIDs = user.GetFriendsCopy().ToList();

			foreach (OzChatUser newFriend in newFriends)
			{
				if (oldFriendIDs.Remove(newFriend.UserID)) continue;

				user.AddFriend(newFriend.UserID);

				if (fireEvents)
				{
					CallOnFriendAdded(user, newFriend);

					OzChatConversation conv;
					string error;
					ConversationOpenWithFriend(user, newFriend, out conv, out error);
				}
			}

			// These IDs were friends before this list but are no longer listed by the server.
			foreach (string oldFriendID in oldFriendIDs)
			{
				user.RemoveFriend(oldFriendID);

				if (fireEvents)
				{
					OzChatUser oldFriend;
					string error;
					if (GetUser(oldFriendID, out oldFriend, out error)) CallOnFriendDeleted(user, oldFriend);
				}

				// Runs even when fireEvents is false; removeP2PConversationAndFireEvent still
				// raises deletion events for logged-in participants.
				removeP2PConversationAndFireEvent(user.UserID, oldFriendID);
			}
		}

		bool makeRequestFriendList(OzChatUser user, out OzFriendListResponse resp, out string error)
		{
			var req = new OzChatRequest("list");

			return post(user, "friends", req, out resp, out error);
		}
		#endregion

		#region Infrastructure

		/// <summary>
		/// Creates three log sources: a UDP source backed by an in-memory cache, and client and
		/// communication sources each written to their own file under ChatClient. All three are
		/// kept out of the system log.
		/// </summary>
		public static void SetupLogging()
		{
			if (!LoggingEnabled) return;
			if (logInitiated) return;
			logInitiated = true;

            LogSourceUdp = OzLogSource.Create("ChatUdp");
            LogConsumerUdp = OzLogConsumerMemCache.Create(LogSourceUdp);
            OzSystemLogger.ExcludeFromSyslog(LogSourceUdp);


            // Client logger
            LogSource = OzLogSource.Create("ChatClient");
			LogConsumer = new OzLogConsumerFile(new OzLogConsumerFileConfig(Path.Combine("ChatClient", "chatclient.txt")));
			OzSystemLogger.RegisterLogConsumer(LogSource, LogConsumer);
			OzSystemLogger.ExcludeFromSyslog(LogSource);


			// Client communication logger

			LogSourceCom = OzLogSource.Create("ChatCom");
			LogConsumerCom = new OzLogConsumerFile(new OzLogConsumerFileConfig(Path.Combine("ChatClient", "chatcom.txt")));
			OzSystemLogger.RegisterLogConsumer(LogSourceCom, LogConsumerCom);
			OzSystemLogger.ExcludeFromSyslog(LogSourceCom);
		}

		/// <summary>
		/// Adds the user's display name to the message.
		/// </summary>
		void log(LogLevel logLevel, string logMessage, OzChatUser user)
		{
			log(logLevel, logMessage + " User: " + user.NickOrFullName);
		}

		/// <summary>
		/// Adds the user and the conversation name, falling back to ConversationID when DisplayName
		/// is empty, as it is for one-to-one chats.
		/// </summary>
		void log(LogLevel logLevel, string logMessage, OzChatUser user, OzChatConversation conv)
		{
			var conversationName = string.IsNullOrEmpty(conv.DisplayName) ? conv.ConversationID : conv.DisplayName;
			log(logLevel, logMessage + " User: " + user.NickOrFullName + ", Conv: " + conversationName);
		}

		void log(LogLevel logLevel, string logMessage)
		{
			if (!LoggingEnabled) return;
			OzLogger.Log(LogSource, logLevel, logMessage);
		}

		void logCom(LogLevel logLevel, string logMessage)
		{
			if (!LoggingEnabled) return;
			OzLogger.Log(LogSourceCom, logLevel, logMessage);
		}

		/// <summary>
		/// Returns the page map for one server address and creates both levels on first use, so
		/// callers never get null.
		/// </summary>
		Dictionary<string, string> getPageCache(string httpServerAddress)
		{
			if (_urlCache == null) _urlCache = new Dictionary<string, Dictionary<string, string>>();

			Dictionary<string, string> pageCache;
			if (_urlCache.ContainsKey(httpServerAddress))
			{
				pageCache = _urlCache[httpServerAddress];
			}
			else
			{
				pageCache = new Dictionary<string, string>();
				_urlCache.Add(httpServerAddress, pageCache);
			}

			return pageCache;
		}

		/// <summary>
		/// Empty address, action or URL is ignored; an existing entry for the action is
		/// overwritten.
		/// </summary>
		void registerUrl(string httpServerAddress, string action, string url)
		{
			if (string.IsNullOrEmpty(httpServerAddress)) return;
			if (string.IsNullOrEmpty(action)) return;
			if (string.IsNullOrEmpty(url)) return;

			var pageCache = getPageCache(httpServerAddress);

			registerUrlInPageCache(pageCache, action, url);
		}

		void registerUrlInPageCache(Dictionary<string, string> pageCache, string action, string url)
		{
			if (pageCache.ContainsKey(action))
			{
				pageCache[action] = url;
			}
			else
			{
				pageCache.Add(action, url);
            }
		}

		/// <summary>
		/// Answers from the cache when it can. On a miss it makes one anonymous discovery request
		/// (no user, so no signature) to the chatinfo API, caches every URL returned and looks
		/// again. A page the server never lists causes a new discovery request on each lookup.
		/// </summary>
		bool getUrl(string httpServerAddress, string page, out string urlOfPage, out string errorMessage)
		{
			var pageCache = getPageCache(httpServerAddress);

			// Check the page cache
			if (pageCache.ContainsKey(page))
			{
				urlOfPage = pageCache[page];
				errorMessage = null;
				return true;
			}

			// Make http request
			string requestUrl = httpServerAddress + "?srv=chatserver&api=chatinfo";
			// The action name "urls" selects URL discovery on the chatinfo endpoint.
			var req = new OzChatRequest("urls");

			OzInfoUrlsResponse resp;
			if (!postJSON(null, requestUrl, req, out resp, out errorMessage))
			{
				log(LogLevel.Warning, "[URL Discovery] Failed at " + requestUrl + ". " + errorMessage);

				urlOfPage = null;
				return false;
			}

			// Process http response
			foreach (var item in resp.urls)
			{
				string action = item.Key;
				string url = item.Value;
				registerUrlInPageCache(pageCache, action, url);
			}

			// Try the page cache again
			if (pageCache.ContainsKey(page))
			{
				urlOfPage = pageCache[page];
				errorMessage = null;
				return true;
			}

			// The server answered but offers no URL for this page.
			errorMessage = "Could not find url for action '" + page + "'";
			urlOfPage = null;
			return false;
		}

		/// <summary>
		/// Resolves the page name ("conversation", "friends", "availability", "reports",
		/// "notification" and so on) to a URL for HttpServerAddress, then posts. A failed lookup is
		/// reported with the page name in front of getUrl's error.
		/// </summary>
		bool post<T>(OzChatUser user, string page, OzChatRequest data, out T response, out string errorMessage) where T : OzJsonApiResponse
		{
			string url;
			if (!getUrl(HttpServerAddress, page, out url, out errorMessage))
			{
				errorMessage = "Could not find the URL of page " + page + ". " + errorMessage;
				response = default(T);
				return false;
			}

			if (!postJSON(user, url, data, out response, out errorMessage))
			{
				response = default(T);
				return false;
			}

			return true;
		}

		/// <summary>
		/// data.userid is set on the request object itself, before serialization, so the user ID is
		/// part of the signed body; anonymous calls send "".
		/// </summary>
		bool postJSON<T>(OzChatUser user, string url, OzChatRequest data, out T response, out string errorMessage) where T : OzJsonApiResponse
		{
			data.userid = user == null ? "" : user.UserID;

			if (!postJSONNow(user, url, data, out response, out errorMessage))
			{
				response = default(T);
				logCom(LogLevel.Error, "Http download failed. " + errorMessage);
				return false;
			}

			errorMessage = null;
			return true;
		}

		/// <summary>
		/// The static lock allows one JSON request at a time across all instances in the process.
		/// The body is serialized once here and that string is both logged and signed.
		/// </summary>
		bool postJSONNow<T>(OzChatUser user, string url, OzJsonApiRequest requestData, out T response, out string errorMessage) where T : OzJsonApiResponse
		{
			lock (_httpClientLock)
			{
				string json = OzSerialize.SerializeNJSON(requestData);

				// Login traffic carries the password hash and the private key
				bool hideContent = requestData is OzLoginRequest;
				logCom(LogLevel.Normal, "<-- " + url + "?" + (hideContent ? "[hidden]" : json));

				// The signature covers exactly the json string built above.
				var headers = createHeaders(user, "application/json", json);

				string responseText;
				bool success = OzJsonApiClient.HttpJSONRequest<T>(url, requestData, out response, out responseText, out errorMessage, headers);

				logCom(LogLevel.Normal, "--> " + (hideContent ? "[hidden]" : responseText));
				return success;
			}
		}

		/// <summary>
		/// Every request carries the station header. User and signature headers are added only when
		/// a user is given, and the signature is computed over the post body with that user's
		/// private key, so the user must have completed Login.
		/// </summary>
		Dictionary<string, string> createHeaders(OzChatUser user, string contentType, string postData)
		{
			var headers = new Dictionary<string, string>();
			headers.Add("Content-Type", contentType);
			headers.Add("Ozeki-Station", StationID);

			if (user == null) return headers;

			headers.Add("Ozeki-User", user.UserID);

			string signature;
			OzFeatureEncryption.Sign(postData, user.PrivateKey, out signature);
			headers.Add("Ozeki-Signature", signature);

			return headers;
		}

		#endregion

		#region Users

		public bool UserExists(string userId)
		{
			lock (_users)
			{
				return _users.ContainsKey(userId);
			}
		}

		public Dictionary<string, OzChatUser> GetUsersCopy()
		{
			lock (_users)
			{
				return _users.ToDictionary(x => x.Key, x => x.Value);
			}
		}

		/// <summary>
		/// Replaces any stored object with the same ID, so code still holding the old object no
		/// longer sees updates made through _users.
		/// </summary>
		public void AddUser(OzChatUser user)
		{
			lock (_users)
			{
				if (_users.ContainsKey(user.UserID)) _users.Remove(user.UserID);
				_users.Add(user.UserID, user);
			}
		}

		/// <summary>
		/// Same replace-or-insert as AddUser; Login uses it to store the user under the ID the
		/// server returned.
		/// </summary>
		public void UpdateUser(OzChatUser user)
		{
			lock (_users)
			{
				if (_users.ContainsKey(user.UserID)) _users.Remove(user.UserID);
				_users.Add(user.UserID, user);
			}
		}

		/// <summary>
		/// Copies only FullName and NickName onto the stored object; an unknown ID is ignored.
		/// </summary>
		public void UpdateUserDetails(OzChatUser user)
		{
			lock (_users)
			{
				if (!_users.ContainsKey(user.UserID)) return;
				var usr = _users[user.UserID];
				usr.FullName = user.FullName;
				usr.NickName = user.NickName;
            }
		}

		/// <summary>
		/// Keeps the existing instance and copies only FullName and NickName onto it. Availability,
		/// keys and friend lists are left alone; availability is handled by updateAvailability.
		/// </summary>
		bool addOrUpdateUser(OzChatUser user, out OzUpdateEventType updateResult)
		{
			lock (_users)
			{
				if (!_users.TryGetValue(user.UserID, out var usr))
				{
					_users.Add(user.UserID, user);
					updateResult = OzUpdateEventType.Added;
					return true;
				}
				else if (!userDetailsEqual(user, usr))
				{
					usr.FullName = user.FullName;
					usr.NickName = user.NickName;
                    updateResult = OzUpdateEventType.Updated;
					return true;
				}
				updateResult = OzUpdateEventType.NoChange;
				return false;
			}
		}

		bool updateAvailability(OzChatUser user)
		{
			lock (_users)
			{
				if (!_users.TryGetValue(user.UserID, out var usr))
					return false;
				// Only a real change is written and reported, so the availability event fires once
				// per transition.
				if (usr.Availability == user.Availability) return false;
				usr.Availability = user.Availability;
				return true;
			}
		}

		/// <summary>
		/// Looks up a user without creating one; on a miss, user is null and the message names the
		/// ID.
		/// </summary>
		public bool GetUser(string userId, out OzChatUser user, out string errorMessage)
		{
			lock (_users)
			{
				if (!_users.ContainsKey(userId))
				{
					user = null;
					errorMessage = "User not found: " + userId;
					return false;
				}

				user = _users[userId];
				errorMessage = null;
				return true;
			}
		}

		/// <summary>
		/// Reuses an existing object so its friends and keys survive; only Password is replaced.
		/// New users are stored immediately under userId.
		/// </summary>
		public OzChatUser CreateUser(string userId, string password)
		{
			lock (_users)
			{
				OzChatUser user;
				if (_users.ContainsKey(userId))
				{
					user = _users[userId];
					user.Password = password;
				}
				else
				{
					user = new OzChatUser();
					user.UserID = userId;
					user.Password = password;
					_users.Add(user.UserID, user);
				}
				return user;
			}
		}

		/// <summary>
		/// Compares just the two name fields that addOrUpdateUser copies.
		/// </summary>
		bool userDetailsEqual(OzChatUser user1, OzChatUser user2)
		{
			if (user1.FullName != user2.FullName) return false;

			if (user1.NickName != user2.NickName) return false;

			return true;
		}
		#endregion

		#region Conversations

		/// <summary>
		/// When a conversation with the computed one-to-one ID is already stored, it is returned
		/// without contacting the server; otherwise the server is asked to open one.
		/// </summary>
		public bool ConversationOpenWithFriend(OzChatUser user, OzChatUser friend, out OzChatConversation conv, out string error)
		{
			error = null;

			lock (requestLock)
			{
				// Single conversations have a determined ID
				string p2pIdCandidate = createP2PConversationId(user.UserID, friend.UserID);

				string errorVoid;
				// The lookup error is discarded because a miss simply means the conversation has
				// to be opened.
				if (tryGetConversation(p2pIdCandidate, out conv, out errorVoid))
				{
					return true;
				}

				return conversationOpenWithFriendNow(user, friend, out conv, out error);
			}
		}

		/// <summary>
		/// The server's reply is parsed and registered. When registration reports no change, the
		/// stored instance is returned with no cache load or sync. Otherwise the cache is loaded
		/// before synchronising, so the download starts after the cached messages.
		/// </summary>
		bool conversationOpenWithFriendNow(OzChatUser user, OzChatUser friend, out OzChatConversation conv, out string error)
		{
			try
			{
				OzConversationOpenResponse resp;
				if (!makeRequestConversationOpen(user, friend, out resp, out error)) throw new Exception("HTTP request error. " + error);

				var data = resp.conversation;

				// Register new conversation
				conv = parseConversationData(user, data);
				OzUpdateEventType uPdateResult;
				// conv now points to the stored instance whatever the outcome of registration.
				if (!registerConversationAndFireEvents(user, ref conv, out uPdateResult))
				{
					log(LogLevel.Warning, "[OPEN] Conversation already exists.", user, conv);
					return true;
				}

				// A cache failure is only logged; the conversation is still usable and the
				// download fills it.
				if (!loadConversationFromCache(conv, out error))
				{
					log(LogLevel.Warning, "[OPEN] Could not load conversation data from cache. " + error, user, conv);
				}

				log(LogLevel.Normal, "[OPEN] Conversation opened.", user, conv);
				synchronizeConversation(user, conv, data.lastmessageid, data.lastreportid);

				return true;
			}
			catch (Exception ex)
			{
				conv = null;
				error = ex.Message;
				log(LogLevel.Error, "[OPEN] Conversation open failed. " + ex.Message + " Friend: " + friend.NickOrFullName + ",", user);
				return false;
			}
		}

		bool makeRequestConversationOpen(OzChatUser user, OzChatUser friend, out OzConversationOpenResponse resp, out string error)
		{
			var req = new OzChatRequest();
			req.action = "open";
			req.friendid = friend.UserID;

			return post(user, "conversation", req, out resp, out error);
		}

		/// <summary>
		/// Sorting makes the ID independent of argument order: ("u2", "u1") and ("u1", "u2") both
		/// become "u1;u2" before hashing, so both friends compute the same ID.
		/// </summary>
		string createP2PConversationId(string participantId1, string participantId2)
		{
			string[] arr = { participantId1, participantId2 };
			Array.Sort(arr);
			string combinedId = string.Join(";", arr);

			return CyneTraStrings.md5(combinedId);
        }

		/// <summary>
		/// Logs the outcome of the upload, including the local path, for both success and failure.
		/// </summary>
		public bool ConversationAddFile(OzChatUser user, OzChatConversation conv, string fullPath, out string errorMessage)
		{
            bool success = conversationAddFileNow(user, conv, fullPath, out errorMessage);

            if (success) log(LogLevel.Normal, "[ADD] New file uploaded successfully. File: " + fullPath + ",", user, conv);
            else log(LogLevel.Warning, "[ADD] New file upload failed. " + errorMessage + " File: " + fullPath + ",", user, conv);

            return success;
        }

		/// <summary>
		/// Builds a FILE_MESSAGE system text for the local file, points its StoredName at fullPath
		/// and hands the message to the shared upload routine. Unlike the text overload of
		/// ConversationAddMessage, FromStation is not set here.
		/// </summary>
		bool conversationAddFileNow(OzChatUser user, OzChatConversation conv, string fullPath, out string errorMessage)
		{
			// Create message with file info
			string text;
			if (!OzMessageSystemFile.CreateMessageText(out text, fullPath))
			{
				errorMessage = "Cannot create system message for file transfer";
				return false;
			}

			var msg = new OzMessage();
			msg.FromConnection = user.UserID;
			msg.ToConnection = GetToConnection(user, conv);
			msg.Text = text;

			// Makes sure conversationUploadFile finds the file at exactly fullPath, whatever
			// CreateMessageText stored.
			prepareFileMessage(ref msg, fullPath);

			return conversationUploadFile(user, conv, msg, out errorMessage);
        }

        /// <summary>
        /// Rewrites StoredName in a FILE_MESSAGE text; any other command leaves the message
        /// untouched. The remove-then-add pair acts as an overwrite on Params.
        /// </summary>
        void prepareFileMessage(ref OzMessage msg, string fullPath)
        {
            var sysMsg = OzMessageSystem.Decode(msg.Text);

            if (sysMsg.Command != "FILE_MESSAGE") return;

            string dummy;
            sysMsg.Params.TryRemove("StoredName", out dummy);
            sysMsg.Params.TryAdd("StoredName", fullPath);

            msg.Text = sysMsg.Encode();
        }

        /// <summary>
        /// Validates that the message is a FILE_MESSAGE whose StoredName file exists, records the
        /// original size, encrypts the file to a sibling copy under a fresh AES key, uploads it
        /// under a random server name, then sends a rebuilt file message carrying the server name,
        /// conversation ID, nice name, flag, Base64 key and size as an ordinary encrypted chat
        /// message.
        /// </summary>
        bool conversationUploadFile(OzChatUser user, OzChatConversation conv, OzMessage msg, out string errorMessage)
		{
			lock (requestLock)
			{

				// message structure validation
				if (!msg.IsSystemMessage())
				{
					errorMessage = "Cannot add file. This is not a system message: " + msg;
					return false;
				}

				var sysMsg = OzMessageSystem.Decode(msg);
				if (sysMsg.Command != "FILE_MESSAGE")
				{
					errorMessage = "Cannot add file. This is not a file system messages: " + msg;
					return false;
				}

				// required params
				string path;
				if (!sysMsg.Params.TryGetValue("StoredName", out path))
				{
					errorMessage = "Cannot find file. StoredName parameter is not found in the message.";
					return false;
				}

				if (!File.Exists(path))
				{
					errorMessage = "Cannot find file " + path;
					return false;
				}

				// -1 when the size cannot be read.
				long origFileSize = getFileSize(path);

				// Encrypt file
				string encFilePath, encFileAESKey;
				// The key is new for every upload, and it travels to the recipients only inside
				// the conversation-encrypted message built below.
				if (!encryptFile(path, out encFilePath, out encFileAESKey, out errorMessage)) return false;

				// Upload 
				string fileNameOnServer;
				// httpUpload deletes the encrypted copy after an upload attempt, whether it
				// succeeded or failed.
				if (!httpUpload(user, conv, encFilePath, out fileNameOnServer, out errorMessage))
					return false;

				// optional params
				string fileNiceName;
				// Without a usable NiceName, the local file name is shown to recipients.
				if (!sysMsg.Params.TryGetValue("NiceName", out fileNiceName) || string.IsNullOrEmpty(fileNiceName))
					fileNiceName = Path.GetFileName(path);

				bool isContentEncrypted = false;
				string strIsContentEncrypted;
				// Parsed by CyneTraStrings.StringToBoolAll; a missing parameter means false.
				if (sysMsg.Params.TryGetValue("IsContentEncrypted", out strIsContentEncrypted))
				{
					isContentEncrypted = CyneTraStrings.StringToBoolAll(strIsContentEncrypted);
				}

				// Replace message text
				string newMsgText;
				if (!OzMessageSystemFile.CreateMessageText(out newMsgText, encFilePath, fileNameOnServer, conv.ConversationID, fileNiceName, isContentEncrypted, encFileAESKey, origFileSize))
				{
					errorMessage = "Cannot create system message for file transfer";
					return false;
				}

				// The fork gets the original ID back, so the server-side envelope and later
				// delivery or view reports refer to the caller's message.
				var msgForked = msg.Fork();
				msgForked.ID = msg.ID;
				msgForked.Text = newMsgText;

				// Send new message with file info to conversation.
				return conversationAddEncodedMessage(user, conv, msgForked, out errorMessage);

			}
		}

		/// <summary>
		/// Generates a 16-byte key, returns it Base64-encoded and writes the encrypted copy next to
		/// the input with a random suffix, for example "report.pdf" becoming
		/// "report_&lt;random&gt;.pdf". If encryption fails, any partial output is deleted.
		/// </summary>
		bool encryptFile(string inputFile, out string outputFile, out string AESKey, out string errorMessage)
		{
			// Endryption details
			var symmetricKeyBytes = OzAES.GenerateSymmetricKey(16);
			AESKey = Convert.ToBase64String(symmetricKeyBytes);

			// Output file path
			outputFile = Path.Combine(Path.GetDirectoryName(inputFile), Path.GetFileNameWithoutExtension(inputFile) + "_" + CyneTraStrings.RandomString() + Path.GetExtension(inputFile));

			// Progress support
			var progress = new RawProgress();

			if (!OzAES.AESEncryptFile(inputFile, outputFile, symmetricKeyBytes, ref progress))
			{
				deleteFile(outputFile);
				errorMessage = "File encryption failed (AES).";
				return false;
			}

			errorMessage = "";
			return true;
		}

		/// <summary>
		/// Deletes a file if it exists and ignores every error, so cleanup never masks the real
		/// result.
		/// </summary>
		void deleteFile(string path)
		{
			try
			{
				if (!File.Exists(path)) return;
				File.Delete(path);
			}
			catch { }
		}

		/// <summary>
		/// The server file name is an md5 of a random string, so the original name is not sent with
		/// the upload. The URL of the "fileserver" page comes from the same cache as the JSON
		/// pages.
		/// </summary>
		bool httpUpload(OzChatUser user, OzChatConversation conv, string filePathEncrypted, out string fileNameOnServer, out string errorMsg)
		{
			// File name random, no original name
			fileNameOnServer = CyneTraStrings.md5(CyneTraStrings.RandomString());

			// Fetching url

			string serverUrl;
            if (!getUrl(HttpServerAddress, "fileserver", out serverUrl, out errorMsg))
            {
                log(LogLevel.Warning, "Could not upload file to " + HttpServerAddress + ". " + errorMsg);
                return false;
            }

            // The conversation ID and server file name go along as form fields; the file body is
            // the encrypted copy.
            var zohoParam = createUploadParams(user, conv, serverUrl, filePathEncrypted, fileNameOnServer);

            if (!OzHttpClient.HttpUploadFile(zohoParam))
            {
                errorMsg = "An error occured during file upload. " + zohoParam.Error;
				deleteFile(filePathEncrypted);
				return false;
			}

			// The encrypted temporary copy is no longer needed once the server has it.
			deleteFile(filePathEncrypted);
			errorMsg = "";
			return true;
		}

		/// <summary>
		/// Form fields a=upload, filename and conversationid; proxy settings from the configured
		/// HTTP client; a progress monitor that calls timeoutAction after 600 seconds; certificate
		/// validation left on; Expect: 100-continue disabled; synchronous upload.
		/// </summary>
		OzHttpUploadParams createUploadParams(OzChatUser user, OzChatConversation conv, string url, string filePathEncrypted, string fileNameOnServer)
		{
			// Send request parameters with the file
			var reqParameters = new NameValueCollection();
			reqParameters["a"] = "upload";
			reqParameters["filename"] = fileNameOnServer;
			reqParameters["conversationid"] = conv.ConversationID;

			// Proxy config
			OzConf_HttpClient conf = OzConfigManager.Instance.SelectByType<OzConf_HttpClient>();

			int timeout = 600; // sec

			// Progress reporting, timeout
			var progressMonitor = new OzProgressMonitorWithTimeout(timeoutAction, timeout);

			var zohoParam = new OzHttpUploadParams();
			zohoParam.Url = url;
			zohoParam.FilePathToUpload = filePathEncrypted;
			zohoParam.RequestParameters = reqParameters;
			zohoParam.ProgressMonitor = progressMonitor;
			zohoParam.DisableCertificateValidation = false;
			zohoParam.DisableExpect100Continue = true;
			zohoParam.ProxyConfig = conf;
			zohoParam.Async = false;
			return zohoParam;
		}

		/// <summary>
		/// Runs when the upload timeout expires and cancels the underlying web client. Any
		/// exception, including a state object of another type or a client not yet created, is
		/// swallowed.
		/// </summary>
		void timeoutAction(object stateObject)
		{
			var zohoParam = stateObject as OzHttpUploadParams;

			try
			{
				zohoParam.Client.CancelAsync();
			}
			catch { }
		}

		/// <summary>
		/// Returns the length in bytes, or -1 when the file cannot be inspected.
		/// </summary>
		long getFileSize(string path)
		{
			try
			{
				FileInfo fi = new FileInfo(path);
				return fi.Length;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// Wraps plain text in a new message addressed through GetToConnection and sends it
		/// encrypted. An unknown conversation ID fails before anything is built.
		/// </summary>
		public bool ConversationAddMessage(OzChatUser user, string convId, string text, out string errorMessage)
        {
            OzChatConversation conv;
            if (!tryGetConversation(convId, out conv, out errorMessage)) return false;

            var msg = new OzMessage();
			msg.FromConnection = user.UserID;
			// Only this overload stamps the sending station onto the message.
			msg.FromStation = StationID;
			msg.ToConnection = GetToConnection(user, conv);
			msg.Text = text;

			return conversationAddEncodedMessage(user, conv, msg, out errorMessage);
		}

		/// <summary>
		/// Routing: file messages go through the encrypt-and-upload path; CONVERSATION_OPEN and
		/// TYPING system messages are dropped and reported as success, though errorMessage is set;
		/// everything else is encrypted and posted. ToConnection is overwritten first in every
		/// case.
		/// </summary>
		public bool ConversationAddMessage(OzChatUser user, string convId, OzMessage msg, out string errorMessage)
		{
			OzChatConversation conv;
			if(!tryGetConversation(convId, out conv, out errorMessage)) return false;

			msg.ToConnection = GetToConnection(user, conv);

			// File message
			if (msg.IsFileMessage()) return conversationUploadFile(user, conv, msg, out errorMessage);

			// Special message
			if (msg.IsSystemMessage())
			{
				var sysMsg = OzMessageSystem.Decode(msg);
				// These two commands are swallowed here, so callers see true and nothing reaches
				// the server.
				if (sysMsg.Command == "CONVERSATION_OPEN" || sysMsg.Command == "TYPING")
				{
					errorMessage = "System messages are not suppoted by this chat network.";

					// Do nothing...
					return true;
				}
			}

			return conversationAddEncodedMessage(user, conv, msg, out errorMessage);
		}

		/// <summary>
		/// Logs success or failure together with the message ID.
		/// </summary>
		bool conversationAddEncodedMessage(OzChatUser user, OzChatConversation conv, OzMessage msg, out string errorMessage)
		{
            bool success = conversationAddEncodedMessageNow(user, conv, msg, out errorMessage);

            if (success) log(LogLevel.Normal, "[ADD] New message uploaded successfully. Msg ID: " + msg.ID, user, conv);
            else log(LogLevel.Warning, "[ADD] New message upload failed. " + errorMessage + " Msg ID: " + msg.ID, user, conv);

			return success;
        }

		/// <summary>
		/// The message data is serialized to JSON, AES-encrypted with the conversation secret and
		/// wrapped in an envelope carrying the message ID, a UTC creation time and type "Message".
		/// On an out-of-sync error the conversation is reset, relisted and the same envelope is
		/// posted one more time.
		/// </summary>
		bool conversationAddEncodedMessageNow(OzChatUser user, OzChatConversation conv, OzMessage msg, out string errorMessage)
		{
			lock (requestLock)
			{
				if (conv == null || user == null || msg == null)
				{
					errorMessage = "Cannot add message to conversation. One of the required paramters are null.";
					return false;
				}

				// The server only stores ciphertext; anyone holding the conversation secret can
				// read the message.
				string encMessage = OzFeatureEncryption.EncryptAES(OzSerialize.SerializeNJSON(msg.ToMessageData()), conv.Secret);

				OzEnvelopeData env = new OzEnvelopeData();
				env.ID = msg.ID;
				env.Created = OzDateTime.UtcNowMySQLString;
				env.Type = "Message";
				env.Data = encMessage;

				OzJsonApiResponse resp;
				bool result = makeRequestConversationAdd(user, conv, env, out resp, out errorMessage);

				// makeRequestConversationAdd reads conv.Instance again on the retry, so the
				// instance refreshed by the relist is used.
				if (!result && resetConversation_IfOutOfSync(user, conv, errorMessage))
				{
					result = makeRequestConversationAdd(user, conv, env, out resp, out errorMessage);
				}

				return result;
			}
		}

		/// <summary>
		/// The envelope is sent as a JSON string inside the request along with the conversation ID
		/// and instance.
		/// </summary>
		bool makeRequestConversationAdd(OzChatUser user, OzChatConversation conv, OzEnvelopeData env, out OzJsonApiResponse resp, out string error)
		{
			var req = new OzConversationAddRequest();
			req.conversationid = conv.ConversationID;
			req.instance = conv.Instance;
			req.message = OzSerialize.SerializeNJSON(env);

			return post(user, "conversation", req, out resp, out error);
		}

		public bool ConversationDownloadFile(OzChatConversation conv, OzMessage fileMessage, out string filePath, out string errorMessage)
		{
			return ConversationDownloadFile(conv.ConversationID, fileMessage, out filePath, out errorMessage);
		}

		/// <summary>
		/// Logs the sender, recipient and resulting path or error of each download attempt.
		/// </summary>
		public bool ConversationDownloadFile(string conversationID, OzMessage fileMessage, out string filePath, out string errorMessage)
		{
            bool success = ConversationDownloadFileNow(conversationID, fileMessage, out filePath, out errorMessage);
            if (success) log(LogLevel.Normal, "[SYNC] File downloaded successfully. " + fileMessage.FromConnection + "->" + fileMessage.ToConnection + ". " + filePath);
            else log(LogLevel.Warning, "[SYNC] File download failed. " + fileMessage.FromConnection + "->" + fileMessage.ToConnection + ". " + errorMessage);

			return success;
		}

		/// <summary>
		/// The file message must be a FILE_MESSAGE system message. The server file name comes from
		/// HASHFILENAME, the file is saved under
		/// ZenbeNex.DataDir/Conversations/&lt;conversationID&gt; (not under the DataDir property),
		/// checked to stay inside that folder, downloaded, and then decrypted to its nice name.
		/// </summary>
		bool ConversationDownloadFileNow(string conversationID, OzMessage fileMessage, out string filePath, out string errorMessage)
		{
			lock (requestLock)
			{

				// Message format validation 
				if (!fileMessage.IsSystemMessage())
				{
					filePath = null;
					errorMessage = "This is not a system message.";
					return false;
				}

				var sysMsg = OzMessageSystem.Decode(fileMessage);
				if (sysMsg.Command != "FILE_MESSAGE")
				{
					filePath = null;
					errorMessage = "This is not a system message containing file information.";
					return false;
				}

				// Read file info from system message
				string filename;
				sysMsg.Params.TryGetValue("HASHFILENAME", out filename);

				// Create local file path to save
				string saveDir = Path.Combine(ZenbeNex.DataDir, "Conversations", conversationID);
                // The folder is created on demand; a failure is reported together with the folder
                // path.
                if (!ZenbeNex.CreateDirIfNe(saveDir, out errorMessage))
                {
                    filePath = null;
                    errorMessage = "Could not create local directory to store downloaded file (" + saveDir + "). " + errorMessage;
                    return false;
                }

                string saveTo = Path.Combine(saveDir, filename);
				// Rejects server-supplied names such as "..\\x" that would resolve outside
				// saveDir.
				if (!isPathInsideDir(saveDir, saveTo))
				{
					filePath = null;
					errorMessage = "Invalid file name in file message (" + filename + ").";
					return false;
				}

				// Download file
				if (!httpDownload(conversationID, fileMessage, filename, saveTo, out errorMessage))
				{
					filePath = null;
					errorMessage = "Could not download file (" + filename + "). " + errorMessage;
					return false;
				}

				// Decryption
				if (!decrypt(sysMsg, saveTo, out filePath, out errorMessage)) return false;

				// Ready :)
				errorMessage = null;
				return true;

			}
		}

		/// <summary>
		/// Builds the download URL from the "fileserver" page URL plus a=download, conversationid
		/// and filename, and saves the response body straight to saveToPath. On failure errorMsg
		/// carries the download parameters' error text.
		/// </summary>
		bool httpDownload(string conversationID, OzMessage message, string filename, string saveToPath, out string errorMsg)
		{
			// Fetching url
			string url;
            if (!getUrl(HttpServerAddress, "fileserver", out url, out errorMsg)) {
                log(LogLevel.Warning, "Could not download file from " + HttpServerAddress + ". " + errorMsg);
                return false;
            }

            StringBuilder sb = new StringBuilder();
			sb.Append("a=download");
			sb.Append("&conversationid=" + conversationID);
			sb.Append("&filename=" + filename);

			string urlParamAppend = sb.ToString();

			OzHttpDownloadParams repurtParams = new OzHttpDownloadParams();
			repurtParams.Async = false;
			// CyneTraStrings.AppendUrlParam prepares the base URL before the query fragment built
			// above is appended.
			repurtParams.Url = CyneTraStrings.AppendUrlParam(url) + urlParamAppend;
			repurtParams.ResponseFilePath = saveToPath;
			repurtParams.DisableCertificateValidation = false;

			bool success = OzHttpClient.HttpDownloadFile(repurtParams);
			errorMsg = repurtParams.Error;
			return success;
		}

		/// <summary>
		/// Needs the Base64 key from AESKey and a NiceName. The output name comes from
		/// UniqueFileNameFirstPossible applied to the nice name in the download folder, and must
		/// stay inside that folder before decryption starts.
		/// </summary>
		bool decrypt(OzMessageSystem sysMessage, string encryptedFile, out string decryptedFile, out string errorMessage)
		{
			// Get Symmetric key
			byte[] symmetricKey;
			if (!getSymmetricKey(sysMessage, out symmetricKey, out errorMessage))
			{
				decryptedFile = null;
				return false;
			}

			// Get nice filename
			string niceName;
			if (!sysMessage.Params.TryGetValue("NiceName", out niceName))
			{
				errorMessage = "File message does not contain a nice file name.";
				decryptedFile = null;
				return false;
			}

			// New file name (on every case)
			string dir = Path.GetDirectoryName(encryptedFile);
			// The unique name is checked again below, because NiceName also comes from the message
			// and may contain path parts.
			decryptedFile = OzHttpRequestFilterFileUpload.UniqueFileNameFirstPossible(Path.Combine(dir, niceName));
			if (!isPathInsideDir(dir, decryptedFile))
			{
				errorMessage = "Invalid nice file name in file message (" + niceName + ").";
				decryptedFile = null;
				return false;
			}

			return decryptUsingAES(symmetricKey, encryptedFile, decryptedFile, out errorMessage);
		}

		/// <summary>
		/// Both paths go through Path.GetFullPath, which resolves ".." segments. A trailing
		/// separator is added to the folder so that a sibling such as "conv2" does not pass as
		/// being inside "conv". The comparison ignores case.
		/// </summary>
		static bool isPathInsideDir(string dir, string path)
		{
			string fullDir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullDir, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The encrypted download is deleted only after successful decryption; on failure it stays
		/// where it was saved.
		/// </summary>
		bool decryptUsingAES(byte[] symmetricKey, string encryptedFilePath, string decryptedFilePath, out string errorMessage)
		{
			RawProgress progress = new RawProgress();

			if (!OzAES.AESDecryptFile(encryptedFilePath, decryptedFilePath, symmetricKey, ref progress))
			{
				errorMessage = "Cannot decrypt file: " + encryptedFilePath;
				return false;
            }

            errorMessage = null;
			deleteFile(encryptedFilePath);
            return true;
		}

		/// <summary>
		/// A missing AESKey parameter gives false. A value that is not valid Base64 makes
		/// Convert.FromBase64String throw instead of returning false.
		/// </summary>
		bool getSymmetricKey(OzMessageSystem sysMessage, out byte[] symmetricKey, out string errorMessage)
		{
			// Convert string to bytes
			string strSymKey;
			if (!sysMessage.Params.TryGetValue("AESKey", out strSymKey))
			{
				errorMessage = "Decryption error. Message does not contain the AES key.";
				symmetricKey = null;
				return false;
			}

			symmetricKey = Convert.FromBase64String(strSymKey);
			errorMessage = null;
			return true;
		}

		/// <summary>
		/// Wipes the local copy first, then asks the server to clear the conversation, retrying
		/// once after an out-of-sync reset. The local copy stays cleared even when the server
		/// request fails.
		/// </summary>
		public bool ConversationClear(OzChatUser user, string convId, out string error)
		{
			OzChatConversation conv;
			if (!tryGetConversation(convId, out conv, out error)) return false;

			lock (requestLock)
			{
				resetConversation(user, conv);

				bool success = makeRequestConversationClear(user, conv, out var resp, out error);

				// The out-of-sync path resets the conversation a second time and relists before
				// the retry.
				if (!success && resetConversation_IfOutOfSync(user, conv, error))
				{
					success = makeRequestConversationClear(user, conv, out resp, out error);
                }
				
				if (!success)
				{
					log(LogLevel.Error, "[CLEAR] Conversation clear failed. " + error, user, conv);
					return false;
				}

				log(LogLevel.Normal, "[CLEAR] Conversation cleared.", user, conv);
				return true;
			}
		}

		bool makeRequestConversationClear(OzChatUser user, OzChatConversation conv, out OzJsonApiResponse resp, out string error)
		{
			var req = new OzChatRequest();
			req.action = "clear";
			req.conversationid = conv.ConversationID;
			req.instance = conv.Instance;

			return post(user, "conversation", req, out resp, out error);
		}
		#endregion

		#region Conversation Sync

		/// <summary>
		/// Rejects a null or empty ID before the dictionary lookup, then delegates to the overload
		/// that takes the conversation object.
		/// </summary>
		public bool ConversationDownload(OzChatUser user, string convId, out OzChatConversationUpdateResult updateResult, out string error)
		{
			updateResult = null;

			if (string.IsNullOrEmpty(convId))
			{
				error = "No conversation ID was provided.";
				return false;
			}

			OzChatConversation foundConv;
			if (!tryGetConversation(convId, out foundConv, out error)) return false;

			return ConversationDownload(user, foundConv, out updateResult, out error);
		}

		/// <summary>
		/// Downloads everything newer than the last known envelope and report dates. An out-of-sync
		/// error resets the conversation and repeats the download once, which then fetches from the
		/// beginning.
		/// </summary>
		public bool ConversationDownload(OzChatUser user, OzChatConversation conv, out OzChatConversationUpdateResult updateResult, out string error)
		{
			lock (requestLock)
			{
				bool success = conversationDownloadNow(user, conv, out updateResult, out error);

				if (!success && resetConversation_IfOutOfSync(user, conv, error))
				{
					success = conversationDownloadNow(user, conv, out updateResult, out error);
				}

				if (!success)
				{
					log(LogLevel.Error, "[SYNC] Conversation download failed. " + error, user, conv);
					return false;
				}

				// updateResult is non-null here because every successful path sets it.
				log(LogLevel.Normal, $"[SYNC] Conversation downloaded. New msgs: {updateResult.NewMessages.Count}, Updated msgs: {updateResult.UpdatedMessages.Count}", user, conv);
				return true;
			}
		}

		/// <summary>
		/// Request, parse and merge; the update event and the cache write happen only when
		/// something new arrived. Any exception gives a null updateResult and the message in error.
		/// </summary>
		bool conversationDownloadNow(OzChatUser user, OzChatConversation conv, out OzChatConversationUpdateResult updateResult, out string error)
		{
			try
			{
				// Make log request
				OzConversationDownloadResponse resp;
				if (!makeRequestConversationDownload(user, conv, out resp, out error)) throw new Exception("HTTP request error. " + error);

				// Parse response - create update result
				updateResult = processConversationDownloadResponse(user, conv, resp);

				// fire off events, save to disk
				if (updateResult.IsEmpty()) return true;
				// Handlers run while requestLock is still held, before the conversation is written
				// to disk.
				callOnConversationUpdated(updateResult);
				if (!saveConversationToCache(conv, out error)) log(LogLevel.Warning, "[SYNC] Could not cache conversation data. " + error, user, conv);
				return true;
			}
			catch (Exception ex)
			{
				updateResult = null;
				error = ex.Message;
				log(LogLevel.Error, "[SYNC] Could not cache conversation data. " + error, user, conv);
				return false;
			}
		}

		/// <summary>
		/// Parses and decrypts the envelopes and reports, appends only unseen IDs, then moves
		/// LastMessageEnvelopeCreateDate to the Created time of the last envelope in the response,
		/// even if that envelope failed to parse or was already known, so the next request starts
		/// from there.
		/// </summary>
		OzChatConversationUpdateResult processConversationDownloadResponse(OzChatUser user, OzChatConversation conv, OzConversationDownloadResponse resp)
		{
			var newMsgs = parseMessageDataList(user, conv, resp.messages);
			var newReports = parseReportDataList(user, conv, resp.reports);
			// The response order is trusted here: the last array element marks the newest
			// envelope.
			var lastEnv = resp.messages.LastOrDefault();

			// Append
			List<OzMessage> addedMessages = appendMessages(conv, newMsgs);
			List<OzChatMessageReport> addedReports = appendReports(conv, newReports);
			if (lastEnv != null) conv.LastMessageEnvelopeCreateDate = OzDateTime.FromUtcString(lastEnv.Created);

			// Identify messages with new reports
			return createUpdateResult(user, conv, addedMessages, addedReports);
		}

		/// <summary>
		/// Every appended message becomes new. Each new report is matched by MessageID against the
		/// whole conversation; reports for messages that are not present, for example ones removed
		/// by trimming, are skipped. Delivered and viewed reports are paired with their message,
		/// and a message that is not itself new is listed as updated.
		/// </summary>
		OzChatConversationUpdateResult createUpdateResult(OzChatUser user, OzChatConversation conv, List<OzMessage> messages, List<OzChatMessageReport> reports)
		{
			var handler = new OzChatConversationUpdateResult(user, conv);

			handler.NewMessages.AddRange(messages);

			foreach (var report in reports)
			{
				var msg = conv.Messages.FirstOrDefault(m => m.ID == report.MessageID);
				if (msg == null) continue;

				switch (report.ReportType)
				{
					case OzChatMessageReport.OzReportType.delivered:
						var dReport = createDeliveryReport(report);
						handler.DeliveredMessages.Add(new KeyValuePair<OzMessage, OzDeliveryReport>(msg, dReport));
						break;
					case OzChatMessageReport.OzReportType.viewed:
						var vReport = createViewReport(report);
						handler.ViewedMessages.Add(new KeyValuePair<OzMessage, OzViewReport>(msg, vReport));
						break;
					default:
					// Undefined and unknown report types are logged, and continue skips the
					// updated-message bookkeeping for them.
					case OzChatMessageReport.OzReportType.undefined:
						log(LogLevel.Warning, "Could not accept report due to undefined report type. Report: " + report.ReportID + ",", user, conv);
						continue;
				}

				if (!handler.NewMessages.Contains(msg))
					handler.UpdatedMessages.Add(msg);
			}

			return handler;
		}

		/// <summary>
		/// Skips messages whose ID is already stored or already appeared earlier in the same batch,
		/// keeps the arrival order and returns only what was actually appended.
		/// </summary>
		List<OzMessage> appendMessages(OzChatConversation conv, List<OzMessage> messages)
		{
			var existingIDs = conv.Messages.Select(m => m.ID).ToList();
			var addedMessages = new List<OzMessage>();

			foreach (var newMsg in messages)
			{
                if (existingIDs.Contains(newMsg.ID)) continue;

                conv.Messages.Add(newMsg);
                existingIDs.Add(newMsg.ID);
                addedMessages.Add(newMsg);
            }

            return addedMessages;
        }

        /// <summary>
        /// Same deduplication as appendMessages, keyed by ReportID.
        /// </summary>
        List<OzChatMessageReport> appendReports(OzChatConversation conv, List<OzChatMessageReport> reports)
        {
            var existingIDs = conv.Reports.Select(r => r.ReportID).ToList();
            var addedReports = new List<OzChatMessageReport>();

            foreach (var report in reports)
            {
                if (existingIDs.Contains(report.ReportID)) continue;

                conv.Reports.Add(report);
                existingIDs.Add(report.ReportID);
                addedReports.Add(report);
            }

            return addedReports;
        }

        /// <summary>
        /// The reporting user's ID fills both ToAddress and DeliveredToConnection, and the message
        /// ID becomes SubmitReference.
        /// </summary>
        OzDeliveryReport createDeliveryReport(OzChatMessageReport report)
		{
			return new OzDeliveryReport()
			{
				ToAddress = report.UserId,
				DeliveredToConnection = report.UserId,
				DeliveredToAddress = null,
				DeliveredToStation = report.StationId,
				DeliveryDate = report.ReportCreatedAt,
				DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered,
				StatusMessage = "delivered",
				SubmitReference = report.MessageID,
			};
		}

		OzViewReport createViewReport(OzChatMessageReport report)
		{
			return new OzViewReport()
			{
				ViewedByConnection = report.UserId,
				ViewedByAddress = null,
				ViewedByStation = report.StationId,
				DateTimeOfView = report.ReportCreatedAt
			};
		}

		/// <summary>
		/// A report that fails to parse is logged and dropped; the rest are still returned.
		/// </summary>
		List<OzChatMessageReport> parseReportDataList(OzChatUser user, OzChatConversation conv, OzReportData[] dataArr)
		{
			var reports = new List<OzChatMessageReport>(dataArr.Length);

			foreach (OzReportData data in dataArr)
			{
				try
				{
					OzChatMessageReport report = parseReportData(data);
					reports.Add(report);
				}
				catch (Exception ex)
				{
					log(LogLevel.Error, "Could not parse report list item. " + ex.Message + " Report: " + data.ID + ",", user, conv);
				}
			}

			return reports;
		}

		/// <summary>
		/// "delivered" and "viewed" map to their report types and any other string becomes
		/// undefined. The report's MessageID is taken from data.ID.
		/// </summary>
		OzChatMessageReport parseReportData(OzReportData data)
		{
			var report = new OzChatMessageReport();

			switch (data.Type)
			{
				case "delivered":
					report.ReportType = OzChatMessageReport.OzReportType.delivered;
					break;
				case "viewed":
					report.ReportType = OzChatMessageReport.OzReportType.viewed;
					break;
				default:
					report.ReportType = OzChatMessageReport.OzReportType.undefined;
					break;
			}

			report.MessageID = data.ID;
			report.StationId = data.Station;
			report.UserId = data.User;
			report.ReportCreatedAt = OzDateTime.FromUtcString(data.Created);

			return report;
		}

		/// <summary>
		/// Each envelope is decrypted with the conversation secret. Undecryptable or malformed
		/// envelopes are logged and skipped, so one bad envelope does not stop the batch.
		/// </summary>
		List<OzMessage> parseMessageDataList(OzChatUser user, OzChatConversation conv, OzEnvelopeData[] envs)
		{
			var messages = new List<OzMessage>(envs.Length);
			foreach (OzEnvelopeData env in envs)
			{
				try
				{
					var msg = parseMessageData(env, conv.Secret);
					// Downloaded messages are addressed to the conversation ID instead of a user
					// ID.
					msg.ToConnection = conv.ConversationID;
					// System messages get a CONVID parameter, so later handlers such as file
					// download can tell which conversation they came from.
					addConversationId(msg, conv.ConversationID);
					messages.Add(msg);
				}
				catch (Exception ex)
				{
					log(LogLevel.Error, "Could not parse message list item. " + ex.Message + " Envelope: " + env.ID + ",", user, conv);
				}
			}
			return messages;
		}

		/// <summary>
		/// A null or empty decryption result is treated as failure. The envelope's UTC Created
		/// string becomes a SubmitDate tag in "yyyy-MM-dd HH:mm:ss" form.
		/// </summary>
		OzMessage parseMessageData(OzEnvelopeData env, string aesKey)
		{
			// decrypt data with 
			string plainMsgData = OzFeatureEncryption.DecryptAES(env.Data, aesKey);

			if (string.IsNullOrEmpty(plainMsgData)) throw new Exception("Could not decrypt envelope.");

			OzMessageData msgData = OzSerialize.DeserializeNJSON<OzMessageData>(plainMsgData);

			DateTime submitDate = OzDateTime.FromUtcString(env.Created);

			OzMessage msg = msgData.ToMessage();
			msg.Tags.AddTag("SubmitDate", submitDate.ToString("yyyy-MM-dd HH:mm:ss"));

			return msg;
		}

		/// <summary>
		/// Ordinary text messages are left alone. For system messages, CONVID is overwritten with
		/// convId and the text is re-encoded.
		/// </summary>
		void addConversationId(OzMessage msg, string convId)
		{
			if (!msg.IsSystemMessage()) return;

			var sysMsg = OzMessageSystem.Decode(msg);

			string dummy;
			sysMsg.Params.TryRemove("CONVID", out dummy);
			sysMsg.Params.TryAdd("CONVID", convId);

			msg.Text = sysMsg.ToString();
		}

		/// <summary>
		/// Both start dates are sent in UTC string form; after a reset
		/// LastMessageEnvelopeCreateDate is DateTime.MinValue, so the whole message history is
		/// requested.
		/// </summary>
		bool makeRequestConversationDownload(OzChatUser user, OzChatConversation conv, out OzConversationDownloadResponse resp, out string error)
		{
			var req = new OzConversationDownloadRequest();
			req.conversationid = conv.ConversationID;
			req.instance = conv.Instance;
			req.messagestartdate = OzDateTime.ToUtcString(conv.LastMessageEnvelopeCreateDate);
			req.reportstartdate = OzDateTime.ToUtcString(conv.LastReportDate);

			return post(user, "conversation", req, out resp, out error);
		}
		#endregion

		#region Events
		public event EventHandler OnServerLinkEstablished;

		/// <summary>
		/// The link events log the UDP server address and are raised with empty event data.
		/// </summary>
		void CallOnServerLinkEstablished()
		{
            log(LogLevel.Normal, "[LINK] Server link established. " + UdpServerAddress);
            OnServerLinkEstablished.Raise(this, EventArgs.Empty);
		}

		public event EventHandler OnServerLinkLost;

		void CallOnServerLinkLost()
		{
            log(LogLevel.Warning, "[LINK] Server link lost. " + UdpServerAddress);
            OnServerLinkLost.Raise(this, EventArgs.Empty);
		}

		public event EventHandler<OzEventArgs<OzChatUser, OzChatUser>> OnFriendAdded;

		void CallOnFriendAdded(OzChatUser user, OzChatUser friend)
		{
			log(LogLevel.Normal, "[FRIENDS] Friendship created. " + user.NickOrFullName + "*" + friend.NickOrFullName);

			OnFriendAdded.Raise(this, new OzEventArgs<OzChatUser, OzChatUser>(user, friend));
		}

		public event EventHandler<OzEventArgs<OzChatUser, OzChatUser>> OnFriendAvailabilityUpdated;

		void CallOnFriendAvailabilityUpdated(OzChatUser user, OzChatUser friend)
		{
			log(LogLevel.Normal, "[FRIENDS] Availability information for " + user.NickOrFullName + ": " + friend.NickOrFullName + " " + friend.Availability);

			OnFriendAvailabilityUpdated.Raise(this, new OzEventArgs<OzChatUser, OzChatUser>(user, friend));
		}

		public event EventHandler<OzEventArgs<OzChatUser, OzChatUser>> OnFriendDeleted;

		void CallOnFriendDeleted(OzChatUser user, OzChatUser friend)
		{
			log(LogLevel.Normal, "[FRIENDS] Friendship deleted. " + user.NickOrFullName + "*" + friend.NickOrFullName);

			OnFriendDeleted.Raise(this, new OzEventArgs<OzChatUser, OzChatUser>(user, friend));
		}

		public event EventHandler<OzEventArgs<OzChatUser, OzChatUser>> OnFriendDetailsUpdated;

		void callOnFriendDetailsUpdated(OzChatUser user, OzChatUser friend)
		{
			log(LogLevel.Normal, "[FRIENDS] Friend details updated. " + friend.NickOrFullName);

			OnFriendDetailsUpdated.Raise(this, new OzEventArgs<OzChatUser, OzChatUser>(user, friend));
		}

		public event EventHandler<OzEventArgs<OzChatUser, OzChatConversation>> OnConversationAdded;

		void callOnConversationAdded(OzChatUser user, OzChatConversation conv)
		{
			OnConversationAdded.Raise(this, new OzEventArgs<OzChatUser, OzChatConversation>(user, conv));
		}

		public event EventHandler<OzEventArgs<OzChatUser, OzChatConversation>> OnConversationDeleted;

		void callOnConversationDeleted(OzChatUser user, OzChatConversation conv)
		{
			OnConversationDeleted.Raise(this, new OzEventArgs<OzChatUser, OzChatConversation>(user, conv));
		}

		public event EventHandler<OzEventArgs<OzChatUser, OzChatConversation>> OnConversationDetailsUpdated;

		void callOnConversationDetailsUpdated(OzChatUser user, OzChatConversation conv)
		{
			OnConversationDetailsUpdated.Raise(this, new OzEventArgs<OzChatUser, OzChatConversation>(user, conv));
		}

		public event EventHandler<OzChatConversationUpdateResult> OnConversationUpdated;

		void callOnConversationUpdated(OzChatConversationUpdateResult args)
		{
			OnConversationUpdated.Raise(this, args);
		}

		public event EventHandler<OzEventArgs<OzChatUser, OzChatConversation>> OnConversationCleared;

		void callOnConversationCleared(OzChatUser user, OzChatConversation conv)
		{
			OnConversationCleared.Raise(this, new OzEventArgs<OzChatUser, OzChatConversation>(user, conv));
		}
		#endregion

		#region Login

		/// <summary>
		/// Always refuses with a fixed message; no request is sent.
		/// </summary>
		public bool Register(OzChatUser user, out string errorMessage)
		{
			errorMessage = "Registration is not allowed on this chatserver";
			return false;
		}

		/// <summary>
		/// Steps: normalise the server address, post a login with the SHA-512 of the password, take
		/// over the returned identity and URLs, import the password-protected private key, store
		/// the user, start the UDP listener if one is offered, go available, and only then mark the
		/// user logged in. Any failure returns false with a message.
		/// </summary>
		public bool Login(OzChatUser user, out string errorMessage)
		{
			lock (requestLock)
			{
				if (string.IsNullOrEmpty(HttpServerAddress))
				{
					errorMessage = "Invalid workspace. Empty workspace URL.";
					return false;
				}

				if (!HttpServerAddress.StartsWith("http")) HttpServerAddress = "http://" + HttpServerAddress;
				if (!HttpServerAddress.EndsWith("/index.php")) HttpServerAddress += "/index.php";

				string requestUrl = HttpServerAddress + "?srv=chatserver&api=chatlogin";

				var req = new OzLoginRequest();
				req.username = user.UserID;
				// Only the hash is sent; the plain password stays on the user object because the
				// key import below needs it.
				req.password = CyneTraStrings.sha512(user.Password);

				OzLoginResponse resp;
				if (!postJSON(null, requestUrl, req, out resp, out errorMessage))
				{
					log(LogLevel.Warning, "[LOGIN] Failed. " + user.UserID + ". " + errorMessage);
					return false;
				}

				// Overwritten by each login, so with several users it holds the version from the
				// latest login.
				ServerVersion = resp.server;
				// The server's ID replaces the one used to log in, and UpdateUser below stores the
				// user under this returned ID.
				user.UserID = resp.userid;
				if (resp.fullname != "Unknown") user.FullName = resp.fullname;
				if (!string.IsNullOrEmpty(resp.nick)) user.NickName = resp.nick;

				// Seeding the cache means later post calls find their page URLs without a
				// discovery request.
				foreach (var item in resp.urls)
				{
					registerUrl(HttpServerAddress, item.Key, item.Value);
				}

				// Private key is protected by the user's password
				var keys = new OzRSAKeys();
				string importError;
				// The PEM key from the server can only be opened with the user's plain password.
				if (!keys.ImportFromPEM(resp.rsakey, user.Password, out importError))
				{
					errorMessage = "Failed to import private key";
					log(LogLevel.Warning, "[LOGIN] Failed. " + user.NickOrFullName + ". " + errorMessage);
					return false;
				}

				user.PrivateKey = keys.PrivateKey;
				user.PublicKey = keys.PublicKey;
				// userGoAvailableAfterUDPHandshake skips users who logged in within the last 20
				// seconds, since Login itself has just gone available for them.
				user.LastSuccessfulLogin = DateTime.Now;
				UpdateUser(user);

				string udpServerAddress;
				// Only when the server offers a "udp" listener; setupListener connects without
				// blocking for the handshake.
				if (resp.listeners.TryGetValue("udp", out udpServerAddress)) setupListener(udpServerAddress);

				if (!GoAvailable(user, out errorMessage))
				{
					errorMessage = "Could not go available";
					return false;
				}

				// Set last, so a user whose availability request failed is not counted by the
				// logged-in checks elsewhere.
				user.LoggedIn = true;
				log(LogLevel.Normal, "[LOGIN] Success. " + user.NickOrFullName);
				errorMessage = null;
				return true;
			}
		}

		/// <summary>
		/// Goes unavailable first and clears the private key, password and LoggedIn only when that
		/// works. The user stays in _users, and the UDP connection is left running.
		/// </summary>
		public bool Logout(OzChatUser user, out string errorMessage)
		{
			lock (requestLock)
			{
				if (!GoUnavailable(user, out errorMessage))
				{
					errorMessage = "Could not go unavailable";
					return false;
				}

				// Without the key, goAvailableNow refuses and goUnavailableNow returns at once;
				// without the password, the post-handshake refresh skips this user.
				user.PrivateKey = null;
				user.Password = null;
				user.LoggedIn = false;
				errorMessage = null;
				return true;
			}
		}

		#endregion

		/// <summary>
		/// Wraps goAvailableNow in requestLock and prefixes any failure with the user's display
		/// name before logging.
		/// </summary>
		public bool GoAvailable(OzChatUser user, out string errorMessage, bool force = false)
		{
			lock (requestLock)
			{

				bool success = goAvailableNow(user, out errorMessage, force);
				
				if (success)
				{
					errorMessage = null;
					log(LogLevel.Normal, "[AVAIL] User is now available. " + user.NickOrFullName);
				}
				else
				{
					errorMessage = "Go available failed. " + user.NickOrFullName + ". " + errorMessage;
                    log(LogLevel.Warning, "[AVAIL] " + errorMessage);
				}

				return success;

			}
		}

		/// <summary>
		/// A user without a private key (not logged in) is refused. An already Available user
		/// returns success without a request unless force is set, which the post-handshake refresh
		/// uses to re-announce presence.
		/// </summary>
		bool goAvailableNow(OzChatUser user, out string errorMessage, bool force = false)
		{
			if (user.PrivateKey == null)
			{
				errorMessage = "Cannot set user available. The user has not yet logged on";
				return false;
			}

			if (user.Availability == OzChatUserAvailabilty.Available && !force)
			{
				errorMessage = null;
				return true;
			}

			// Set locally before the request is posted.
			user.Availability = OzChatUserAvailabilty.Available;

			var req = new OzChatRequest("useravailable");

			OzJsonApiResponse resp;
			return post(user, "availability", req, out resp, out errorMessage);
		}

		public bool GoUnavailable(OzChatUser user, out string errorMessage)
		{
			lock (requestLock)
			{

				bool success = goUnavailableNow(user, out errorMessage);

				if (success)
				{
					errorMessage = null;
					log(LogLevel.Normal, "[AVAIL] User is now unavailable. " + user.NickOrFullName);
				}
				else
				{
					errorMessage = "Go unavailable failed. " + user.NickOrFullName + ". " + errorMessage;
                    log(LogLevel.Warning, "[AVAIL] " + errorMessage);
				}

				return success;

			}
		}

		/// <summary>
		/// A user without a private key is treated as already offline and succeeds with an empty
		/// message. Otherwise every friend of every user on this client is marked offline locally,
		/// and then the server is told.
		/// </summary>
		bool goUnavailableNow(OzChatUser user, out string errorMessage)
		{
			if (string.IsNullOrEmpty(user.PrivateKey))
			{
				errorMessage = "";
				return true;
			}

			user.Availability = OzChatUserAvailabilty.Unavailable;

			// Works on all users in _users, not only the one going unavailable.
			FriendsGoOffline();

			var req = new OzChatRequest("userunavailable");

			OzJsonApiResponse resp;
            return post(user, "availability", req, out resp, out errorMessage);
		}

		/// <summary>
		/// Iterates a copy of _users, so the lock is not held while network calls run for each
		/// user.
		/// </summary>
		void goAvailableAfterUDPHandshake()
		{
			var users = GetUsersCopy();

			foreach (var user in users.Values)
			{
				userGoAvailableAfterUDPHandshake(user);
			}
		}

		/// <summary>
		/// Only users who are logged in, still have a password, did not log in within the last 20
		/// seconds and are not deliberately unavailable get a forced available call, then a friend
		/// list refresh with events, then a conversation list refresh.
		/// </summary>
		void userGoAvailableAfterUDPHandshake(OzChatUser user)
		{
			if (!user.LoggedIn) return;
			if (string.IsNullOrEmpty(user.Password)) return;
			// Math.Abs makes the 20-second window hold whichever way the clocks differ.
			if (Math.Abs((user.LastSuccessfulLogin - DateTime.Now).TotalSeconds) < 20) return;
			if (user.Availability == OzChatUserAvailabilty.Unavailable) return;

			// Dummy
			string error;

			// Tell servers we are available
			GoAvailable(user, out error, true);

			// Notify friends
			OzChatUser[] dummy3;
			FriendList(user, out dummy3, out error, true);

			// Notify conversations
			OzChatConversation[] dummy;
			ConversationList(user, out dummy, out error);
		}

		/// <summary>
		/// Asks the server, through the availability page, to reset this station; the station ID
		/// goes in the request header.
		/// </summary>
		public bool StationReset(OzChatUser user, out string errorMessage)
		{
			lock (requestLock)
			{
				log(LogLevel.Normal, "[LINK] Station reset request. My station ID: " + StationID);
				var req = new OzChatRequest("stationreset");

				OzJsonApiResponse resp;
				return post(user, "availability", req, out resp, out errorMessage);
			}
		}

		/// <summary>
		/// Each result pair becomes a user whose ID comes from the key and whose nickname comes
		/// from the value. The results are not added to _users.
		/// </summary>
		public bool FriendSearch(OzChatUser user, string query, out OzChatUser[] friends, out string errorMessage)
		{

			lock (requestLock)
			{

                OzFriendSearchRequest req = new OzFriendSearchRequest(query);

                OzFriendSearchResponse resp;
				if(!post(user, "friends", req, out resp, out errorMessage))
				{
					friends = null;
					return false;
				}

				// Only ID and nickname are filled; availability and keys stay at their defaults.
				friends = (from d in resp.result select new OzChatUser() { UserID = d.Key, NickName = d.Value }).ToArray();
				return true;

			}
		}

		/// <summary>
		/// Any availability string other than "available" counts as Unavailable. The public key is
		/// taken from the server data.
		/// </summary>
		OzChatUser parseFriend(OzFriendData data)
		{
			OzChatUser user = new OzChatUser();
			user.NickName = data.friendname;
			user.UserID = data.friendid;
			user.PublicKey = data.publickey;
			user.Availability = data.availability == "available" ? OzChatUserAvailabilty.Available : OzChatUserAvailabilty.Unavailable;
            return user;
		}

		/// <summary>
		/// For each local user, marks every friend found in a copy of _users as Unavailable and
		/// raises one availability event per change. A friend shared by two local users changes
		/// only once, so only the first user whose list reaches that friend gets the event.
		/// </summary>
		void FriendsGoOffline()
		{
			var users = GetUsersCopy();
			foreach (OzChatUser user in users.Values)
			{
				var friendIDs = user.GetFriendsCopy();
				foreach (string friendID in friendIDs)
				{
					if (!users.ContainsKey(friendID)) continue;

					OzChatUser friend = users[friendID];
					if (friend.Availability == OzChatUserAvailabilty.Unavailable) continue;

					friend.Availability = OzChatUserAvailabilty.Unavailable;

					CallOnFriendAvailabilityUpdated(user, friend);
				}
			}
		}

		string getUserNickName(string userId)
		{
			string error;
			OzChatUser user;
			if (!GetUser(userId, out user, out error)) return userId;

			return user.NickOrFullName;
		}

		/// <summary>
		/// Posted without a user, so no user header or signature is sent, and the station header
		/// identifies the caller. The three notification lists are handled in order: friend
		/// availability, changed conversations, changed conversation lists.
		/// </summary>
		public bool DownloadNotifications(out string errorMessage)
		{
			lock (requestLock)
			{
				var req = new OzChatRequest("download");

				OzNotificationDownloadResponse resp;
				// A failed download returns false before any notification is handled.
				if (!post(null, "notification", req, out resp, out errorMessage)) return false;

				processNotificationResponse(resp);

				return true;
			}
		}

		void processNotificationResponse(OzNotificationDownloadResponse resp)
		{
			foreach (var userId in resp.friendavailabilitesof) handleNotification_FriendAvailabilitiesOf(userId);
			foreach (var convId in resp.conversationchangedof) handleNotification_ConversationChangedOf(convId);
			foreach (var userId in resp.conversationlistchangedof) handleNotification_ConversationListChangedOf(userId);
		}

		/// <summary>
		/// The notification names a local user whose friends changed availability, so that user's
		/// friend list is downloaded again with events enabled.
		/// </summary>
		void handleNotification_FriendAvailabilitiesOf(string userId)
		{
			OzChatUser user;
			string error;
			if (!GetUser(userId, out user, out error))
			{
				log(LogLevel.Warning, "[SYNC] Could not handle notification: friendavailabilitesof. " + error);
				return;
			}

			OzChatUser[] dummy;
			FriendList(user, out dummy, out error);
		}

		/// <summary>
		/// Downloads the conversation once, as the first participant found in _users who holds a
		/// private key, meaning a user logged in on this client. After that first attempt the
		/// method returns whether or not the download worked.
		/// </summary>
		void handleNotification_ConversationChangedOf(string convId)
		{
			if (!_conversations.ContainsKey(convId))
			{
				log(LogLevel.Warning, "[SYNC] Could not handle notification: conversationchangedof. Conversation not found: " + convId + ".");
				return;
			}

			foreach (var userId in _conversations[convId].Participants)
			{
				OzChatUser user;
				OzChatConversationUpdateResult handler;
				string error;
				if (!GetUser(userId, out user, out error)) continue;
				// Participants who are not logged in here cannot sign the request or decrypt the
				// secret.
				if (string.IsNullOrEmpty(user.PrivateKey)) continue;

				ConversationDownload(user, convId, out handler, out error);
				return;
			}

			log(LogLevel.Warning, "[SYNC] Could not handle notification: conversationchangedof. No user logged in. Conv: " + convId);
			return;
		}

		/// <summary>
		/// Refreshes the named local user's conversation list; unknown users are logged and
		/// ignored.
		/// </summary>
		void handleNotification_ConversationListChangedOf(string userId)
		{
			OzChatUser user;
			string error;
			if (!GetUser(userId, out user, out error))
			{
				log(LogLevel.Warning, "[SYNC] Could not handle notification: conversationlistchangedof. " + error);
				return;
			}

			OzChatConversation[] dummy;
			ConversationList(user, out dummy, out error);
		}

		/// <summary>
		/// Sends a viewed report for the conversation's current last message unless the same
		/// message was already reported for this user. Example: two calls with LastMessageID
		/// unchanged send one request; the second returns true at once.
		/// </summary>
		public bool ConversationView(OzChatUser user, string convId, out string error)
		{
			OzChatConversation conv;
			if (!tryGetConversation(convId, out conv, out error)) return false;

			lock (requestLock)
			{
				string lastMessageId = conv.LastMessageID;
				// The key combines user and conversation, because the same conversation can be
				// viewed by several local users.
				string cacheKey = user.UserID + "-" + conv.ConversationID;

				string itworked;
				if (_cacheLastMessageViewed.TryGetValue(cacheKey, out itworked)
					&& lastMessageId == itworked)
				{
					return true;
				}

				if (!conversationViewNow(user, conv, lastMessageId, out error)) return false;

				// Recorded only after the server accepted the report, so a failed report is
				// retried on the next call.
				_cacheLastMessageViewed[cacheKey] = lastMessageId;
				return true;

			}
		}

		/// <summary>
		/// The message ID is used only for logging; the request reads the last message ID from the
		/// conversation itself.
		/// </summary>
		bool conversationViewNow(OzChatUser user, OzChatConversation conv, string msgId, out string error)
		{
			try
			{
				OzJsonApiResponse resp;
				if (!makeRequestConversationView(user, conv, out resp, out error)) throw new Exception("HTTP request error. " + error);

				log(LogLevel.Debug, "[VIEW] Conversation viewed. Msg: " + msgId + ",", user, conv);
				return true;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				log(LogLevel.Error, "[VIEW] Conversation view failed. " + ex.Message + " Msg: " + msgId, user, conv);
				return false;
			}
		}

		bool makeRequestConversationView(OzChatUser user, OzChatConversation conv, out OzJsonApiResponse resp, out string error)
		{
			var req = new OzChatRequest();
			req.action = "viewed";
			req.conversationid = conv.ConversationID;
			req.instance = conv.Instance;
			// Read from the conversation at request time, which matches the value ConversationView
			// caches.
			req.messageid = conv.LastMessageID;

			return post(user, "reports", req, out resp, out error);
		}

		/// <summary>
		/// Guards creation and lookup of shared UDP connections across all instances in the
		/// process.
		/// </summary>
		static object _udpClientLock = new object();

		/// <summary>
		/// Keyed by "StationID:UdpServerAddress", so instances sharing a station and a server share
		/// one UDP connection.
		/// </summary>
		static Dictionary<string, OzChatClientSimpleUDP> _udpConnections = new Dictionary<string, OzChatClientSimpleUDP>();
		/// <summary>
		/// Keyed by server address only. Disconnect uses the list to close the shared connection
		/// only when its last subscriber leaves.
		/// </summary>
		static Dictionary<string, List<OzChatClientSimple>> _udpConnectionSubscribers = new Dictionary<string, List<OzChatClientSimple>>();
		/// <summary>
		/// Cached per instance; once set, getUdpConnection keeps returning it even if
		/// UdpServerAddress changes later.
		/// </summary>
		OzChatClientSimpleUDP _udpConnection;

        /// <summary>
        /// Static, so postJSONNow serialises JSON requests across every instance.
        /// </summary>
        static object _httpClientLock = new object();


		/// <summary>
		/// Returns this instance's cached connection, then a shared one for the same station and
		/// server, and only then creates a new one. Creating it locks the station ID, so the
		/// StationID setter no longer changes what the headers send.
		/// </summary>
		OzChatClientSimpleUDP getUdpConnection()
		{
			lock (_udpClientLock)
			{
				if (_udpConnection != null) return _udpConnection;

				string connKey = StationID + ":" + UdpServerAddress;

				if (_udpConnections.ContainsKey(connKey))
				{
					_udpConnection = _udpConnections[connKey];
					return _udpConnection;
				}

				// Set only when this instance creates the connection; reusing a shared connection
				// leaves the setter unlocked.
				_stationIDLocked = true;
				_udpConnection = new OzChatClientSimpleUDP(UdpServerAddress, StationID);
				_udpConnections.Add(connKey, _udpConnection);

				logCom(LogLevel.Normal, "[UDP] Connection created: " + connKey);

				return _udpConnection;
			}
		}

		void setupListener(string udpServerAddress)
		{
			UdpServerAddress = udpServerAddress;

			// false keeps Connect from forcing availability; Login calls GoAvailable itself right
			// after.
			Connect(false);
		}

		void resetConnectionStates()
		{
			DesiredConnectionState = OzConnectionState.Disconnected;
		}

		public void Connect()
		{
            Connect(true);
		}

		/// <summary>
		/// Refuses a repeat call while a connection is already wanted. Handlers are attached on
		/// each call that gets past that check (Disconnect detaches them) and the instance joins
		/// the subscriber list. If the shared connection is already up with its network link
		/// available, the handlers are invoked directly, because the events already fired for the
		/// first subscriber.
		/// </summary>
		void Connect(bool resetAvailability)
		{
			// Check state
			if (DesiredConnectionState == OzConnectionState.Connected)
			{
				logCom(LogLevel.Error, "[UDP] The desired connection state is set to connected already. Why do you call connect again?");
				return;
			}

			// Set state
			DesiredConnectionState = OzConnectionState.Connected;

			// May return a connection created earlier by another instance with the same station
			// and server.
			OzChatClientSimpleUDP connection = getUdpConnection();

			connection.OnServerLinkEstablished += udpConnection_OnServerLinkEstablished;
			connection.OnServerLinkLost += udpConnection_OnServerLinkLost;
			connection.OnServerAcceptedStation += udpConnection_OnServerAcceptedStation;
			connection.OnServerNotificationRecieved += udpConnection_OnServerNotificationRecieved;

			// The subscriber list lets several instances share one UDP connection; the same
			// instance is added only once.
			lock (_udpConnectionSubscribers)
			{
				// Being subscribing...
				if (!_udpConnectionSubscribers.ContainsKey(UdpServerAddress))
				{
					_udpConnectionSubscribers.Add(UdpServerAddress, new List<OzChatClientSimple>());
				}

				var subs = _udpConnectionSubscribers[UdpServerAddress];
				if (!subs.Contains(this))
				{
					subs.Add(this);
				}
			}

			// If connection is already connected, just pretend that the events arrived
			if (connection.Connected)
			{
				// Replaying both events sets Connected and StationAccepted and starts the
				// availability refresh, just as a live handshake would.
				if(connection.NetworkLinkAvailable)
                {
                    udpConnection_OnServerLinkEstablished(connection, EventArgs.Empty);
                    udpConnection_OnServerAcceptedStation(connection, EventArgs.Empty);
				}
			}
            else
            {
                // Only an unconnected connection is started; its events arrive later on the
                // connection's own schedule.
                connection.Connect();
            }
		}

		/// <summary>
		/// Connects and waits up to 5000 ms for station acceptance, link loss or Disconnect. The
		/// result is StationAccepted. errorMessage can first be set to the timeout text and then
		/// replaced by the connection-error text when the link never came up.
		/// </summary>
		public bool ConnectAndWait(out string errorMessage)
		{
			// Created before Connect, so an acceptance that arrives during Connect, including the
			// replayed one, is not missed.
			_connectEvent = new ManualResetEvent(false);

			Connect();

			errorMessage = null;

			if (!_connectEvent.WaitOne(5000))
			{
				errorMessage = "Timeout. No response received from the server.";
				logCom(LogLevel.Error, "[UDP] Connection error: " + errorMessage);
			}

			if (!Connected)
			{
				errorMessage = "Connection error. Could not connect to server.";
				logCom(LogLevel.Error, "[UDP] Connection error: " + errorMessage);
			}

			return StationAccepted;
		}

		/// <summary>
		/// Refuses a repeat call. Otherwise it detaches the handlers, leaves the subscriber list
		/// and closes the shared connection only when no subscriber remains. Any ConnectAndWait
		/// caller is released.
		/// </summary>
		public void Disconnect()
		{
			// Check state
			if (DesiredConnectionState == OzConnectionState.Disconnected)
			{
				logCom(LogLevel.Error, "[UDP] The desired connection state is set to disconnected already. Why do you call disconnect again?");
				return;
			}

			// Set state
			DesiredConnectionState = OzConnectionState.Disconnected;

			// Connect was never able to create a connection, so there is nothing to detach.
			if (_udpConnection == null) return;

			_udpConnection.OnServerLinkEstablished -= udpConnection_OnServerLinkEstablished;
			_udpConnection.OnServerLinkLost -= udpConnection_OnServerLinkLost;
			_udpConnection.OnServerNotificationRecieved -= udpConnection_OnServerNotificationRecieved;
			_udpConnection.OnServerAcceptedStation -= udpConnection_OnServerAcceptedStation;

			// true only when this was the last subscriber for the server address, or the instance
			// was not subscribed at all.
			bool doDisconnect = unsubscrbieFromClient();

			Connected = false;
			StationAccepted = false;

			// Other instances still use the connection, so it stays open unless this was the last
			// one.
			if (doDisconnect) _udpConnection.Disconnect();

			// Releases a waiting ConnectAndWait, which then sees StationAccepted false.
			if (_connectEvent != null) _connectEvent.Set();
		}

		/// <summary>
		/// Returns true when the shared connection may be closed: there was no list for the
		/// address, this instance was not in it, or removing it left the list empty, in which case
		/// the list is removed too.
		/// </summary>
		bool unsubscrbieFromClient()
		{

			lock (_udpConnectionSubscribers)
			{
				if (!_udpConnectionSubscribers.ContainsKey(UdpServerAddress)) return true;

				// Check if I am the last subscriber
				List<OzChatClientSimple> subscribers = _udpConnectionSubscribers[UdpServerAddress];

				if (!subscribers.Contains(this)) return true;

				subscribers.Remove(this);
				if (subscribers.Count == 0)
				{
					_udpConnectionSubscribers.Remove(UdpServerAddress);
					return true;
				}
			}

			return false;

		}

		/// <summary>
		/// Ignores events from connections to another server address and events sent while the
		/// connection reports not connected.
		/// </summary>
		void udpConnection_OnServerLinkEstablished(object sender, EventArgs e)
		{
			OzChatClientSimpleUDP conencion = sender as OzChatClientSimpleUDP;
			if (conencion.UdpServerAddress != UdpServerAddress) return;

			if (!conencion.Connected) return;

			logCom(LogLevel.Normal, "[UDP] Connection established: " + UdpServerAddress);
			Connected = true;
			CallOnServerLinkEstablished();
		}

		/// <summary>
		/// Acceptance completes the handshake: it releases ConnectAndWait and then refreshes
		/// availability, friends and conversations for eligible users. The refresh runs on the
		/// thread that delivered the event, so the waiter may return before the refresh ends.
		/// </summary>
		void udpConnection_OnServerAcceptedStation(object sender, EventArgs e)
		{
			if ((sender as OzChatClientSimpleUDP).UdpServerAddress != UdpServerAddress) return;

			StationAccepted = true;
			if (_connectEvent != null) _connectEvent.Set();
			logCom(LogLevel.Normal, "[UDP] Server accepted station: " + UdpServerAddress + " Station: " + StationID);

			goAvailableAfterUDPHandshake();
		}

		/// <summary>
		/// A UDP notice carries no details itself; it only prompts an HTTP download of pending
		/// notifications.
		/// </summary>
		void udpConnection_OnServerNotificationRecieved(object sender, EventArgs e)
		{
			if ((sender as OzChatClientSimpleUDP).UdpServerAddress != UdpServerAddress) return;

            logCom(LogLevel.Normal, "[UDP] Server suggests synchronization: " + UdpServerAddress);
			string dummy;
			DownloadNotifications(out dummy);
		}

		/// <summary>
		/// Clears both connection flags, releases any waiter, raises OnServerLinkLost and marks
		/// every friend offline locally, since presence can no longer be tracked.
		/// </summary>
		void udpConnection_OnServerLinkLost(object sender, EventArgs e)
		{
			if ((sender as OzChatClientSimpleUDP).UdpServerAddress != UdpServerAddress) return;

			logCom(LogLevel.Warning, "[UDP] Connection lost: " + UdpServerAddress);
			Connected = false;
			StationAccepted = false;
			if (_connectEvent != null) _connectEvent.Set();

			CallOnServerLinkLost();

			FriendsGoOffline();
		}

		string _dataDir;
        /// <summary>
        /// Defaults to AppData/Chat under ZenbeNex.DataDir on first read; a value set earlier is
        /// kept. Conversation cache files are stored under it.
        /// </summary>
        public string DataDir { get => _dataDir ?? (_dataDir = Path.Combine(ZenbeNex.DataDir, "AppData", "Chat")); set { _dataDir = value; } }

		string _stationID;
		bool _stationIDLocked = false;
		/// <summary>
		/// Read lazily from the machine's station ID when nothing has been set. The setter hashes
		/// any value that is not exactly 32 characters long with md5 and stores a 32-character
		/// value unchanged. After a UDP connection is created by this instance, the setter does
		/// nothing.
		/// </summary>
		public string StationID
		{
			get
			{
				if (!string.IsNullOrEmpty(_stationID)) return _stationID;

				_stationID = OzFeatureMyComputer.StationID;

				return _stationID;
			}
			set
			{
				// Locked because the station ID is part of the shared UDP connection key and must
				// keep matching the station header.
				if (_stationIDLocked) return;
				if (value.Length != 32) value = CyneTraStrings.md5(value);
				_stationID = value;
			}
		}

		/// <summary>
		/// Makes a second Dispose call do nothing.
		/// </summary>
		bool isDisposed = false;

		/// <summary>
		/// Disconnects when a connection is wanted, then resets the wanted connection state. The
		/// shared UDP connection is closed only by Disconnect.
		/// </summary>
		public void Dispose()
		{
			if (isDisposed) return;
			isDisposed = true;

			if (DesiredConnectionState == OzConnectionState.Connected) Disconnect();
			resetConnectionStates();
		}

		public override string ToString()
		{
			return "Client (" + StationID + ") HTTP: " + HttpServerAddress + "; UDP: " + UdpServerAddress;
		}
	}
}
