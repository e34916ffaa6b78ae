/*
 * Runs the relay side of a peer-to-peer chat network. It receives protocol data units (PDUs) from
 * remote stations and keeps relay-side records of stations, domain controllers, friends,
 * friendships, availabilities, conversations and stored messages. It sends updates back out
 * through OzChatClient.Instance.MasterSendMessage. OnP2PMessageReceived is the single entry point
 * for PDUs and dispatches on the command string to handlers, which check the sender's address
 * against the PDU content before changing any manager. Availability changes are collected per
 * target station and sent as one batched update per station. Separately, PerformConnect opens a
 * TCP tunnel listener one port above the P2P listen port; each accepted connection moves through
 * states driven by #connect, #link and #opened instructions before its data is relayed to a paired
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using System.IO;
using System.Linq;
using Ozeki.Network;

namespace Ozeki
{
	/// <summary>
	/// Relay controller service, serializable by data contract and exposed to the P2P layer as a
	/// message endpoint; only one may exist per computer, which is enforced at initialization.
	/// </summary>
	[OzA_NiceTypeName("Relay controller", ShortName="Relay controller"),
     OzA_Description("The relay controller sets up connections between computers behind a firewall."),
     OzA_Icon("directory_server.svg")]
    [DataContract(Name = "OzRelayController", Namespace = "Ozeki")]
    /// <summary>
    /// Connection implementation to represent a relay controller. (server side)
    /// </summary>
    public class OzRelayController : OzChatService, IOzP2PMessageEndpoint
    {
		/// <summary>
		/// Port of the tunnel TCP listener; startTunnelRelay sets it to the configured P2P listen
		/// port plus one.
		/// </summary>
		private int listenPort;
        /// <summary>
        /// TCP server that accepts tunnel clients; created in createProtocolStackToListen and
        /// released through disconnectListener.
        /// </summary>
        private OzP_TCPServer _p;
		/// <summary>
		/// Key under which each tunnel connection's Tags holds its OzControlledTunnel; the data and
		/// disconnect handlers find the tunnel only through this tag.
		/// </summary>
		private const string TagName_Tunnel = "Tunnel";

		/// <summary>
		/// Returns the service end point. 
		/// I.E: 203.0.113.9:8045
		/// </summary>
		public string GetServiceEndPoint()
		{
			// Combines the default IP with the configured P2P listener port, not with listenPort
			// of the tunnel listener.
			return OzNetworkInfo.Instance.DefaultIP.ToString() + ":" + OzFeatureP2PTransport.GetConfiguredP2PListenerPort().ToString();
		}


        /// <summary>
        /// Domain names added through AddPrimaryDomain; null until PerformInitLoadedOrCreated3
        /// creates it, so AddPrimaryDomain must not run earlier, because lock on a null reference
        /// throws.
        /// </summary>
        private List<string> PrimaryDomains;

        /// <summary>
        /// Registers the specified domain. New stations joining the network, will only join if they are
        /// registered 
        /// </summary>
        public void AddPrimaryDomain(string domainName)
        {
            // The list itself is the lock object, so two concurrent callers cannot both pass the
            // Contains check and add the same domain twice.
            lock (PrimaryDomains)
            {
                //------ Critical region start
                if (PrimaryDomains.Contains(domainName)) return;
                PrimaryDomains.Add(domainName);
                //------- Critical region end
            }
        }         

		/// <summary>
		/// Updates the relay endpoint of the domain in the DNS if needed.
		/// </summary>
		public void UpdateDNS(OzSrvChat srv, bool force = false)
		{
			// When the feature flag is off, nothing is looked up or written.
			if (!OzFeatureP2P.UpdateDNSwhenRelayStarted) return;

			// Stays empty when no DNS record exists, which later skips the removal of a previous
			// relay station.
			string previousRelayStationID = "";
			// The record is read before any update, so the relay station ID registered before this
			// call is kept for the comparison below.
			OzChatDNSRecord dnsRecord = OzChatDNSClient.Instance.LookupDNSRecord(srv.Name, true);
			if (dnsRecord != null)
			{
				previousRelayStationID = dnsRecord.RelayStationID;
			}

			// force rewrites the record even when isDNSRecordUpToDate reports it current; a null
			// record is handed to that check unchanged.
			if (force || !srv.isDNSRecordUpToDate(dnsRecord))
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Updating relay endpoint in DNS. '" + OzFeatureMyComputer.StationID + "'");
				List<string> entries = srv.createDNSRecordEntries();
				// The entries come from srv and are written with the domain registration key from
				// its config.
				OzChatDNSClient.Instance.UpdateNewDNSRecord(srv.Name, entries, srv.Config.DomainRegKey);
			}

			//the previous relay station is no longer registered at the domain controller
			if (previousRelayStationID != OzFeatureMyComputer.StationID && !string.IsNullOrEmpty(previousRelayStationID))
			{
				// Runs even when the DNS record was already current: any previous relay that is
				// not this computer is dropped from the domain controller's registered stations.
				OzRegisteredStationInDomainControllerManager.Instance.Remove(previousRelayStationID, true);
			}
		}

		/// <summary>
		/// Singleton reference; assigned both by the Instance getter and by
		/// PerformInitLoadedOrCreated3.
		/// </summary>
		private static OzRelayController _instance;
		/// <summary>
		/// Lock object used only by the Instance getter.
		/// </summary>
		private static readonly object _sync = new object();
		/// <summary>
		/// Retrieves the singleton instance of the class. Creates an instance if neccessary.
		/// 
		/// return OzRelayController
		/// </summary>
		public static OzRelayController Instance
		{
			get {
				// Double-checked: the unlocked test avoids locking on every read, and the second
				// test inside the lock stops two threads that both saw null from creating two
				// controllers.
				if (_instance == null) { lock (_sync)
				{
					if (_instance != null) return _instance;
					_instance = OzRelayController.GetInstance();
				}} return _instance;
			}
		}
		
		/// <summary>
		/// This method is used to create an instance of the speficic class.
		/// 
		/// return OzRelayController
		/// </summary>
		private static OzRelayController GetInstance()
		{
            // A controller already held by the connection manager under the ID RelayController is
            // reused rather than duplicated.
            if (OzConnectionManager.Instance.ContainsKey("RelayController"))
            {
                return OzConnectionManager.Instance["RelayController"] as OzRelayController;
            }


			// Otherwise a new controller is created and added to the connection manager, so it is
			// managed like any other connection.
			OzRelayController ret = new OzRelayController();
			//Adds the class to the managed manager list.
			OzConnectionManager.Instance.Add(ret);
			return ret;
		}

		/// <summary>
		/// Default constructor of the class.
		/// </summary>
		private OzRelayController()
			: base("RelayController")
		{}

        /// <summary>
        /// Initializes the singleton instance, the primary domain list and the logging.
        /// </summary>
        protected override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            // A loaded controller arriving when one already exists is refused with an exception,
            // keeping one relay service per computer; a newly created one simply becomes the
            // singleton.
            if (createAction == OzCreateAction.Loaded && (_instance != null))
                throw new Exception("Cannot create multiple relay services on this computer.");

            _instance = this;
            PrimaryDomains = new List<string>();
            // Must run on every initialization because the log source used by all handlers is
            // created there.
            setupLogging();
        }

        protected override OzConnectionState InitConnectionState()
            {
                // Starts Disconnected; while the state is Disconnected, OnP2PMessageReceived drops
                // every PDU.
                return OzConnectionState.Disconnected;
            }

		/// <summary>
		/// Handles a received report: finds the conversation of the two parties, attaches a
		/// Delivered report to the matching stored message, then forwards the PDU to the parties'
		/// other connected stations.
		/// </summary>
		private void processFromChatClient_ChatMessage_Received(OzPDU_U2U_ChatMessage_Received pdu)
        {
            		OzFriend toUser = new OzFriend(pdu.ToConnection, pdu.ToAddress, pdu.ToStation);
            		OzFriend fromUser = new OzFriend(pdu.FromConnection, pdu.FromAddress, pdu.FromStation);

					// FindOrCreateConversation creates the conversation if it is missing, so an
					// unknown pair gets an empty conversation and the message lookup below then
					// finds nothing.
					OzConversation ozConversation = OzConversationManagerOfRelay.Instance.FindOrCreateConversation(new OzFriend[] { toUser, fromUser });

            	var ret = ozConversation.Messages[pdu.MessageID];
            	// A report for a message the relay never stored is logged and dropped without
            	// forwarding.
            	if (ret == null)
            	{
                	OzLogger.Log(this.LogSource,  LogLevel.Warn, "Could not find matching message for incoming recevied report. Message ID not found: " + pdu.MessageID);
                	return;
            	}
            
				var dr = new OzDeliveryReport();
				dr.DeliveryDate = pdu.GetReceivedDate();
				dr.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
				// Recorded as connection@station, e.g. a report received by connection c on
				// station S3 gives c@S3.
				dr.DeliveredToAddress = pdu.ReceivedByConnection + "@" + pdu.ReceivedByStation;
				
            	ret.AddToDeliveryReportList(dr);

            	this.forwardToConnectedFriends(pdu, toUser, fromUser);
        }


        /// <summary>
        /// Clears a conversation at the relay, stores a Clear-tagged notice in it and forwards the
        /// request to the parties' stations.
        /// </summary>
        private void processFromChatClient_Conversation_Clear(OzPDU_U2U_Conversation_Clear pdu)
        {
            if (!OzConversationManagerOfRelay.Instance.ContainsKey(pdu.ConversationID))
            {
                OzLogger.Log(this.LogSource, LogLevel.Warn, "Clear conversation request received. Could not find matching conversation. " + pdu.ConversationID);
                return;
            }

			OzFriend fromFriend = new OzFriend(pdu.FromConnection, pdu.FromAddress);
			OzFriend toFriend = new OzFriend(pdu.ToConnection, pdu.ToAddress);
			// The conversation ID must be the one derived from the sender and recipient named in
			// the PDU, so only a participant can clear a conversation.
			if (OzConversation.CreateID(new List<OzFriend>() {fromFriend, toFriend }) != pdu.ConversationID)
			{
				OzLogger.Log(this.LogSource, LogLevel.Warn, "Clear conversation request dropped. Conversation id is different from expected. " + fromFriend.ToString() + "," + toFriend.ToString());
				return;
			}

			OzConversation ozConversation = OzConversationManagerOfRelay.Instance[pdu.ConversationID];
			if (ozConversation == null)
			{
				return;
			}
			// Clear(true, true) empties the stored messages before the notice is added, so the
			// notice is the first message after the clear.
			ozConversation.Messages.Clear(true, true);

			// The notice text names the clearing party by its connection ID with optional address.
			string text = "Conversation cleared by " + fromFriend.GetConnectionIDWithOptionalAddress();
			
			OzMessage ozMessage = new OzMessage(pdu.FromConnection, pdu.FromAddress, pdu.ToConnection, pdu.ToAddress, text);
			ozMessage.Tags.AddTag("Clear");

			int destinationPosition;
			// The notice gets the next position and a relay submit report, like an ordinary
			// message.
			this.addChatMessageToConversationAtRelay(ozConversation, ozMessage, out destinationPosition);

            this.forwardToConnectedFriends(pdu, toFriend, fromFriend);

        }

		/// <summary>
		/// Handles a viewed report the same way as a received report, attaching an OzViewReport
		/// with the viewing station, connection, address and time.
		/// </summary>
		private void processFromChatClient_ChatMessage_Viewed(OzPDU_U2U_ChatMessage_Viewed pdu)
        {
            		OzFriend toUser = new OzFriend(pdu.ToConnection, pdu.ToAddress, pdu.ToStation);
            		OzFriend fromUser = new OzFriend(pdu.FromConnection, pdu.FromAddress, pdu.FromStation);

					OzConversation ozConversation = OzConversationManagerOfRelay.Instance.FindOrCreateConversation(new OzFriend[] { toUser, fromUser });

					var ret = ozConversation.Messages[pdu.MessageID];
            	if (ret == null)
            	{
                	OzLogger.Log(this.LogSource,  LogLevel.Warn, "Could not find matching message for incoming recevied report. Message ID not found: " + pdu.MessageID);
                	return;
            	}
            	var viewReport = new OzViewReport();
				viewReport.DateTimeOfView = pdu.GetViewedDate();
				viewReport.ViewedByStation = pdu.ViewedByStation;
				viewReport.ViewedByConnection = pdu.ViewedByConnection;
				viewReport.ViewedByAddress = pdu.ViewedByAddress;

            	ret.AddViewedReport(viewReport);

            	this.forwardToConnectedFriends(pdu, toUser, fromUser);
        }

	

        /// <summary>
        /// Stores an incoming chat message, acknowledges it to the sender's station and forwards it
        /// to both parties' other connected stations.
        /// </summary>
        private void processFromChatClient_ChatMessage(OzPDU_U2U_ChatMessage pdu)
        {
            OzMessage message = pdu.ToMessage();

            OzFriend toUser = new OzFriend(message.ToConnection, message.ToAddress, message.ToStation);
            OzFriend fromUser = new OzFriend(message.FromConnection, message.FromAddress, message.FromStation);
            
            //create new conversation if it doesn't exist and get the reference
            OzConversation ozConversation = OzConversationManagerOfRelay.Instance.FindOrCreateConversation(new OzFriend[] { toUser, fromUser });

            // Messages tagged ShortLived are neither stored nor acknowledged, but are still
            // forwarded below.
            if (!message.Tags.ContainsTag("ShortLived"))
            {
				//update LastMessagePosition of conversation
                int destinationPosition;
                // Assigns the position that the submit report returns to the sender.
                addChatMessageToConversationAtRelay(ozConversation, message, out destinationPosition);
				//send back report
				this.returnSubmitReport(pdu, message, destinationPosition.ToString());
            }

			// Copies the message tags, now including Position, back into the PDU so the receivers
			// see the position the relay assigned.
			pdu.UpdateTags(message.GetTags());
            this.forwardToConnectedFriends(pdu, toUser, fromUser);
        }

		/// <summary>
		/// Assigns the next position in the conversation: with LastPosition 7, position becomes 8,
		/// the conversation is saved with LastPosition 8 and the message is tagged Position=8.
		/// </summary>
		private void addChatMessageToConversationAtRelay(OzConversation conv, OzMessage message, out int position)
        {
			position = ++conv.LastPosition;
			// The conversation is saved right after the increment, so the next message continues
			// from the new value.
			OzConversationManagerOfRelay.Instance.UpdateItem(conv);
			
			message.Tags.AddTag("Position", position.ToString());
			
			// The submit report names this relay as RelayController@localhost@ followed by the
			// local station ID.
			var submitReport = new OzSubmitReport("RelayController@localhost@" + OzFeatureMyComputer.StationID, OzSubmitReport.SubmitStatusType.Submitted);
			message.AddSubmitReport(submitReport);

			//save the message into diaolg at the relay
			conv.Messages.AddOrUpdate(message);
		}

        /// <summary>
        /// Sends the received PDU to every station where either party has an availability, so the
        /// recipient and the sender's other terminals all receive it.
        /// </summary>
        private void forwardToConnectedFriends(OzPDU_U2U receivedpdu, OzFriend tof, OzFriend fromf)
        {
			//send to receiver
            OzAvailability[] fromf_avs = OzAvailabilityManagerOfRelay.Instance.FindAvailabilities( tof.ConnectionID, false);
			//send to yourself
			OzAvailability[] tof_avs = OzAvailabilityManagerOfRelay.Instance.FindAvailabilities(fromf.ConnectionID, false);
		
			// Concatenates the two arrays: with 2 and 3 availabilities the result has 5 entries,
			// the second array starting at index 2; a station listed for both parties is sent to
			// once per entry.
			OzAvailability[] avs = new OzAvailability[fromf_avs.Length + tof_avs.Length];
			Array.Copy(fromf_avs, avs, fromf_avs.Length);
			Array.Copy(tof_avs, 0, avs, fromf_avs.Length, tof_avs.Length);

            string sendersStationId = CyneTraStrings.GetStation(receivedpdu.FromConnectionAndStation);
            foreach (OzAvailability av in avs)
            {
		   	    // The station that sent the PDU is skipped, so it does not get its own PDU back.
		   	    if (av.StationID == sendersStationId) continue;
                OzP2PRemoteStation st = OzP2PRemoteStationManager.Instance.FindStation(av.StationID);
                // Unknown stations and stations not in Connected state are skipped; nothing is
                // queued for them here.
                if (st == null || st.ConnectionState != OzConnectionState.Connected) continue;
				string to = "ChatClient@localhost@" + st.StationID;
                // Each copy goes to the ChatClient service of that station with the station's
                // public key, using the PDU's original recipient address as the from address.
                OzChatClient.Instance.MasterSendMessage(this.LogSource, st.PublicKey, receivedpdu.ToConnectionAndStation, to, receivedpdu);
            }
        }

		/// <summary>
		/// Builds a Submitted PDU carrying the message ID, the conversation ID from the
		/// Conversation tag, the accepted time and the position, and sends it to the station the
		/// original PDU came from.
		/// </summary>
		private void returnSubmitReport(OzPDU_U2U_ChatMessage receivedpdu, OzMessage message, string position)
		{
			OzPDU_U2U_ChatMessage_Submitted pdu = new OzPDU_U2U_ChatMessage_Submitted();
			pdu.FromConnection = message.FromConnection;
			pdu.FromConnectionAndStation = message.FromConnection + "@" + message.ToStation;
			pdu.FromStation = message.FromStation;
			pdu.FromAddress = message.FromAddress;
			pdu.ToConnection = message.ToConnection;
			pdu.ToStation = message.ToStation;
			pdu.ToConnectionAndStation = message.ToConnection + "@" + message.ToStation;
			pdu.ToAddress = message.ToAddress;
			pdu.ConversationID = message.Tags.GetTag("Conversation");
			pdu.MessageID = message.ID;
			pdu.SetSubmitAcceptedDate(OzDateTime.Now);
			pdu.PositionInDialog = position;

			string stationOfSender = CyneTraStrings.GetStation(receivedpdu.FromConnectionAndStation);
            OzP2PRemoteStation st = OzP2PRemoteStationManager.Instance.FindStation(stationOfSender);
			// No report is sent when the sender's station has no record.
			if (st == null) return;
			OzChatClient.Instance.MasterSendMessage(this.LogSource, st.PublicKey, receivedpdu.ToConnectionAndStation, receivedpdu.FromConnectionAndStation, pdu);
		}

		/// <summary>
		/// Applies each friendship in the PDU to the relay's friendship store; the changed flags
		/// are not used here.
		/// </summary>
		private void processFromUser_FriendInfo(OzPDU_U2U_FriendInfo pdu)
        {
			OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Friend info received from '" + pdu.FromConnectionAndStation + "'.");

			var friendships = pdu.GetFriendshipList();
			bool friendlistChanged;
			bool friendshipChanged;
			foreach (OzFriendship fi in friendships)
			{
				OzFriendshipManagerOfRelay.Instance.UpdateFriendship(fi, out friendlistChanged, out friendshipChanged);
			}
		}

		/// <summary>
		/// Reconciles per-participant conversation keys: the first key list received is adopted,
		/// and the relay's stored list is then returned to the sender.
		/// </summary>
		private void processFromChatClient_ConversationKeys(OzPDU_U2U_Conversation_Keys pdu)
        {
			OzConversation conv = this.findConversationForKeys(pdu);
			if (conv == null) return;

			var newKeys = pdu.ToEncryptedKeys();
			// An empty or missing key list changes nothing and gets no reply.
			if (newKeys == null || newKeys.Count == 0) return;

			bool createdNow = false;
			// Only a conversation with no keys adopts the incoming list; a stored list is never
			// replaced here.
			if (conv.KeyPerParticipant.Count == 0)
			{
				conv.KeyPerParticipant = newKeys;
				OzConversationManagerOfRelay.Instance.UpdateItem(conv);
				createdNow = true;
			}

			// When the list was just adopted, or the incoming one differs from the stored one,
			// every participant is sent the stored keys so that all agree on them.
			if (createdNow || !conv.keyListMatches(newKeys))
			{
				this.replyWithRSAKeysOfConversationToAllParticipants(conv, pdu);
			}
			// The sender always receives the stored list, even when it matched.
			this.replyWithRSAKeysOfConversation(conv, pdu);
		}

		/// <summary>
		/// Sends the stored key list to every station where any key holder has an availability;
		/// stations are skipped only when unknown or Disconnected, not merely when not Connected.
		/// </summary>
		private void replyWithRSAKeysOfConversationToAllParticipants(OzConversation conv, OzPDU_U2U_Conversation_Keys pdu)
        {
            OzPDU_U2U_Conversation_Keys rsaKeyPdu = new OzPDU_U2U_Conversation_Keys(conv);

			foreach (var kvp in conv.KeyPerParticipant)
			{
				// Participants are rebuilt from the key dictionary's keys, which are friend IDs.
				OzFriend f = OzFriend.CreateFromID(kvp.Key);

				//send to receiver
            	foreach(OzAvailability av in OzAvailabilityManagerOfRelay.Instance.FindAvailabilities( f.ConnectionID, false))
            	{
					string stationID = av.StationID;
            		OzP2PRemoteStation st = OzP2PRemoteStationManager.Instance.FindStation(stationID);
            		if (st == null ) continue;
					if (st.ConnectionState == OzConnectionState.Disconnected) continue;
            		string from = pdu.ToConnectionAndStation;
            		string to = "ChatClient@localhost@" + stationID;
            		OzChatClient.Instance.MasterSendMessage(this.LogSource, st.PublicKey, from, to, rsaKeyPdu);
				}
			}
		}

		/// <summary>
		/// Sends the stored key list back to the station of the PDU's sender, with from and to
		/// swapped relative to the request.
		/// </summary>
		private void replyWithRSAKeysOfConversation(OzConversation conv, OzPDU_U2U_Conversation_Keys pdu)
        {
            OzPDU_U2U_Conversation_Keys rsaKeyPdu = new OzPDU_U2U_Conversation_Keys(conv);

			string senderStationID = CyneTraStrings.GetStation(pdu.FromConnectionAndStation);

            OzP2PRemoteStation st = OzP2PRemoteStationManager.Instance[senderStationID];
            if (st == null) return;
            string from = pdu.ToConnectionAndStation;
            string to = pdu.FromConnectionAndStation;
            OzChatClient.Instance.MasterSendMessage(this.LogSource, st.PublicKey, from, to, rsaKeyPdu);
		}

		/// <summary>
		/// Finds the conversation by ID; if it is unknown, creates one from the participants listed
		/// in the PDU, or returns null when the PDU lists none.
		/// </summary>
		private OzConversation findConversationForKeys(OzPDU_U2U_Conversation_Keys pdu)
		{
			//search conversation on id
			OzConversation conv = OzConversationManagerOfRelay.Instance[pdu.ConversationID];
			if (conv != null) return conv;

			//try to create one from information
			List<OzFriend> people = pdu.ToParticipants();
			if (people == null || people.Count == 0) return null;

			conv = OzConversationManagerOfRelay.Instance.FindOrCreateConversation(people, true);
			return conv;
		}
		
		/// <summary>
		/// Handles a hole-punch request by exchanging endpoints between the initiating and target
		/// stations.
		/// </summary>
		private void processFromUser_Punch(OzPDU_U2U_Punch pdu)
		{
			OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Punch request received from '" + pdu.FromConnectionAndStation + "'.");

			this.sendPingRequestTo(pdu.InitiatingStation, pdu.TargetStation);
		}

		/// <summary>
		/// Each station is sent the other's ID, public key and remote endpoint as seen on the
		/// relay's link, so both can try to reach each other directly.
		/// </summary>
		private void sendPingRequestTo(string initiatingStation, string targetStation)
		{
			//get network info about initiating station
			OzP2PLink initiatingStation_link = OzFeatureP2PS2S.S2S_LinkAvailability.GetLink(initiatingStation);
			// All four lookups run before anything is sent, so either both stations get a ping or
			// neither does.
			if (initiatingStation_link == null)
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Punch request not completed. Link not found for station '" + initiatingStation + "'.");
				return;
			}
			OzP2PRemoteStation initiatingStation_his = OzP2PRemoteStationManager.Instance.FindStation(initiatingStation);
			if (initiatingStation_his == null)
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Punch request not completed. Registration not found for station '" + initiatingStation + "'.");
				return;
			}

			//get network info about target station
			OzP2PLink targetStation_link = OzFeatureP2PS2S.S2S_LinkAvailability.GetLink(targetStation);
			if (targetStation_link == null)
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Punch request not completed. Link not found for station '" + targetStation + "'.");
				return;
			}
			OzP2PRemoteStation targetStation_his = OzP2PRemoteStationManager.Instance.FindStation(targetStation);
			if (targetStation_his == null)
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Punch request not completed. Registration not found for station '" + targetStation + "'.");
				return;
			}


			// Both pings are sent from the relay's own address on this station.
			string from = "RelayController@localhost@" + OzFeatureMyComputer.StationID;


			//send endpoint of init station to target station
			var pdu_ping_to_target = new OzPDU_U2U_Ping();
			pdu_ping_to_target.StationID = initiatingStation;
			pdu_ping_to_target.StationPublicKey = initiatingStation_his.PublicKey;
			pdu_ping_to_target.StationEndpoint = initiatingStation_link.RemoteEndPoint;
			string to_for_target = "ChatClient@localhost@" + targetStation;
			// The ping describing the initiator goes to the target, sent with the target's public
			// key; the mirror ping follows.
			OzChatClient.Instance.MasterSendMessage(this.LogSource, targetStation_his.PublicKey, from, to_for_target, pdu_ping_to_target);


			//send endpoint of target station to init station
			var pdu_ping_to_init = new OzPDU_U2U_Ping();
			pdu_ping_to_init.StationID = targetStation;
			pdu_ping_to_init.StationPublicKey = targetStation_his.PublicKey;
			pdu_ping_to_init.StationEndpoint = targetStation_link.RemoteEndPoint;
			string to_for_init = "ChatClient@localhost@" + initiatingStation;
			OzChatClient.Instance.MasterSendMessage(this.LogSource, initiatingStation_his.PublicKey, from, to_for_init, pdu_ping_to_init);
		}

		/// <summary>
		/// Deletes a friendship on request of one of its two members, informs the target's stations
		/// and removes friends left without friendships.
		/// </summary>
		private void processFromUser_FriendshipDeleteRequest(OzPDU_U2U_FriendshipDeleteRequest pdu)
        {
			OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Friendship delete request received from '" + pdu.InitiatingFriendID + "' to '" + pdu.TargetFriendID + "'.");

			OzFriend initiatingFriend = OzFriend.CreateFromID(pdu.InitiatingFriendID);
			OzFriend targetFriend = OzFriend.CreateFromID(pdu.TargetFriendID);

			// The sender is reduced to user@domain, e.g. u@d@S1 gives u@d, and compared without
			// regard to case against both friend connection IDs.
			string senderID = CyneTraStrings.GetUsername(pdu.FromConnectionAndStation) + "@" + CyneTraStrings.GetDomain(pdu.FromConnectionAndStation);
			if (!String.Equals(initiatingFriend.ConnectionID, senderID, StringComparison.OrdinalIgnoreCase) &&
				!String.Equals(targetFriend.ConnectionID, senderID, StringComparison.OrdinalIgnoreCase))
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Warn, "[RelayController] Friendship delete request dropped because the sender is not a member of the friendship");
				return;
			}

			// The target's stations are notified before the local records are removed.
			this.notifyStationOfTargetFriend(targetFriend, pdu);
			
			this.removeFriendShipAtRelay(initiatingFriend, targetFriend);

			// Also removes the friendship from the client-side managers on this computer.
			this.removeFriendShipAtClient(initiatingFriend, targetFriend);
		}

		/// <summary>
		/// Forwards the delete request to every station where the target friend has an
		/// availability, sent from this service's ID on the local station.
		/// </summary>
		private void notifyStationOfTargetFriend(OzFriend targetFriend, OzPDU_U2U_FriendshipDeleteRequest pdu)
		{
			//forward request to target friend clients
			var avs = OzAvailabilityManagerOfRelay.Instance.Select().Where(x => x.Matches(targetFriend)).Query();
			foreach(var av in avs)
			{
				string to = OzChatClient.StaticID + "@" + av.StationID;
				string from = this.ID + "@" + OzFeatureMyComputer.StationID;
				OzChatClient.Instance.MasterSendMessage(this.LogSource, av.RSAPublicKey, from, to, pdu);
			}
		}

		/// <summary>
		/// Removes the friendship from the client-side store if it is present, then removes each
		/// friend that has no friendship left.
		/// </summary>
		private void removeFriendShipAtClient(OzFriend initiatingFriend, OzFriend targetFriend)
		{

			if (OzFriendshipManagerOfClient.Instance.FindFriendship(initiatingFriend, targetFriend) != null)
			{
				OzFriendshipManagerOfClient.Instance.RemoveFriendship(initiatingFriend, targetFriend);
			}

			this.removeFriendIfHeIsNoLongerRelevantAtClient(initiatingFriend);
			this.removeFriendIfHeIsNoLongerRelevantAtClient(targetFriend);
		}

		/// <summary>
		/// Removes or keeps the relay's friendship record depending on whether the other member has
		/// already blocked the initiator.
		/// </summary>
		private void removeFriendShipAtRelay(OzFriend initiatingFriend, OzFriend targetFriend)
		{
			OzFriendship fi = OzFriendshipManagerOfRelay.Instance.FindFriendship(initiatingFriend, targetFriend);
			if (fi != null)
			{
				bool isLast = false;
				// isLast is true when the member other than the initiator has Blocked access, e.g.
				// Friend1 is the initiator and AccessAllowedByFriend2 is Blocked; then the record
				// is kept with a new Updated time instead of being deleted.
				if (fi.Friend1.ID == initiatingFriend.ID && fi.AccessAllowedByFriend2 == OzAccessType.Blocked)
				{
					isLast = true;
				}
				if (fi.Friend2.ID == initiatingFriend.ID && fi.AccessAllowedByFriend1 == OzAccessType.Blocked)
				{
					isLast = true;
				}

				if (isLast)
				{
					fi.Updated = OzDateTime.Now;
					bool friendlistChanged;
					bool friendshipChanged;
					OzFriendshipManagerOfRelay.Instance.UpdateFriendship(fi, out friendlistChanged, out friendshipChanged);
				}
				else
				{
					OzFriendshipManagerOfRelay.Instance.RemoveFriendship(initiatingFriend, targetFriend);
				}
			}
			// Both friends are checked for removal even when no friendship record was found.
			this.removeFriendIfHeIsNoLongerRelevantAtRelay(initiatingFriend);
			this.removeFriendIfHeIsNoLongerRelevantAtRelay(targetFriend);
		}

		/// <summary>
		/// Deletes a friend from the relay's friend store once no friendship refers to it, except
		/// friends whose home station or home relay is this computer.
		/// </summary>
		private void removeFriendIfHeIsNoLongerRelevantAtRelay(OzFriend friend)
		{
			//never delete friends for the relay's station
			string station = friend.getHomeStationID();
			string relay = friend.getHomeRelayID();

			if (station == OzFeatureMyComputer.StationID) return;
			if (relay == OzFeatureMyComputer.StationID) return;

			//if there are still friendsips of him, just return
			if (OzFriendshipManagerOfRelay.Instance.GetFriendshipsOf(friend).Count > 0) return;

			//remove, as he has no friendship anymore
			OzFriendManagerOfRelay.Instance.Remove(friend);
		}

		/// <summary>
		/// Same removal rule as for the relay store, applied to the client-side friend and
		/// friendship managers.
		/// </summary>
		private void removeFriendIfHeIsNoLongerRelevantAtClient(OzFriend friend)
		{
			//never delete friends for themself
			string station = friend.getHomeStationID();
			string relay = friend.getHomeRelayID();

			if (station == OzFeatureMyComputer.StationID) return;
			if (relay == OzFeatureMyComputer.StationID) return;

			//if there are still friendsips of him, just return
			if (OzFriendshipManagerOfClient.Instance.GetFriendshipsOf(friend).Count > 0) return;

			//remove, as he has no friendship anymore
			OzFriendManagerOfClient.Instance.Remove(friend);
		}

        /// <summary>
        /// Deletes a friend record, accepted only from the friend's own station, after notifying
        /// the stations of the friend's friends.
        /// </summary>
        private void processFromUser_FriendDeleteRequest(OzPDU_U2U_FriendDeleteRequest pdu)
        {
			OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Friend delete request received for '" + pdu.FriendID + "'.");

			OzFriend friend = OzFriend.CreateFromID(pdu.FriendID);

			//only accept if it comes from the stated friend
			if (CyneTraStrings.GetStation(pdu.FromConnectionAndStation) != friend.StationID)
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Error, "[RelayController] Friend delete request not authorized for '" + pdu.FriendID + "'. It did not come from the friend's home station.");
				return;
			}

			this.notifyRelevantStations_FriendDeleteRequest(friend, pdu);

			OzFriendManagerOfRelay.Instance.Remove(friend);
        }

		/// <summary>
		/// Collects the distinct home stations of the friend's friends, leaving out this computer
		/// and empty IDs, and sends the PDU to each one that is known and not Disconnected.
		/// </summary>
		private void notifyRelevantStations_FriendDeleteRequest(OzFriend friend, OzPDU_U2U_FriendDeleteRequest pdu)
		{
			//find relevant stations
			List<string> stationIDs = new List<string>();
			foreach(var f in OzFriendshipManagerOfRelay.Instance.GetFriendsOf(friend))
			{
				string t_stationID = f.getHomeStationID();
				if (t_stationID == OzFeatureMyComputer.StationID) continue;
				if (string.IsNullOrEmpty(t_stationID)) continue;
				// Deduplicates, so a station hosting several of the friends gets one copy.
				if (stationIDs.Contains(t_stationID)) continue;
				stationIDs.Add(t_stationID);
			}

			//send notifications
			foreach(string stationID in stationIDs)
			{
				OzP2PRemoteStation st = OzP2PRemoteStationManager.Instance.FindStation(stationID);
				if (st == null) continue;
				if (st.ConnectionState == OzConnectionState.Disconnected) continue;
				
				string from = this.ID + "@" + OzFeatureMyComputer.StationID;
				string to = OzChatClient.StaticID + "@" + stationID;
				OzChatClient.Instance.MasterSendMessage(this.LogSource, st.PublicKey, from, to, pdu);
			}
		}

        /// <summary>
        /// Forwards a friend search to the station named in the query, or answers with an empty
        /// response when that station is unreachable.
        /// </summary>
        private void processFromUser_FriendSearchRequest(OzPDU_U2U_FriendSearchRequest pdu)
        {
			OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Friend search request received. Query:  '" + pdu.SearchQuery + "' ");

			//forward request to related friend station
            		if (!pdu.SearchQuery.Contains("@localhost@")) {
                		// Queries without @localhost@ end here with no reply.
                		return;
            		}

			string username;
			string domain;
			string station;
            		CyneTraStrings.GetUsernameAndDomainAndStation(pdu.SearchQuery, out username, out domain, out station);
			
            		int posOfFirstAt = pdu.SearchQuery.IndexOf("@");
			// Takes everything from the first @; e.g. u@localhost@S9 gives @localhost@S9, so the
			// forward goes to ChatClient@localhost@S9.
			string serviceName = pdu.SearchQuery.Substring(posOfFirstAt);

			OzP2PRemoteStation st = OzP2PRemoteStationManager.Instance.FindStation(station);
            		// An unknown or not Connected target station gets an empty response that
            		// echoes the query, sent back with the public key carried in the request.
            		if (st == null || (st.ConnectionState != OzConnectionState.Connected)) {
				OzPDU_U2U_FriendSearchResponse pduResp = new OzPDU_U2U_FriendSearchResponse();
				pduResp.SearchQuery = pdu.SearchQuery;
				OzChatClient.Instance.MasterSendMessage(this.LogSource, pdu.RSAPublicKey, pdu.ToConnectionAndStation, pdu.FromConnectionAndStation, pduResp);
                		return;
            		}

			string to = "ChatClient" + serviceName;
			// The forwarded request keeps the searcher's address as from, so the target station
			// can answer the searcher directly.
			OzChatClient.Instance.MasterSendMessage(this.LogSource, st.PublicKey, pdu.FromConnectionAndStation, to, pdu);
        }

		/// <summary>
		/// Sends one AvailabilityUpdate per station with all availabilities collected for it,
		/// skipping stations that isStationConnected rejects.
		/// </summary>
		private void sendNotificationsAboutAvailability(Dictionary<string, List<OzAvailability>> stations)
		{
			foreach(var stationToNotifyKVP in stations)
			{
				string stationID = stationToNotifyKVP.Key;
				string stationPublicKey;
				bool isStationConnected = this.isStationConnected(stationID, out stationPublicKey);
				if (!isStationConnected) continue;

				var av_pdu = new OzPDU_U2U_AvailabilityUpdate(stationToNotifyKVP.Value);
				OzChatClient.Instance.MasterSendMessage(this.LogSource, stationPublicKey, "RelayController@localhost@" + OzFeatureMyComputer.StationID, "ChatClient@localhost@" + stationID, av_pdu);
			}
		}

		/// <summary>
		/// Reports whether a station can be sent to and returns the key to use; the local station
		/// always qualifies, with this computer's own public key.
		/// </summary>
		private bool isStationConnected(string stationID, out string publicKeyOfStation)
		{
			publicKeyOfStation = "";
			if (stationID == OzFeatureMyComputer.StationID)
			{
				publicKeyOfStation = OzFeatureEncryption.RSAKey.PublicKey;
				return true;
			}

			OzConnectionDescription linkInfo = OzFeatureP2P.S2S_LinkAvailability.GetLinkInformation(stationID);
			// Other stations qualify unless the link is AssumeDisconnected, and only when the link
			// carries a non-empty public key; otherwise false is returned.
			if (linkInfo.ConnectionReliability == OzConnectionReliability.AssumeDisconnected) return false;
			publicKeyOfStation = linkInfo.PublicKey;
			if (string.IsNullOrEmpty(publicKeyOfStation)) return false;
			return true;
		}

        /// <summary>
        /// Processes a station's availability report: stores and announces changes, removes what an
        /// authoritative report leaves out, and resends friend info when the report held something
        /// new.
        /// </summary>
        private void processFromChatClient_AvailabilityUpdate(OzPDU_U2U_AvailabilityUpdate pdu)
        {
			string username;
			string domain;
			string stationID;
			// Only the station part of the sender address is used afterwards.
			CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out username, out domain, out stationID);

			//collect availability information
			List<OzAvailability> avs = pdu.GetFriendAvailabilities();

			//update availability, notify relevant parties - also get if the message contains new info for the relay
			bool unknownAvRecieved;
			this.registerAvailabiltyInformation_NotifyStations(stationID, avs, out unknownAvRecieved);

			//if we are sure this is a complete list, delete avs that wasn't included
			if (pdu.Authoritive == "True")
			{
				// Runs only when Authoritive is exactly the string True.
				this.removeFriendsIfTheyAreNoLongerRelevant(stationID, avs);
			}

			//if the authoritive station sent us info we did not have, reply with all friendship/friendinfo - it will only send as much as needed
			if (unknownAvRecieved) 
				this.sendFriendInfoToSenderStation(pdu);
		}

		/// <summary>
		/// Runs each reported availability through the update path, collecting stations to notify,
		/// and then sends the batches in one pass.
		/// </summary>
		private void registerAvailabiltyInformation_NotifyStations(string fromStation, List<OzAvailability> avs, out bool unknownAvRecieved)
		{
			var stationsToNotify = new Dictionary<string, List<OzAvailability>>();
			unknownAvRecieved = false;
			foreach (var av in avs)
			{
				//find if it is unknown, yet
				bool isUnknownAv = this.isUnknownAvailability(fromStation, av);

				//process av info
				bool create;
				// Runs after the unknown check because it stores the availability, after which the
				// availability would no longer count as unknown.
				this.process_AvailabilityUpdateRecord(av, fromStation, stationsToNotify, out create);

				//see if the authoritive station had offered any new info
				unknownAvRecieved = unknownAvRecieved || (isUnknownAv && create);
			}

			// At this point unknownAvRecieved is true only if some availability was both unstored
			// before and created by the update; batches are sent only when at least one station
			// was queued.
			if (stationsToNotify.Count == 0) return;
			this.sendNotificationsAboutAvailability(stationsToNotify);
		}

		/// <summary>
		/// Applies the same guest, ChatClient and station filters as
		/// process_AvailabilityUpdateRecord, then reports whether no stored availability matches.
		/// </summary>
		private bool isUnknownAvailability(string fromStation, OzAvailability av)
		{
			if (av.ConnectionID.StartsWith("guest@localhost")) return false;
			if (av.ConnectionID.StartsWith("ChatClient@localhost")) return false;
			if (fromStation != av.StationID) return false;
			
			var dbav = OzAvailabilityManagerOfRelay.Instance.Select().Where(x => x.Matches(av)).Query();
			if (dbav.Count > 0) return false;

			return true;
		}

		/// <summary>
		/// Stores one reported availability and, if it changed, queues notifications for the
		/// interested stations; create tells whether a new record was made.
		/// </summary>
		private void process_AvailabilityUpdateRecord(OzAvailability av, string fromStation, Dictionary<string, List<OzAvailability>> stationsToNotify, out bool create)
		{
			create = false;

			//ignore guests, ignore chatclient
			if (av.ConnectionID.StartsWith("guest@localhost")) return;
			if (av.ConnectionID.StartsWith("ChatClient@localhost")) return;

			//if station not the same as reporter station = ERROR
			if (fromStation != av.StationID)
			{
				// A station may only report availabilities for itself; reports about other
				// stations are logged and ignored.
				OzLogger.Log(this.LogSource, LogLevel.Warn, "[RelayController] Friend availability update not accepted for other stations. (" + fromStation + ", " + av.StationID + ")");
				return;
			}
			
			bool changed;
			OzAvailability dbAv = OzAvailabilityManagerOfRelay.Instance.UpdateAvailability(av, out create, out changed);
			OzAvailabilityManagerOfRelay.Instance.UpdateRSAKeys(av);
			// UpdateRSAKeys runs for both the reported record and the stored one.
			OzAvailabilityManagerOfRelay.Instance.UpdateRSAKeys(dbAv);

			// Unchanged availabilities produce no log entry and no notification.
			if (!changed) return;
			OzLogger.Log(this.LogSource,  LogLevel.Info, "Availability update: " + av.ToString());	
			this.notifyRelevantPartiesAboutAvailabilityUpdate(av, stationsToNotify);
		}

		/// <summary>
		/// Order matters: the station key is refreshed and the friend record ensured before the
		/// update is logged and queued for the user's other terminals and for the friends.
		/// </summary>
		private void notifyRelevantPartiesAboutAvailabilityUpdate(OzAvailability av, Dictionary<string, List<OzAvailability>> stationsToNotify)
		{
			updateStationPublicKeyIfNeeded(av);

			OzFriend avf;
			bool localhostDomain;
			this.identifyFriend(av, out avf, out localhostDomain);

			this.logAvailabilityUpdate(av, avf);

			this.notifyOtherTerminalsAboutAvailabilityUpdate(av, avf, stationsToNotify);

			this.notifyFriendsAboutAvailabilityUpdate(av, avf, stationsToNotify);
		}

		/// <summary>
		/// Sends the availability to other clients with same service id on other stations. 
		/// Does not send if friend is guest, ChatClient.
		/// </summary>
		private void notifyOtherTerminalsAboutAvailabilityUpdate(OzAvailability av, OzFriend avf, Dictionary<string, List<OzAvailability>> stationsToNotify)
		{
			//don't inform sombody about his own availability
			if (avf.Domain == "localhost") return;

			// Selects every stored availability of the same connection on other stations; each
			// such station gets the update.
			var avs = OzAvailabilityManagerOfRelay.Instance.Select().Where(x => x.ConnectionID == avf.ConnectionID && x.StationID != av.StationID).Query();

			foreach(var record in avs)
			{
				addAvailabilityToNotificationList(av, record.StationID, stationsToNotify);
			}
		}

		/// <summary>
		/// For each friend, queues the update for the friend's home relay and for every station
		/// where the friend has an availability, except the reporting station.
		/// </summary>
		private void notifyFriendsAboutAvailabilityUpdate(OzAvailability av, OzFriend avf, Dictionary<string, List<OzAvailability>> stationsToNotify)
        {
            List<OzFriend> friends = OzFriendshipManagerOfRelay.Instance.GetFriendsOf(avf);

            foreach (OzFriend friend in friends)
            {
                notifyHomeRelayOfFriend(av, friend, stationsToNotify);
                var friendsAvailability = OzAvailabilityManagerOfRelay.Instance.GetAvailability(friend);    
                foreach (var record in friendsAvailability)
                {
                    if (record.StationID == av.StationID) continue;
					addAvailabilityToNotificationList(av, record.StationID, stationsToNotify); 
                }
            }            
        }

		/// <summary>
		/// Sends the availability of friend to his home relay's station, unless it is localhost.
		/// </summary>
		private void notifyHomeRelayOfFriend(OzAvailability av, OzFriend friend, Dictionary<string, List<OzAvailability>> stationsToNotify)
		{
			// Friends with StationID % or domain localhost have no home relay to notify.
			if (friend.StationID == "%") return;
			if (friend.Domain == "localhost") return;

			// The home relay is the domain controller station taken from the domain's DNS record;
			// without a record nothing is queued.
			OzChatDNSRecord dns = OzChatDNSClient.Instance.LookupDNSRecord(friend.Domain, true);
			if (dns == null)
			{
				return;
			}
			string relayStationID = dns.DomainControllerStationID;
			addAvailabilityToNotificationList(av, relayStationID, stationsToNotify);
		}

		/// <summary>
		/// Adds av to the station's batch, creating the batch on first use and skipping an av
		/// already in it, so a station reached through several friends gets the update once.
		/// </summary>
		private void addAvailabilityToNotificationList(OzAvailability av, string stationID, Dictionary<string, List<OzAvailability>> notificationList)
		{
			if (!notificationList.ContainsKey(stationID))
			{
				notificationList.Add(stationID, new List<OzAvailability>());
			}
			if (!notificationList[stationID].Contains(av))
			{
				notificationList[stationID].Add(av);
			}
		}

		/// <summary>
		/// Derives the friend from the availability and makes sure the relay's friend store holds
		/// it, so the friendship lookups that follow can find it.
		/// </summary>
		private void identifyFriend(OzAvailability av, out OzFriend friend, out bool localhostDomain)
		{
			friend = av.GetFriend();

			string domain = CyneTraStrings.GetDomain(friend.ConnectionID);
			localhostDomain = domain == "localhost";
			OzFriendManagerOfRelay.Instance.FindOrCreateFriend(friend);
		}

		/// <summary>
		/// Creates the remote station record if needed and overwrites its public key with the one
		/// in the availability when they differ, logging a warning.
		/// </summary>
		private void updateStationPublicKeyIfNeeded(OzAvailability station)
		{
			OzP2PRemoteStation record = OzP2PRemoteStationManager.Instance.FindOrCreateRemoteStation(station.StationID);
			if (record.PublicKey != station.RSAPublicKey)
			{
				record.PublicKey = station.RSAPublicKey;
				OzLogger.Log(new OzLogSource[] { this.LogSource, record.M.LogSource }, LogLevel.Warn, "[RelayController] Station RSA public key updated. Why?");
				OzP2PRemoteStationManager.Instance.UpdateItem(record);
			}
		}

		/// <summary>
		/// Treats the report as the complete list for stationID: every stored availability of that
		/// station whose friend is not among the reported ones is deleted.
		/// </summary>
		private void removeFriendsIfTheyAreNoLongerRelevant(string stationID, List<OzAvailability> avs)
        {
			List<OzFriend> friendsToActuallyRemove = new List<OzFriend>();
			foreach(var av in avs)
			{
				var friend = av.GetFriend();
				// Holds the friends of the reported availabilities; stored availabilities matching
				// any of them are kept.
				friendsToActuallyRemove.Add(friend);
			}

			List<OzAvailability> toRemove = new List<OzAvailability>();
			var dbAvs = OzAvailabilityManagerOfRelay.Instance.Select().Query();
			List<OzFriend> friends = new List<OzFriend>();
			// Example: stored availabilities a, b and c on S1 with a report of a and b removes c;
			// availabilities on other stations are untouched.
			foreach(var dbav in dbAvs)
			{
				//do not mind availabilities for other stations
				if (dbav.StationID != stationID) continue;

				//check if contains
				if (dbav.MatchesAnyOf(friendsToActuallyRemove)) continue;
			
				//remove
				toRemove.Add(dbav);
				friends.Add(dbav.GetFriend());
			}

			//first remove friends
			foreach(var dbf in friends)
			{
				// Only friends whose home station is the reporting station are announced as
				// deleted and removed; the others lose just their availability.
				if (dbf.getHomeStationID() != stationID) continue;
				OzPDU_U2U_FriendDeleteRequest pdu = new OzPDU_U2U_FriendDeleteRequest(dbf.ID);
				this.notifyRelevantStations_FriendDeleteRequest(dbf, pdu);
				OzFriendManagerOfRelay.Instance.Remove(dbf);
			}

			//then remove availabilities
			OzAvailabilityManagerOfRelay.Instance.Remove(toRemove, true);
        }


		/// <summary>
		/// Appends a history entry with the availability's connection, station, state, state info
		/// and the current time.
		/// </summary>
		private void logAvailabilityUpdate(OzAvailability station, OzFriend friend)
		{
			var avl = new OzAvailabilityLog();
			avl.ConnectionID = station.ConnectionID;
			avl.StationID = station.StationID;
			avl.Date = OzDateTime.Now;
			avl.ConnectionState = station.ConnectionState;
			avl.ConnectionStateInfo = station.ConnectionStateInfo;
			OzAvailabilityLogManager.Instance.Add(avl);
		}

		/// <summary>
		/// Answers a friend-info request with the same reply that follows station registration.
		/// </summary>
		private void processFromUser_FriendinfoRequest(OzPDU_U2U_FriendInfoRequest pdu)
        {
			OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Friendinfo request received from '" + pdu.FromConnectionAndStation + "'.");
			this.sendFriendInfoToSenderStation(pdu);
        }

		/// <summary>
		/// Collects every non-blocked friendship involving any connection available on the sender's
		/// station and sends them with availabilities, marked authoritative, back to that station.
		/// </summary>
		private void sendFriendInfoToSenderStation(OzPDU_U2U pdu)
        {
			//get friends of station
			string fromDomain; string fromUser; string fromStationID;
			CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out fromUser, out fromDomain, out fromStationID);
			OzFriend initFriend = new OzFriend(fromUser + "@" + fromDomain);

			List<OzFriendship> friends = new List<OzFriendship>();
			foreach (var av in OzAvailabilityManagerOfRelay.Instance.Select().Where(x => x.StationID == fromStationID).Query())
			{
				OzFriend friend = av.GetFriend();
				// Duplicates are skipped, so a friendship between two users on the same station is
				// sent once.
				foreach (var friendship in OzFriendshipManagerOfRelay.Instance.Select().Where(x => x.Matches(friend)).Query())
				{
					if (friends.Contains(friendship)) continue;
					if (friendship.IsBlocked()) continue;
					friends.Add(friendship);
				}
			}

			// The reply is built from the selected friendships and the relay's availability store
			// before the station's own availabilities are stripped.
			OzPDU_U2U_FriendInfo resp = new OzPDU_U2U_FriendInfo(friends, OzAvailabilityManagerOfRelay.Instance); // we could be more selective on pdu
			this.removeSelfAvailabilities(fromStationID, resp);

			resp.Authoritive = "True";

			//if the relay does not have publickey of station we cannot send anything
            OzP2PRemoteStation toStation = OzP2PRemoteStationManager.Instance.FindStation(fromStationID);
			// Without a station record there is no public key, so nothing is sent; a Disconnected
			// station is skipped as well.
			if (toStation == null) return;

			//if station is disconnected, skip
			if (toStation.ConnectionState == OzConnectionState.Disconnected) return;

			// send response
			OzChatClient.Instance.MasterSendMessage(this.LogSource, toStation.PublicKey, pdu.ToConnectionAndStation, pdu.FromConnectionAndStation, resp);
        }

		/// <summary>
		/// Drops each availability CSV whose text contains stationID anywhere and keeps the rest in
		/// their order.
		/// </summary>
		private void removeSelfAvailabilities(string stationID, OzPDU_U2U_FriendInfo pduFriends)
		{
			List<string> availabilities = new List<string>();
			foreach(string availabilityCSV in pduFriends.Availabilities)
			{
				if (availabilityCSV.Contains(stationID)) continue;
				availabilities.Add(availabilityCSV);
			}
			pduFriends.Availabilities = availabilities.ToArray();
		}

		private void processFromUser_FriendshipRequest(OzPDU_U2U_FriendshipRequest pdu)
        {
			OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Friendship request received from '" + pdu.InitiatingFriendID + "' to '" + pdu.TargetFriendID + "'.");

			string username; string domain; string station;
			CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out username, out domain, out station);

			OzFriend initiatingFriend = OzFriend.CreateFromID(pdu.InitiatingFriendID);
			OzFriend targetFriend = OzFriend.CreateFromID(pdu.TargetFriendID);

			// The sender's user@domain must match the initiating friend without regard to case;
			// requests made on behalf of someone else are dropped.
			if (!String.Equals(initiatingFriend.ConnectionID, username + "@" + domain, StringComparison.OrdinalIgnoreCase))
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Warn, "[RelayController] Friendship request dropped because the sender is not the initiating friend");
				return;
			}

            //drop pending friendship request if black list member
            if (this.isBlackListedby(targetFriend, initiatingFriend)) 
			{
				// The target has blocked the initiator, so no friendship is created and nothing is
				// sent.
				OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Friendship request dropped because of black listed member");
				return;
			}

			bool newFriendship;
			var fi = OzFriendshipManagerOfRelay.Instance.FindOrCreateFriendship(initiatingFriend, targetFriend, out newFriendship);
			// An existing friendship is reopened for both members unless the target has blocked
			// it.
			if (fi != null && !newFriendship)
			{
				this.setFriendshipUnblocked(targetFriend, fi);
			}

			List<OzAvailability> avs = pdu.GetFriendAvailabilities();
			bool unknownAvRecieved;
			// The request's availabilities go through the normal update path under the sender's
			// station.
			this.registerAvailabiltyInformation_NotifyStations(station, avs, out unknownAvRecieved);

			// Both parties receive the friendship and the related availability info.
			this.sendFriendInfo(initiatingFriend, fi);
			this.sendFriendInfo(targetFriend, fi);
        }

		/// <summary>
		/// Returns without change when the target member has Blocked access; otherwise sets both
		/// members to Unblocked and saves with a new Updated time.
		/// </summary>
		private void setFriendshipUnblocked(OzFriend targetFriend, OzFriendship fi)
		{
			if (fi.Friend1 == targetFriend && fi.AccessAllowedByFriend1 == OzAccessType.Blocked) return;
			if (fi.Friend2 == targetFriend && fi.AccessAllowedByFriend2 == OzAccessType.Blocked) return;

			fi.AccessAllowedByFriend1 = OzAccessType.Unblocked;
			fi.AccessAllowedByFriend2 = OzAccessType.Unblocked;
			fi.Updated = OzDateTime.Now;
			OzFriendshipManagerOfRelay.Instance.UpdateItem(fi);
		}

        /// <summary>
        /// Sends one friendship's info to the friend's own station if it is Connected, then to
        /// every station where the friend has an availability, at most once per connection@station
        /// address.
        /// </summary>
        private void sendFriendInfo(OzFriend to, OzFriendship friendShip)
		{
			OzPDU_U2U_FriendInfo resp = new OzPDU_U2U_FriendInfo(friendShip, OzAvailabilityManagerOfRelay.Instance);

			List<string> sentConnectionIDs = new List<string>();

			//send to station of friend
			if (!string.IsNullOrEmpty(to.StationID) && to.StationID != "%")
			{
				var s_his = OzP2PRemoteStationManager.Instance.FindStation(to.StationID);
				if (s_his != null && s_his.ConnectionState == OzConnectionState.Connected)
				{
					string rcptc = to.ConnectionID + "@" + to.StationID;
					sentConnectionIDs.Add(rcptc);
					this.sendResponse(s_his.PublicKey, rcptc, resp);
				}
			}

			//send to other stations with friend connected
			var avs = OzAvailabilityManagerOfRelay.Instance.Select().Where(x => x.Matches(to)).Query();
			foreach(var av in avs)
			{
				// Entries with station % or no station are skipped, as they are for the friend's
				// own station above.
				if (av.StationID == "%") continue;
				if (string.IsNullOrEmpty(av.StationID)) continue;
				string rcptc = av.ConnectionID + "@" + av.StationID;
				if (!sentConnectionIDs.Contains(rcptc))
				{
					sentConnectionIDs.Add(rcptc);
					this.sendResponse(av.RSAPublicKey, rcptc, resp);
				}
			}
		}

		/// <summary>
		/// True only when a friendship between the two exists and 'by' has blocked it; no
		/// friendship means not blacklisted.
		/// </summary>
		private bool isBlackListedby(OzFriend by, OzFriend friend)
		{
			var fq = OzFriendshipManagerOfRelay.Instance.FindFriendship(by, friend);
			if (fq == null) return false;
			if (fq.IsBlockedBy(by)) return true;
			return false;
		}

		/// <summary>
		/// Tells all Connected stations that a domain's controller became available or unavailable,
		/// removing its registration when it went away.
		/// </summary>
		private void domainControllerConnectionLostOrEstablished_NotifyConnectedClients(string stationIDOfDirectory, string domain, OzConnectionState connectionState)
        {
			// Resolved before the removal below, because once the registration is gone the lookup
			// falls back to DNS.
			OzP2PRemoteStation domainControllerStation = this.getStationOfDomainController(domain);
			if (connectionState == OzConnectionState.Disconnected)
			{
				this.registeredDomainControllers.Remove(domain, true);
			}
			var pdu_availability = new OzPDU_U2U_DomainControllerAvailability(domain, connectionState, stationIDOfDirectory, domainControllerStation.PublicKey);
            foreach (OzP2PRemoteStation st in OzP2PRemoteStationManager.Instance.Select().Where(x => x.ConnectionState == OzConnectionState.Connected).Query())
            {
				// The local station is skipped only when the directory station is also local; when
				// a remote station provides the domain controller, the local station is notified
				// too.
				if (st.StationID == OzFeatureMyComputer.StationID) //never notify ourself
					if (stationIDOfDirectory == OzFeatureMyComputer.StationID) //if forwarding for ourself it makes sense
						continue;

				if (st.StationID == OzFeatureMyComputer.StationID)
				{
					OzLogger.Log(this.LogSource, LogLevel.Debug, "Sending availability of local domain controller @"+domain+" to ourselves because its provided by a remote station: " + stationIDOfDirectory);
				}
				this.notifyConnectedStationAboutDomainControllerAvailability(st.StationID, st.PublicKey, domain, pdu_availability);
            }
        }

		/// <summary>
		/// Prefers the station of the registered domain controller and otherwise the
		/// DomainControllerStationID from DNS.
		/// </summary>
		private OzP2PRemoteStation getStationOfDomainController(string domain)
		{
			OzServicedDomainController srv = this.registeredDomainControllers[domain];
			string stationID = null;
			if (srv == null)
			{
				var dns = OzChatDNSClient.Instance.LookupDNSRecord(domain, true);
				stationID = dns.DomainControllerStationID;
			}
			else
			{
				stationID = srv.StationID;
			}

			return OzP2PRemoteStationManager.Instance.FindStation(stationID);
		}


        
        /// <summary>
        /// Addresses both ends within the domain: RelayController@domain@local station to
        /// ChatClient@domain@target station.
        /// </summary>
        private void notifyConnectedStationAboutDomainControllerAvailability(string tostationid, string tostationpublickey, string domain, OzPDU_U2U_DomainControllerAvailability pdu)
        {
            string from = "RelayController@" + domain + "@" + OzFeatureMyComputer.StationID;
            string to = "ChatClient@" + domain + "@" + tostationid;
            OzChatClient.Instance.MasterSendMessage(this.LogSource, tostationpublickey, from, to, pdu);
        }


		/// <summary>
		/// Marks every availability on the lost station as disconnected and announces only the ones
		/// that actually changed.
		/// </summary>
		private void stationConnectionLost_NotifyFriends(string stationID)
		{
			List<OzAvailability> changedAvs = new List<OzAvailability>();
			//update availability, notify relevant parties - also get if the message contains new info for the relay
			foreach(var av in OzAvailabilityManagerOfRelay.Instance.Select().Where(x => x.StationID == stationID).Query())
			{
				// Each record is forked and the copy set to disconnected, then written through
				// UpdateAvailability, which reports whether anything changed.
				var newAv = av.Fork();
				newAv.SetDisconnected();
				bool create;
				bool changed;
				OzAvailabilityManagerOfRelay.Instance.UpdateAvailability(newAv, out create, out changed);
				if (changed)
				{
					OzAvailabilityManagerOfRelay.Instance.UpdateRSAKeys(newAv);
					changedAvs.Add(newAv);
				}
			}

			//notify friends
			var stationsToNotify = new Dictionary<string, List<OzAvailability>>();
			foreach(var av in changedAvs)
			{
				OzFriend avf = av.GetFriend();
				this.notifyOtherTerminalsAboutAvailabilityUpdate(av, avf, stationsToNotify);
				this.notifyFriendsAboutAvailabilityUpdate(av, avf, stationsToNotify);
			}
			// Unlike the report path, this sends directly, without refreshing station keys,
			// ensuring friend records or writing the availability log.
			this.sendNotificationsAboutAvailability(stationsToNotify);
		}
		
		/// <summary>
		/// Gives the controller its own log source, writing to P2P/RelayService.txt and kept out of
		/// the system log.
		/// </summary>
		private void setupLogging()
		 {
		    this.M.LogSource = OzLogSource.Create("RelayController");
            string logFile = Path.Combine("P2P", "RelayService.txt");
            IOzLogConsumer innerConsumer = new OzLogConsumerFile(new OzLogConsumerFileConfig(logFile));
            
            OzSystemLogger.RegisterLogConsumer(this.LogSource, innerConsumer);
            OzSystemLogger.ExcludeFromSyslog(this.LogSource);
            
            OzLogger.Log(this.M.LogSource, LogLevel.Info, "---------------- Relay Controller Boot ------------------");
        }


		/****************************** protocol handling *****************/
		public override string ServiceNamePrefix { get { return "RelayController"; } }
        /// <summary>
        /// The relay is addressed under the domain localhost, as in
        /// RelayController@localhost@station.
        /// </summary>
        public override string Domain { get { return "localhost"; } }

		public override OzVisibility GetVisiblity()
		{
			// onlyvisible for themself
			return OzVisibility.Hidden;
		}

        /// <summary>
        /// The relay never offers itself for friendship.
        /// </summary>
        public override bool IsReadyForFriendship()
        {
            return false;
        }


		

		
		
/// <summary>
/// Shortcut to the shared domain controller manager; holds no state of its own.
/// </summary>
private OzServicedDomainControllerManager registeredDomainControllers
{
	get
	{
		return OzServicedDomainControllerManager.Instance;
	}
}



		/// <summary>
		/// Queues a PDU for later delivery to its target station.
		/// </summary>
		private void StoreForForwardingReceived(OzPDU_U2U_ChatMessage_Store pdu)
		{
			this.store_ChatMessage(pdu);
		}


		#region MessageProcessing_Store
		/// <summary>
		/// The relay sotres messages addressed to stations not registered.
		/// Upon station registration, these messages are forwarded to the right remote station.
		/// </summary>
		public void store_ChatMessage(OzPDU_U2U_ChatMessage_Store pdu)
		{
			// One queue per station ID, created on first use.
			string stationID = CyneTraStrings.GetStation(pdu.ToStation);
			OzStoreAndForwardQueue queue = OzStoreAndForwardQueueManager.Instance.FindOrCreateItem(stationID);
			if (queue == null)
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Warn, "[RelayController] Could not create store and forward queue for station. " + stationID);
				return;
			}
			queue.storePDU(pdu);
		}

		/// <summary>
		/// The push is scheduled on BackgroundThreadCPUAsync for about ten seconds from now, so it
		/// runs later rather than inside the registration handler.
		/// </summary>
		private void retrieveAndPushChatMessages(string stationID)
		{
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzRelayController/retrieveAndPushChatMessages", () => 
                {
                    this.sendStoreAndForwardMessagesToRegisteredStation_Sync(stationID);
                }, DateTime.Now.AddSeconds(10), false);			
		}

        /// <summary>
        /// Pushes stored PDUs to the specified station. (after registration)
        /// </summary>
        /// <param name="stationID">The Station the PDUs have been saved for.</param>
        private void sendStoreAndForwardMessagesToRegisteredStation_Sync(string stationID)
        {
			// Nothing to do when no queue was ever created for the station.
			if (!OzStoreAndForwardQueueManager.Instance.ContainsKey(stationID))
			{
				return;
			}
            List<OzPDU_U2U_ChatMessage_Store> pdus = OzStoreAndForwardQueueManager.Instance[stationID].retrieveEnvelopes();
			OzLoggerAdvanced.LogDebug(this.LogSource, pdus.Count.ToString() + " stored envelopes retrieved for remote station: " + stationID);
            foreach (OzPDU_U2U_ChatMessage_Store pdu in pdus)
            {
                // Each stored envelope is resent with its original from station, target station,
                // domain and data.
                OzChatClient.Instance.MySendMessage_Encrypted(pdu.FromStation, pdu.ToStation, pdu.ToDomain, pdu.Data, pdu);
            }
        }
		#endregion






		/// <summary>
		/// Handles a lost P2P link: ignored for unknown stations and while the link is not yet
		/// considered lost; otherwise withdraws domain controllers hosted there and marks the
		/// station's users disconnected.
		/// </summary>
		private void ConnectedRemoteStations_OnConnectionLost(object sender, OzP2PConnectionLostArgs e)
		 {
		 	string stationid = e.StationID;
			if (OzP2PRemoteStationManager.Instance.FindStation(stationid) == null)
			{
				return;
			}

			if (!this.isConnectionReallyLost(stationid)) return;

			OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "[RelayController] xxxx Station lost: " + stationid + " (" + e.RemoteEndpoint + ") xxxx");
		 	
			var dcs = this.registeredDomainControllers.Select().Query();
            foreach (OzServicedDomainController sdc in dcs)
            {
				string domain = sdc.DomainName;
                // Every domain whose controller ran on the lost station is announced as
                // Disconnected.
                if (sdc.StationID == stationid)
                    this.domainControllerConnectionLostOrEstablished_NotifyConnectedClients(stationid, domain, OzConnectionState.Disconnected);
            }

			this.stationConnectionLost_NotifyFriends(stationid);
		 }

		 /// <summary>
		 /// Only AssumeDisconnected reliability counts as really lost; any other reliability keeps
		 /// the station.
		 /// </summary>
		 private bool isConnectionReallyLost(string stationID)
		 {
             OzConnectionDescription linkInfo = OzFeatureP2P.S2S_LinkAvailability.GetLinkInformation(stationID);
			if (linkInfo.ConnectionReliability == OzConnectionReliability.AssumeDisconnected)
					{
						return true;
					}
            return false;
		 }
		
		
        /// <summary>
        /// Here we decide whether to accept or reject the given PDU.
        /// </summary>
        public bool OnP2PMessageReceived(OzPDU_U2U pdu)
        {
			// Every incoming PDU is logged before any check.
			string logmessage = "--> Received: " + pdu.ToString() + "\r\nFrom: '" + pdu.FromConnectionAndStation + "'\r\nTo: '" + pdu.ToConnectionAndStation + "'";
			OzLogger.Log(this.M.LogSource, LogLevel.Info, "   ", logmessage, true, false);
			
			//if we are not connected, skip message
			if (this.ConnectionState == OzConnectionState.Disconnected)
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Warn, "[RelayController] Message dropped, because the P2P network is disabled on this host.");
				return false;
			}

			//null
			if (pdu == null) {
			 OzLogger.Log(this.M.LogSource, LogLevel.Warn, "[RelayController] Message dropped, because the message content is null.");
			 return false;
			}




			// Dispatches on the command identifier; each handler casts the PDU to its type.
			// Handled PDUs return true, while the two registration cases use break and so reach
			// the final return false, as unknown commands do.
			switch (pdu.Command)
			{
				//GLOBAL PDUs (cannot be stored)
				//--- register P2PClient Domain Controller
				case "3ce0c1b9-005f-44d4-9454-321fdbff8b2b": this.DomainControllerRegistrationReceived((OzPDU_U2U_DomainControllerRegistrationInRelay)pdu); break;
				//--- register P2PClient
				case "19683b5b-ec6a-426b-98fa-3544d984e4ee": this.StationRegistrationReceived((OzPDU_U2U_StationRegistrationInRelay_Request)pdu); break;
				//--- deliver stored
				case "86fcf9a8-f1bc-43ca-8ad7-3fb95741e2e1": this.StoreForForwardingReceived((OzPDU_U2U_ChatMessage_Store)pdu); return true;
				
				//Time/SequenceLimited - should be stored!
				case "50a9ecfa-2fca-44b9-8edb-2a41ccb4726f": this.processFromRemoteClient_DecryptionError((OzPDU_U2U_DecryptionError)pdu); return true;
				
				case "7318499b-0e63-401d-a5ca-c423d54bf67d": this.processFromUser_FriendshipRequest((OzPDU_U2U_FriendshipRequest)pdu); return true;
				case "0dd10aa8-f755-447b-bf88-2b24e70bc4f9": this.processFromChatClient_AvailabilityUpdate((OzPDU_U2U_AvailabilityUpdate)pdu); return true; 
				case "c8c81f69-1f41-4ce4-86b9-a6132fcf087e": this.processFromUser_FriendSearchRequest((OzPDU_U2U_FriendSearchRequest)pdu); return true;
				case "edd3d460-4877-49cc-9976-dc01fe97bdac": this.processFromUser_FriendshipDeleteRequest((OzPDU_U2U_FriendshipDeleteRequest)pdu); return true;
				case "82cc7a1d-1282-4c1f-b795-96e4ea856176": this.processFromUser_FriendDeleteRequest((OzPDU_U2U_FriendDeleteRequest)pdu); return true;

				case "9384ab7d-6077-4f68-8de8-b76956cbfb45": this.processFromUser_FriendInfo((OzPDU_U2U_FriendInfo)pdu); return true;
				case "2c006fd0-5ecd-4f90-9680-8ecab5e534e7": this.processFromUser_FriendinfoRequest((OzPDU_U2U_FriendInfoRequest)pdu); return true;
				
				case "3b2bac11-2c6a-4766-95e3-5df864426446": this.processFromUser_Punch((OzPDU_U2U_Punch)pdu); return true;
				
				case "cfbb0ee7-b125-4396-9e45-c2a56de6e66c": this.processFromChatClient_ConversationKeys((OzPDU_U2U_Conversation_Keys)pdu); return true;


				//OzChatServiceController.OnChatMessageReceived
				case "d51afe5d-8111-4f50-baa9-d27bc0b4ffe4": this.processFromChatClient_ChatMessage((OzPDU_U2U_ChatMessage)pdu); return true;
            
				
				case "f31da9fc-da99-4710-a307-99d2382074b7": this.processFromChatClient_ChatMessage_Received((OzPDU_U2U_ChatMessage_Received)pdu); return true;
				case "03d20124-91db-41a0-b8a9-a0aa8317745f": this.processFromChatClient_ChatMessage_Viewed((OzPDU_U2U_ChatMessage_Viewed)pdu); return true;
				
				case "f0b35322-297d-4325-b9db-03f98890b10b": this.processFromChatClient_Conversation_Clear((OzPDU_U2U_Conversation_Clear)pdu); return true;
			}
			
			return false;
        }

		/// <summary>
		/// Sends a PDU from this service's ID on the local station, with the receiver's public key.
		/// </summary>
		private void sendResponse(string publicKeyOfTo, string to, OzPDU_U2U pdu)
        {
            string from = this.ID + "@" + OzFeatureMyComputer.StationID;
            OzChatClient.Instance.MasterSendMessage(this.LogSource, publicKeyOfTo, from, to, pdu);
        }



		
				
		
        private void processFromRemoteClient_DecryptionError(OzPDU_U2U_DecryptionError pdu)
        {
        }

		/// <summary>
		/// Registers the sending station as controller for pdu.Domain, replacing any earlier
		/// registration for that domain, records the station and announces the controller as
		/// Connected.
		/// </summary>
		public void DomainControllerRegistrationReceived(OzPDU_U2U_DomainControllerRegistrationInRelay pdu)
        {
			string username, domain, stationID;
			CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out username, out domain, out stationID);

			// An empty domain name is refused before anything is stored.
			if (string.IsNullOrEmpty(pdu.Domain))
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Warn, "[RelayController] Domain controller registration received, with an empty domain name.");
				return;
			}

			OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Domain controller registration received for domain " + pdu.Domain);
            OzServicedDomainController srv = new OzServicedDomainController(pdu.Domain, stationID, pdu.RSAPublicKey);
            // Remove followed by Add replaces the old entry, so the latest registration for a
            // domain wins.
            if (this.registeredDomainControllers.ContainsKey(pdu.Domain))
            {
                this.registeredDomainControllers.Remove(pdu.Domain, true);
            }
            this.registeredDomainControllers.Add(srv);

			// The station is recorded under the domain taken from its own address, which need not
			// equal pdu.Domain.
			this.AddKnownStation(stationID, pdu.RSAPublicKey, domain);

            //notify clients
            this.domainControllerConnectionLostOrEstablished_NotifyConnectedClients(stationID, pdu.Domain, OzConnectionState.Connected);
        }

		/// <summary>
		/// Ensures the station record exists, stores its public key, marks it registered here and
		/// adds the domain to ClientDomains once.
		/// </summary>
		private void AddKnownStation(string stationID, string RSAPublicKey, string domain)
		{
			//Make sure that station is in DB
            var stationInDB = OzP2PRemoteStationManager.Instance.FindOrCreateRemoteStation(stationID);
            stationInDB.PublicKey = RSAPublicKey;

			//register station in relay (if not already there) as being relevant, so that it will receive
			//availability info for guest and global friends that this station will never know
			stationInDB.IsRegisteredInMyRelay = true;
			// Locked so that concurrent registrations cannot add the same domain twice.
			lock (stationInDB.ClientDomains)
			{
                if (!stationInDB.ClientDomains.Contains(domain))
                {
                    stationInDB.ClientDomains.Add(domain);
                }
			}

			OzP2PRemoteStationManager.Instance.UpdateItem(stationInDB);
		}

        /// <summary>
        /// Handles a station registration: stores the station, answers with the domain controller
        /// list and upload details, sends friend info and schedules delivery of stored messages.
        /// </summary>
        private void StationRegistrationReceived(OzPDU_U2U_StationRegistrationInRelay_Request pdu)
        {
			OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "[RelayController] ---- Station registration: "+pdu.StationID +" ----");
			OzLogger.Log(this.M.LogSource, LogLevel.Info, "[RelayController] Station registration received for station " + pdu.StationID);
            
			string stationID = CyneTraStrings.GetStation(pdu.FromConnectionAndStation);

			// Stored first, because sendFriendInfoToSenderStation needs the station record for its
			// key and connection state.
			this.AddKnownStation(stationID, pdu);

            this.sendStationRegistrationResponse(pdu);

            this.sendFriendInfoToSenderStation(pdu);
            
            this.retrieveAndPushChatMessages(stationID);
        }

		/// <summary>
		/// Same as the other overload, but also stores client, OS, device, hardware and IP details
		/// from the request.
		/// </summary>
		private void AddKnownStation(string stationID, OzPDU_U2U_StationRegistrationInRelay_Request pdu)
		{
			//Make sure that station is in DB
            var stationInDB = OzP2PRemoteStationManager.Instance.FindOrCreateRemoteStation(stationID);
            stationInDB.PublicKey = pdu.PublicKey;

			//register station in relay (if not already there) as being relevant, so that it will receive
			//availability info for guest and global friends that this station will never know
			stationInDB.IsRegisteredInMyRelay = true;
            lock (stationInDB.ClientDomains)
            {
                if (!stationInDB.ClientDomains.Contains(pdu.Domain))
                {
                    stationInDB.ClientDomains.Add(pdu.Domain);
                }
            }
            stationInDB.InstalledClient = pdu.InstalledClient;

			stationInDB.OSVersion = pdu.OSVersion;
			stationInDB.DeviceName = pdu.DeviceName;
			stationInDB.DeviceNameFriendly = pdu.DeviceNameFriendly;
			stationInDB.ModelName = pdu.ModelName;
			stationInDB.HardwareCategory = pdu.HardwareCategory;
			stationInDB.HardwareID = pdu.HardwareID;
			stationInDB.IP = pdu.MyIP;
			OzP2PRemoteStationManager.Instance.UpdateItem(stationInDB);
		}

		/// <summary>
		/// Replies with Registered and the CSV of every registered domain controller, plus upload
		/// server details, using the public key carried in the request.
		/// </summary>
		private void sendStationRegistrationResponse(OzPDU_U2U_StationRegistrationInRelay_Request pdu)
        {
			string dsid;
			OzConnectionState availability;
			this.getDomainControllerAvailability(pdu.Domain, out dsid, out availability);

			List<string> dss = new List<string>();
			var dcs = this.registeredDomainControllers.Select().Query();
            foreach (OzServicedDomainController dc in dcs)
            {
                dss.Add(dc.ToCsv());
            }
            OzPDU_U2U_StationRegistrationInRelay_Response rst = new OzPDU_U2U_StationRegistrationInRelay_Response(OzRegistrationType.Registered, dss.ToArray());
			//Send URL to upload server if any exists
			this.getUpladServerDetails(pdu, rst);
            OzChatClient.Instance.MasterSendMessage(this.LogSource, pdu.PublicKey, pdu.ToConnectionAndStation, pdu.FromConnectionAndStation, rst);
        }

		/// <summary>
		/// Connected when the domain has a registered controller, with the controller station ID
		/// taken from DNS if a record exists; otherwise Disconnected with an empty ID.
		/// </summary>
		private void getDomainControllerAvailability(string domain, out string directoryServerID, out OzConnectionState directoryServerAvailability)
		{
			directoryServerID = "";
			directoryServerAvailability = OzConnectionState.Disconnected;
			if (!this.registeredDomainControllers.ContainsKey(domain))
			{
				return;
			}
			//--- provide info to station about availability of directory server
			directoryServerAvailability = OzConnectionState.Connected;

			var dnsrc = OzChatDNSClient.Instance.LookupDNSRecord(domain, true);
            if (dnsrc != null) directoryServerID = dnsrc.DomainControllerStationID;
		}

		/// <summary>
		/// Chooses upload server from the list of AssignedUploadServer, with matching domain
		/// </summary>
		private void getUpladServerDetails(OzPDU_U2U_StationRegistrationInRelay_Request pdu, OzPDU_U2U_StationRegistrationInRelay_Response resp)
		{
			// Starts from the IP the station reports for the relay; a request coming from this
			// computer itself uses 127.0.0.1.
			string preferredHost = pdu.YourIP;
			if (pdu.FromConnectionAndStation.Contains(OzFeatureMyComputer.StationID))
			{
				preferredHost = "127.0.0.1";
			}
			if (string.IsNullOrEmpty(preferredHost))
			{
				if (OzFeatureMyComputer.Instance.PublicIPAddresses.Count > 0) preferredHost = OzFeatureMyComputer.Instance.PublicIPAddresses.Last().Key;
				preferredHost = OzFeatureMyComputer.Instance.IPAddress;
			}

			string proto;
			string host;
			string port;
			CyneTraStrings.GetProtocolHostPort(preferredHost, out proto, out host, out port);
			int webPort = OzFeatureWebserver.Config.Port;
			string scheme = "https";
			// The HTTPS port is used unless HTTPS is disabled or the runtime is Mono, in which
			// case the HTTP port and scheme are used.
			if (!OzFeatureWebserver.Config.HttpsPortEnabled || CyneTraWindows.IsRunningOnMono())
			{
				webPort = OzFeatureWebserver.Config.HttpPort;
				scheme = "http";
			}
			preferredHost = scheme + "://" + host + ":" + webPort.ToString() + "/upload/";


			bool enableUploadServer;
			string uploadServerUrl;
			string uploadServerUser;
			string uploadServerPassword;
			this.findUploadServer(preferredHost, out enableUploadServer, out uploadServerUrl, out uploadServerUser, out uploadServerPassword);
			if (enableUploadServer)
			{
				resp.UploadServerEnabled = "True";
			}
			resp.UploadServerUrl = uploadServerUrl;
			resp.UploadServerUsername = uploadServerUser;
			resp.UploadServerPassword = uploadServerPassword;

			OzLogger.Log(this.LogSource, LogLevel.Info, "[RelayController] Returning upload details. Url: " + uploadServerUrl + " To: " + pdu.FromConnectionAndStation);
		}

		/// <summary>
		/// Always enables upload and uses the preferred URL with the username and password from the
		/// file exchange configuration.
		/// </summary>
		private void findUploadServer(string preferredHost, out bool enableUploadServer, out string uploadServerUrl, out string uploadServerUser, out string uploadServerPassword)
		{
			enableUploadServer = true;
			var conf = OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig;
			uploadServerUrl = preferredHost;
			uploadServerUser = conf.UploadUsername;
			uploadServerPassword = conf.UploadPassword;
		}


		/// <summary>
		/// Needs the P2P link layer; without it the controller reports disconnected. Otherwise it
		/// watches for lost links, opens the tunnel listener and reports connected.
		/// </summary>
		protected override void PerformConnect()
        {
			if (OzFeatureP2P.S2S_LinkAvailability == null)
			{
				OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Warn, "[RelayController] Cannot start relay controller. P2P transport layer is not enabled.");
				this.CallOnDisconnected();
				return;
			}
			OzFeatureP2P.S2S_LinkAvailability.OnLinkLost += this.ConnectedRemoteStations_OnConnectionLost;
			this.startTunnelRelay();

			this.CallOnConnected();
        }

		/// <summary>
		/// Mirrors PerformConnect: stops watching for lost links and closes the tunnel listener
		/// before reporting disconnected.
		/// </summary>
		protected override void PerformDisconnect()
        {
			if (OzFeatureP2P.S2S_LinkAvailability == null)
			{
				OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Warn, "[RelayController] Cannot stop relay controller. P2P transport layer is not enabled.");
				this.CallOnDisconnected();
				return;
			}
			OzFeatureP2P.S2S_LinkAvailability.OnLinkLost -= this.ConnectedRemoteStations_OnConnectionLost;
			this.stopTunnelRelay();
            this.CallOnDisconnected();
        }




		private void startTunnelRelay()
		{
			// The tunnel listener sits one port above the P2P listen port, e.g. 9000 gives 9001.
			this.listenPort = OzFeatureP2PTransport.Config.ServerConfig.ListenPort + 1;
			
			this.createProtocolStackToListen(this.listenPort);
			OzLogger.Log(this.LogSource, LogLevel.Info, "[RelayController] Listener started on port " + this.listenPort.ToString());
		}
		private void stopTunnelRelay()
		{
			this.disconnectListener();
		}


		/// <summary>
		/// Creates the tunnel TCP server on the given port, logging through the relay's log source.
		/// </summary>
		private void createProtocolStackToListen(int port)
        {
            OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Debug, "[RelayController] Starting tcp listener for tunnel relay service on port " + port.ToString());
			//TCP Server
            OzConf_P_Server pConfig = new OzConf_P_Server("Tunnel relay TCP server", port, true);
            _p = new OzP_TCPServer(pConfig);
			// The handler is attached before Connect, so the first connecting client already
			// reaches addClientNode.
			_p.OnTCPClientConnecting += this._p_OnTCPClientConnecting;
            
            //Set up the module so that it has the appropriate log sources.
            _p.LogSource = this.LogSource;
			_p.Connect();
        }
		private void disconnectListener()
		{
			this.disposeProtocolStack(_p);
		}

		private void _p_OnTCPClientConnecting(object sender, OzClientConnectingArgs e)
		{
			this.addClientNode(e.ConnHandler);
		}

		private void ClientManager_OnClientDisconnected(object sender, OzConnEventArgs e)
		{
			this.removeClientNode((OzP)e.ConnHandler);
		}

		private void ClientManager_OnClientConnected(object sender, OzConnEventArgs e)
		{
			this.addClientNode((OzP)e.ConnHandler);
		}


		/// <summary>
		/// Acts only on an OzP_TCPServer; any other protocol object passed in is left as it is.
		/// Unsubscribes before disconnecting and disposing.
		/// </summary>
		private void disposeProtocolStack(OzP p)
		{
			OzP_TCPServer _p = p as OzP_TCPServer;
			if (_p == null) return;
			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "Stopping listener");
			_p.OnTCPClientConnecting -= this._p_OnTCPClientConnecting;
			_p.Disconnect();
			_p.Dispose();
		}


		/// <summary>
		/// Every accepted connection gets its own tunnel, which is registered in the tunnel manager
		/// and tagged on the connection, and the connection is subscribed to the data and state
		/// events.
		/// </summary>
		private void addClientNode(OzP p)
		{
			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "Client connection received " + p.ToString());

			//add tunnel
			OzControlledTunnel tunnel = new OzControlledTunnel(p);
			OzControlledTunnelManager.Instance.Add(tunnel);

			//set tag referencing the above tunnel
			p.Tags.AddOrUpdate(TagName_Tunnel, tunnel, (key, value) =>
				{
					// Whether or not a tag already existed, it ends up pointing to the new tunnel.
					return tunnel;
				});

			this.subscribeForTunnelClient(p);
		}
		/// <summary>
		/// Unsubscribes and removes every tunnel whose incoming side is p.
		/// </summary>
		private void removeClientNode(OzP p)
		{
			this.unsubscribeFromTunnelClient(p);
			var tunnels = OzControlledTunnelManager.Instance.Select().Where(x => x.PIncomming == p).Query();
			if (tunnels.Count == 0) return;
			OzControlledTunnelManager.Instance.Remove(tunnels, true);
		}

		
		/// <summary>
		/// Every handler attached here must also be removed in unsubscribeFromTunnelClient.
		/// </summary>
		private void subscribeForTunnelClient(OzP p)
		{
			p.OnDataReceived   += this._p_OnDataReceivedAtClient;
			p.OnSubmitSuccessful += this._p_OnSubmitSuccessfulAtClient;
			p.OnSubmitFailed += this._p_OnSubmitFailedAtClient;
			p.OnConnected += this._p_OnConnectedAtClient;
			p.OnDisconnected += this._p_OnDisconnectedFromClient;
		}
		private void unsubscribeFromTunnelClient(OzP p)
		{
			p.OnDataReceived -= this._p_OnDataReceivedAtClient;
			p.OnSubmitSuccessful -= this._p_OnSubmitSuccessfulAtClient;
			p.OnSubmitFailed -= this._p_OnSubmitFailedAtClient;
			p.OnConnected -= this._p_OnConnectedAtClient;
			p.OnDisconnected -= this._p_OnDisconnectedFromClient;
		}

		private void _p_OnSubmitFailedAtClient(object sender, OzPDUTransferEventArgs e)
		{
			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Error, "[RelayController] Submit failed at A: " + e.PDU.ToString());
		}
		private void _p_OnSubmitSuccessfulAtClient(object sender, OzPDUTransferEventArgs e)
		{
			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] A <- ", e.PDU.ToString(), false, false);
		}
		/// <summary>
		/// Closes a tunnel when either side disconnects: the other side is disposed, the tunnel is
		/// removed from the manager and the tag is cleared.
		/// </summary>
		private void _p_OnDisconnectedFromClient(object sender, OzConnEventArgs e)
		{
			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] Disconnected connection " + e.ConnHandler.ToString());
			//identify tunnel

			OzP p = e.ConnHandler as OzP;

			object val;
			if (!p.Tags.TryGetValue(TagName_Tunnel, out val))
			{
				string msg = "Could not identify tunnel while closing connection";
				OzLogger.Log(this.LogSource, LogLevel.Warn, msg);
				return;
			}
			// The tag is removed first, so a repeated disconnect event for the same connection
			// finds no tunnel and stops.
			object outt; p.Tags.TryRemove(TagName_Tunnel, out outt);

			OzControlledTunnel tunnel = val as OzControlledTunnel;
			//dispose oppposite protocol
			OzP pToDispose = tunnel.PIncomming;
			// The opposite side is PToDestination when p is the incoming side, otherwise
			// PIncomming; it is unsubscribed before disposal, so its own disconnect does not
			// re-enter this handler.
			if (p == pToDispose) pToDispose = tunnel.PToDestination;
			if (pToDispose != null)
			{
				OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] Disconnecting associated connection " + pToDispose.ToString());
				this.disposeProtocolStackAtClient(pToDispose);
			}
			// Returns here when the tunnel is no longer registered.
			if (!OzControlledTunnelManager.Instance.ContainsKey(tunnel.ID)) return;
			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] Removing tunnel. " + tunnel.ToString());
			OzControlledTunnelManager.Instance.Remove(tunnel);

			this.disposeProtocolStack(p);
		}
		private void _p_OnConnectedAtClient(object sender, OzConnEventArgs e)
		{
			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] Connected connection " + e.ConnHandler.ToString());
		}
		/// <summary>
		/// Unsubscribes, disconnects and disposes p; null is ignored.
		/// </summary>
		private void disposeProtocolStackAtClient(OzP p)
		{
			if (p == null) return;
			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] Disposing connection");
			this.unsubscribeFromTunnelClient(p);
			p.Disconnect();
			p.Dispose();
		}

		/// <summary>
		/// Finds the tunnel from p's tag; disconnects p and returns false when the tag or the
		/// tunnel object is missing.
		/// </summary>
		private bool identifyTunnel(OzP p, out OzControlledTunnel tunnel)
		{
			object val;
			if (!p.Tags.TryGetValue(TagName_Tunnel, out val))
			{
				OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] Error. Could not identify tunnel.");
				p.Disconnect();
				tunnel = null;
				return false;
			}

			tunnel = val as OzControlledTunnel;
			if (tunnel == null)
			{
				OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] Error. Could not identify tunnel object.");
				p.Disconnect();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Drives each tunnel through its states: instructions while waiting for instruction,
		/// #opened while waiting for connection, buffering until forwarding, then relaying each PDU
		/// to the other side.
		/// </summary>
		private void _p_OnDataReceivedAtClient(object sender, OzPDUTransferEventArgs e)
		{
			OzLogger.Log(this.LogSource, LogLevel.Info, "A -> ", e.PDU.ToString(), false, false);

			//identify tunnel
			OzControlledTunnel tunnel = null;
			if (!this.identifyTunnel(e.Protocol, out tunnel)) return;

			//keep track of tunnel's new last activity
			tunnel.Last = OzDateTime.Now;

			//handle state where we wait instruction for tunnel setup
			if (tunnel.State == "waiting for instruction")
			{
				// In the instruction state the PDU must be a string PDU holding a valid
				// instruction; otherwise the connection is closed.
				if (!this.processInstruction(tunnel, (e.PDU as OzPDUString).Str))
				{
					OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Warn, "[RelayController] Invalid instruction receved from A. Disconnecting. Instruction: " + (e.PDU as OzPDUString).Str);
					e.Protocol.Disconnect();
				}
				return;
			}
			//handle instruction that we will receive as a reply to 'connection'
			//but while a temporary state
			if (tunnel.State == "waiting for connection")
			{
				// A #opened while waiting for connection flushes the buffer and switches to
				// forwarding; other data falls through and is buffered.
				if (this.processInstruction_opened(tunnel, (e.PDU as OzPDUString).Str.Trim())) return;
			}

			//wait some more while the tunnel is being prepared for forwarding
			//by buffering the pdus
			lock (tunnel.buffer)
			{
				// The state is checked under the buffer lock that processInstruction_opened also
				// holds while flushing and switching to forwarding, so no PDU is buffered after
				// the flush and lost.
				if (tunnel.State == "waiting for connection" || tunnel.State == "waiting for link")
				{
					tunnel.buffer.Add(e.PDU as OzPDU);
					return;
				}
			}



			//send to the sibling protocol
			if (tunnel.PIncomming == e.Protocol)
			{
				// Data from the incoming side goes to the destination; anything else goes back to
				// the incoming side.
				tunnel.PToDestination.SendData(e.PDU as OzPDU);
			}
			else
			{
				tunnel.PIncomming.SendData(e.PDU as OzPDU);
			}
		}



		/// <summary>
		/// Trims the text and tries #connect, #link and #opened in that order; false when none
		/// accepts it.
		/// </summary>
		private bool processInstruction(OzControlledTunnel tunnel, string instruction)
		{
			string ins = instruction.Trim();

			if (this.processInstruction_connect(tunnel, ins)) return true;
			if (this.processInstruction_link(tunnel, ins)) return true;
			if (this.processInstruction_opened(tunnel, ins)) return true;

			return false;
		}

		/// <summary>
		/// Handles '#connect protocol to through correlationId': records the target and through
		/// station, asks the through station's ChatClient to open the far side, and buffers any
		/// data after the first line.
		/// </summary>
		private bool processInstruction_connect(OzControlledTunnel tunnel, string input)
		{
			if (string.IsNullOrEmpty(input)) return false;
			if (!input.StartsWith("#connect")) return false;

			string ins;
			// Splits off the first line; e.g. '#connect p t s c\r\nabc' leaves the instruction
			// '#connect p t s c' and input 'abc'.
			if (!input.Contains("\r\n"))
			{
				ins = input;
				input = null;
			}
			else
			{
				ins = CyneTraStrings.ChopFront(ref input, "\r\n");
			}

			tunnel.State = "waiting for link";
			string[] parts = ins.Split(' ');
			// Exactly five space-separated parts are required.
			if (parts.Length != 5) return false;
			string protocol = parts[1];
			string to = parts[2];
			string through = parts[3];
			string correlationId = parts[4];

			tunnel.Protocol = protocol;
			// A failure reading the remote endpoint is swallowed, so the setup continues.
			try { tunnel.EndpointSource = tunnel.PIncomming.RemoteEndPoint; } catch { }

			//tell through station about it
			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] #connect request received on tunnel " + tunnel.ID + " from " + tunnel.PIncomming.RemoteEndPoint + " through " + through + " to " + to);

			// The message to the through station reorders the fields to '#connect protocol
			// tunnelID correlationId to' plus CRLF, carrying the tunnel ID that a later #link
			// names.
			string tunnelInstructions = "#connect " + tunnel.Protocol + " " + tunnel.ID + " " + correlationId + " " + to + "\r\n";
			tunnel.To = to;
			tunnel.Through = through;

			string ownerID = "ChatClient@localhost";
			// Sent as chat message text from this service to ChatClient@localhost on the through
			// station.
			OzPDU_U2U_ChatMessage tunnelInstructionsMessage = new OzPDU_U2U_ChatMessage(new OzMessage()
			{
				FromConnection = this.ID,
				FromAddress = "",
				FromStation = OzFeatureMyComputer.StationID,
				ToConnection = ownerID,
				ToAddress = "",
				ToStation = through,
				Text = tunnelInstructions,
			});
			//we need the PublicKey
			OzP2PRemoteStation handlingStation = OzP2PRemoteStationManager.Instance.FindStation(through);
			// An unknown or Disconnected through station makes the instruction fail, and the
			// caller then closes the client connection.
			if (handlingStation == null || handlingStation.ConnectionState == OzConnectionState.Disconnected)
			{
				OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] Through station not connected. Through station ID: " + through);
				return false;
			}

			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] Sending setup message to B. " + tunnelInstructions);
			OzChatClient.Instance.MasterSendMessage(this.LogSource, handlingStation.PublicKey, tunnelInstructionsMessage.FromConnectionAndStation, tunnelInstructionsMessage.ToConnectionAndStation, tunnelInstructionsMessage);
			

			//handle any data already send by source protocol (after #connect + skip crlf's)
            if (!string.IsNullOrEmpty(input))
            {
                // Data that arrived together with the instruction is buffered until #opened
                // arrives.
                OzPDUString d= new OzPDUString(input);
				tunnel.Last = OzDateTime.Now;
				lock (tunnel.buffer)
				{
					tunnel.buffer.Add(d);
				}
            }

			return true;
		}

		/// <summary>
		/// Handles '#link tunnelID' on a new connection: attaches it as the destination side of the
		/// named tunnel, retags it and drops the connection's own temporary tunnel.
		/// </summary>
		private bool processInstruction_link(OzControlledTunnel tunnel, string ins)
		{
			//1) identify tunnel

			if (string.IsNullOrEmpty(ins)) return false;
			if (!ins.StartsWith("#link")) return false;
			string[] parts = ins.Split(' ');
			// Exactly two parts are required; an unknown tunnel ID fails.
			if (parts.Length != 2) return false;
			string tunnelID = parts[1];
			
			OzControlledTunnel tunnelFound = OzControlledTunnelManager.Instance[tunnelID];
			if (tunnelFound == null) return false;
			//assign other part
			tunnelFound.PToDestination = tunnel.PIncomming;
			// The named tunnel now waits for #opened before forwarding.
			tunnelFound.State = "waiting for connection";
			// Retagging makes later data from this connection resolve to the named tunnel.
			tunnel.PIncomming.Tags.AddOrUpdate(TagName_Tunnel, tunnelFound, (key, value) => { return tunnelFound; });
			OzControlledTunnelManager.Instance.Remove(tunnel);


			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] #link request received on tunnel " + tunnel.ID + " from " + tunnelFound.PToDestination.RemoteEndPoint);
			
			return true;
		}

		/// <summary>
		/// Handles #opened: records the destination endpoint, flushes buffered PDUs to the
		/// destination in arrival order and switches the tunnel to forwarding, all under the buffer
		/// lock.
		/// </summary>
		private bool processInstruction_opened(OzControlledTunnel tunnel, string ins)
		{
			if (string.IsNullOrEmpty(ins)) return false;
			if (!ins.StartsWith("#opened")) return false;
			

			OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] #opened request received on tunnel " + tunnel.ID + " from " + tunnel.PToDestination.RemoteEndPoint);
						
			try { tunnel.EndpointDestination = tunnel.PToDestination.RemoteEndPoint; } catch { }

			//forward data already recevied meanwhile
			lock (tunnel.buffer) {
				if (tunnel.buffer.Count > 0)
				{
					OzLogger.Log(OzChatClient.Instance.LogSourceTunneling, LogLevel.Info, "[RelayController] forwarding tunnel " + tunnel.buffer.Count + " pdus to " + tunnel.PToDestination.RemoteEndPoint);
				}
                foreach (var pdu in tunnel.buffer)
                {
				    tunnel.PToDestination.SendData(pdu);
                }
				tunnel.buffer.Clear();
				tunnel.State = "forwarding";
			}
			return true;
		}









		
		/// <summary>
		/// Keeps the base powers except the account power and the group member editor, which is
		/// also removed from the power selector list.
		/// </summary>
		protected override void CreatePowers()
		{
			base.CreatePowers();
            
			//remove standard powers
			this.PowerHost.DeletePower<OzPowerAccount>();
			this.PowerHost.DeletePower<OzPowerGroupMemberEditor>();
			var powers = this.PowerHost.GetPower<OzPowerPowerSelector>().Powers;
			powers.Remove(x => x is OzPowerGroupMemberEditor);
		}
    }
}
