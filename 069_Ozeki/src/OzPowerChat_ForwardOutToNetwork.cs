/*
 * Intercepts outgoing chat messages of the owning connection and routes them to network
 * recipients. The out interceptor, registered by setupMsgInterceptor, first completes the
 * recipient and sender fields. It then checks that a friendship exists between the owner and the
 * recipient. If there is none, the message is parked in the postponed queue and a friendship
 * request is sent. Otherwise a chain of intercept_* checks runs in order, and the first one that
 * settles the case decides whether the message is taken over. Taken-over messages go out as fresh
 * copies, one per matching availability, through the account power, and event handlers resend
 * postponed messages when friends or availabilities change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Forward out to network")]
    [DataContract(Name = "OzPowerChat_ForwardOutToNetwork", Namespace = "Ozeki")]
    public class OzPowerChat_ForwardOutToNetwork : OzPowerOfC
    {
        /// <summary>
        /// Friend form of the owner C, built on the first CAsFriend call and reused after that.
        /// </summary>
        OzFriend _friend;

        protected override void OwnerSet()
        {
            if (C.Msg == null) return;
        }
        protected override void Start()
        {
            base.Start();
        }

        protected override void Stop()
        {
            base.Stop();
        }

        /// <summary>
        /// Creates the OzFriend from C only once and caches it in _friend, so every later call
        /// returns the same instance.
        /// </summary>
        protected OzFriend CAsFriend()
        {
            if (_friend != null) return _friend;
            _friend = OzFriend.CreateFromC(C);
            return _friend;
        }

        /// <summary>
        /// Registers outInterceptor under its name on the owner's message handler and does nothing
        /// when C has no Msg. Subclasses override this to register a different interceptor.
        /// </summary>
        protected virtual void setupMsgInterceptor()
        {
            if (C.Msg == null) return;
            C.Msg.RegisterOutInterceptor(
                new OzMessageInterceptor(
                    "PowerChat/Out/ForwardToNetwork",
                    outInterceptor
                )
            );
        }

        /// <summary>
        /// Returns true only when the message is taken over here. Each step reports through its
        /// return value whether it settled the case, and through isIntercepted whether the message
        /// was consumed. The first step that settles wins, so the order of the checks matters; for
        /// example, a friendship still being requested returns true before any routing is tried.
        /// </summary>
        private bool outInterceptor(OzMessageDeliveryTask task)
        {
            // With neither a connection nor an address there is no recipient to parse, so the
            // message is left alone.
            if (string.IsNullOrEmpty(task.Message.ToConnection) && string.IsNullOrEmpty(task.Message.ToAddress))
                return false;

            bool isIntercepted;
            string touser, todomain, tostation;
            // Besides validating, this rewrites the recipient and sender fields, so every later
            // step sees the completed values.
            if (!fixMessage(task, out touser, out todomain, out tostation))
                return false;

            // A missing friendship ends the chain here: the message is either postponed and
            // intercepted, or logged and left to other interceptors.
            if (intercept_For_LaterDelivery(task, out isIntercepted))
                return isIntercepted;

            if (intercept_To_LocalhostDomain(task, touser, todomain, tostation, out isIntercepted))
                return isIntercepted;

            if (intercept_To_LocalStation(task, touser, todomain, tostation, out isIntercepted))
                return isIntercepted;

            if (intercept_To_SpecificStation(task, touser, todomain, tostation, out isIntercepted))
                return isIntercepted;

            if (intercept_To_Domain(task, touser, todomain, tostation, out isIntercepted))
                return isIntercepted;

            return false;

        }

        /// <summary>
        /// Parses user, domain and station from ToConnection, or from ToAddress when ToConnection
        /// is empty. An explicit ToStation overrides the parsed station, and the method fails if
        /// any of the three parts is empty. On success it fills in missing connection and sender
        /// fields and stamps both stations.
        /// </summary>
        private bool fixMessage(OzMessageDeliveryTask task, out string touser, out string todomain, out string tostation)
        {
            if (!string.IsNullOrEmpty(task.Message.ToConnection))
                CyneTraStrings.GetUsernameAndDomainAndStation(task.Message.ToConnection, out touser, out todomain, out tostation);
            else
                CyneTraStrings.GetUsernameAndDomainAndStation(task.Message.ToAddress, out touser, out todomain, out tostation);

            if (!string.IsNullOrEmpty(task.Message.ToStation))
                tostation = task.Message.ToStation;

            if (string.IsNullOrEmpty(tostation)) return false;
            if (string.IsNullOrEmpty(todomain)) return false;
            if (string.IsNullOrEmpty(touser)) return false;

            if (string.IsNullOrEmpty(task.Message.ToConnection))
                task.Message.ToConnection = touser + "@" + todomain;

            if (task.Message.ToAddress.StartsWith(task.Message.ToConnection))
                task.Message.ToAddress = "";

            // A message without a sender connection is attributed to the owner C.
            if (string.IsNullOrEmpty(task.Message.FromConnection))
                task.Message.FromConnection = C.ID;


            task.Message.ToStation = tostation;
            // The sender station is always this computer's station ID, whatever the message
            // carried before.
            task.Message.FromStation = OzFeatureMyComputer.StationID;
            return true;
        }

        /// <summary>
        /// Handles the localhost domain. A station that is empty, "%" or this computer settles the
        /// case without interception. Any other station is intercepted: the first availability for
        /// user@localhost at that station receives a copy, and if none exists the message is
        /// dropped with an error log.
        /// </summary>
        protected bool intercept_To_LocalhostDomain(OzMessageDeliveryTask task, string touser, string todomain, string tostation, out bool isIntercepted)
        {
            isIntercepted = false;

            if (todomain != "localhost")
                return false;

            // The case is settled but not intercepted, so the message stays with the normal
            // pipeline.
            if ((tostation == "") || (tostation == "%") || (tostation == OzFeatureMyComputer.StationID))
                return true;

            isIntercepted = true;

            var av = OzAvailabilityManagerOfClient.Instance.GetAvailability(touser + "@" + todomain, tostation, task.Message.ToAddress).FirstOrDefault();

            // isIntercepted is already true at this point, so a missing destination still consumes
            // the message.
            if (av == null) {
                OzLogger.Log(C.LogSource, LogLevel.Error, "Messages dropped. Could not find destination as registered friend: " + task.Message.ToConnection + " (" + task.Message.ToAddress + ")");
                return true;
            }

            sendIntreceptedMessage(task.Message, av);
            return true;
        }

        /// <summary>
        /// For a real domain addressed to this computer's own station, settles the case without
        /// interception, so this interceptor leaves the message alone.
        /// </summary>
        protected bool intercept_To_LocalStation(OzMessageDeliveryTask task, string touser, string todomain, string tostation, out bool isIntercepted)
        {

            isIntercepted = false;
            if (todomain == "localhost")
                return false;

            if (tostation != OzFeatureMyComputer.StationID)
                return false;

            return true;
        }

        /// <summary>
        /// Handles localhost addressed to an empty, "%" or own station. The first availability
        /// found receives a copy; if there is none, an error is logged. The case is settled in both
        /// outcomes and isIntercepted stays false.
        /// </summary>
        protected bool intercept_To_SpecificStation(OzMessageDeliveryTask task, string touser, string todomain, string tostation, out bool isIntercepted)
        {
            isIntercepted = false;

            if (todomain != "localhost")
                return false;

            if ((tostation != "") && (tostation != "%") && (tostation != OzFeatureMyComputer.StationID))
                return false;


            var avs = OzAvailabilityManagerOfClient.Instance.GetAvailability(touser + "@" + todomain, tostation, task.Message.ToAddress);

            if (avs.Count == 0) {
                OzLogger.Log(C.LogSource, LogLevel.Error, "Messages dropped. Could not find destination for: " + task.Message.ToConnection + " (" + task.Message.ToAddress + ")");
                return true;
            }


            var av = avs.First();
            sendIntreceptedMessage(task.Message, av);
            return true;
        }

        /// <summary>
        /// Handles a real domain with an empty or "%" station by fanning out: every availability of
        /// user@domain, looked up with no station filter, receives its own copy. No availability
        /// means the message is dropped with an error log, and both outcomes count as intercepted.
        /// </summary>
        protected bool intercept_To_Domain(OzMessageDeliveryTask task, string touser, string todomain, string tostation, out bool isIntercepted)
        {
            isIntercepted = false;
            if (todomain == "localhost")
                return false;

            if ((tostation != "") && (tostation != "%"))
                return false;

            isIntercepted = true;

            var avs = OzAvailabilityManagerOfClient.Instance.GetAvailability(touser + "@" + todomain, "", task.Message.ToAddress);

            if (avs.Count == 0) {
                OzLogger.Log(C.LogSource, LogLevel.Error, "Messages dropped. Could not find destination: " + task.Message.ToConnection + " (" + task.Message.ToAddress + ")");
                return true;
            }

            foreach (var av in avs)
                sendIntreceptedMessage(task.Message, av);

            return true;
        }


        /// <summary>
        /// Builds a new message for one availability instead of resending the original, so each
        /// recipient gets its own To fields. The sender address falls back to the sender
        /// connection, and the text and a copy of the tags are carried over.
        /// </summary>
        protected void sendIntreceptedMessage(OzMessage message, OzAvailability toAv)
        {

            OzMessage m = new OzMessage();

            // The fallback to C.ID is written into the original message, so later copies from the
            // same loop reuse that sender.
            if (string.IsNullOrEmpty(message.FromConnection))
                message.FromConnection = C.ID;

            m.FromConnection = message.FromConnection;

            m.FromStation = OzFeatureMyComputer.StationID;
            m.FromAddress = string.IsNullOrEmpty(message.FromAddress) ? message.FromConnection : message.FromAddress;

            m.ToConnection = toAv.ConnectionID;
            m.ToStation = toAv.StationID;
            m.ToAddress = toAv.Address;

            m.Text = message.Text;
            m.Tags.AddTag(message.Tags.GetTagsCopy(), true);

            C.PowerHost.GetPower<OzPowerAccount>().Account.SendChatMessage(m);

        }

        /// <summary>
        /// Maps the friendship check onto the interceptor protocol. NotPossible logs a warning and
        /// settles without interception. Trying settles as intercepted because the message is now
        /// postponed. Success returns false so routing continues.
        /// </summary>
        private bool intercept_For_LaterDelivery(OzMessageDeliveryTask task, out bool isIntercepted)
        {
            switch (setupFriendship(task, out OzFriendship friendShip, out OzFriend friendFrom, out OzFriend friendTo, out string errorMessage)) {
                case OzFriendShipRequestResult.NotPossible:
                    PowerHost.GetPower<OzPowerMessaging>().LogMessageEvent(task, errorMessage, true, LogLevel.Warning);
                    isIntercepted = false;
                    return true;
                case OzFriendShipRequestResult.Trying:
                    isIntercepted = true;
                    return true;
                default:
                    isIntercepted = false;
                    return false;
            }
        }

        /// <summary>
        /// Outcome of setupFriendship: Success means a friendship exists, and Trying means the
        /// message was parked and a request was sent.
        /// </summary>
        private enum OzFriendShipRequestResult
        {
            Success,
            NotPossible,
            Trying
        }

        /// <summary>
        /// Builds the recipient and sender friends and looks up their friendship. When none exists,
        /// the message is queued first and only then is a friendship request sent to the recipient.
        /// </summary>
        private OzFriendShipRequestResult setupFriendship(OzMessageDeliveryTask task, out OzFriendship friendShip, out OzFriend friendFrom, out OzFriend friendTo, out string errorMessage)
        {
            errorMessage = "";
            friendShip = null;
            friendFrom = null;

            if (!GetRecipientFriend(task, out friendTo, out errorMessage))
                return OzFriendShipRequestResult.NotPossible;

            if (!GetSenderFriend(task, out friendFrom, out errorMessage))
                return OzFriendShipRequestResult.NotPossible;

            friendShip = OzFriendshipManagerOfClient.Instance.FindFriendship(friendTo, friendFrom);
            if (friendShip == null) {
                saveMessageForLaterDelivery(task);

                C.PowerHost.GetPower<OzPowerAccount>().Account.SendFriendshipRequest(friendTo);

                return OzFriendShipRequestResult.Trying;
            }

            return OzFriendShipRequestResult.Success;

        }

        private bool GetRecipientFriend(OzMessageDeliveryTask task, out OzFriend receiverFriend, out string errorMessage)
        {
            CyneTraStrings.GetUsernameAndDomain(task.Message.ToConnection, out string Username, out string Domain);

            string stationID = task.Message.ToStation;
            string address = task.Message.ToAddress;

            if (string.IsNullOrEmpty(Domain)) {
                receiverFriend = null;
                errorMessage = "No domain is specified in the recipient address";
                return false;
            }

            if (Domain == "localhost") {
                receiverFriend = null;
                errorMessage = "Localhost domain is not a chat domain endpoint.";
                return false;
            }

            if (Domain == "localhost" && string.IsNullOrEmpty(stationID)) {
                receiverFriend = null;
                errorMessage = "Localhost domain is specified in the recipient address, but no staion ID is speicified";
                return false;
            }

            if (Domain == "localhost" && stationID == OzFeatureMyComputer.StationID) {
                receiverFriend = null;
                errorMessage = "To send a local message, don't use the chatclient";
                return false;
            }

            if (Domain != "localhost")
                stationID = "%";

            var friend = new OzFriend(Username + "@" + Domain + "@" + stationID, address);

            receiverFriend = friend;
            errorMessage = "";
            return true;
        }


        /// <summary>
        /// The sender is always the owner C, so this step cannot fail.
        /// </summary>
        private bool GetSenderFriend(OzMessageDeliveryTask task, out OzFriend senderFriend, out string errorMessage)
        {
            senderFriend = CAsFriend();
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Sets TimeToSend seven days ahead and adds the task to the postponed outgoing queue,
        /// where the event handlers below look for it.
        /// </summary>
        private void saveMessageForLaterDelivery(OzMessageDeliveryTask task)
        {
            task.Message.TimeToSend = OzDateTime.Now.AddDays(7);
            C.Msg.Qm.Out_Submit_Postponed.Add(task);
        }

        /// <summary>
        /// Hooks friend list and availability events so that postponed messages are retried;
        /// unsubscribeFromFriendlistUpdate removes the same two handlers. Without an account power
        /// neither event is hooked, not even the availability one.
        /// </summary>
        private void subscribeForFriendlistUpdate()
        {
            var power = C.PowerHost.GetPower<OzPowerAccount>();

            if (power == null)
                return;

            power.Account.OnFriendListUpdated += OzPowerChatPostponedMessageHandler_OnFriendListUpdated;

            OzAvailabilityManagerOfClient.Instance.OnAvailabilityUpdated += Instance_OnAvailabilityUpdated;
        }

        /// <summary>
        /// Retries postponed messages when an availability changes. Only updates with state
        /// Connected are used, and only tasks addressed to that availability's friend are sent.
        /// Sent tasks are removed from the queue after the scan, not during it.
        /// </summary>
        private void Instance_OnAvailabilityUpdated(object sender, OzEventArgs<OzAvailability> e)
        {
            if (e.Item.ConnectionState != OzConnectionState.Connected)
                return;

            if (C.Msg.Qm == null)
                return;

            if (C.Msg.Qm.Out_Submit_Postponed == null)
                return;

            var postponedMessages = C.Msg.Qm.Out_Submit_Postponed.Select().Query();
            if (postponedMessages.Count == 0)
                return;

            List<OzMessageDeliveryTask> sent = new List<OzMessageDeliveryTask>();
            sendPostponedMessagesToFriend(e.Item.GetFriend(), postponedMessages, sent);

            if (sent.Count > 0)
                C.Msg.Qm.Out_Submit_Postponed.Remove(sent, true);
        }

        private void unsubscribeFromFriendlistUpdate()
        {
            if (C == null)
                return;

            var power = C.PowerHost.GetPower<OzPowerAccount>();

            if (power == null)
                return;

            power.Account.OnFriendListUpdated -= OzPowerChatPostponedMessageHandler_OnFriendListUpdated;
            OzAvailabilityManagerOfClient.Instance.OnAvailabilityUpdated -= Instance_OnAvailabilityUpdated;
        }

        /// <summary>
        /// On a friend list change, resends the postponed messages addressed to any current friend
        /// of the owner.
        /// </summary>
        private void OzPowerChatPostponedMessageHandler_OnFriendListUpdated(object sender, EventArgs e)
        {
            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(CAsFriend());
            var postponedMessages = C.Msg.Qm.Out_Submit_Postponed.Select().Query();

            if (postponedMessages.Count == 0)
                return;

            sendPostponedMessagesToFriendlist(friends, postponedMessages);
        }


        /// <summary>
        /// Collects sent tasks across all friends and removes them from the queue in one call once
        /// every friend has been checked.
        /// </summary>
        private void sendPostponedMessagesToFriendlist(List<OzFriend> friends, List<OzMessageDeliveryTask> postponedMessages)
        {
            var sent = new List<OzMessageDeliveryTask>();

            foreach (var friend in friends)
                sendPostponedMessagesToFriend(friend, postponedMessages, sent);

            if (sent.Count > 0)
                C.Msg.Qm.Out_Submit_Postponed.Remove(sent, true);
        }

        /// <summary>
        /// Sends each postponed task whose recipient matches friend, but only when friend has at
        /// least one availability. The original message goes out unchanged, and the task is
        /// recorded in sent so the caller can remove it.
        /// </summary>
        private void sendPostponedMessagesToFriend(OzFriend friend, List<OzMessageDeliveryTask> postponedMessages, List<OzMessageDeliveryTask> sent)
        {
            lock (postponedMessages) {
                foreach (var task in postponedMessages) {
                    if (!taskIsFor(task, friend))
                        continue;

                    var avsForFriend = OzAvailabilityManagerOfClient.Instance.GetAvailability(friend);
                    if (avsForFriend.Count == 0)
                        continue;

                    sent.Add(task);
                    C.PowerHost.GetPower<OzPowerAccount>().Account.SendChatMessage(task.Message);
                }
            }

        }

        /// <summary>
        /// Matches a task against friend by building two candidate friends from the recipient. One
        /// carries ToAddress and the other carries ToConnection as the address, and a match on
        /// either is accepted.
        /// </summary>
        private bool taskIsFor(OzMessageDeliveryTask task, OzFriend friend)
        {
            CyneTraStrings.GetUsernameAndDomainAndStation(task.Message.ToConnection, out string recipientUsername, out string recipientDomain, out string recipientStationID);

            var friendFromMessage1 = new OzFriend(recipientUsername + "@" + recipientDomain, task.Message.ToAddress, recipientStationID);
            var friendFromMEssage2 = new OzFriend(recipientUsername + "@" + recipientDomain, task.Message.ToConnection, recipientStationID);

            if (friend.Matches(friendFromMessage1) || friend.Matches(friendFromMEssage2))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Declares the account and messaging powers this power relies on.
        /// </summary>
        public override Type[] GetDependencies()
        {
            return new Type[] { typeof(OzPowerAccount), typeof(OzPowerMessaging), typeof(OzPowerAccount) };
        }
    }

}
