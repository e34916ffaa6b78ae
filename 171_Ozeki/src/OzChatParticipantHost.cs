/*
 * Hosts one side of a chat conversation for a served participant, whose name is the host's own
 * name with '.Host' removed. Incoming messages enter OnMessageReceived, which handles a 'reset'
 * command and starts the host on the first call. Form submissions then go to OnFormData and other
 * text to OnMessage. Whatever the subclass puts into the OzSupportResponse is sent back to the
 * client through the account. Derived classes fill in OnStart, OnMessage, OnFormData and
 * InitLoadedOrCreated4, while the client identity, friend, served participant and state are
 * resolved lazily and cached.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat host")]
    [OzA_Description("Chat participant host")]
    [DataContract(Name = "OzChatParticipantHost", Namespace = "Ozeki")]
    [OzA_Icon("OzIcon_business_and_people/salesman.svg")]
    public class OzChatParticipantHost : OzChatParticipant
    {
        string _client_NameAndDomain;

        [DataMember]
        public string Client_NameAtDomain
        {
            get
            {
                if (!string.IsNullOrEmpty(_client_NameAndDomain))
                    return _client_NameAndDomain;
                _client_NameAndDomain = this.NameAtDomain.Replace(".Host", "");
                return _client_NameAndDomain;
            }
            set { _client_NameAndDomain = value; }
        }

        string _client_Address;
        [DataMember]
        public string Client_Address
        {
            get
            {
                return _client_Address;
            }
            set { _client_Address = value; }
        }

        public string Client_Employee
        {
            get
            {
                if (!string.IsNullOrEmpty(_client_Address))
                    return null;
                return _client_Address;
            }
        }

        [DataMember]
        public bool GreetingSent;

        public OzChatAccount Account;

        OzFriend _client_AsFriend;
        public OzFriend Client_AsFriend
        {
            get
            {
                // Resolved once through the friend manager, which returns an existing friend or
                // creates one, and then cached.
                if (this._client_AsFriend != null)
                    return this._client_AsFriend;

                var friendMaybe = new OzFriend(this.Client_NameAtDomain, this.Client_Address);
                var friend = OzFriendManagerOfClient.Instance.FindOrCreateFriend(friendMaybe);
                this._client_AsFriend = friend;

                return friend;
            }
        }

        OzChatParticipant _client;
        public OzChatParticipant Human
        {
            get
            {
                // A null result is not cached, so the lookup repeats until the participant exists.
                if (this._client != null)
                    return this._client;

                var client = Manager.FindParticipant<OzChatParticipant>(this.Client_NameAtDomain, this.Client_Address);
                this._client = client;
                return client;
            }
        }

        public virtual void OnFriendAdded()
        {
        }

        public virtual void AvailabilityUpdated(OzFriend f)
        {
            // call when the affability of the buddy is changed, havescreen or nohascreen notifications
        }

        /// <summary>
        /// Passing null runs the start step without a message, so OnStart can produce its response
        /// before the client writes anything.
        /// </summary>
        public virtual void ConversationOpen()
        {
            OnMessageReceived(null);
        }

        bool OnFilledOutForm(OzMessage msg, OzSupportResponse response)
        {
            // Only system messages that carry a 'Data' parameter count as form submissions;
            // anything else returns false, and the message goes on to OnMessage.
            if (msg.IsSystemMessage() == false)
                return false;

            var x = OzMessageSystem.Decode(msg.Text);
            if (!x.Params.ContainsKey("Data"))
                return false;
            string data;
            x.Params.TryGetValue("Data", out data);
            var obj = OzChatParticipantHost.DeserializeJsonEnv(data);
            if (obj == null)
                return false;
            var formData = obj as OzManagedItem;
            OnFormData(msg, formData, response);
            return true;
        }

        /// <summary>
        /// The 'OzBuilt_' marker is removed from the envelope's type name before the object is
        /// rebuilt, e.g. 'OzBuilt_OzOrder' becomes 'OzOrder'; a null envelope yields null.
        /// </summary>
        public static object DeserializeJsonEnv(string jsonString)
        {
            var env = OzSerialize.DeserializeJSON<OzObjEnvelopeJSON>(jsonString);
            if (env == null)
                return null;
            if (env.TypeName.StartsWith("OzBuilt_"))
            {
                env.TypeName = env.TypeName.Replace("OzBuilt_", "");
            }
            string message;
            return env.GetObject(out message);
        }

        public virtual void OnFormData(OzMessage msg, OzManagedItem form, OzSupportResponse response)
        {
        }

        public virtual void OnMessageReceived(OzMessage message)
        {
            if (message != null)
                OzLogger.Log(M.LogSource, LogLevel.WARN, "--->", CyneTraStrings.ToSingleLine(message.ToString()));
            // The reset check runs before the step, so a 'reset' message first clears the state
            // and is then still delivered like any other message.
            handleState_Reset(message);
            executeNextStep(message);

            this.Touch();
        }

        private void handleState_Reset(OzMessage message)
        {
            if (message == null)
                return;
            // Only the whole text 'reset', in any letter case, clears the state.
            if (message.Text == null || message.Text.ToLowerInvariant() != "reset")
                return;
            resetState();
        }


        private void executeNextStep(OzMessage message)
        {
            var response = new OzSupportResponse();

            // Started is not a data member, so a host loaded from its data contract has it false
            // again, and its first message reruns DoStart.
            if (this.Started == false)
            {
                this.DoStart(response);
                sendResponse(message, response);
                // Sometimes the first message arrives, befor start is over, because
                // the client does not wait for React
                // In this case we want to forward the message to the support navigator
                if (message != null && !string.IsNullOrEmpty(message.Text))
                {
                    response = new OzSupportResponse();
                    this.DoOnMessage(message, response);
                    sendResponse(message, response);
                }
            }
            else
            {
                // Once the host has started, a null message from ConversationOpen does nothing.
                if (message == null)
                    return;
                this.DoOnMessage(message, response);
                sendResponse(message, response);
            }
        }

        private void DoOnMessage(OzMessage message, OzSupportResponse response)
        {
            // Messages created more than 10 minutes before now are only logged, e.g. one created
            // 11 minutes ago never reaches the application.
            if (message.CreateDate.AddMinutes(10) < DateTime.Now)
            {
                OzLogger.Log(this.LogSource, LogLevel.Information, "Message is older then 10 minutes. It is not forwarded to the application. " + message.ToString());
                return;
            }

            // A recognized form submission is handled by OnFormData and never reaches OnMessage.
            if (OnFilledOutForm(message, response))
                return;
            this.OnMessage(message, response);
        }

        private void sendResponse(OzMessage message, OzSupportResponse response)
        {
            // Sends the response parts in a fixed order: text, form, single message, message list,
            // then files. Each overload returns early on null, so unfilled parts are skipped.
            SendMessage(response.Text, response.Html, response.Tags);
            SendMessage(response.Form);
            SendMessage(response.Msg);
            SendMessage(response.Msgs);
            SendMessage(response.Files);
        }

        public void SendMessage(string text, string html, System.Collections.Generic.Dictionary<string, string> tags)
        {
            // When only HTML is given, its tag-stripped text becomes the plain text; when neither
            // is given, nothing is sent.
            if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(html))
            {
                text = CyneTraStrings.HTMLRemoveTags(html);
            }
            if (string.IsNullOrEmpty(text))
                return;
            OzLogger.Log(this.M.LogSource, LogLevel.WARN, "<---", this.Account.NameAtDomain + "->" + this.Client_AsFriend.ConnectionID + " " + CyneTraStrings.ToSingleLine(text));
            Account.SendChatMessage(Client_AsFriend, text, html, tags);
        }

        public void SendMessage(OzManagedItem responseForm)
        {
            if (responseForm == null)
                return;
            OzLogger.Log(this.M.LogSource, LogLevel.WARN, "<---", this.Account.NameAtDomain + "->" + this.Client_AsFriend.ConnectionID + " " + responseForm.GetType().Name);
            var formMsgText = OzMessageSystem_Form.CreateFormMessage(responseForm, true);
            Account.SendChatMessage(Client_AsFriend, formMsgText, null, null);
        }

        public void SendMessage(OzMessage msg)
        {
            if (msg == null)
                return;
            OzLogger.Log(this.M.LogSource, LogLevel.WARN, "<---", CyneTraStrings.ToSingleLine(msg.ToString()));
            this.Account.SendChatMessage(msg);
        }

        public void SendMessage(OzMessage[] msg)
        {
            if (msg == null)
                return;
            foreach (var item in msg)
            {
                SendMessage(item);
            }
        }

        public void SendMessage(string[] files)
        {
            if (files == null)
                return;
            if (files.Length == 0)
                return;
            foreach(var item in files)
            {
                OzLogger.Log(this.M.LogSource, LogLevel.WARN, "<---", this.Account.NameAtDomain + "->" + this.Client_AsFriend.ConnectionID + " " + Path.GetFileName(item));
                Account.SendFileMessage(this.Client_AsFriend, item);
            }
        }

        public void StartHost()
        {
            // Starts this host first, then the served participant when one is found.
            this.Start();
            if (this.Served != null)
                this.Served.Start();
        }

        OzChatParticipant _served;

        private OzChatParticipant Served
        {
            get
            {
                // The served participant is the first one whose name equals this host's name
                // without '.Host'; when none is found it returns null without caching, so later
                // calls search again.
                if (this._served != null)
                    return this._served;
                // load served object
                var participants = Manager.Select().Where(x => x.NameAtDomain == this.NameAtDomain.Replace(".Host", "")).Query();
                if (participants.Count == 0)
                {
                    return null;
                }
                else
                {
                    this._served = participants[0];
                    return this._served;
                }
            }
        }

        OzSupportState _state;
        [DataMember]
        public OzSupportState State
        {
            get
            {
                // Created lazily with a back-reference to this host; the setter relinks Host, so a
                // state assigned by the serializer or by a caller points at this instance.
                if (this._state != null)
                    return this._state;
                this._state = new OzSupportState(this);
                return this._state;
            }
            set
            {
                this._state = value;
                this._state.Host = this;
            }
        }

        private void resetState()
        {
            this.State.ClearData();
        }

        /// <summary>
        /// Sealed so that derived hosts hook initialization through InitLoadedOrCreated4 instead.
        /// </summary>
        protected sealed override void InitLoadedOrCreated3(OzCreateAction createAction)
        {
            this.InitLoadedOrCreated4(createAction);
        }

        protected virtual void InitLoadedOrCreated4(OzCreateAction createAction)
        {
        }

        public bool Started;
        public OzChatParticipantHost Host { get { return this; } }

        public void DoStart(OzSupportResponse response)
        {
            // Started is set before OnStart, so even if OnStart throws, the next message does not
            // start the host again.
            this.Started = true;
            this.OnStart(response);
        }

        protected virtual void OnStart(OzSupportResponse response)
        {
        }

        public virtual void OnMessage(OzMessage message, OzSupportResponse response)
        {

        }

        public void Reset()
        {
            // Clearing Started makes the next incoming message run DoStart again; the stored State
            // is not touched here.
            this.Started = false;
        }

        protected virtual void DoReset()
        {
        }
    }
}
