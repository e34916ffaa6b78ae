/*
 * Keeps this station's conversations as a persistent singleton registered as the default manager
 * for OzConversation. With centralized message distribution on, setupKeys schedules a background
 * job. That job creates a conversation key, encrypts it with each participant's RSA public key,
 * stores the result and pushes it to the relay. SendMessageToP2PNetwork first delivers copies to
 * participants local to the sender's station. It passes the message to the chat client only when a
 * participant remains outside. Message added and viewed events are raised for listeners.
 */
using System.Collections.Generic;

namespace Ozeki
{
	[OzA_NiceTypeName("Local Conversations")]
	[OzA_Description("Supervise conversations")]
	[OzA_Icon("OzConversationManager.svg")]
	public class OzConversationManagerLocal : OzConversationManagerBase
	{
		public const string Conversation_icon = "OzConversationManager.svg";

		private static readonly object _sync = new object();
		private static OzConversationManagerLocal _instance;

		#region Conversation management

		/// <summary>
		/// This quick check lets most calls return without scheduling work; key creation itself
		/// runs as a background CPU job.
		/// </summary>
		protected override void setupKeys(OzConversation conv)
		{
			if (OzFeatureP2P.CenteralizedMessageDistribution == false)
				return;
			if (conv.KeySet() && conv.KeySentToRelay)
				return;

			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzConversationManagerLocal/setupKeys", () => setupKeysNow(conv) );
		}

		protected void setupKeysNow(OzConversation conv)
		{
			// Checked again because another job may have finished between scheduling and running.
			// The lock on conv keeps two jobs from creating keys for the same conversation at
			// once.
			if (conv.KeySet() && conv.KeySentToRelay)
				return;

			lock (conv)
			{
				// The key exists but the relay has not confirmed it, so only the upload is
				// repeated.
				if (conv.KeySet())
				{
					OzChatClient.Instance.UpdateConversationKeysOnRelay(conv);
					return;
				}

				List<OzFriend> friends = new List<OzFriend>();
				foreach (OzFriend f in conv.Participants)
				{
					OzFriend friend = OzFriendManagerOfClient.Instance.FindOrCreateFriend(f);
					// A participant without a public key aborts before any key is created, leaving
					// the conversation keyless so a later call can try again.
					if (friend.RSAPublicKey == null)
					{
						return;
					}
					friends.Add(friend);
				}
				string encryptionKey = conv.CreateAndSetNewKey();
				Dictionary<string, string> keyPerParticipant = new Dictionary<string, string>();
				foreach (OzFriend friend in friends)
				{
					string encryptedEncryptionKey = OzFeatureEncryption.Encrypt(encryptionKey, friend.RSAPublicKey);
					// Dictionary.Add throws if two participants resolve to the same friend ID.
					keyPerParticipant.Add(friend.ID, encryptedEncryptionKey);
				}
				
				conv.KeyPerParticipant = keyPerParticipant;
				UpdateItem(conv);

				OzChatClient.Instance.UpdateConversationKeysOnRelay(conv);
			}
		}
		#endregion

		#region Sending message

		public void SendMessageToP2PNetwork(OzConversation conv, OzMessage msg, bool shortLived = false)
		{
			// Returns here when every participant other than the sender was served locally, so the
			// chat network is not used.
			if (sendMessageToLocalRecipients(conv, msg))
				return;
			OzChatClient.Instance.SendMessageToChatNetwork_ThroughAccount(conv, msg, shortLived);
		}

		/// <summary>
		/// A participant on this station gets the message from the sender's connection, addressed
		/// to it (its conversation host hands it to the participant's chat account, or the routing
		/// to the participant). True when no participant is left for the chat network.
		/// </summary>
		bool sendMessageToLocalRecipients(OzConversation conv, OzMessage msg)
		{
			OzC sender = OzConnectionManager.Instance[CyneTraStrings.GetUsernameAndDomainWithoutStation(msg.FromConnection)];
			// A message that already names a ToConnection, or whose sender is not a local
			// connection, skips local delivery entirely.
			if (sender == null || !string.IsNullOrEmpty(msg.ToConnection))
				return false;
			bool allLocal = true;
			// Iterates over a snapshot of the participants. With no participants other than the
			// sender, allLocal stays true and nothing is sent anywhere.
			foreach (OzFriend p in conv.Participants.ToList())
			{
				if (p.ConnectionID == sender.ID)
					continue;
				if (!IsLocalRecipient(sender, p.ConnectionID + "@" + p.StationID))
				{
					allLocal = false;
					continue;
				}
				// Each local recipient gets its own fork, so setting the To fields does not change
				// the original message or the other copies.
				OzMessage m = msg.Fork();
				m.ToConnection = p.ConnectionID;
				m.ToAddress = p.Address;
				m.ToStation = p.StationID;
				sender.Msg.Out(new OzMessageDeliveryTask(m));
			}
			return allLocal;
		}

		#endregion

		#region Notifications

		public event System.EventHandler<OzEventArgs<OzConversation,OzMessage>> OnMessageAdded;
		public void CallOnMessageAdded(OzConversation conv, OzMessage msg)
		{
			OnMessageAdded.Raise(this, new OzEventArgs<OzConversation, OzMessage>(conv, msg), null);
		}

		public event System.EventHandler<OzEventArgs<OzConversation,OzMessage,OzFriend>> OnMessageViewed;
		public void CallOnMessageViewed(OzConversation conv, OzMessage msg, OzFriend viewedby)
		{
			OnMessageViewed.Raise(this, new OzEventArgs<OzConversation, OzMessage, OzFriend>(conv, msg, viewedby), null);
		}
		#endregion

		#region Class internal functions

		/// <summary>
		/// Local means the domain part is "localhost" and the station part is empty, "%" or this
		/// station's ID. A recipient equal to the sender's own ID is never treated as local.
		/// </summary>
		bool IsLocalRecipient(OzC senderUser,string recipient)
		{
			if (senderUser.ID == recipient)
				return false;

			string domain = CyneTraStrings.GetDomain(recipient);
			string station = CyneTraStrings.GetStation(recipient);
			
			if(domain != "localhost")
				return false;
			if (station == "" || station == "%" || station == OzFeatureMyComputer.StationID)
				return true;
			return false;
		}
		#endregion

		#region OzCollection implementation

		public static OzConversationManagerLocal Instance
		{
			get
			{
				// Double-checked locking: the lock is taken only while the instance is still null,
				// and the second check stops two threads from both creating it.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzConversationManagerLocal();
						}
					}
				}
				return _instance;
			}
		}
	
		/// <summary>
		/// Private, so the Instance property is the only way to obtain the manager. Construction
		/// registers it as the default OzConversation manager and stores conversations
		/// persistently.
		/// </summary>
		OzConversationManagerLocal()
		{
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzConversation), this, true);

			// don't let conversation disappear on app restart
			MakePersistent("P2P", "P2P_Conversations", "Conversation");
		}
		#endregion
	}
}
