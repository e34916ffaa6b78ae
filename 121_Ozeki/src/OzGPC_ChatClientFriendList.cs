using System;

namespace Ozeki
{
    /// <summary>
    /// The friends of a chat user (its friendships on this station), one row each; a click on a
    /// row raises OnFriendLinkClicked with the friend.
    /// </summary>
    public class OzGPC_ChatClientFriendList : OzGPC_List
    {
        private readonly OzFriend _myself;

        public event EventHandler<OzEventArgs<OzAjaxUpdateArgs, OzFriend>> OnFriendLinkClicked;

        public OzGPC_ChatClientFriendList(OzFriend myself)
        {
            _myself = myself;
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";
            AddClass("chatFriendList");

            foreach (OzFriend friend in OzFriendshipManagerOfClient.Instance.GetFriendsOf(_myself))
            {
                Add(createFriendRow(friend));
            }
        }

        private OzGPC createFriendRow(OzFriend friend)
        {
            var row = new OzGPC_ChatFriend(friend);
            row.JS.InitScript(OzScriptType.OnClick);
            row.JS.OnClick += (sender, e) =>
                OnFriendLinkClicked.Raise(this, new OzEventArgs<OzAjaxUpdateArgs, OzFriend>(e, friend));
            return row;
        }
    }
}
