/*
 * Serves a chat conversation page made of a header container and a window container. The header
 * holds a title bar, plus a Back button for mobile sessions; the window holds the conversation
 * view. Index resolves the chat account from the request, then the conversation from convid, and
 * checks that the account is a participant. It rebuilds the header and view only when the
 * conversation changed, or on Android; any failure renders an error label instead. Client actions
 * sent as "ca" handle exit, close requests and CEF close, and a static field records which
 * conversation last had focus.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_ChatClient_Conversation : OzGPC_List
    {
        public const string PARAM_PARTICIPANTS = "participants";
        public const string PARAM_CONVERSATION_ID = "convid";
        private OzChatAccount _account;
        protected OzFriend AccountAsFriend;
        private OzConversation _conversation;
        private OzGPC_Conversation _conversationGpc;
        private OzGPC_Container _conversationHeader;
        private OzGPC_Container _conversationWindow;
        private string _url;
        /// <summary>
        /// Shared by all instances. Key is a conversation ID, and Value tells whether its balloon
        /// list has focus.
        /// </summary>
        public static KeyValuePair<string, bool> LastActiveConversation;

        /// <summary>
        /// Raised when the client reports OnDisposeBeforeClose.
        /// </summary>
        public event EventHandler OnClosedInCef;

        public delegate void CallOnBackButtonClickDelegate(object sender, OzAjaxUpdateArgs e);
        /// <summary>
        /// Back button callback passed to the constructor. It may be null, in which case clicks do
        /// nothing on the server.
        /// </summary>
        private CallOnBackButtonClickDelegate _callOnBackButtonClick;
        /// <summary>
        /// When non-empty, this client script replaces the Back button's click function.
        /// </summary>
        private string _backButtonOnClickScript;

        /// <summary>
        /// Adds this page's script and two stylesheets after whatever the base page includes.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> script = base.HeadElements();
            script.Add(new OzHtmlHead_Script("Page_ChatClient_Conversation.js"));
            script.Add(new OzHtmlHead_CSS("Page_ChatClient_Conversation.css"));
            script.Add(new OzHtmlHead_CSS("ChatUserStatusHeader.css"));
            return script;
        }

        /// <summary>
        /// Ignores focus events that arrive while no conversation is attached.
        /// </summary>
        private void _conversationGpc_OnFocusChanged(object sender, OzEventArgs<bool> e)
        {
            if (_conversationGpc == null || _conversationGpc.Conversation == null)
            {
                return;
            }
            UpdateFocusState(_conversationGpc.Conversation.ID, e.Item);
        }

        /// <summary>
        /// Disposes the old header content before replacing it, so each rebuild releases the
        /// previous header. UpdateConversation does the same for the window.
        /// </summary>
        protected void UpdateConversationHeader(OzGPC list)
        {
            if (_conversationHeader.Content != null)
            {
                _conversationHeader.Content.Dispose();
                _conversationHeader.Content = null;
            }
            _conversationHeader.Content = list;
        }

        protected void UpdateConversation(OzGPC conversation)
        {
            if (_conversationWindow.Content != null)
            {
                _conversationWindow.Content.Dispose();
                _conversationWindow.Content = null;
            }
            _conversationWindow.Content = conversation;
        }

        /// <summary>
        /// Uses the conversation's display name as seen by this account. It overwrites the "title"
        /// request parameter, or adds it if absent.
        /// </summary>
        private void UpdateBrowserTitle(OzHttpRequestParams r)
        {
            if (this._conversation == null)
            {
                return;
            }
            var title = _conversation.GetDisplayName(this._account.ToFriend());
            if (r.RequestParamList.ContainsKey("title"))
            {
                r.RequestParamList["title"] = title;
            }
            else
            {
                r.RequestParamList.Add("title", title);
            }
        }

        /// <summary>
        /// Any focus gain is recorded. A focus loss counts only for the conversation already
        /// recorded. For example, with A recorded, "B lost focus" is ignored, while "A lost focus"
        /// stores (A, false).
        /// </summary>
        public static void UpdateFocusState(string convID, bool state)
        {
            if (!state && LastActiveConversation.Key != convID)
            {
                return;
            }

            LastActiveConversation = new KeyValuePair<string, bool>(convID, state);
        }

        /// <summary>
        /// Requests without "ca", or with any other value, are ignored.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string clientAction;
            if (!request.RequestParamList.TryGetValue("ca", out clientAction))
            {
                return;
            }

            switch (clientAction)
            {
                case "OnExit":
                    OnClientActionExit(request);
                    break;
                case "OnCloseRequested":
                    askAreYourSure(request);
                    break;
                case "OnDisposeBeforeClose":
                    OnClosedInCef.Raise(this);
                    break;
            }
        }

        /// <summary>
        /// Sends a close-browser command for this account's ID as JavaScript in the current
        /// response. It does nothing until a conversation view exists.
        /// </summary>
        private void OnClientActionExit(OzHttpRequestParams request)
        {
            if (_conversationGpc == null)
            {
                return;
            }

            OzBCM_CloseBrowser closeBrowser =
                new OzBCM_CloseBrowser(AccountAsFriend.ID);

            request.Response.ExecuteInCurrentResponse(
                closeBrowser.EncodeToJS());
        }

        /// <summary>
        /// Asks the browser to check the editor text. This needs _conversationGpc and its
        /// TextEditor to exist.
        /// </summary>
        private void askAreYourSure(OzHttpRequestParams request)
        {
            string callCheckIfTextFieldEmpty =
                "CheckIfTextFieldEmpty('" + this.ID + "', '" +
                _conversationGpc.TextEditor.ID + "');";

            request.Response.ExecuteInCurrentResponse(
                callCheckIfTextFieldEmpty);
        }

        /// <summary>
        /// Order matters: the account is found first, because the participant check uses
        /// AccountAsFriend. refreshNeeded becomes true on Android, or when the previous value
        /// differs from the new conversation's ID.
        /// </summary>
        private bool identifyConversation(OzHttpRequestParams r,
            out bool refreshNeeded, out string errorMessage)
        {
            refreshNeeded = false;
            errorMessage = "";

            if (!FindUser(r))
            {
                errorMessage = "Could not find owner of conversation.";
                return false;
            }

            // Conversation Ids are temporaries for mobile chat
            // -> always refresh the panel after back
            if (CyneTraWindows.IsRunningOnAndroid())
            {
                refreshNeeded = true;
                // The mobile view is built with its conversation (Page_ChatClient_Home); a request
                // that names one is still looked up and checked like on other platforms.
                if (!r.RequestParamList.ContainsKey(PARAM_CONVERSATION_ID))
                    return true;
            }

            // Captured before _conversation is overwritten, so a change of conversation can be
            // detected.
            string oldConverstion = _conversation?.ConvID;

            _conversation = this.findConversation(r);
            if (_conversation == null)
            {
                errorMessage = "Could not find conversation.";
                return false;
            }

            if (!_conversation.ParticipantExists(this.AccountAsFriend))
            {
                errorMessage = "User is not part of the conversation.";
                return false;
            }
            refreshNeeded = refreshNeeded || oldConverstion != _conversation.ID;
            return true;
        }

        /// <summary>
        /// Fills _account through the out argument and derives AccountAsFriend from it.
        /// </summary>
        protected bool FindUser(OzHttpRequestParams r)
        {
            if (!OzChatAccountManager.Instance.FindChatAccount(r, out _account))
            {
                return false;
            }

            AccountAsFriend = this._account.ToFriend();
            return true;
        }

        /// <summary>
        /// Returns null when convid is absent or names no known conversation.
        /// </summary>
        private OzConversation findConversation(OzHttpRequestParams r)
        {
            string conversationID;
            if (!r.RequestParamList.TryGetValue(PARAM_CONVERSATION_ID, out conversationID))
            {
                return null;
            }

            return OzConversationManagerLocal.Instance.FindConversation(conversationID);
        }

        /// <summary>
        /// CreateIndex returns a page only for an error. Null means normal base rendering with the
        /// containers as they now stand.
        /// </summary>
        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            OzHttpRespPage response = CreateIndex(r);
            if (response != null)
            {
                return response;
            }

            return base.Index(r);
        }

        private OzHttpRespPage CreateIndex(OzHttpRequestParams r)
        {
            bool refreshNeeded;
            string errorMessage;
            if (!identifyConversation(r, out refreshNeeded, out errorMessage))
            {
                return new OzGPC_Label(errorMessage).Index(r);
            }

            if (refreshNeeded)
            {
                createConversation(r);
            }
            UpdateBrowserTitle(r);

            return null;
        }

        /// <summary>
        /// Detaches the focus handler from the old view before replacing it. Header and view go
        /// through the Update methods, which dispose the previous content. _url is recorded only on
        /// the first build.
        /// </summary>
        private void createConversation(OzHttpRequestParams r)
        {
            if (_conversationGpc != null)
            {
                _conversationGpc.BalloonList.OnFocusChanged -= _conversationGpc_OnFocusChanged;
            }
            _conversationGpc = OzGPC_Conversation.CreateView(AccountAsFriend, _conversation, this.ID);

            OzGPC c = CreateConversationHeader(r.Session, _conversation);
            UpdateConversationHeader(c);

            if (_conversationGpc != null)
            {
                _conversationGpc.BalloonList.OnFocusChanged += _conversationGpc_OnFocusChanged;
            }
            UpdateConversation(_conversationGpc);

            createOnLoadJavascript();

            if (string.IsNullOrEmpty(_url))
            {
                _url = r.Context.Request.Url.ToString();
            }
        }

        /// <summary>
        /// A read-only view keeps the OnLoad already set. Otherwise OnLoad is replaced with a
        /// script that hides the menu. On Escape without Shift (key code 27), it runs the same
        /// empty-field check as a close request.
        /// </summary>
        private void createOnLoadJavascript()
        {
            if (_conversationGpc.IsReadOnly)
            {
                return;
            }


            this.OnLoad =
                "HideChatClientMenu(); " +
                "document.addEventListener('keyup', function (event) { " +
                    "var x = event.which || event.keyCode; " +
                    "if(x != 27 || event.shiftKey) { " +
                    "   return;" +
                    "} " +
                    "CheckIfTextFieldEmpty('" + this.ID + "', '" +
                        _conversationGpc.TextEditor.ID + "'); " +
                "});";
        }

        /// <summary>
        /// Adds the Back button for the mobile embedded browser and for mobile chat users.
        /// </summary>
        private OzGPC CreateConversationHeader(OzHttpSession s, OzConversation conv)
        {
            OzGPC_ConversationTitleBar titleBar = new OzGPC_ConversationTitleBar(this.AccountAsFriend, conv);
            if (s.IsOurMobileEmbeddedBrowser() || s.IsMobileChatUser())
            {
                titleBar.Add(CreateBackButton());
            }
            return titleBar;
        }

        private OzGPC_Button CreateBackButton()
        {
            OzGPC_Button backButton = new OzGPC_Button("Back");
            backButton.ID = "ChatBackToConvListBtn";
            backButton.Class = "OzBlueControlButton OzControlButton" +
                " ChatClient_Conversation_Back";

            if (!string.IsNullOrEmpty(_backButtonOnClickScript))
            {
                backButton.JS.Script.OnClick.Function.Custom =
                    this._backButtonOnClickScript;
            }

            // The server-side click is forwarded to the constructor's callback.
            backButton.JS.OnClick += BackButtonJsOnClick;

            return backButton;
        }

        private void BackButtonJsOnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_callOnBackButtonClick == null)
            {
                return;
            }

            _callOnBackButtonClick(sender, e);
        }

        /// <summary>
        /// Runs the parameterless constructor first to build the containers. The given conversation
        /// stays in use only for Android requests without convid; otherwise identifyConversation
        /// replaces it.
        /// </summary>
        public Page_ChatClient_Conversation(OzConversation conversation,
            CallOnBackButtonClickDelegate callOnBackButtonClick,
            string backButtonOnClickScript)
            :this()
        {
            this._conversation = conversation;
            this._callOnBackButtonClick = callOnBackButtonClick;
            this._backButtonOnClickScript = backButtonOnClickScript;
        }

        /// <summary>
        /// The header and window containers are added in that order and later filled by
        /// createConversation. The window's overflow is set to visible.
        /// </summary>
        public Page_ChatClient_Conversation()
        {
            this.ItemDistance = "0";
            this.AddClass("ChatClient_Conversation");
            this.OnLoad = "HideChatClientMenu();";


            this._conversationHeader = new OzGPC_Container();
            _conversationHeader.Class = "ChatClient_Conversation_Header";
            this.Add(_conversationHeader);

            _conversationWindow = new OzGPC_Container();
            _conversationWindow.CSS.Box.Overflow = BoxOverflow.Visible;
            _conversationWindow.CSSUpdate();
            _conversationWindow.Class = "ChatClient_Conversation_Window";
            this.Add(_conversationWindow);
        }
    }
}
