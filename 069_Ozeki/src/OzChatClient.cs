using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A P2P chat endpoint of this station (OzChatClient dispatches the user-to-user PDUs it
    /// receives to it by the connection part of ToConnectionAndStation): the domain and relay
    /// controllers.
    /// </summary>
    public interface IOzP2PMessageEndpoint
    {
        bool OnP2PMessageReceived(OzPDU_U2U pdu);
    }

    /// <summary>
    /// The chat client of this station, a hidden connection (ChatClient@localhost). It sends the
    /// user-to-user PDUs of the chat core to "connection@domain@station" addresses: the PDU is
    /// encoded, encrypted with the public key of the receiving station and given to the
    /// station-to-station layer (OzFeatureP2P.S2S_Layer). The data that layer receives is
    /// decrypted with this station's key and handed to the chat account, or the chat endpoint
    /// (IOzP2PMessageEndpoint), the PDU is addressed to; PDUs to the chat client itself are the
    /// answers of relays (station registration) and domain controllers (login).
    /// </summary>
    [OzA_NiceTypeName("Chat client")]
    [DataContract(Name = "OzChatClient", Namespace = "Ozeki")]
    public class OzChatClient : OzC
    {
        public const string StaticID = "ChatClient@localhost";
        private const string ClientName = "ChatClient";

        private static readonly object _sync = new object();
        private static OzChatClient _instance;

        private ConcurrentDictionary<string, OzPDU_U2U> _sentPDUs = new ConcurrentDictionary<string, OzPDU_U2U>();
        private List<Func<string, string, string, OzPDU_U2U, bool>> _sendInterceptors = new List<Func<string, string, string, OzPDU_U2U, bool>>();
        private IOzP2P_S2S _s2s;

        public static OzChatClient Instance
        {
            get
            {
                if (_instance == null)
                    CreateInstance();
                return _instance;
            }
        }

        /// <summary>
        /// Finds the chat client among the connections or adds it there, once.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance != null) return;
            lock (_sync)
            {
                if (_instance != null) return;
                OzChatClient client = OzConnectionManager.Instance[StaticID] as OzChatClient;
                if (client == null)
                {
                    client = new OzChatClient();
                    OzConnectionManager.Instance.Add(client);
                }
                _instance = client;
            }
        }

        protected override string GetID()
        {
            return StaticID;
        }

        /// <summary>
        /// The chat client loaded from the connections' store ran no field initializers.
        /// </summary>
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            _sentPDUs = _sentPDUs ?? new ConcurrentDictionary<string, OzPDU_U2U>();
            _sendInterceptors = _sendInterceptors ?? new List<Func<string, string, string, OzPDU_U2U, bool>>();
        }

        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.Hidden;
        }

        /// <summary>
        /// The address the chat client of the domain sends from on this station.
        /// </summary>
        public static string GetFromAddress(string domain)
        {
            return ClientName + "@" + domain + "@" + OzFeatureMyComputer.StationID;
        }

        #region Start, connect
        /// <summary>
        /// Subscribes for the data and the submit reports of the station-to-station layer.
        /// </summary>
        public void Start()
        {
            IOzP2P_S2S s2s = OzFeatureP2P.S2S_Layer;
            if (s2s == null || s2s == _s2s) return;
            if (_s2s != null) unsubscribe(_s2s);
            _s2s = s2s;
            _s2s.OnDataReceived += S2S_OnDataReceived;
            _s2s.OnSubmitReport += S2S_OnSubmitReport;
            OzLogger.Log(LogSource, LogLevel.Information, "Chat client started on station " + OzFeatureMyComputer.StationID);
        }

        public void Connect()
        {
            Start();
            CallOnConnected();
        }

        public void Disconnect(string reason)
        {
            if (_s2s != null)
            {
                unsubscribe(_s2s);
                _s2s = null;
            }
            CallOnDisconnected();
            OzLogger.Log(LogSource, LogLevel.Information, "Chat client stopped. " + reason);
        }

        private void unsubscribe(IOzP2P_S2S s2s)
        {
            s2s.OnDataReceived -= S2S_OnDataReceived;
            s2s.OnSubmitReport -= S2S_OnSubmitReport;
        }
        #endregion

        #region Send
        /// <summary>
        /// An interceptor gets every PDU before it is sent (the public key of the receiver, from,
        /// to, PDU); when it returns true it has taken the PDU and sends it itself
        /// (MySendMessage_EncryptAndSend), e.g. after uploading the file of a file message.
        /// </summary>
        public void RegisterSendInterceptor(Func<string, string, string, OzPDU_U2U, bool> interceptor)
        {
            lock (_sendInterceptors)
                if (!_sendInterceptors.Contains(interceptor))
                    _sendInterceptors.Add(interceptor);
        }

        public void UnRegisterSendInterceptor(Func<string, string, string, OzPDU_U2U, bool> interceptor)
        {
            lock (_sendInterceptors)
                _sendInterceptors.Remove(interceptor);
        }

        /// <summary>
        /// Sends the PDU from the "connection@domain@station" address to another, encrypted with
        /// the public key of the receiver; the send interceptors may take it first.
        /// </summary>
        public void MasterSendMessage(OzLogSource logSource, string rsaPublicKey, string from, string to, OzPDU_U2U pdu)
        {
            if (pdu == null) return;
            pdu.FromConnectionAndStation = from;
            pdu.ToConnectionAndStation = to;

            Func<string, string, string, OzPDU_U2U, bool>[] interceptors;
            lock (_sendInterceptors)
                interceptors = _sendInterceptors.ToArray();
            foreach (var interceptor in interceptors)
            {
                if (interceptor(rsaPublicKey, from, to, pdu))
                {
                    OzLogger.Log(logSource ?? LogSource, LogLevel.Information, "Message taken by a send interceptor. " + pdu);
                    return;
                }
            }

            MySendMessage_EncryptAndSend(rsaPublicKey, from, to, pdu);
        }

        /// <summary>
        /// Encodes the PDU, encrypts it with the key (when encryption is on and a key is known)
        /// and gives it to the station-to-station layer for the station of the "to" address.
        /// </summary>
        public void MySendMessage_EncryptAndSend(string encryptionKey, string fromAddress, string toAddress, OzPDU_U2U pdu)
        {
            pdu.FromConnectionAndStation = fromAddress;
            pdu.ToConnectionAndStation = toAddress;

            string toStation = CyneTraStrings.GetStation(toAddress);
            CyneTraStrings.GetUsernameAndDomainAndStation(toAddress, out _, out string toDomain, out _);
            if (string.IsNullOrEmpty(toStation))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Message not sent, the address has no station: " + toAddress + ". " + pdu);
                return;
            }

            IOzP2P_S2S s2s = OzFeatureP2P.S2S_Layer;
            if (s2s == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Message not sent, the station-to-station layer is not set up. " + pdu);
                return;
            }

            string data = pdu.Encode();
            if (OzFeatureP2P.UseEncryption && !string.IsNullOrEmpty(encryptionKey))
                data = OzFeatureEncryption.Encrypt(data, encryptionKey);

            OzP2PData p2pData = new OzP2PData(OzFeatureMyComputer.StationID, toStation, toDomain, data, pdu.ValidUntil);
            _sentPDUs[p2pData.ID] = pdu;
            OzP2PSubmittedDataManager.Instance.Add(new OzP2PSubmittedData(pdu, p2pData.ID));
            OzLogger.Log(LogSource, LogLevel.Information, "--> " + fromAddress + " -> " + toAddress + ". " + pdu);
            s2s.SendData(p2pData);
        }

        /// <summary>
        /// Gives data encoded and encrypted by another station (a stored envelope of the relay's
        /// store-and-forward queue) to the station-to-station layer as it is.
        /// </summary>
        public void MySendMessage_Encrypted(string fromStation, string toStation, string toDomain, string data, OzPDU_U2U pdu)
        {
            IOzP2P_S2S s2s = OzFeatureP2P.S2S_Layer;
            if (s2s == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Message not sent, the station-to-station layer is not set up. " + pdu);
                return;
            }

            OzP2PData p2pData = new OzP2PData(fromStation, toStation, toDomain, data, pdu.ValidUntil);
            _sentPDUs[p2pData.ID] = pdu;
            OzP2PSubmittedDataManager.Instance.Add(new OzP2PSubmittedData(pdu, p2pData.ID));
            OzLogger.Log(LogSource, LogLevel.Information, "--> " + fromStation + " -> " + toStation + " (stored). " + pdu);
            s2s.SendData(p2pData);
        }

        private static OzLogSource _logSourceTunneling;

        /// <summary>
        /// The log of the tunnels the relay controller runs for this station.
        /// </summary>
        public OzLogSource LogSourceTunneling
        {
            get { return _logSourceTunneling ?? (_logSourceTunneling = OzLogSource.Create("Tunneling")); }
        }
        #endregion

        #region Chat core requests
        /// <summary>
        /// Sends a message of a conversation through the chat account it comes from.
        /// </summary>
        public void SendMessageToChatNetwork_ThroughAccount(OzConversation conv, OzMessage msg, bool shortLived = false)
        {
            string accountID = CyneTraStrings.GetUsernameAndDomainWithoutStation(msg.FromConnection);
            OzChatAccount account = OzChatAccountManager.Instance.FindChatAccount(accountID);
            if (account == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Message of conversation " + conv?.ID + " not sent, no chat account " + accountID + ". " + msg);
                return;
            }
            if (shortLived)
                msg.Tags.AddTag("ShortLived", "1");
            account.SendChatMessage(msg);
        }

        /// <summary>
        /// Sends the keys of the conversation to the relay hosting it.
        /// </summary>
        public void UpdateConversationKeysOnRelay(OzConversation conv)
        {
            if (conv == null) return;
            SendPDUToConversationHostRelay(conv.ID, new OzPDU_U2U_Conversation_Keys(conv));
        }

        /// <summary>
        /// Sends the PDU to the relay controller of the relay station that hosts the conversation.
        /// </summary>
        public void SendPDUToConversationHostRelay(string conversationID, OzPDU_U2U pdu)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationID);
            string relayStationID = conv?.RelayStationID;
            if (string.IsNullOrEmpty(relayStationID))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "No host relay for conversation " + conversationID + ". " + pdu);
                return;
            }
            string publicKey = OzP2PRemoteStationManager.Instance.FindStation(relayStationID)?.PublicKey;
            MasterSendMessage(LogSource, publicKey, ID + "@" + OzFeatureMyComputer.StationID, "RelayController@localhost@" + relayStationID, pdu);
        }

        /// <summary>
        /// Tells the stations where the friend is available that he is deleted.
        /// </summary>
        public void NotifyRelevantPartiesAboutFriendDelete(OzFriend friend)
        {
            if (friend == null) return;
            var avs = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.Matches(friend)).Query();
            foreach (OzAvailability av in avs)
            {
                var pdu = new OzPDU_U2U_FriendDeleteRequest(friend.ID);
                MasterSendMessage(LogSource, av.RSAPublicKey, ID + "@" + OzFeatureMyComputer.StationID, av.ConnectionID + "@" + av.StationID, pdu);
            }
        }
        #endregion

        #region Relay registration
        public event EventHandler<OzEventArgs<OzP2PRemoteStation>> OnRelayRegistrationSuccess;
        public event EventHandler<OzEventArgs<OzP2PRemoteStation>> OnRelayRegistrationFailed;

        /// <summary>
        /// Registers this station in the relay station once the station-to-station layer runs.
        /// </summary>
        public void SendStationRegistrationInRelayRequest(string relayStationID, string relayPublicKey, string myEndpoint)
        {
            Start();
            SendStationRegistrationInRelayRequestNow(relayStationID, relayPublicKey, myEndpoint);
        }

        /// <summary>
        /// Sends the registration of this station (its ID, public key, hardware) to the relay
        /// controller of the relay station; its answer raises OnRelayRegistrationSuccess or
        /// OnRelayRegistrationFailed.
        /// </summary>
        public void SendStationRegistrationInRelayRequestNow(string relayStationID, string relayPublicKey, string myEndpoint)
        {
            var pdu = new OzPDU_U2U_StationRegistrationInRelay_Request(OzFeatureMyComputer.StationID, "localhost", OzFeatureEncryption.RSAKey.PublicKey, myEndpoint);
            MasterSendMessage(LogSource, relayPublicKey, ID + "@" + OzFeatureMyComputer.StationID, "RelayController@localhost@" + relayStationID, pdu);
        }

        private void processRelayRegistrationResponse(string fromStationID, OzPDU_U2U_StationRegistrationInRelay_Response pdu)
        {
            OzP2PRemoteStation station = OzP2PRemoteStationManager.Instance.FindStation(fromStationID);
            var args = new OzEventArgs<OzP2PRemoteStation>(station);
            if (pdu.RegistrationResult == OzPDU_U2U_StationRegistrationInRelay_Response.REGISTRATIONRESULT_Registered)
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Registered in relay " + fromStationID);
                OnRelayRegistrationSuccess.Raise(this, args);
            }
            else
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Registration rejected by relay " + fromStationID);
                OnRelayRegistrationFailed.Raise(this, args);
            }
        }
        #endregion

        #region Receive
        private void S2S_OnDataReceived(object sender, OzEventArgs<OzP2PData> e)
        {
            OzP2PData data = e.Item;
            if (data == null || string.IsNullOrEmpty(data.Data)) return;

            string text = data.Data;
            if (!text.StartsWith("{"))
                text = OzFeatureEncryption.Decrypt(text, OzFeatureEncryption.RSAKey);

            OzPDU_U2U pdu = OzPDU_U2U.Decode(text, out string errorMessage);
            if (pdu == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "<-- Data from " + data.FromStation + " dropped, it is no user-to-user PDU. " + errorMessage);
                return;
            }
            OzLogger.Log(LogSource, LogLevel.Information, "<-- " + pdu.FromConnectionAndStation + " -> " + pdu.ToConnectionAndStation + ". " + pdu);
            dispatch(data.FromStation, pdu);
        }

        private void dispatch(string fromStationID, OzPDU_U2U pdu)
        {
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.ToConnectionAndStation, out string username, out string domain, out _);
            string connectionID = string.IsNullOrEmpty(domain) ? username : username + "@" + domain;

            if (username == ClientName)
            {
                processForChatClient(fromStationID, pdu);
                return;
            }

            OzChatAccount account = OzChatAccountManager.Instance.FindChatAccount(connectionID);
            if (account != null && OzFeatureP2P.ChatNetwork is OzChatNetworkClassic classic)
            {
                classic.HandleP2PMessageReceived(account, pdu);
                return;
            }

            if (OzConnectionManager.Instance[connectionID] is IOzP2PMessageEndpoint endpoint)
            {
                endpoint.OnP2PMessageReceived(pdu);
                return;
            }

            OzLogger.Log(LogSource, LogLevel.Warning, "<-- Message dropped, no receiver " + connectionID + " on this station. " + pdu);
        }

        private void processForChatClient(string fromStationID, OzPDU_U2U pdu)
        {
            if (pdu is OzPDU_U2U_StationRegistrationInRelay_Response registration)
            {
                processRelayRegistrationResponse(fromStationID, registration);
                return;
            }
            if (pdu is OzPDU_U2U_LoginResponse login)
            {
                OzChatAccount account = OzChatAccountManager.Instance.FindChatAccount(login.Username + "@" + login.Domain);
                if (account != null && OzFeatureP2P.ChatNetwork is OzChatNetworkClassic classic)
                {
                    classic.HandleP2PMessageReceived(account, pdu);
                    return;
                }
            }
            OzLogger.Log(LogSource, LogLevel.Warning, "<-- Message to the chat client dropped. " + pdu);
        }

        /// <summary>
        /// The submit report of the data of a sent PDU goes to the chat account that sent it.
        /// </summary>
        private void S2S_OnSubmitReport(object sender, OzEventArgs<OzSubmitReport> e)
        {
            OzSubmitReport report = e.Item;
            if (report == null || string.IsNullOrEmpty(report.SubmitReference)) return;
            OzP2PSubmittedDataManager.Instance.Remove(x => x.SubmitReference == report.SubmitReference);
            if (!_sentPDUs.TryRemove(report.SubmitReference, out OzPDU_U2U pdu)) return;

            string accountID = CyneTraStrings.GetUsernameAndDomainWithoutStation(pdu.FromConnectionAndStation);
            OzChatAccount account = OzChatAccountManager.Instance.FindChatAccount(accountID);
            account?.OnSubmitResultReceived(pdu, report);
        }
        #endregion
    }
}
