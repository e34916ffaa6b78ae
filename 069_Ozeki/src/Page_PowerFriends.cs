/*
 * Navigation page that shows the friendships of one friend in an admin grid with a form.
 */
using System;
using System.Linq.Expressions;
namespace Ozeki
{
    [OzA_Icon("smart_icon.svg")]
    [OzA_NiceTypeName("Ozeki Chat")]
    [OzA_Description("Manage your chat system")]
    public class Page_PowerFriends : OzGPC_NavigationPanelWithIcons
    { 
        OzFriend _friend;

        /// <summary>
        /// Sets the layout first, then stores the friend before Add_Friendships_Node runs, because
        /// that method's filter reads it.
        /// </summary>
        public Page_PowerFriends(OzFriend friend) : base(OzContentStoreMode.ClientSide)
        {
            CSS.Box.Width = "100%";
            CSSUpdate();
            MenuWidth = "200px";
            _friend = friend;
            Add_Friendships_Node();
        }

        private void Add_Friendships_Node()
        {
            try {
                string name = "Friendships";
                string desc = "View friendships";
                // The filter captures this local copy rather than the field.
                var friend = _friend;
                Expression<Func<OzFriendship, bool>> filter = x => x.MatchesAddressedFriend(friend);
                var p = OzFriendshipManagerOfClient.Instance.Admin(OzAdminType.GridWithForm, filter);
                AddNode(CreatePanelNode(name, desc, "OzP2PUserFriendship.svg", p));
            }
            catch (Exception ex) {
                // When creation fails, the Friendships node is never added; the label is only
                // built with the error text.
                new OzGPC_Label("Cannot create friendship tab. " + ex.Message);
            }
        }

    }
}
