/*
 * Shows the conversations of one chat account and passes selection and context-menu choices from
 * an inner conversation list on to its own subscribers, tagged with that account. The account
 * comes either from the constructor or from the request on the first Index call. In both cases the
 * account's conversation-added and conversation-deleted events are hooked so the panel can hide
 * itself while the account has no conversations. Every Index call rebuilds the inner list: it
 * disposes the previous list, moves the handlers onto the new one, and then recomputes visibility.
 * Dispose unhooks both the account events and the list.
 */
using System;
using System.Linq;

namespace Ozeki
{
	public class OzGPC_ChatConversationsDesktop : OzGPC_Container
    {
        /// <summary>
        /// Null until the constructor or Index supplies it; while it is null both raise methods
        /// return without raising anything.
        /// </summary>
        private OzChatAccount _account;
        private OzGPC_ChatClientConversationList _conversationList;

        /* Constructors and initializers */

#region Constructors and initializers

        public OzGPC_ChatConversationsDesktop() : this(null)
		{
        }

        public OzGPC_ChatConversationsDesktop(OzChatAccount account)
		{
            _account = account;
            // Does nothing for a null account, so with the parameterless constructor the events
            // stay unhooked until Index finds the account.
            wireUpAccountEvents();

            CSS.Background.Background = "#eaebfb";
            CSSUpdate();
		}

#endregion

        /* Events */

#region Events

        // choice of conversation
        public event EventHandler<OzChatConversationSelectedArgs> OnConversationSelected;
        private void callOnConversationSelected(OzConversation conv)
        {
            if (_account == null)
                return;

            // These args carry the account converted with ToFriend, while the context-menu args
            // below carry the OzChatAccount itself.
            OzEventArgsExtension.Raise(OnConversationSelected, this, new OzChatConversationSelectedArgs(_account.ToFriend(), conv));
        }

        // Selection of menu options
        public event EventHandler<OzEventArgs<OzChatAccount, OzConversation, string>> OnContextMenuItemSelected;
        private void callOnContextMenuItemSelected(OzConversation conv, string option)
        {
            if (_account == null)
                return;

            OzEventArgsExtension.Raise(OnContextMenuItemSelected, this, new OzEventArgs<OzChatAccount, OzConversation, string>(_account, conv, option));
        }


#endregion        

        /* OzGPC interface methods */

        #region Overrided OzGPC methods

        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
          
            if (_account == null)
            {
                // On failure a label page is returned and no list is built, so a later Index call
                // tries the lookup again.
                if (!OzChatAccountManager.Instance.FindChatAccount(r, out _account))
                {
                    OzGPC_Label GPC = new OzGPC_Label("Could not find local user for this session.");
                    return GPC.Index(r);
                }

                // Hooked only here or in the constructor, and this branch runs only while _account
                // was null, so the handlers are never subscribed twice.
                wireUpAccountEvents();
            }

            // Runs on every Index call, so each page render gets a freshly built list.
            reloadContent();
            updateContentVisibility();

            return base.Index(r);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                // Checked again inside the lock so that a second caller that waited on SYNC
                // returns instead of unhooking and disposing a second time.
                if (IsDisposed)
                    return;

                wireDownAccountEvents();
                disposeConversationList();

                base.Dispose();
            }
        }

        private void disposeConversationList()
        {
            if (_conversationList == null)
                return;

            // Handlers are removed before Dispose so that the discarded list no longer calls back
            // into this container.
            _conversationList.OnConversationSelected -= this.ConversationList_OnConversationSelected;
            _conversationList.OnContextMenuItemSelected -= conversationList_OnContextMenuItemSelected;

            _conversationList.Dispose();
            _conversationList = null;
        }

        #endregion


        #region Private methods

        private void reloadContent()
        {
            // Releases the previous list and its handlers before a new one replaces it as Content.
            disposeConversationList();

            _conversationList = new OzGPC_ChatClientConversationList(_account.ToFriend());
            _conversationList.OnConversationSelected += this.ConversationList_OnConversationSelected;
            _conversationList.OnContextMenuItemSelected += conversationList_OnContextMenuItemSelected;

            this.Content = _conversationList;
            this.Refresh();
        }

        private void updateContentVisibility()
        {
			// Display is Block when the account has at least one conversation and None otherwise.
			// The early returns skip CSSUpdate and Refresh when nothing changed. For example,
			// going from 0 to 1 conversation switches None to Block and refreshes, while a second
			// added conversation returns at the Block check.
			if (OzConversationManagerLocal.Instance.FindConversationsOf(_account.ToFriend()).Count() > 0)
			{
                if (CSS.Box.Display == BoxDisplay.Block)
                    return;
                CSS.Box.Display = BoxDisplay.Block;
            }
            else
			{
                if (CSS.Box.Display == BoxDisplay.None)
                    return;
                CSS.Box.Display = BoxDisplay.None;
            }

            CSSUpdate();
			this.Refresh();
        }

        /* EVENT HANDLERS */

        protected virtual void ConversationList_OnConversationSelected(object sender, OzEventArgs<OzAjaxUpdateArgs, OzConversation> e)
        {
			// Item1, the ajax update args, is not used; only the conversation is passed on.
			OzConversation conv = e.Item2;

			callOnConversationSelected(conv);
        }

        private void conversationList_OnContextMenuItemSelected(object sender, OzEventArgs<OzAjaxUpdateArgs, string, OzConversation> e)
        {
			// The list gives the option before the conversation; callOnContextMenuItemSelected
			// takes them in the opposite order.
			string option = e.Item2;
            OzConversation conv = e.Item3;

            callOnContextMenuItemSelected(conv, option);
        }

        /// <summary>
        /// Adding or deleting a conversation only re-evaluates visibility; the list itself is
        /// rebuilt only by Index.
        /// </summary>
        private void account_OnConversationDeleted(object sender, OzEventArgs<OzConversation> e)
        {
            updateContentVisibility();
        }

        private void account_OnConversationAdded(object sender, OzEventArgs<OzConversation> e)
        {
            updateContentVisibility();
        }


        #endregion


        /* Private methods*/

        #region Wire, lock, create, init private methods


        private void wireUpAccountEvents()
        {
            // The unhook method below has the same guard, so both are harmless while no account is
            // known.
            if (_account == null)
                return;

            _account.OnConversationAdded += account_OnConversationAdded;
            _account.OnConversationDeleted += account_OnConversationDeleted;
        }

        private void wireDownAccountEvents()
        {
            if (_account == null)
                return;

            _account.OnConversationAdded -= account_OnConversationAdded;
            _account.OnConversationDeleted -= account_OnConversationDeleted;
        }

        #endregion

    }
}
