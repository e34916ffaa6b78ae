/*
 * Serves the chat client's home page: a horizontal list that always holds a friends container and,
 * in split (tablet) mode, also a conversation container beside it. Index finds the session's chat
 * account, rebinds the page to it (resetting conversation state and rebuilding the conversation
 * list) and injects a login notification script for a single render. Client actions carrying "ca"
 * and "tablet" parameters switch between split mode, where conversation views are cached in an
 * item list and shown inline, and window mode, where the embedded desktop browser is told to open
 * separate windows; mobile sessions outside split mode get a full-page conversation with a back
 * button. The shared cleanup timer disposes cached conversation views not visited for 24 hours,
 * and Dispose unhooks every subscription before releasing the containers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Timers;
using Ozeki.Web;
using Ozeki.Network;
using Ozeki.Libs.Rest;
using Ozeki.Libs.Rest.Events;


namespace Ozeki
{
    public class Page_ChatClient_Home : OzGPC_Container
    {
        /// <summary>
        /// The single dialog currently added to _friendsAndConversationList, or null when none is
        /// shown; showDialog sets it and removeDialog clears it.
        /// </summary>
        OzGPC_Dialog _dialog;
        /// <summary>
        /// Set only by clientAction_SwitchToTabletOrBack from the "tablet" request parameter; true
        /// means conversations are shown inline in _conversationContainer instead of in separate
        /// windows or a mobile page.
        /// </summary>
        bool _splitmode;
        OzChatAccount _account;
        /// <summary>
        /// The account as a participant identity, used for every conversation membership check;
        /// assigned in ChangeCurrentUserTo.
        /// </summary>
        OzFriend _accountAsFriend;
        OzGPC_ChatClientConversationList _conversationList;
        /// <summary>
        /// The conversation currently shown or last opened; compared by reference to skip
        /// rebuilding a view that is already displayed.
        /// </summary>
        OzConversation _activeConversation;
        /// <summary>
        /// Cache of conversation views built for split mode, created in the constructor, pruned by
        /// Timer_Elapsed and set to null in Dispose.
        /// </summary>
        List<ConversationItem> _conversationItemList;
        /// <summary>
        /// The mobile conversation page; at most one exists, since CreateMobileGUI disposes the
        /// previous one first.
        /// </summary>
        Page_ChatClient_Conversation _conv;
        OzGPC_List _friendsAndConversationList;
        /// <summary>
        /// Added to _friendsAndConversationList only in split mode; its Content is either a cached
        /// split-mode view or the mobile page.
        /// </summary>
        OzGPC_Container _conversationContainer;
        OzGPC_Container _friendsContainer;

        /// <summary>
        /// Pairs a cached conversation view with the time it was last displayed, which
        /// Timer_Elapsed uses to expire it.
        /// </summary>
        private class ConversationItem
        {
            public OzGPC_Conversation ConversationGPC;

            /// <summary>
            /// Starts at 0 for a new item and is updated by IndexAjax_UpdateIfNeeded only while
            /// this item's view is the conversation container's content.
            /// </summary>
            public int LastVisitTime;
        }

        /// <summary>
        /// Replaces any open dialog with one built for the chosen option (Item2) and conversation
        /// (Item3) of the context menu.
        /// </summary>
        void conversationList_OnContextMenuItemSelected(Object sender, OzEventArgs<OzAjaxUpdateArgs, string, OzConversation> e)
        {
            removeDialog();
            var dialog = OzGPC_ChatClientConversationList.CreateDialogForContextMenuOption(_account, e.Item2, e.Item3);
            showDialog(dialog);
        }

        void dialog_OnDialogClosed(object sender, OzAjaxUpdateArgs e)
        {
            removeDialog();
        }

        /// <summary>
        /// The dialog is added and the list re-rendered before Show is called, and the closed
        /// handler is hooked so closing the dialog runs removeDialog.
        /// </summary>
        void showDialog(OzGPC_Dialog dialog)
        {
            _friendsAndConversationList.Add(dialog);
            _friendsAndConversationList.Refresh();

            dialog.OnDialogClosed += dialog_OnDialogClosed;
            dialog.Show(_friendsAndConversationList);

            _dialog = dialog;
        }

        /// <summary>
        /// Does nothing when no dialog is open; the handler is unhooked before removal so the
        /// removed dialog no longer calls back into this page.
        /// </summary>
        void removeDialog()
        {
            if (_dialog == null)
                return;

            _dialog.OnDialogClosed -= dialog_OnDialogClosed;
            _friendsAndConversationList.Remove(_dialog, true);

            _dialog = null;
        }

        /// <summary>
        /// Ignores requests without "conversationid", with an unknown ID, or for a conversation the
        /// current account does not take part in.
        /// </summary>
        void clientAction_OpenConversation(OzHttpRequestParams request)
        {
            string convIDstring;
            if (!request.RequestParamList.TryGetValue("conversationid", out convIDstring))
                return;

            var conv = OzConversationManagerLocal.Instance[convIDstring];
            if (conv == null)
                return;

            if (!conv.ParticipantExists(_accountAsFriend))
                return;

            loadConversation(new OzAjaxUpdateArgs(request), conv);
            _conversationList.SetActiveConversation(conv);
        }

        /// <summary>
        /// Adds the page's script and stylesheets, including the conversation page stylesheet,
        /// since conversation views are rendered inside this page.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> head = base.HeadElements();

            head.Add(new OzHtmlHead_Script("ChatClientHome.js"));
            head.Add(new OzHtmlHead_CSS("ChatClientHome.css"));
            head.Add(new OzHtmlHead_CSS("Page_ChatClient_Conversation.css"));

            return head;
        }

        /// <summary>
        /// Only subscribes to the timer owned by the session container manager; the timer itself is
        /// not created here, so Dispose must unsubscribe or the shared timer keeps calling this
        /// page.
        /// </summary>
        void startCleanupTimer()
        {
            OzGPC_SessionContainer_Manager.Instance.CleanupTimer.Elapsed += Timer_Elapsed;
        }

        void disposeCleanupTimer()
        {
            if (OzGPC_SessionContainer_Manager.Instance.CleanupTimer != null)
                OzGPC_SessionContainer_Manager.Instance.CleanupTimer.Elapsed -= Timer_Elapsed;
        }

        /// <summary>
        /// Expiry runs in two passes because removing from _conversationItemList inside its own
        /// foreach would throw; each item is wrapped in its own try so one failure does not stop
        /// the rest.
        /// </summary>
        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Returns after Dispose, which sets the list to null.
            if (_conversationItemList == null)
                return;

            int now = Environment.TickCount;

            List<ConversationItem> itemsToRemove = new List<ConversationItem>();

            foreach (var convItem in _conversationItemList)
            {
                try
                {
                    // 24 * 60 * 60 * 1000 = 86,400,000 milliseconds, compared with the interval
                    // between now and the item's LastVisitTime.
                    if (OzEnvironmentTick.GetInterval(now, convItem.LastVisitTime) > 24 * 60 * 60 * 1000)//24 hours
                        itemsToRemove.Add(convItem);
                }
                catch { }
            }

            foreach (var item in itemsToRemove)
            {
                try
                {
                    if (item == null)
                        continue;

                    // Unhooked before disposal so the disposed view's balloon list does not keep a
                    // reference to this page.
                    item.ConversationGPC.BalloonList.OnFocusChanged -= Gpc_OnFocusChanged;

                    _conversationItemList.Remove(item);

                    item.ConversationGPC.Dispose();
                    item.ConversationGPC = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// The "tablet" parameter is applied before the "ca" dispatch so every action runs in the
        /// current mode; for example, tablet=true with ca=openconversation first sets _splitmode
        /// and switches layout, then opens the conversation through CreateTabletGUI in the
        /// conversation container.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            clientAction_SwitchToTabletOrBack(request);

            string ca;
            if (request.RequestParamList.TryGetValue("ca", out ca))
            {
                switch (ca)
                {
                    case "AvailabilityChanged":
                        clientAction_AwayOrOnline(request);
                        break;

                    case "ModeChange":
                        // Mode changes from this action are honoured only for the PC embedded
                        // browser and may open a chat window (showWindow is true).
                        if (request.Session.IsOurPCEmbeddedBrowser())
                            clientAction_ChangeConversationMode(true);
                        break;

                    case "StatusHintClick":
                        clientAction_BalloonHintClick(request);
                        break;

                    case "openconversation":
                        clientAction_OpenConversation(request);
                        break;
                }
            }
        }

        /// <summary>
        /// Only "away" and "online" change availability; other values, a missing "status" or no
        /// bound account are ignored.
        /// </summary>
        void clientAction_AwayOrOnline(OzHttpRequestParams request)
        {
            string statusChange;
            if (!request.RequestParamList.TryGetValue("status", out statusChange))
                return;

            if (_accountAsFriend == null)
                return;

            switch (statusChange)
            {
                case "away":
                    _account.GoAway();
                    break;

                case "online":
                    _account.GoPresent();
                    break;
            }
        }

        /// <summary>
        /// Only the PC embedded browser handles hint clicks; the conversation is taken from the
        /// "convid" query value of the posted url and must include the current account.
        /// </summary>
        void clientAction_BalloonHintClick(OzHttpRequestParams request)
        {
            if (!request.Session.IsOurPCEmbeddedBrowser())
                return;

            string url;
            if (!request.RequestParamList.TryGetValue("url", out url))
                return;

            string convID = getConversationId(url);
            if (string.IsNullOrEmpty(convID))
                return;

            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(convID);
            if (conv == null)
                return;

            if (!conv.ParticipantExists(_accountAsFriend))
                return;

            // In split mode the conversation is shown inline and a login-window command is sent;
            // otherwise the browser is told to open the url itself.
            if (_splitmode)
            {
                bool isCurrentConversation = (conv == _activeConversation);
                if (!isCurrentConversation)
                    CreateTabletGUI(conv);
                request.Response.ExecuteInCurrentResponse(new OzBCM_LoginWindow().EncodeToJS());
            }
            else
            {
                request.Response.ExecuteInCurrentResponse(new OzBCM_OpenBrowser(url).EncodeToJS());
            }

            if (_conversationList != null)
                _conversationList.SetActiveConversation(conv);

            _activeConversation = conv;
        }

        /// <summary>
        /// Returns the first "convid" value, or null when the parsed list of values is empty.
        /// </summary>
        string getConversationId(string url)
        {
            var urlParams = OzHttpUtility.ParseQueryString(url);

            var convIDs = urlParams.GetValues("convid");
            if (convIDs.Length.Equals(0))
                return null;

            return convIDs[0];
        }

        /// <summary>
        /// Does not toggle the mode: it applies whatever _splitmode already holds, so callers set
        /// _splitmode first.
        /// </summary>
        void clientAction_ChangeConversationMode(bool showWindow = true)
        {
            if (_splitmode)
            {
                switchToSplitMode();
            }
            else
            {
                switchToWindowMode(showWindow);
            }
        }

        /// <summary>
        /// Order matters: the container must be in the layout before the last conversation is
        /// restored and rendered into it, and separate chat windows are closed so the conversation
        /// is not shown twice.
        /// </summary>
        void switchToSplitMode()
        {
            setupConversationContainerForSplitMode();
            closeOpenChatWindows();
            loadLastConversation();
            createTabletGuiForLastConversation();
        }

        /// <summary>
        /// Repeated calls are no-ops; the content is cleared so a stale view is not shown until
        /// createTabletGuiForLastConversation fills it.
        /// </summary>
        void setupConversationContainerForSplitMode()
        {
            bool isAlreadeInSplitMode = _friendsAndConversationList.Contains(_conversationContainer);
            if (isAlreadeInSplitMode)
                return;

            _conversationContainer.Content = null;
            _friendsContainer.AddClass("friendsContainerSplitView");
            _friendsAndConversationList.Add(_conversationContainer);
            _friendsAndConversationList.Refresh();
        }

        /// <summary>
        /// Closes the chat windows belonging to this account's name and domain, only when the
        /// account uses the embedded browser.
        /// </summary>
        void closeOpenChatWindows()
        {
            var jsCode_CloseAllChatWindows = new OzBCM_CloseWindows(_accountAsFriend.Name, _accountAsFriend.Domain);
            OzDesktopBrowser.ExecuteIfOurEmbeddedBrowser(_account, jsCode_CloseAllChatWindows.EncodeToJS());
        }

        /// <summary>
        /// The static LastActiveConversation key is used as a conversation ID; _activeConversation
        /// changes only when that conversation exists and the current account is one of its
        /// participants, otherwise the previous value stays.
        /// </summary>
        void loadLastConversation()
        {
            var lastOpenConvID = Page_ChatClient_Conversation.LastActiveConversation;
            string key = lastOpenConvID.Key;
            OzConversation conv = OzConversationManagerLocal.Instance[key];

            if (conv == null)
                return;

            bool isParticipantInTheConversation = conv.Participants.Select().Where(x => x.Matches(_accountAsFriend)).Query().Count > 0;
            if (isParticipantInTheConversation == false)
                return;

            _activeConversation = conv;
        }

        /// <summary>
        /// Does nothing when no conversation was restored or previously active.
        /// </summary>
        void createTabletGuiForLastConversation()
        {
            if (_activeConversation == null)
                return;

            CreateTabletGUI(_activeConversation);
            _conversationList.SetActiveConversation(_activeConversation);
        }

        /// <summary>
        /// Takes the conversation container out of the layout and, when asked, reopens the active
        /// conversation in its own window.
        /// </summary>
        void switchToWindowMode(bool showWindow = true)
        {
            setupConversationContainerForWindowMode();
            notifyCEFtoOpenWindows(showWindow);
        }

        /// <summary>
        /// Repeated calls are no-ops; the container object stays in its field and is reused when
        /// split mode returns.
        /// </summary>
        void setupConversationContainerForWindowMode()
        {
            bool isAlreadeInWindowMode = !_friendsAndConversationList.Contains(_conversationContainer);
            if (isAlreadeInWindowMode)
                return;

            _friendsContainer.RemoveClass("friendsContainerSplitView");
            _friendsAndConversationList.Remove(_conversationContainer, false);
            _friendsAndConversationList.Refresh();
        }

        /// <summary>
        /// A window is opened only when a conversation is active and showWindow is true; tablet
        /// switches pass false, ModeChange passes true.
        /// </summary>
        void notifyCEFtoOpenWindows(bool showWindow)
        {
            if (_activeConversation != null & showWindow)
            {
                var openChatWindow = new OzBCM_OpenBrowser(OzDesktopBrowser.GetConversationURL(_activeConversation));
                OzDesktopBrowser.ExecuteIfOurEmbeddedBrowser(_account, openChatWindow.EncodeToJS());
            }
        }

        /// <summary>
        /// Conversation list selection goes through the same path as an explicit open request.
        /// </summary>
        void notifyCEF_ConversationSelected(Object sender, OzEventArgs<OzAjaxUpdateArgs, OzConversation> e)
        {
            OzAjaxUpdateArgs ajax = e.Item1;
            OzConversation conv = e.Item2;

            loadConversation(ajax, conv);
        }

        /// <summary>
        /// Mobile handling is tried first and PC handling only if it declines; for other browsers
        /// neither builds a view, yet the conversation still becomes active.
        /// </summary>
        void loadConversation(OzAjaxUpdateArgs ajax, OzConversation conversation)
        {
            if (createGUIforMobile(ajax, conversation) == false)
                createGUIforPC(ajax, conversation);

            _activeConversation = conversation;
        }

        /// <summary>
        /// Claims the request for the mobile embedded browser or a mobile chat user: split mode
        /// reuses CreateTabletGUI unless the conversation is already active, otherwise the whole
        /// page is replaced by a mobile conversation page.
        /// </summary>
        bool createGUIforMobile(OzAjaxUpdateArgs ajax, OzConversation conv)
        {
            if ((ajax.Session.IsOurMobileEmbeddedBrowser()) || (ajax.Session.IsMobileChatUser()))
            {
                if (_splitmode)
                {
                    bool isCurrentConversation = (conv == _activeConversation);
                    if (!isCurrentConversation)
                        CreateTabletGUI(conv);
                }
                else
                {
                    CreateMobileGUI(conv);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// For the PC embedded browser, split mode renders inline unless already active; window
        /// mode sends a script that opens the conversation URL in a separate browser window.
        /// </summary>
        bool createGUIforPC(OzAjaxUpdateArgs ajax, OzConversation conv)
        {
            bool isOurBrowser = ajax.Session.IsOurPCEmbeddedBrowser();
            if (isOurBrowser == false)
                return false;

            if (_splitmode)
            {
                OzLoggerAdvanced.LogDebug("_splitmode: true");
                bool isSameConversation = (conv == _activeConversation);
                if (!isSameConversation)
                    CreateTabletGUI(conv);
            }
            else
            {
                OzLoggerAdvanced.LogDebug("_splitmode: false");
                string url = OzDesktopBrowser.GetConversationURL(conv);
                OzLoggerAdvanced.LogDebug("url: " + url);
                ajax.Response.ExecuteInCurrentResponse(
                    new OzBCM_OpenBrowser(url).EncodeToJS()
                    );
            }

            return true;
        }

        /// <summary>
        /// Called from ChangeCurrentUserTo only for the embedded browser, after the previous
        /// subscriptions were removed so handlers are not attached twice.
        /// </summary>
        void CEF_SubscribeForNewMessageAndFriendAvailabiltyUpdate()
        {
            _account.OnMessageReceived += notifyCEFAboutNewMessage;
            _account.OnFriendAvailabiltyUpdated += account_OnFriendAvailabilityUpdated;
        }

        /// <summary>
        /// Safe to call before an account has been identified.
        /// </summary>
        void CEF_UnSubscribeForNewMessageAndFriendAvailabiltyUpdate()
        {
            if (_account == null)
                return;

            _account.OnMessageReceived -= notifyCEFAboutNewMessage;
            _account.OnFriendAvailabiltyUpdated -= account_OnFriendAvailabilityUpdated;
        }

        void notifyCEFAboutNewMessage(Object sender, OzEventArgs<OzMessage> e)
        {
            OzDesktopBrowser.notifyCEFAboutNewMessage((OzChatAccount)sender, e);
        }

        /// <summary>
        /// Looks up the client-side availability record for the updated friend and returns when
        /// there is no friend or no record.
        /// </summary>
        void account_OnFriendAvailabilityUpdated(object sender, OzEventArgs<OzFriend> e)
        {
            OzChatAccount currentChatAccount = sender as OzChatAccount;
            OzFriend user = e.Item;

            if (user == null)
                return;

            OzAvailability availabilityQuery = new OzAvailability(user);
            OzAvailability availability = OzAvailabilityManagerOfClient.Instance.FindAvailability(availabilityQuery);

            if (availability == null)
                return;

            bool isFriendOnline = availability.ConnectionState == OzConnectionState.Connected;
        }

        /// <summary>
        /// The login script is set as OnLoad only for this one render and cleared afterwards, so
        /// later renders of the page do not repeat the login notification.
        /// </summary>
        OzHttpRespPage clientAction_notifyCEF_UserLogin(OzHttpRequestParams r)
        {
            OzLoggerAdvanced.LogDebug(r.Context.Request.Url.ToString());
            OzLoggerAdvanced.LogDebug("Notify CEF about login");
            OzBCM_SuccessfulLogin userLogin = new OzBCM_SuccessfulLogin(r.Session.UserID, r.Session.Domain);
            userLogin.ContentGPC_ID = this.ID;
            this.OnLoad = userLogin.EncodeToJS();

            var respPage = base.Index(r);

            this.OnLoad = string.Empty;

            return respPage;
        }

        /// <summary>
        /// Any value other than "true" means window mode; the layout changes only when the mode
        /// actually flips, and without opening a window.
        /// </summary>
        void clientAction_SwitchToTabletOrBack(OzHttpRequestParams request)
        {
            string tablet;
            if (request.RequestParamList.TryGetValue("tablet", out tablet))
            {
                bool previousSplitMode = _splitmode;
                if (tablet == "true")
                    _splitmode = true;
                else
                    _splitmode = false;

                if (previousSplitMode != _splitmode)
                    clientAction_ChangeConversationMode(false);
            }
        }

        /// <summary>
        /// Reuses a cached view for the conversation or builds and registers a new one with
        /// LastVisitTime 0; when the view is already the container's content nothing changes.
        /// </summary>
        void CreateTabletGUI(OzConversation conv)
        {
            OzGPC_Conversation gpc = findConversationGPC(conv);
            if (gpc == null)
            {
                gpc = OzGPC_Conversation.CreateView(this._accountAsFriend, conv, string.Empty, true);
                gpc.BalloonList.OnFocusChanged += Gpc_OnFocusChanged;

                ConversationItem item = new ConversationItem();
                item.ConversationGPC = gpc;
                item.LastVisitTime = 0;

                _conversationItemList.Add(item);
            }

            bool isCurrentContent = (_conversationContainer.Content == gpc);
            if (isCurrentContent)
                return;

            _conversationContainer.Content = gpc;
            _friendsContainer.AddClass("friendsContainerSplitView");

            // The whole list is refreshed only when the container has just been added; otherwise
            // refreshing the container is enough.
            if (!_friendsAndConversationList.Contains(_conversationContainer))
            {
                _friendsAndConversationList.Add(_conversationContainer);
                _friendsAndConversationList.Refresh();
            }
            else
            {
                _conversationContainer.Refresh();
            }
        }

        /// <summary>
        /// Matches conversations by reference and skips items whose view has already been cleared;
        /// returns null after Dispose.
        /// </summary>
        OzGPC_Conversation findConversationGPC(OzConversation conv)
        {
            if (_conversationItemList == null)
                return null;

            var item = _conversationItemList.FirstOrDefault(x =>
                x.ConversationGPC != null && x.ConversationGPC.Conversation == conv);

            if (item == null)
                return null;

            return item.ConversationGPC;
        }

        /// <summary>
        /// Forwards the focus state to Page_ChatClient_Conversation keyed by conversation ID,
        /// ignoring senders that are not a conversation view with a conversation.
        /// </summary>
        void Gpc_OnFocusChanged(object sender, OzEventArgs<bool> e)
        {
            OzGPC_Conversation conversation = sender as OzGPC_Conversation;
            if (conversation == null || conversation.Conversation == null)
                return;

            Page_ChatClient_Conversation.UpdateFocusState(conversation.Conversation.ID, e.Item);
        }

        void createConversationItemList()
        {
            _conversationItemList = new List<ConversationItem>();
        }

        /// <summary>
        /// A session without a local chat account gets a label page instead; otherwise the page is
        /// bound to the account before rendering, so the conversation list exists when base.Index
        /// runs.
        /// </summary>
        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            setCSS(r);
            UpdateBrowserTitle(r);

            if (!identifyAccount(r))
                return new OzGPC_Label("Could not find local chat account for this session").Index(r);

            OzFriend account = _account.ToFriend();
            ChangeCurrentUserTo(r, account);

            OzHttpRespPage result = clientAction_notifyCEF_UserLogin(r);
            // clientAction_notifyCEF_UserLogin already rendered the page, so base.Index is reached
            // only when that result is null.
            if (result != null)
                return result;

            return base.Index(r);
        }

        /// <summary>
        /// The account is looked up once and then kept for the life of the page.
        /// </summary>
        bool identifyAccount(OzHttpRequestParams r)
        {
            if (_account != null)
                return true;

            return OzChatAccountManager.Instance.FindChatAccount(r, out _account);
        }

        /// <summary>
        /// Only the CefSharp browser gets a scrolling vertical overflow.
        /// </summary>
        void setCSS(OzHttpRequestParams r)
        {
            if (r.Session.IsOurCefSharpBrowser())
            {
                this.CSS.Box.OverflowY = BoxOverflow.Scroll;
                this.CSSUpdate();
            }
        }

        /// <summary>
        /// The base container is asked first, then each cached conversation view in turn; the first
        /// one that handles the update ends the search.
        /// </summary>
        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {
            if (base.IndexAjax_UpdateRequestedByID(r) == true)
                return true;

            if (_conversationItemList == null)
                return false;

            foreach (var conItem in _conversationItemList)
            {
                if (conItem.ConversationGPC.IndexAjax_UpdateRequestedByID(r) == true)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only the view shown in the conversation container has its visit time refreshed, which is
        /// what keeps it from expiring in Timer_Elapsed.
        /// </summary>
        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r)
        {
            base.IndexAjax_UpdateIfNeeded(r);

            if (_conversationContainer == null || _conversationContainer.Content == null)
                return;

            foreach (ConversationItem ci in _conversationItemList)
            {
                if (ci.ConversationGPC == _conversationContainer.Content)
                {
                    ci.LastVisitTime = r.LastVisitTime;
                    break;
                }
            }
        }

        /// <summary>
        /// Overwrites or adds the "title" parameter so the product title is always used.
        /// </summary>
        void UpdateBrowserTitle(OzHttpRequestParams r)
        {
            if (r.RequestParamList.ContainsKey("title"))
            {
                r.RequestParamList["title"] = Labeling.ProductTitle;
            }
            else
            {
                r.RequestParamList.Add("title", Labeling.ProductTitle);
            }
        }

        /// <summary>
        /// When the bound friend changes, all conversation state is reset: account event
        /// subscriptions are renewed, the active and last active conversations cleared, cached
        /// views and the old conversation list disposed, and a new list built.
        /// </summary>
        void ChangeCurrentUserTo(OzHttpRequestParams r, OzFriend friend)
        {
            bool isSameFriend = _accountAsFriend != null && _accountAsFriend == friend;
            if (isSameFriend)
                return;

            CEF_UnSubscribeForNewMessageAndFriendAvailabiltyUpdate();
            _accountAsFriend = friend;
            bool isOurEmbeddedBrowser = r.Session.IsOurEmbeddedBrowser();
            if (isOurEmbeddedBrowser)
                CEF_SubscribeForNewMessageAndFriendAvailabiltyUpdate();

            if (_conversationContainer != null)
                _conversationContainer.Content = null;
            _activeConversation = null;
            Page_ChatClient_Conversation.LastActiveConversation = new KeyValuePair<string, bool>();

            CleanupConversationItemList();
            disposeConversationList();
            LoadFriendlistIntoContainer();

            // The list's OnLoad script calls GetDeviceMode with this page's ID in the browser.
            _conversationList.OnLoad = "GetDeviceMode('" + this.ID + "'); ";
        }

        /// <summary>
        /// The handlers attached here are removed again in disposeConversationList.
        /// </summary>
        void LoadFriendlistIntoContainer()
        {
            _conversationList = new OzGPC_ChatClientConversationList(_accountAsFriend);
            _conversationList.OnConversationSelected += notifyCEF_ConversationSelected;
            _conversationList.OnContextMenuItemSelected += conversationList_OnContextMenuItemSelected;

            var containerContent = new OzGPC_Container(_conversationList);
            containerContent.AddClass("friendsContainerContent");
            _friendsContainer.Content = containerContent;
        }

        /// <summary>
        /// The previous mobile page is disposed first; the script passed to the new page names the
        /// conversation container and list IDs for ShowChatClientMenu, and the page content is
        /// replaced by the conversation container.
        /// </summary>
        void CreateMobileGUI(OzConversation conv)
        {
            DisposeConversation();

            string gpcIdsToHidePostBack = "ShowChatClientMenu('" + _conversationContainer.ID + "', '" + _friendsAndConversationList.ID + "');";
            _conv = new Page_ChatClient_Conversation(conv, BackButton_OnClick, gpcIdsToHidePostBack);

            if (_conversationContainer == null)
                return;
            _conversationContainer.Content = _conv;
            this.Content = _conversationContainer;

            this.Refresh();
        }

        /// <summary>
        /// Restores the friends and conversation list as the page content after a mobile
        /// conversation.
        /// </summary>
        void BackButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            this.Content = _friendsAndConversationList;
            this.Refresh();
        }

        /// <summary>
        /// Containers are created before the list so the friends container can be added at once;
        /// the conversation container joins the list only in split mode.
        /// </summary>
        public Page_ChatClient_Home()
        {
            this.Class = "ChatClient_Home_Flex";

            createFriendsContainer();
            createConversationContainer();
            createFriendsAndConversationList();

            _friendsAndConversationList.Add(_friendsContainer);
            this.Content = _friendsAndConversationList;

            createConversationItemList();
            startCleanupTimer();
        }

        /// <summary>
        /// The list lays its items out horizontally with no spacing.
        /// </summary>
        void createFriendsAndConversationList()
        {
            _friendsAndConversationList = new OzGPC_List();
            _friendsAndConversationList.Orientation = OzListItemType.Horizontal;
            _friendsAndConversationList.ItemDistance = "0";
            _friendsAndConversationList.ID = "FriendsAndConversationList";
            _friendsAndConversationList.AddClass("ChatClient_Home_FriendsConv");
        }

        void createConversationContainer()
        {
            _conversationContainer = new OzGPC_Container();
            _conversationContainer.ID = "ConversationContainer";
            _conversationContainer.AddClass("ChatClient_Home_Flex");
            _conversationContainer.CSS.Box.Padding = "0 5px 5px 10px";
            _conversationContainer.CSSUpdate();
        }

        void createFriendsContainer()
        {
            _friendsContainer = new OzGPC_Container();
            _friendsContainer.AddClass("ChatClient_Home_Friends");
        }

        /// <summary>
        /// The IsDisposed check is repeated inside the lock so two concurrent calls dispose only
        /// once; the cleanup timer is unhooked first so Timer_Elapsed stops touching items while
        /// they are disposed.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                disposeCleanupTimer();
                DisposeConversation();
                CEF_UnSubscribeForNewMessageAndFriendAvailabiltyUpdate();
                disposeConversationList();

                if (_conversationItemList != null)
                {
                    CleanupConversationItemList();
                    _conversationItemList = null;
                }

                if (_conversationContainer != null)
                {
                    _conversationContainer.Dispose();
                    _conversationContainer = null;
                }

                if (_friendsContainer != null)
                {
                    _friendsContainer.Dispose();
                    _friendsContainer = null;
                }

                // The dialog is removed while the list that holds it still exists.
                removeDialog();

                if (_friendsAndConversationList != null)
                {
                    _friendsAndConversationList.Dispose();
                    _friendsAndConversationList = null;
                }

                base.Dispose();
            }
        }

        /// <summary>
        /// Unhooks both handlers before disposing so the old list cannot call back into this page.
        /// </summary>
        void disposeConversationList()
        {
            if (_conversationList == null)
                return;

            _conversationList.OnConversationSelected -= notifyCEF_ConversationSelected;
            _conversationList.OnContextMenuItemSelected -= conversationList_OnContextMenuItemSelected;
            _conversationList.Dispose();
            _conversationList = null;
        }

        void DisposeConversation()
        {
            if (_conv == null)
                return;

            _conv.Dispose();
            _conv = null;
        }

        /// <summary>
        /// Each view's focus handler is removed before disposal, then the list is emptied but kept,
        /// so it can be reused after a user change.
        /// </summary>
        void CleanupConversationItemList()
        {
            if (_conversationItemList != null)
            {
                foreach (var item in _conversationItemList)
                {
                    if (item != null && item.ConversationGPC != null)
                    {
                        item.ConversationGPC.BalloonList.OnFocusChanged -= Gpc_OnFocusChanged;
                        item.ConversationGPC.Dispose();
                        item.ConversationGPC = null;
                    }
                }

                _conversationItemList.Clear();
            }
        }
    }
}
