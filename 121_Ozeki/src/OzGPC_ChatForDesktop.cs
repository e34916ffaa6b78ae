/*
 * Desktop chat page with a conversation column on one side and a container on the other, which
 * shows either a welcome panel (logo text plus chat search) or the selected conversation. Content
 * is built once, lazily, on the first Index or IndexB call after the account has been resolved
 * from the session; both calls lock on the account. When a conversation is selected in the column,
 * the right-hand content is swapped, the previous conversation view is disposed, and the welcome
 * panel is kept for reuse. A context-menu choice opens a dialog that is added to this list, with
 * at most one dialog held in _dialog at a time. The request parameters convid and view=id pick the
 * initial right-hand content.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	public class OzGPC_ChatForDesktop : OzGPC_List
	{
        private OzGPC_Dialog _dialog;
        private OzGPC_ChatSearch _chatSearch;
        /// <summary>
        /// Makes updateCss apply its style change only once per instance.
        /// </summary>
        private bool _cssSet = false;

        protected OzGPC_ChatConversationsDesktop ConversationsContainer;
        protected OzGPC_Container ConversationContainer;
        /// <summary>
        /// Set by createWelcomeImage and compared by reference in ConversationSelect and
        /// disposeCurrentContent to tell the welcome panel apart from a conversation view.
        /// </summary>
        protected OzGPC WelcomeMessage;        

        private bool created;
        /// <summary>
        /// Remembers the shown conversation so that selecting it again does not rebuild the view.
        /// </summary>
        private OzConversation _selectedConversation;

        private void conversationsContainer_OnContextMenuItemSelected(object sender, OzEventArgs<OzChatAccount, OzConversation, string> e)
        {
            // Any open dialog is removed first, which keeps at most one dialog in this list.
            removeDialog();

            // Item1 is the account, Item3 the option and Item2 the conversation, reordered for the
            // factory's parameters.
            OzGPC_Dialog dialog = OzGPC_ChatClientConversationList.CreateDialogForContextMenuOption(e.Item1, e.Item3, e.Item2);
            showDialog(dialog);
        }

        private void dialog_OnDialogClosed(object sender, OzAjaxUpdateArgs e)
        {
            removeDialog();
        }

        private void showDialog(OzGPC_Dialog dialog)
        {
            this.Add(dialog);
            this.Refresh();

            // The close handler calls removeDialog, which unhooks it again, so each dialog is
            // subscribed only while it is held in _dialog.
            dialog.OnDialogClosed += dialog_OnDialogClosed;
            dialog.Show(this);

            _dialog = dialog;
        }

        private void removeDialog()
        {
            if (_dialog == null)
                return;

            _dialog.OnDialogClosed -= dialog_OnDialogClosed;
            Remove(_dialog, true);

            _dialog = null;
        }

        private OzGPC createWelcomeImage()
		{
            OzGPC_List retVal = new OzGPC_List();

            retVal.CSS.Text.TextAlign = TextAlign.Center;
            retVal.CSS.Box.Display = BoxDisplay.Flex;
            retVal.CSS.Box.FlexDirection = BoxFlexDirection.Column;
            retVal.CSS.Box.Width = "100%";
            retVal.CSSUpdate();

            OzGPC_List topDiv = createWelcome_TopDiv();
            retVal.Add(topDiv);

            topDiv.Add(createWelcome_ToFindMe());

            OzGPC_List bottomDiv = createWelcome_BottomDiv();
            retVal.Add(bottomDiv);

            // Stored so the welcome panel can be put back later, for example by the view=id
            // request.
            WelcomeMessage = retVal;
            return retVal;
        }

        private OzGPC_List createWelcome_TopDiv()
		{
            OzGPC_List retVal = new OzGPC_List()
            {
                CSS =
                {
                    Box =
                    {
                        Display = BoxDisplay.Flex,
                        FlexDirection = BoxFlexDirection.Column,
                        Width = "100%",
                        Height = "50%"
                    },

                    Text =
                    {
                        TextAlign = TextAlign.Center,
                        FontWeight = OzFontWeight.Bolder
                    },

                    Background =
                    {
                        Background = "linear-gradient(to top, #f1f3f6 calc(100% - 18px), #eceefb calc(100% - 17px), #c4d1ff calc(100% - 2px), #cad5fe calc(100% - 1px))"
                    }
                }
            };
            retVal.CSSUpdate();

            return retVal;
        }

        private OzGPC createWelcome_ToFindMe()
		{
            OzGPC_List retVal = new OzGPC_List()
            {
                CSS =
                {
                    Box =
                    {
                        Width = "100%"
                    }
                }
            };
            retVal.CSSUpdate();
            

            OzGPC_Label firstRowText = new OzGPC_Label("OZEKI");
            firstRowText.CSS.Add("font-stretch", "expanded");
            firstRowText.CSS.Box.Margin = "auto";
            firstRowText.CSS.Text.FontSize = "10vw";
            firstRowText.CSS.Color.ColorStr = "#e8e8e8";
            firstRowText.CSSUpdate();
            retVal.Add(firstRowText);

            // Dereferences Account, so building the welcome panel requires Account to be set;
            // createContent is reached only after Index or IndexB has found it.
            _chatSearch = new OzGPC_ChatSearch(Account.ToFriend(), false, false);

            _chatSearch.CSS.Box.Margin = "auto";
            _chatSearch.CSSUpdate();
            retVal.Add(_chatSearch);
            


            return retVal;
        }

        private OzGPC_List createWelcome_BottomDiv()
		{
            OzGPC_List retVal = new OzGPC_List()
            {
                CSS =
                {
                    Box =
                    {
                        Display = BoxDisplay.Flex,
                        FlexDirection = BoxFlexDirection.Column,
                        Width = "100%",
                        Height = "50%"
                    },

                    Text =
                    {
                        TextAlign = TextAlign.Center,
                        FontWeight = OzFontWeight.Bolder
                    },

                    Background =
                    {
                        Image = "url('chatwelcome.png')",
                        Size = "100% auto",
						Repeat = BackgroundRepeat.NoRepeat
                    }
                }
            };
            retVal.CSSUpdate();

            return retVal;
        }


		#region Overrided methods


		public override OzHttpRespPage Index(OzHttpRequestParams r)
        {            
            // With no account passed in, the account is looked up by the session's user ID, and a
            // label page is returned if none exists.
            if (Account == null)
            {
                Account = OzChatAccountManager.Instance.FindChatAccount(r.Session.UserID);
                if (Account == null)
                {
                    OzGPC_Label GPC = new OzGPC_Label("Could not find chat account for this session");
                    return GPC.Index(r);
                }
            }

            // Locking on the account serialises content building and selection for requests that
            // share the same account object.
            lock(Account)
			{
                createContent();
                updateCss(r);

                string convid;
                // When convid names a known conversation, that conversation is shown; an unknown
                // id leaves the current content. No refresh is requested because the whole page is
                // rendered right after.
                if (r.RequestParamList.TryGetValue("convid", out convid))
                {
                    OzConversation conv = OzConversationManagerLocal.Instance[convid];
                    if (conv != null)
                    {
                        ConversationSelect(Account.ToFriend(), conv);
                    }
                }
                else if (r.RequestParamList.ContainsKey("view") && r.RequestParamList.TryGetValue("view", out string view) && view == "id")
                {
                    // Puts the welcome panel back without changing _selectedConversation, so
                    // selecting that same conversation afterwards builds its view again.
                    ConversationContainer.Content = WelcomeMessage;
                }

                return base.Index(r);
            }
            
        }


        /// <summary>
        /// On a details page's tab the page is rendered as a part, which Index is not called for.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            // Same set-up as Index, but it neither reads convid or view nor renders an error when
            // no account is found; it just does nothing.
            if (Account == null)
                Account = OzChatAccountManager.Instance.FindChatAccount(r.Session.UserID);
            if (Account != null)
                lock (Account) { createContent(); updateCss(r); }
        }

        #endregion


        #region Private methods
        
        private void updateCss(OzHttpRequestParams r)
        {
            if (_cssSet)
                return;

            _cssSet = true;
            // Android browsers keep the default overflow; all others get vertical scrolling on
            // this list.
            if (!r.Session.IsAndroidBrowser())
            {
                this.CSS.Box.OverflowY = BoxOverflow.Auto;
                this.CSSUpdate();
            }                            
        }
        
        private void createContent()
        {
            // Guards against rebuilding on later requests, which would add the columns to the list
            // a second time.
            if (created)
                return;
            created = true;

            createFriendsContainer();
            // Must run before createConversationContainer, which shows WelcomeMessage as its
            // initial content.
            createWelcomeImage();
            createConversationContainer();

            AddItems(ConversationsContainer, ConversationContainer);
        }

        private void conversationsContainer_OnConversationSelected(object sender, OzChatConversationSelectedArgs e)
        {
            // Comes from an in-page event, so isRefresh makes the right-hand container re-render
            // itself.
            ConversationSelect(e.User, e.Conversation, true);
        }

        private void ConversationSelect(OzFriend user, OzConversation conv, bool isRefresh = false)
        {
            try
            {
                // nothing has changed or the welcomeimage is still up!
                if (_selectedConversation == conv && ConversationContainer.Content != WelcomeMessage)
                    return;

                // The new view is created before the old one is disposed. If CreateView throws,
                // the old content is replaced by an error label without being disposed.
                OzGPC_Conversation convGPC = OzGPC_Conversation.CreateView(user, conv, "", true);
                disposeCurrentContent();

                ConversationContainer.Content = convGPC;
                _selectedConversation = conv;
                
            }
            catch (Exception)
            {
                if (ConversationContainer != null)
                    ConversationContainer.Content = new OzGPC_Label("Could not create conversation.");

                // Cleared so that picking the same conversation again retries instead of hitting
                // the early return.
                _selectedConversation = null;
            }

            // The refresh runs after both a successful build and the error label.
            if (isRefresh)
            {
                ConversationContainer.Refresh();
            }
        }

        private void disposeCurrentContent()
        {
            if (ConversationContainer.Content == null)
                return;

            // The welcome panel is never disposed, so it stays available to be shown again.
            if (ConversationContainer.Content == WelcomeMessage)
                return;

            ConversationContainer.Content.Dispose();
            ConversationContainer.Content = null;
        }


        #endregion

        /* OzGPCBase interface methods */
        #region Overrided OzGPCBase methods

        public override void Dispose()
		{
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Child containers are released with their handlers removed, then any open dialog,
                // and base.Dispose comes last.
                disposeConversationsContainer();
                disposeConversationContainer();
                removeDialog();

                base.Dispose();
            }
        }

        private void disposeConversationsContainer()
        {
            if (ConversationsContainer == null)
                return;

            // Unhooked before Dispose so the released column no longer calls back into this page.
            ConversationsContainer.OnConversationSelected -= conversationsContainer_OnConversationSelected;
            ConversationsContainer.OnContextMenuItemSelected -= conversationsContainer_OnContextMenuItemSelected;

            ConversationsContainer.Dispose();
            ConversationsContainer = null;
        }

        private void disposeConversationContainer()
        {
            if (ConversationContainer == null)
                return;

            ConversationContainer.Dispose();
            ConversationContainer = null;
        }

        #endregion

        /* Public properties */

        public OzChatAccount Account { get; set; }

        /* OzGPC interface methods */

        #region Override OzGPC methods

		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> retVal = base.HeadElements();

            // The two stylesheets are appended to whatever head elements the base list provides.
            retVal.Add(new OzHtmlHead_CSS("ChatClientHome.css"));
            retVal.Add(new OzHtmlHead_CSS("ChatForDesktop.css"));

            return retVal;
		}

		#endregion

		#region Constructors and initializers

		public OzGPC_ChatForDesktop() : this(null)
        {
        }

        public OzGPC_ChatForDesktop(OzChatAccount account)
        {
            this.Account = account;

            this.Orientation = OzListItemType.Vertical;
            this.Class = "ChatClient_Home_Flex";

            // Nothing is built here because the account may still be unknown; createContent runs
            // from Index or IndexB.
            this.created = false;
        }

        private void createFriendsContainer()
        {
            // The account may still be null here only if createContent ran without one; the column
            // then looks the account up itself in its own Index.
            this.ConversationsContainer = new OzGPC_ChatConversationsDesktop(Account);
            ConversationsContainer.OnConversationSelected += conversationsContainer_OnConversationSelected;
            ConversationsContainer.OnContextMenuItemSelected += conversationsContainer_OnContextMenuItemSelected;

            ConversationsContainer.AddClass("ChatClient_Home_Friends");
            ConversationsContainer.AddClass("ChatForDesktopFriends");
        }

        private void createConversationContainer()
        {
            this.ConversationContainer = new OzGPC_Container();
            this.ConversationContainer.AddClass("ChatClient_Home_Flex");

            // WelcomeMessage must already exist, which the call order in createContent ensures.
            ConversationContainer.Content = WelcomeMessage;
        }



		#endregion
	}
}
