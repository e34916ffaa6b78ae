/*
 * Base class for a chat network back end, with do-nothing defaults that a concrete network
 * overrides. The request-style operations return false and put "Not implemented" in errorMessage,
 * and IsNetworkConnected and ConnectNetwork return false. ResetNetwork and Initialize do nothing,
 * and Login reports failure through OnLoginFailed. Results that arrive later are reported through
 * the public events. The non-virtual Call... methods raise these events: each one wraps its
 * arguments in an OzEventArgs and passes this network as the sender.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    [OzA_NiceTypeName("Chat network", ShortName = "Network")]
    [DataContract(Name = "OzChatNetwork", Namespace = "Ozeki")]
    public partial class OzChatNetwork
    {
        //-------------------------------------------------------------
        #region Submit
        //-------------------------------------------------------------
        public virtual void NotifySenderAboutReceivedStatus(OzChatAccount account, OzMessage message)
        {
            // do nothing.
        }

        /// <summary>
        /// The default ignores the view notice. An override also receives which friend viewed the
        /// message, so it can report per viewer.
        /// </summary>
        public virtual void NotifySenderAboutViewedStatus(OzChatAccount account, OzMessage message, OzFriend viewedByFriend)
        {
            // do nothing.
        }

        /// <summary>
        /// Returning false with a reason tells the caller that the conversation-viewed notice was
        /// not sent.
        /// </summary>
        public virtual bool NotifySenderAboutViewedConversation(OzChatAccount account, OzConversation conv, out string errorMessage)
        {
            errorMessage = "Not implemented";
            return false;
        }

        /// <summary>
        /// The base sends nothing and raises no submit or delivery event. A caller waiting on
        /// OnMessageSubmitted or OnMessageSubmitFailed hears nothing unless an override raises one
        /// of them.
        /// </summary>
        public virtual void SendMessage(OzChatAccount account, OzFriend friend, OzMessage msg)
        {
            // do nothing.
        }
        //-------------------------------------------------------------
        public event EventHandler<OzEventArgs<OzMessage, OzSubmitReport>> OnMessageSubmitted;
        /// <summary>
        /// The message and its report travel together in one OzEventArgs, so a handler can match
        /// each report to its message without lookups.
        /// </summary>
        public void CallOnMessageSubmitted(OzMessage msg, OzSubmitReport report)
        {
            OnMessageSubmitted.Raise(this, new OzEventArgs<OzMessage, OzSubmitReport>(msg, report));
        }
        //-------------------------------------------------------------
        public event EventHandler<OzEventArgs<OzMessage, OzSubmitReport>> OnMessageSubmitFailed;
        /// <summary>
        /// Failure counterpart of CallOnMessageSubmitted, with the same argument shape, so handlers
        /// can share code.
        /// </summary>
        public void CallOnMessageSubmitFailed(OzMessage msg, OzSubmitReport report)
        {
            OnMessageSubmitFailed.Raise(this, new OzEventArgs<OzMessage, OzSubmitReport>(msg, report));
        }

        //-------------------------------------------------------------
        public event EventHandler<OzEventArgs<OzMessage, OzDeliveryReport>> OnMessageDelivered;
        /// <summary>
        /// Raises OnMessageDelivered, pairing msg with the delivery report that a subclass received
        /// from its network.
        /// </summary>
        public void CallOnOnMessageDelivered(OzMessage msg, OzDeliveryReport report)
        {
            OnMessageDelivered.Raise(this, new OzEventArgs<OzMessage, OzDeliveryReport>(msg, report));
        }
        //-------------------------------------------------------------
        public event EventHandler<OzEventArgs<OzMessage, OzDeliveryReport>> OnMessageDeliveryFailed;
        /// <summary>
        /// Raises OnMessageDeliveryFailed for msg, carrying the failing delivery report.
        /// </summary>
        public void CallOnOnMessageDeliveryFailed(OzMessage msg, OzDeliveryReport report)
        {
            OnMessageDeliveryFailed.Raise(this, new OzEventArgs<OzMessage, OzDeliveryReport>(msg, report));
        }

        //-------------------------------------------------------------
        public event EventHandler<OzEventArgs<OzMessage, OzViewReport>> OnMessageViewed;
        /// <summary>
        /// Raises OnMessageViewed, pairing msg with the view report.
        /// </summary>
        public void CallOnOnMessageViewed(OzMessage msg, OzViewReport report)
        {
            OnMessageViewed.Raise(this, new OzEventArgs<OzMessage, OzViewReport>(msg, report));
        }
        #endregion
        //-------------------------------------------------------------
        #region Sync convs
        //-------------------------------------------------------------
        public virtual bool ClearConversation(OzChatAccount account, OzFriend f, out string errrorMessage)
        {
            // Nothing is cleared by default. The out parameter is still assigned, as C# requires,
            // and false signals that the friend's conversation is unchanged.
            errrorMessage = "Not implemented";
            return false;
        }

        /// <summary>
        /// Whole-account sync; ReSynchronizeConversation below covers a single friend.
        /// </summary>
        public virtual bool SynchronizeConversations(OzChatAccount account, out string errorMessage)
        {
            errorMessage = "Not implemented";
            return false;
        }

        public virtual bool ReSynchronizeConversation(OzChatAccount account, OzFriend friend, out string errorMessage)
        {
            // Per-friend resync is likewise unsupported unless overridden.
            errorMessage = "Not implemented";
            return false;
        }
        #endregion
        //-------------------------------------------------------------
        #region Friends
        //-------------------------------------------------------------
        //-------------------------------------------------------------
        /// <summary>
        /// Returns the list of friends from the server.
        /// Once we know the friends, we can subscribe to their availabilities using FriendGetAvailability.
        /// </summary>
        public virtual bool FriendList(OzChatAccount account, out List<OzFriend> friends, out List<OzAvailability> friendAvailabilities, out string errorMessage)
        {
            // Both out lists are set to null rather than to empty lists, so callers must test the
            // return value before reading friends or friendAvailabilities.
            errorMessage = "Not implemented";
            friends = null;
            friendAvailabilities = null;
            return false;
        }

        //-------------------------------------------------------------
        public virtual bool FriendSearch(OzChatAccount account, string search, out List<OzFriend> friends, out string errorMessage)
        {
            // As with FriendList, friends is null on failure, not an empty list.
            errorMessage = "Not implemented";
            friends = null;
            return false;
        }
        //-------------------------------------------------------------
        public virtual bool FriendAdd(OzChatAccount account, OzFriend friend, out string errorMessage)
        {
            // Adding a friend always fails here; overrides report server errors through
            // errorMessage.
            errorMessage = "Not implemented";
            return false;
        }
        //-------------------------------------------------------------
        public virtual bool FriendDel(OzChatAccount account, OzFriend friend, out string errorMessage)
        {
            // Removal fails by default with the same "Not implemented" reason.
            errorMessage = "Not implemented";
            return false;
        }
        //-------------------------------------------------------------
        public virtual bool GoAvailable(OzChatAccount account, out string errorMessage)
        {
            // Presence changes are not supported in the base, so false comes back with a reason.
            errorMessage = "Not implemented";
            return false;
        }
        //-------------------------------------------------------------
        public virtual bool GoUnAvailable(OzChatAccount account, out string errorMessage)
        {
            // Counterpart of GoAvailable, equally unsupported by default.
            errorMessage = "Not implemented";
            return false;
        }
        #endregion
        //-------------------------------------------------------------
        #region Network
        //-------------------------------------------------------------
        //-------------------------------------------------------------
        public virtual bool IsNetworkConnected(OzChatAccount account)
        {
            // do nothing
            return false;
        }
        //-------------------------------------------------------------
        public virtual bool ConnectNetwork(OzChatAccount account)
        {
            // do nothing
            return false;
        }
        //-------------------------------------------------------------
        public virtual void ResetNetwork(OzChatAccount account)
        {
            // do nothing
        }
        //-------------------------------------------------------------
        public event EventHandler<OzEventArgs<string>> OnNetworkConnection_Established;
        /// <summary>
        /// The single string names the domain or server that was connected, so handlers can tell
        /// networks apart.
        /// </summary>
        public void CallOnNetworkConnection_Established(string domainOrServer)
        {
            OnNetworkConnection_Established.Raise(this, new OzEventArgs<string>(domainOrServer));
        }
        //-------------------------------------------------------------
        public event EventHandler<OzEventArgs<string, string>> OnNetworkConnection_Lost;
        /// <summary>
        /// Unlike Established, Lost carries two strings: first the domain or server, then the error
        /// text.
        /// </summary>
        public void CallOnNetworkConnection_Lost(string domainOrServer, string errorMessage)
        {
            OnNetworkConnection_Lost.Raise(this, new OzEventArgs<string, string>(domainOrServer, errorMessage));
        }
        #endregion
        //-------------------------------------------------------------
        #region Login and stuff
        //-------------------------------------------------------------
        //-------------------------------------------------------------
        public virtual void Login(OzChatAccount account)
        {
            // do nothing
            this.CallOnLoginFailed(account, "Not implemented");
        }

        /// <summary>
        /// The arguments arrive as the account, an encoded RSA private key string and a nickname,
        /// in that order, as Item fields of a three-value OzEventArgs.
        /// </summary>
        public event EventHandler<OzEventArgs<OzChatAccount, string, string>> OnLoginSuccesful;
        /// <summary>
        /// A subclass calls this once its login succeeds; the base Login only ever calls
        /// CallOnLoginFailed.
        /// </summary>
        public void CallOnLoginSuccesful(OzChatAccount account, string rsaPrivateKeyEncoded, string nickname)
        {
            OnLoginSuccesful.Raise(this, new OzEventArgs<OzChatAccount, string, string>(account, rsaPrivateKeyEncoded, nickname));
        }

        public event EventHandler<OzEventArgs<OzChatAccount, string>> OnLoginFailed;
        /// <summary>
        /// Used by the default Login with "Not implemented", so subscribers see a failure rather
        /// than silence when no override exists.
        /// </summary>
        public void CallOnLoginFailed(OzChatAccount account, string errorMessage)
        {
            OnLoginFailed.Raise(this, new OzEventArgs<OzChatAccount, string>(account, errorMessage));
        }
        #endregion
        //-------------------------------------------------------------
        #region Other
        //-------------------------------------------------------------
        public virtual void Initialize()
        {
            // Do nothing.
        }
        #endregion
    }
} // EOF namespace Ozeki
