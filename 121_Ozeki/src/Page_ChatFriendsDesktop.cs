/*
 * Shows the friend list of one chat account and raises OnFriendSelected when a friend link in it
 * is clicked. The account is either passed to the constructor or, when that is null, found on the
 * first Index call from the session's user ID. In both cases it is turned into a client-side
 * friend record, and the container subscribes to the account's OnFriendListUpdated. Every Index
 * call and every update rebuilds the list: with no friends the container is hidden, otherwise it
 * is shown as flex with a fresh OzGPC_ChatClientFriendList. Dispose detaches both handlers.
 */
using System.Linq;
using System;

namespace Ozeki
{
    public class OzChatFriendSelectedArgs : EventArgs
    {
        public OzFriend User { get; private set; }
        public OzFriend Friend { get; private set; }
        public OzChatFriendSelectedArgs(OzFriend user, OzFriend friend)
        {
            User = user;
            Friend = friend;
        }
    }

    public class OzGPC_ChatFriendsDesktop : OzGPC_Container
    {
        private OzChatAccount _account;
        /// <summary>
        /// Friend record of the account, used both to query its friends and as the User of
        /// OnFriendSelected.
        /// </summary>
        private OzFriend _accountAsFriend;
        private OzGPC_ChatClientFriendList _friendList;

        public OzGPC_ChatFriendsDesktop()
            : this(null)
        {
        }

        public OzGPC_ChatFriendsDesktop(OzChatAccount account)
        {
            _account = account;

            if (_account != null)
            {
                _accountAsFriend = OzFriendManagerOfClient.Instance.FindOrCreateFriend(_account.ToFriend());
                _account.OnFriendListUpdated += _friend_OnFriendListUpdated;
            }

            CSS.Background.Background = "#eaebfb";
            CSSUpdate();
        }

        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            ////New session
            if (_account == null)
            {
                //Get account from session
                ////New login or page start.

                _account = OzChatAccountManager.Instance.FindChatAccount(r.Session.UserID);
                // _account stays null here, so a later Index call on the same instance tries the
                // session lookup again.
                if (_account == null)
                {
                    return new OzGPC_Label("Could not find local user for this session").Index(r);
                }
                var friend = _account.ToFriend();
                _accountAsFriend = OzFriendManagerOfClient.Instance.FindOrCreateFriend(friend);

                _account.OnFriendListUpdated += _friend_OnFriendListUpdated;
            }

            LoadFriendlist();
            return base.Index(r);
        }

        private void _friend_OnFriendListUpdated(object sender, EventArgs e)
        {
            LoadFriendlist();
            Refresh();
        }

        /// <summary>
        /// Returns early without creating a list when there are no friends, leaving the container
        /// hidden. The display is switched back to Flex only if it was None, for example when the
        /// first friend arrives after an empty list.
        /// </summary>
        private void LoadFriendlist()
        {
            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(_accountAsFriend);
            if (friends.Count() == 0)
            {
                CSS.Box.Display = BoxDisplay.None;
                CSSUpdate();
                Refresh();
                return;
            }

            if (CSS.Box.Display == BoxDisplay.None)
            {
                CSS.Box.Display = BoxDisplay.Flex;
                CSSUpdate();
                Refresh();
            }

            _friendList = new OzGPC_ChatClientFriendList(_accountAsFriend);
            _friendList.OnFriendLinkClicked += FriendList_OnFriendLinkClicked;
            Content = _friendList;
            Refresh();
        }

        private void DisposeFriendList()
        {
            if (_friendList == null) return;
            _friendList.OnFriendLinkClicked -= FriendList_OnFriendLinkClicked;
            _friendList = null;
        }

        protected virtual void FriendList_OnFriendLinkClicked(object sender, OzEventArgs<OzAjaxUpdateArgs, OzFriend> e)
        {
            var selectedFriend = e.Item2;
            // Clicks before the account is resolved, or clicks without a friend item, are ignored.
            if (_accountAsFriend == null || selectedFriend == null)
            {
                return;
            }
            CallOnFriendSelected(_accountAsFriend, selectedFriend);
        }

        public event EventHandler<OzChatFriendSelectedArgs> OnFriendSelected;

        private void CallOnFriendSelected(OzFriend user, OzFriend friend)
        {
            OnFriendSelected.Raise(this, new OzChatFriendSelectedArgs(user, friend));
        }

        /// <summary>
        /// IsDisposed is checked before taking SYNC and again inside it; the account handler is
        /// removed before the second check.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (_account != null)
                {
                    _account.OnFriendListUpdated -= _friend_OnFriendListUpdated;
                }
                if (IsDisposed) return;
                DisposeFriendList();
                base.Dispose();
            }
        }


    }
}
