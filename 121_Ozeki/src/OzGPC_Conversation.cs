/*
 * Builds and drives a server-rendered chat view for one conversation between the local user and
 * one other participant. It is a split container: the upper pane holds the message balloons, and
 * the lower pane holds either the full editor or, when read-only, only the password controls.
 * Construction runs InitConversation, which builds the splitter and finds the other participant
 * before adding balloons, editor, typing subscription and an open notice. Browser events such as
 * text submission, resize, lock icon double click and password blur arrive as handlers that act on
 * messages through the shared OzConversation. Plug-in input providers gate and extend sending, and
 * Dispose releases the controls and unhooks the handlers attached during setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki
{
    public class OzGPC_Conversation : OzGPC_Container
    {
        protected OzGPC_EditorTopLabels _labelsAboveEditor;
        /// <summary>
        /// Created by createBalloonList; stays null when no other participant was found, and
        /// disposeBalloonList sets it back to null.
        /// </summary>
        public OzGPC_BalloonList BalloonList;
        protected OzGPC_Image LockIcon;
        /// <summary>
        /// Used by signMessage: messages are signed only when this is set and has a private key.
        /// </summary>
        public X509Certificate2 Certificate = null;
        /// <summary>
        /// When non-empty, signMessage adds this to each signed message as a "SignatureExtra" tag
        /// before signing.
        /// </summary>
        public string SignatureExtra = null;

        public OzFriend MySelf;
        /// <summary>
        /// The first conversation participant that does not match MySelf, set by identifyFriend;
        /// null means the view was left with only an error label.
        /// </summary>
        private OzFriend _friend;
        public OzConversation Conversation;

        private OzGPC_Button send;
        /// <summary>
        /// Mirrors the client-side auto-disable state of the send button, so
        /// enableSendButtonAutoDisable only emits script when the value actually changes.
        /// </summary>
        private bool _sendButtonAutoDisable = true;

        /// <summary>
        /// Lower and upper bounds for the stored input-pane height; SplitterResize clamps to them,
        /// and SetSplitterSize ignores stored values outside them.
        /// </summary>
        private const int _inputMinHeight = 15;
        private const int _inputMaxHeight = 85;

        protected OzConversationConfig Config;
        protected OzGPC_PasswordBoxSimple PasswordBox;
        internal OzGPC_ChatTextArea TextEditor = null;

        /// <summary>
        /// Created on first use by StartTestFlow and kept for reuse; StopTestFlow only stops it.
        /// </summary>
        private Timer _testSendTimer = null;

        /// <summary>
        /// Text prefixes recognised by isTestMessage and dispatched by performTest.
        /// </summary>
        public const string Test_Multi = "_OZT_MULTI_";
        public const string Test_ENC_OFF = "_OZT_ENC_OFF";
        public const string Test_ENC_ON = "_OZT_ENC_ON";
        public const string Test_Flow_Start = "_START_TEST_FLOW";
        public const string Test_Flow_Stop = "_STOP_TEST_FLOW";

        /// <summary>
        /// Optional page identifier given at construction; IndexB reports it to an embedded
        /// browser, falling back to the control ID when it is empty.
        /// </summary>
        private string _pageid;

        protected OzGPC_SplitContainer SplitterAboveEditor;
        public OzGPC_ConversationTitleBar TitleBar;
        /// <summary>
        /// Null until loadInputProviders runs, which happens only for the full editor;
        /// readyToSendMessage treats null or empty as not ready.
        /// </summary>
        private List<IOzInputProvider> _loadedInputProviders = null;

        /// <summary>
        /// Resends a message the user asked to retry from a balloon. Unknown IDs and already
        /// submitted messages are ignored; otherwise old reports are cleared so the resend starts
        /// with fresh delivery state.
        /// </summary>
        private void ChatMessage_OnMessageResendRequestedFromGUI(object sender, OzEventArgs<string> e)
        {
            var msg = Conversation.Messages.FindItem(e.Item);

            if (msg == null)
            {
                return;
            }

            if (msg.IsSubmitted)
            {
                return;
            }

            msg.ClearReports();

            Conversation.CallOnMessageAddedFromGUI_SendToP2PNetwork(msg);
        }

        /// <summary>
        /// Runs when the view is rendered. An embedded browser is told which page or control hosts
        /// the conversation, the editor is emptied, the stored input height is applied to the
        /// splitter, and a remembered encryption password is pushed to the client.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (r.Session.IsOurEmbeddedBrowser())
            {
                var resp = new OzBCM_ConversationCreated(string.IsNullOrEmpty(_pageid) ? ID : _pageid);
                r.Response.ExecuteInCurrentResponse(resp.EncodeToJS());
            }

            if (TextEditor != null)
            {
                TextEditor.Value = string.Empty;
            }

            if (Conversation != null)
            {
                SetSplitterSize();
            }

            // _friend is null when identifyFriend failed; generateClientId needs it, so restoring
            // is skipped in that case.
            if (_friend != null)
            {
                restoreStoredPassword(r);
            }
            base.IndexB(r);
        }

        /// <summary>
        /// Only the "OnResize" client action is handled here; any other "ca" value is ignored.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string cA;
            if (request.RequestParamList.TryGetValue("ca", out cA))
            {
                if (cA == "OnResize")
                {
                    SplitterResize(request);
                }
            }
        }

        /// <summary>
        /// The list must exist before subscribing, because subscription walks its current balloons.
        /// </summary>
        private void CreateBalloonList()
        {
            createBalloonList();
            subscribeForBalloonListEvents();
        }

        /// <summary>
        /// Stacks an optional header, the balloon list and, for editable views, the labels above
        /// the editor into one vertical list, then places it in splitter pane 1.
        /// </summary>
        private void createBalloonList()
        {
            var panel = new OzGPC_List();
            panel.ItemDistance = "0";
            panel.CSS.Box.Width = "100%";
            panel.CSSUpdate();

            if (Config.FlagHasHeader)
            {
                panel.Add(createHeader());
            }

            BalloonList = new OzGPC_BalloonList(Conversation, MySelf, Config.FlagReadOnly);
            panel.Add(BalloonList);

            if (!Config.FlagReadOnly)
            {
                _labelsAboveEditor = new OzGPC_EditorTopLabels(MySelf, _friend);
                panel.Add(_labelsAboveEditor);
            }

            SplitterAboveEditor.SetContent(1, panel);
        }

        /// <summary>
        /// Covers both balloons that already exist in the list and any the list creates later
        /// through OnChatBalloonCreated.
        /// </summary>
        private void subscribeForBalloonListEvents()
        {
            BalloonList.OnChatBalloonCreated += BalloonList_OnChatBalloonCreated;

            foreach (var item in BalloonList)
            {
                if (item != null && item is OzGPC_ChatBalloonOfMessages)
                {
                    var chatBalloon = item as OzGPC_ChatBalloonOfMessages;
                    subscribeForBalloonEvents(chatBalloon);
                }
            }
        }

        private void unsubscribeFromBalloonListEvents()
        {
            BalloonList.OnChatBalloonCreated -= BalloonList_OnChatBalloonCreated;
        }

        private void BalloonList_OnChatBalloonCreated(object sender, OzEventArgs<OzGPC_ChatBalloonOfMessages> e)
        {
            var newBalloon = e.Item;
            subscribeForBalloonEvents(newBalloon);
        }

        /// <summary>
        /// Routes each balloon's delete, highlight and resend requests to this view; each must be
        /// paired with unsubscribeFromBalloonEvents.
        /// </summary>
        private void subscribeForBalloonEvents(OzGPC_ChatBalloonOfMessages chatBalloon)
        {
            chatBalloon.OnMessageDeleteRequested += ChatMessage_OnMessageDeleteRequestedFromGUI;
            chatBalloon.OnMessageHighlightRequested += ChatMessage_OnMessageHighlightRequestedFromGUI;
            chatBalloon.OnMessageResendRequested += ChatMessage_OnMessageResendRequestedFromGUI;
        }

        private void unsubscribeFromBalloonEvents(OzGPC_ChatBalloonOfMessages chatBalloon)
        {
            chatBalloon.OnMessageDeleteRequested -= ChatMessage_OnMessageDeleteRequestedFromGUI;
            chatBalloon.OnMessageHighlightRequested -= ChatMessage_OnMessageHighlightRequestedFromGUI;
            chatBalloon.OnMessageResendRequested -= ChatMessage_OnMessageResendRequestedFromGUI;
        }

        /// <summary>
        /// Detaches the creation event first so no new balloon gets subscribed, then unhooks the
        /// existing balloons before the list is disposed.
        /// </summary>
        private void disposeBalloonList()
        {
            if (BalloonList == null)
            {
                return;
            }

            unsubscribeFromBalloonListEvents();

            disposeMessages();

            BalloonList.Dispose();
            BalloonList = null;
        }

        /// <summary>
        /// Walks the still-live list and unhooks each message balloon's handlers; it must run
        /// before BalloonList.Dispose.
        /// </summary>
        private void disposeMessages()
        {
            foreach (var item in BalloonList)
            {
                if (item != null && item is OzGPC_ChatBalloonOfMessages)
                {
                    var chatBalloon = item as OzGPC_ChatBalloonOfMessages;
                    unsubscribeFromBalloonEvents(chatBalloon);
                }
            }
        }

        /// <summary>
        /// PasswordBox must already exist, because its ID is embedded in the client init script.
        /// </summary>
        private void createLockIcon()
        {
            LockIcon = new OzGPC_Image("lock-locked.svg");
            LockIcon.ID = "ChatLockIcon";
            LockIcon.OnLoad = "InitLockIcon(" + LockIcon.ID + ",'" + PasswordBox.ID + "');";
            LockIcon.JS.InitScript(OzScriptType.OnDoubleClick, null);
            LockIcon.JS.OnDoubleClick += JS_LockIcon_OnDoubleClick;
            LockIcon.CSS.Basic.Cursor = BasicUICursor.Pointer;
            LockIcon.CSS.Box.Width = "20px";
            LockIcon.CSS.Box.Height = "20px";
            LockIcon.CSS.Box.Margin = "auto 4px";
            LockIcon.CSSUpdate();
            OzGPCEx_ToolTip.AddToolTip(
                LockIcon,
                "<b>Single click:</b> show/hide password box.<br>" +
                "<b>Double click:</b> turn on/off password remembering if password box is visible.");
        }

        /// <summary>
        /// The same double click handler serves both actions: the request carries "stored_pwd_key"
        /// to remember a password and "forget_pwd_key" to drop it, and each helper returns early
        /// when its parameter is absent.
        /// </summary>
        private void JS_LockIcon_OnDoubleClick(object sender, OzAjaxUpdateArgs e)
        {
            storePasswordKey(e.Request);
            forgetPasswordKey(e.Request);
        }

        /// <summary>
        /// Remembers the password key under an ID built from this session and both participants,
        /// replacing any entry with the same ID.
        /// </summary>
        private void storePasswordKey(OzHttpRequestParams r)
        {
            if (!r.RequestParamList.TryGetValue("stored_pwd_key", out var key))
            {
                return;
            }

            var entry = new OzSavedPasswordKey(generateClientId(r), key);
            OzSavedPasswordKeyManager.Instance.AddOrUpdate(entry);
        }

        /// <summary>
        /// Looks up the entry for the current session and participant pair and removes it from the
        /// shared manager.
        /// </summary>
        private void forgetPasswordKey(OzHttpRequestParams r)
        {
            OzSavedPasswordKey entry;
            if (!r.RequestParamList.TryGetValue("forget_pwd_key", out var forget))
            {
                return;
            }

            var clientId = generateClientId(r);
            entry = OzSavedPasswordKeyManager.Instance.FirstOrDefault(e => e.ClientId == clientId);
            OzSavedPasswordKeyManager.Instance.Remove(entry);
        }

        /// <summary>
        /// Always calls the client RestorePassword function: with the stored key when an unexpired
        /// entry exists, otherwise with an empty string.
        /// </summary>
        private void restoreStoredPassword(OzHttpRequestParams r)
        {
            var clientId = generateClientId(r);
            var entry = OzSavedPasswordKeyManager.Instance.FirstOrDefault(e => e.ClientId == clientId);

            if (entry == null || entry.ValidUntil < OzDateTime.Now)
            {
                r.Response.ExecuteInCurrentResponse("RestorePassword('" + clientId + "','')");
                return;
            }

            r.Response.ExecuteInCurrentResponse("RestorePassword('" + clientId + "','" + encodeJsString(entry.Key) + "')");
        }

        private static string encodeJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if (c < 0x20 || c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Combines the session ID with both participants' connection IDs and passes the result
        /// through md5(), so the same browser session sees a separate key per conversation partner.
        /// </summary>
        private string generateClientId(OzHttpRequestParams r)
        {
            return (r.Session.ID + MySelf.ConnectionID + _friend.ConnectionID).md5();
        }

        private void disposeLockIcon()
        {
            if (LockIcon == null)
            {
                return;
            }

            if (LockIcon.JS != null)
            {
                LockIcon.JS.OnDoubleClick -= JS_LockIcon_OnDoubleClick;
            }

            LockIcon.Dispose();
            LockIcon = null;
        }

        /// <summary>
        /// Signing is optional: without a certificate or its private key the message is left
        /// unsigned. The extra tag is added before Sign so it is in place when the signature is
        /// made.
        /// </summary>
        private void signMessage(OzMessage msg)
        {
            if (Certificate == null)
            {
                return;
            }

            if (Certificate.PrivateKey == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(SignatureExtra))
            {
                msg.Tags.AddTag("SignatureExtra", SignatureExtra);
            }

            msg.Sign(Certificate);
        }

        public bool IsReadOnly
        {
            get { return Config.FlagReadOnly; }
        }

        /// <summary>
        /// Builds an editable view with default settings; only the header flag can be chosen here.
        /// </summary>
        public static OzGPC_Conversation CreateView(OzFriend myself, OzConversation conv, string pageid = "", bool hasheader = false)
        {
            var config = new OzConversationConfig
            {
                FlagHasHeader = hasheader
            };

            return new OzGPC_Conversation(myself, conv, pageid, config);
        }

        /// <summary>
        /// The box starts hidden and its click script is replaced by a blur script that triggers a
        /// client refresh. The server-side blur handler then re-renders the balloons, and the
        /// account away hook is attached here so its lifetime follows the password box.
        /// </summary>
        protected void createPasswordBox()
        {
            PasswordBox = new OzGPC_PasswordBoxSimple();
            PasswordBox.PlaceHolder = "Encryption password";
            PasswordBox.InputID = "Passbox";

            PasswordBox.PassBox.OnLoad = "PassBoxTimerInit('" + PasswordBox.InputID + "');";

            PasswordBox.CSS.Box.Flex = "1";
            PasswordBox.CSS.Box.AlignItems = BoxAlignItems.Flex_Start;
            PasswordBox.CSS.Box.MarginTop = "1px";
            PasswordBox.CSS.Box.MarginRight = "8px";
            PasswordBox.CSS.Box.Visibility = BoxVisibility.Hidden;
            PasswordBox.CSSUpdate();

            PasswordBox.PassBox.AddClass("EncryptionPassbox");
            PasswordBox.PassBox.CSS.Box.Width = "100%";
            PasswordBox.PassBox.CSS.Box.MinWidth = "30px";
            PasswordBox.PassBox.CSSUpdate();

            PasswordBox.PassBox.JS.Script.RemoveScript(OzScriptType.OnClick);
            PasswordBox.PassBox.JS.Script.InitScript(OzScriptType.OnBlur);
            PasswordBox.PassBox.JS.Script.OnBlur.Function = new OzJSFunction(
                "SendChatWindowRefresh('" + PasswordBox.InputID + "');");

            PasswordBox.PassBox.JS.OnBlur += JS_PasswordBox_OnBlur;

            subscribeAccountAwayEvent();
        }

        private void JS_PasswordBox_OnBlur(object sender, OzAjaxUpdateArgs e)
        {
            if (BalloonList != null)
            {
                BalloonList.Refresh();
            }
        }

        /// <summary>
        /// Unsubscribes from the account away event even when the box is already null, matching
        /// createPasswordBox, which subscribed it.
        /// </summary>
        private void disposePasswordBox()
        {
            if (PasswordBox != null)
            {
                if (PasswordBox.PassBox != null && PasswordBox.PassBox.JS != null)
                {
                    PasswordBox.PassBox.JS.OnBlur -= JS_PasswordBox_OnBlur;
                }

                PasswordBox.Dispose();
                PasswordBox = null;
            }

            unsubscribeAccountAwayEvent();
        }

        private void subscribeAccountAwayEvent()
        {
            if (MySelf == null || MySelf.Account == null)
            {
                return;
            }

            MySelf.Account.OnAway += Account_OnAway;
        }

        private void unsubscribeAccountAwayEvent()
        {
            if (MySelf == null || MySelf.Account == null)
            {
                return;
            }

            MySelf.Account.OnAway -= Account_OnAway;
        }

        /// <summary>
        /// When the local account goes away, every connected browser is told to clear its password
        /// box.
        /// </summary>
        private void Account_OnAway(object sender, EventArgs e)
        {
            if (PasswordBox == null || PasswordBox.PassBox == null)
            {
                return;
            }

            ExecuteInAllBrowsers("ClearPasswordbox('" + PasswordBox.PassBox.ID + "');");
        }

        /// <summary>
        /// TextEditor must exist first, because the client click function refers to its ID; the
        /// default server round trip for the click is turned off.
        /// </summary>
        private void createSendButton()
        {
            send = new OzGPC_Button("Send");
            send.ID = "SendBt";
            send.Class = "OzBlueControlButton OzControlButton ChatSendButton";
            send.JS.Script.OnClick.Function.SendDefault = false;
            send.JS.Script.OnClick.Function.Custom = "ChatSendClick(event, '" + TextEditor.ID + "');";
        }

        private void createTextArea()
        {
            // The font size is raised to 17px only on platforms other than Android and iOS; the
            // default blur script is removed and Enter handling is installed on key down.
            TextEditor = new OzGPC_ChatTextArea("chattext", "", "Type your message here", 3, 1, 340, true);
            TextEditor.ID = "ChatTextarea";
            TextEditor.Class = "ChatTextField";
            TextEditor.CustomData = "data-prevtext=''";
            TextEditor.CSS.Box.Width = "100%";
            TextEditor.CSSUpdate();

            if (!CyneTraWindows.IsRunningOnAndroid() && !CyneTraWindows.IsRunningOniOS())
            {
                TextEditor.CSS.Text.FontSize = "17px";
                TextEditor.CSSUpdate();
            }

            TextEditor.JS.Script.RemoveScript(OzScriptType.OnBlur);
            TextEditor.JS.Script.InitScript(OzScriptType.OnKeyDown);
            TextEditor.JS.Script.OnKeyDown.Function = new OzJSFunction("ChatTextFieldEnter(event, this);");

            TextEditor.OnInputValueChanged += TextField_OnInputValueChanged;
            TextEditor.OnSendRequested += TextEditor_OnSendRequested;
            TextEditor.OnTyping += TextEditor_OnTyping;

            SetTextFieldOnload();
        }

        private void SetTextFieldOnload()
        {
            TextEditor.OnLoad = "ChatTextFieldOnLoad('" + TextEditor.ID + "'); ";
        }

        /// <summary>
        /// A "modify" parameter marks an edit of the message with that ID. Otherwise the input
        /// providers get a chance to send first, and then the text, if not empty, is sent as a new
        /// message.
        /// </summary>
        private void TextField_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            if (e.RequestParameters.TryGetValue("Text", out var text))
            {
                if (e.RequestParameters.TryGetValue("modify", out var modify))
                {
                    MessageModifyReceivedFromGUI(text, modify);
                    return;
                }

                sendMessageIfReady(e.Request);
                MessageReceivedFromGUI(text);
            }
        }

        private void TextEditor_OnSendRequested(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
            sendMessageIfReady(e.Item);
        }

        /// <summary>
        /// Nothing is sent to the providers unless each of them reports it is ready.
        /// </summary>
        private void sendMessageIfReady(OzHttpRequestParams httpRequestParams)
        {
            if (!readyToSendMessage(httpRequestParams))
            {
                return;
            }

            callOnMessageSendRequested(httpRequestParams);
        }

        /// <summary>
        /// Returns false when no providers are loaded; otherwise returns true only if every
        /// provider reports ready.
        /// </summary>
        private bool readyToSendMessage(OzHttpRequestParams httpRequestParams)
        {
            if (_loadedInputProviders == null || _loadedInputProviders.Count == 0)
            {
                return false;
            }

            foreach (var provider in _loadedInputProviders)
            {
                if (!provider.ReadyToSendMessage(httpRequestParams))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// After all providers have sent, the send button is switched back to auto-disable mode.
        /// </summary>
        private void callOnMessageSendRequested(OzHttpRequestParams httpReqParams)
        {
            if (_loadedInputProviders == null || _loadedInputProviders.Count == 0)
            {
                return;
            }

            foreach (var iInputProvider in _loadedInputProviders)
            {
                iInputProvider.CallOnMessageSendRequested(httpReqParams);
            }
            enableSendButtonAutoDisable(httpReqParams, true);
        }

        /// <summary>
        /// Uses a second IsDisposed check inside the lock so two concurrent calls cannot both tear
        /// down. The conversation's focus state is cleared first, then each control and event hook
        /// is released before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (Conversation != null)
                {
                    Page_ChatClient_Conversation.UpdateFocusState(Conversation.ID, false);
                }

                disposeLockIcon();
                disposePasswordBox();
                disposeSendButton();
                disposeBalloonList();
                disposeTextField();
                unsubscribeFromTypingNotification();
                wireDownProviderEvents();

                base.Dispose();
            }
        }

        private void disposeSendButton()
        {
            if (send != null)
            {
                send.Dispose();
                send = null;
            }
        }

        /// <summary>
        /// Unhooks the three editor events before disposing so no handler runs against a disposed
        /// editor.
        /// </summary>
        private void disposeTextField()
        {
            if (TextEditor != null)
            {
                TextEditor.OnTyping -= TextEditor_OnTyping;

                TextEditor.OnSendRequested -= TextEditor_OnSendRequested;
                TextEditor.OnInputValueChanged -= TextField_OnInputValueChanged;
                TextEditor.Dispose();
                TextEditor = null;
            }
        }

        /// <summary>
        /// Order matters: the message is signed before it is stored locally, listeners are told it
        /// was added, and only then is it sent to the P2P network.
        /// </summary>
        public void SendMessageFromGUI(string text)
        {
            OzMessage msg = CreateOzMessage();
            msg.Text = text;
            signMessage(msg);
            Conversation.Messages.Add(msg);
            callOnMessageAddedFromGUI(msg);
            Conversation.CallOnMessageAddedFromGUI_SendToP2PNetwork(msg);
        }

        public event EventHandler<OzEventArgs<OzMessage>> OnMessageAddedFromGUI;

        private void callOnMessageAddedFromGUI(OzMessage message)
        {
            OnMessageAddedFromGUI.Raise(this, new OzEventArgs<OzMessage>(message));
        }

        /// <summary>
        /// Empty or null text is dropped without creating a message.
        /// </summary>
        private void MessageReceivedFromGUI(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            SendMessageFromGUI(text);
        }

        /// <returns>true = check is positive and can not be sent.</returns>
        private bool CheckLimitation(out string message)
        {
            if (OzLicenseCodeManager.Instance.GetLicenseState("OZ2CHT") != OzLicenseState.Activated)
            {
                if (OzRandomProvider.Instance.GetNext(0, 30) == 0)
                {
                    message =
                        "You are using Ozeki Chat trial version. Visit www.chat-license.example to purchase a license.";
                    return true;
                }
            }
            message = null;
            return false;
        }

        public OzMessage CreateOzMessage()
        {
            return OzConversationMessageCreator.CreateOzMessage(Conversation, MySelf);
        }

        /// <summary>
        /// Announces that the conversation view was opened. The message expires 30 seconds after
        /// its creation date and is sent to the network without being added to
        /// Conversation.Messages.
        /// </summary>
        private void sendConversationOpenMessageToParticipants()
        {
            var system = new OzMessageSystem();
            system.Command = "CONVERSATION_OPEN";
            var message = CreateOzMessage();
            message.Text = system.ToString();
            message.ValidUntil = message.CreateDate.AddSeconds(30);
            Conversation.CallOnMessageAddedFromGUI_SendToP2PNetwork(message, true);
        }

        /// <summary>
        /// Conversation.Delete returns the resulting message, or null when nothing was deleted;
        /// only a non-null result is sent on to the other participants.
        /// </summary>
        private void ChatMessage_OnMessageDeleteRequestedFromGUI(object sender, OzEventArgs<string> e)
        {
            var deletedMsg = Conversation.Delete(e.Item);

            if (deletedMsg == null)
            {
                return;
            }

            Conversation.CallOnMessageAddedFromGUI_SendToP2PNetwork(deletedMsg);
        }

        /// <summary>
        /// Any highlight type other than Highlight is treated as unhighlight; the changed message,
        /// if any, is sent to the network.
        /// </summary>
        private void ChatMessage_OnMessageHighlightRequestedFromGUI(object sender, OzChatMessageHighlightArgs e)
        {
            OzMessage modified;

            if (e.Type == OzChatMessageHighlightType.Highlight)
            {
                modified = Conversation.Highlight(e.MessageID);
            }
            else
            {
                modified = Conversation.Unhighlight(e.MessageID);
            }

            if (modified == null)
            {
                return;
            }

            Conversation.CallOnMessageAddedFromGUI_SendToP2PNetwork(modified);
        }

        /// <summary>
        /// Empty edit text is ignored, and Modify returning null, for example for an unknown ID,
        /// stops the send.
        /// </summary>
        private void MessageModifyReceivedFromGUI(string text, string messageId)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var modified = Conversation.Modify(messageId, text);
            if (modified == null)
            {
                return;
            }

            Conversation.CallOnMessageAddedFromGUI_SendToP2PNetwork(modified);
        }

        private bool isTestMessage(string text)
        {
            return text.StartsWith(Test_Multi) ||
                   text.StartsWith(Test_ENC_ON) ||
                   text.StartsWith(Test_ENC_OFF) ||
                   text.StartsWith(Test_Flow_Start) ||
                   text.StartsWith(Test_Flow_Stop);
        }

        /// <summary>
        /// The timer repeats (AutoReset) and sends "test_message" on each tick. An optional second
        /// word sets the interval in milliseconds, so "_START_TEST_FLOW 250" gives 250; a missing
        /// or unparsable value leaves 100. Stop then Start restarts counting with the new interval.
        /// </summary>
        private void StartTestFlow(string testMessage)
        {
            if (_testSendTimer == null)
            {
                _testSendTimer = new Timer();
                _testSendTimer.Elapsed += (object s, ElapsedEventArgs arg) =>
                {
                    SendMessageFromGUI("test_message");
                };
                _testSendTimer.AutoReset = true;
            }

            var interval = 100;
            string[] parameters = testMessage.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (parameters.Length > 1)
            {
                try
                {
                    interval = int.Parse(parameters[1]);
                }
                catch
                {

                }
            }

            _testSendTimer.Interval = interval;

            _testSendTimer.Stop();
            _testSendTimer.Start();
            _testSendTimer.Enabled = true;

            OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "Test message flow started with interval: " + interval.ToString());
        }

        private void StopTestFlow(string text)
        {
            if (_testSendTimer != null)
            {
                _testSendTimer.Stop();
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "Test message flow stopped.");
            }
        }

        /// <summary>
        /// Flow start and stop fall through to the later checks; the multi-send and encryption
        /// commands return once handled. The encryption commands change the static
        /// OzFeatureP2P.UseEncryption setting.
        /// </summary>
        private void performTest(string text)
        {
            if (text.StartsWith(Test_Flow_Start))
            {
                StartTestFlow(text);
            }

            if (text.StartsWith(Test_Flow_Stop))
            {
                StopTestFlow(text);
            }

            if (text.StartsWith(Test_Multi))
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "Sending multiple test messages: " + text);
                sendTestMessage(text);
                return;
            }

            if (text.StartsWith(Test_ENC_ON))
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "Turning encryption on.");
                OzFeatureP2P.UseEncryption = true;
                return;
            }
            if (text.StartsWith(Test_ENC_OFF))
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "Turning encryption off.");
                OzFeatureP2P.UseEncryption = false;
                return;
            }
        }

        /// <summary>
        /// Expects the prefix, one space and a count, for example "_OZT_MULTI_ 25" sends messages 1
        /// to 25. Every tenth message carries a dashed line, because i / 10.0 equals the integer i
        /// / 10 only for multiples of 10 (20 gives 2.0 == 2), while others carry a random string.
        /// </summary>
        private void sendTestMessage(string messageText)
        {
            var match = Regex.Match(messageText, @"^_OZT_MULTI_ ([0-9][0-9]*)");
            if (!match.Success)
            {
                return;
            }

            var count = int.Parse(match.Groups[1].Value);

            for (int i = 1; i < count + 1; i++)
            {
                var textoffset = i / 10.0 == i / 10 ? "--------------------" : CyneTraStrings.RandomString();
                var text = i + ". Performing test. " + textoffset;
                SendMessageFromGUI(text);
            }
        }

        private void subscribeForTypingNotification()
        {
            Conversation.OnTypingByOtherParticipant += Conversation_OnTypingByOtherParticipant;
        }

        private void unsubscribeFromTypingNotification()
        {
            if (Conversation == null)
            {
                return;
            }

            Conversation.OnTypingByOtherParticipant -= Conversation_OnTypingByOtherParticipant;
        }

        private void TextEditor_OnTyping(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Typing notices for the local user are ignored; others trigger the client typing
        /// indicator in every browser.
        /// </summary>
        private void Conversation_OnTypingByOtherParticipant(object sender, OzEventArgs<OzFriend> e)
        {
            if (MySelf.Matches(e.Item))
            {
                return;
            }

            ExecuteInAllBrowsers("DisplayTyping();");
        }

        public OzGPC_Conversation()
        {
            Config = new OzConversationConfig();
            setInitConstants();
        }

        /// <summary>
        /// With no config given, the defaults are used, which gives an editable view without a
        /// header.
        /// </summary>
        public OzGPC_Conversation(OzFriend mySelf, OzConversation conversation, string pageid = "", OzConversationConfig config = null)
        {
            Config = config ?? new OzConversationConfig();
            setInitConstants();
            InitConversation(mySelf, conversation, pageid);
        }

        /// <summary>
        /// The splitter must exist before identifyFriend, which writes its error label into pane 1,
        /// and MySelf must be set before identifyFriend compares participants against it. If no
        /// other participant is found, no balloons, editor or subscriptions are created.
        /// </summary>
        protected void InitConversation(OzFriend mySelf, OzConversation conversation, string pageid = "")
        {
            Conversation = conversation;

            initVars(pageid);

            AddClass("ChatConversation");
            Content = createSplitter();

            MySelf = mySelf;

            if (!identifyFriend())
            {
                return;
            }

            CreateBalloonList();
            CreateEditor();
            subscribeForTypingNotification();
            sendConversationOpenMessageToParticipants();
        }

        private void setInitConstants()
        {
            SocketLinkEnabled = true;
        }

        private void initVars(string pageid)
        {
            _pageid = pageid;
        }

        private bool identifyFriend()
        {
            // Picks the first participant that is not the local user; with several others present,
            // only the first is used.
            var participantList = Conversation.Participants.Select().Where(x => !x.Matches(MySelf)).Query();

            if (participantList.Count > 0)
            {
                _friend = participantList[0];
            }

            if (_friend == null)
            {
                SplitterAboveEditor.SetContent(1, new OzGPC_Label("Could not identify chat pariticpant for dialog"));
                return false;
            }

            return true;
        }

        private OzGPC createHeader()
        {
            TitleBar = new OzGPC_ConversationTitleBar(MySelf, Conversation);
            TitleBar.AddClass("ChatConversationHeader");
            TitleBar.CSS.Background.ColorStr = "#c5d2ff";
            TitleBar.CSSUpdate();

            TitleBar.Logo.CSS.Box.Display = BoxDisplay.Initial;
            TitleBar.Logo.CSSUpdate();

            return TitleBar;
        }

        /// <summary>
        /// The splitter starts with all space given to pane 1 ({100, 0}) until SetSplitterSize
        /// applies the stored input height; the separator is 4 wide and has no image.
        /// </summary>
        private OzGPC createSplitter()
        {
            SplitterAboveEditor = new OzGPC_SplitContainer(1);

            setupSplitterRanges();
            SplitterAboveEditor.SetRanges(new[] { 100, 0 });
            SplitterAboveEditor.SetSeparatorSize(1, 4);
            SplitterAboveEditor.SetSeparatorImage(1, "");
            setSplitterWidth();

            return SplitterAboveEditor;
        }

        /// <summary>
        /// Minimum pane sizes: read-only views limit only pane 2 to 45; on Android and iOS pane 2
        /// gets the maximum input height of 85; elsewhere both panes get 125.
        /// </summary>
        protected virtual void setupSplitterRanges()
        {
            if (Config.FlagReadOnly)
            {
                SplitterAboveEditor.SetMinRange(2, 45);
                return;
            }

            if (CyneTraWindows.IsRunningOnAndroid() || CyneTraWindows.IsRunningOniOS())
            {
                SplitterAboveEditor.SetMinRange(2, _inputMaxHeight);
            }
            else
            {
                SplitterAboveEditor.SetMinRange(1, 125);
                SplitterAboveEditor.SetMinRange(2, 125);
            }
        }

        private void setSplitterWidth()
        {
            var content = SplitterAboveEditor.Contents[1];
            content.CSS.Box.Width = "calc(100% - 1em)";
            content.CSSUpdate();
        }

        /// <summary>
        /// Stores the client-reported input height, rounded and clamped to 15..85, on the
        /// conversation and persists it. For example 7.6 rounds to 8 and becomes 15, and 120
        /// becomes 85; a missing or unparsable "index1" is ignored.
        /// </summary>
        private void SplitterResize(OzHttpRequestParams request)
        {
            if (Conversation == null)
            {
                return;
            }
            string index;
            double textsize;
            if (request.RequestParamList.TryGetValue("index1", out index) && index.TryToDoubleInvariant(out textsize))
            {
                var newsize = (int)Math.Round(textsize);

                if (newsize < _inputMinHeight)
                {
                    newsize = _inputMinHeight;
                }

                if (newsize > _inputMaxHeight)
                {
                    newsize = _inputMaxHeight;
                }

                Conversation.InputFieldHeight = newsize;
                OzConversationManagerLocal.Instance.UpdateItem(Conversation);
            }
        }

        /// <summary>
        /// SplitterResize event updates the size of Conversation.InputFieldHeight. 
        /// This method applies the stored size to the splitter (not on mobile platforms).
        /// </summary>
        protected virtual void SetSplitterSize()
        {
            if (Config.FlagReadOnly)
            {
                return;
            }

            if (CyneTraWindows.IsRunningOnAndroid() || CyneTraWindows.IsRunningOniOS())
            {
                return;
            }

            // Stored values outside 15..85 are not applied; otherwise a height of 40 gives ranges
            // {60, 40}.
            var inputFieldHeight = Conversation.InputFieldHeight;
            if (inputFieldHeight < _inputMinHeight || inputFieldHeight > _inputMaxHeight)
            {
                return;
            }

            SplitterAboveEditor.SetRanges(new[] { 100 - inputFieldHeight, inputFieldHeight });
        }

        protected virtual void CreateEditor()
        {
            if (Config.FlagReadOnly)
            {
                CreateEditorReadOnly();
                return;
            }

            createMessageEditor();
        }

        /// <summary>
        /// The order is required: the lock icon needs the password box ID, the send button needs
        /// the text editor ID, and loadInputProviders places the text editor in the editor row.
        /// </summary>
        private void createMessageEditor()
        {
            createPasswordBox();
            createLockIcon();
            createTextArea();
            createSendButton();

            List<OzGPC> inputIcons;
            OzGPC_List inputEditors;

            loadInputProviders(out inputIcons, out inputEditors);

            var listFooter = createFooterList();
            listFooter.Add(inputEditors);

            listFooter.Add(createFooterToolbar(inputIcons));

            SplitterAboveEditor.SetContent(2, listFooter);
        }

        private OzGPC_List createFooterList()
        {
            OzGPC_List contentList = new OzGPC_List
            {
                ItemDistance = "0",
                CSS =
                {
                    Box =
                    {
                        Flex = "1",
                        MarginRight = "1em"
                    }
                }
            };
            contentList.CSSUpdate();
            return contentList;
        }

        private OzGPC createFooterToolbar(List<OzGPC> inputIcons)
        {
            OzGPC_List footerToolbar = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal,
                CSS =
                {
                    Box =
                    {
                        Width = "100%"
                    }
                }
            };
            footerToolbar.CSSUpdate();
            footerToolbar.AddRange(inputIcons);
            footerToolbar.Add(LockIcon);
            footerToolbar.Add(PasswordBox);
            footerToolbar.Add(send);
            return footerToolbar;
        }

        /// <summary>
        /// The text editor is always the first editor in the row. Each registered provider factory
        /// is called with this view; null results are skipped, and a provider's icon and input are
        /// added only when present. Each provider is recorded and its events wired.
        /// </summary>
        private void loadInputProviders(out List<OzGPC> inputIcons, out OzGPC_List inputEditors)
        {
            inputIcons = new List<OzGPC>();

            inputEditors = new OzGPC_List();
            inputEditors.Orientation = OzListItemType.Horizontal;
            inputEditors.AddClass("ChatTextFieldPart");
            inputEditors.Add(TextEditor);
            if (CyneTraWindows.IsRunningOnAndroid() || CyneTraWindows.IsRunningOniOS())
            {
                inputEditors.CSS.Box.MinHeight = "50px";
                inputEditors.CSSUpdate();
            }

            _loadedInputProviders = new List<IOzInputProvider>();

            foreach (var getProvider in OzChatClient_Reg_InputProviders.Instance.GetProviders())
            {
                var input = getProvider.Invoke(this);

                if (input == null)
                {
                    continue;
                }

                var icon = input.Icon;
                if (icon != null)
                {
                    inputIcons.Add(icon);
                }

                var editor = input.Input;
                if (editor != null)
                {
                    inputEditors.Add(editor);
                }

                _loadedInputProviders.Add(input);
            }
            wireUpProviderEvents();
        }

        private void wireUpProviderEvents()
        {
            if (_loadedInputProviders == null || _loadedInputProviders.Count == 0)
            {
                return;
            }

            foreach (var provider in _loadedInputProviders)
            {
                provider.OnInput += provider_OnInput;
                provider.OnInputRemoved += provider_OnInputRemoved;
            }
        }

        private void wireDownProviderEvents()
        {
            if (_loadedInputProviders == null || _loadedInputProviders.Count == 0)
            {
                return;
            }

            foreach (var provider in _loadedInputProviders)
            {
                provider.OnInput -= provider_OnInput;
                provider.OnInputRemoved -= provider_OnInputRemoved;
            }
        }

        /// <summary>
        /// Once a provider reports input, the send button stops auto-disabling, so sending is
        /// possible without typed text; removing that input turns it back on.
        /// </summary>
        private void provider_OnInput(object sender, OzHttpRequestParams e)
        {
            enableSendButtonAutoDisable(e, false);
        }

        private void provider_OnInputRemoved(object sender, OzHttpRequestParams e)
        {
            enableSendButtonAutoDisable(e, true);
        }

        /// <summary>
        /// The first call with false emits script because the field starts true; repeated calls
        /// with the same value do nothing.
        /// </summary>
        private void enableSendButtonAutoDisable(OzHttpRequestParams e, bool enabled)
        {
            if (_sendButtonAutoDisable == enabled)
            {
                // no need for change
                return;
            }
            e.Response.ExecuteInCurrentResponse("EnableSendButtonAutoDisable('" + TextEditor.ID + "', " + (enabled.ToString().ToLower()) + ")");
            _sendButtonAutoDisable = enabled;

        }

        /// <summary>
        /// A read-only view shows only the lock icon and a fixed 200px password box in pane 2, with
        /// no text editor or send button.
        /// </summary>
        private void CreateEditorReadOnly()
        {
            createPasswordBox();
            createLockIcon();
            var plist = CreateContentList(OzListItemType.Horizontal);

            PasswordBox.CSS.Box.Width = "200px";
            PasswordBox.CSSUpdate();
            plist.Add(LockIcon);
            plist.Add(PasswordBox);

            SplitterAboveEditor.Contents[1].CSS.Box.Display = BoxDisplay.Initial;
            SplitterAboveEditor.Contents[1].CSSUpdate();

            SplitterAboveEditor.SetContent(2, plist);
        }

        /// <summary>
        /// Builds a list with 5px item spacing, full width and a grey top border, laid out in the
        /// given orientation.
        /// </summary>
        protected OzGPC_List CreateContentList(OzListItemType type)
        {
            OzGPC_List contentList = new OzGPC_List
            {
                Orientation = type,
                ItemDistance = "5px",
                CSS =
                {
                    Box =
                    {
                        Width = "100%",
                        MarginTop = "5px"
                    },
                    Border =
                    {
                        BorderTop = "2px solid #b3b3b3"
                    }
                }
            };
            contentList.CSSUpdate();
            return contentList;
        }
    }
}
