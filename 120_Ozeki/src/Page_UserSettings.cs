/*
 * A settings navigation panel with a change-password page, plus a user-details node for the
 * session's user kept in front of it. IndexB rebuilds that node only when the session's user
 * differs from the cached one. When the user cannot be found as an OzUser, the panel is not
 * rendered.
 */
namespace Ozeki
{
    public class Page_UserSettings : OzGPC_NavigationPanel
    {
        public Page_UserSettings()
            :base( OzContentStoreMode.ServerSide)
        {
            AddNode(CreateSelectorGPC(typeof(Page_ChangePassword)), new Page_ChangePassword());
        }

        private OzUser? _user        ;
        private OzGPC_NavigationPanelNode _userNode;

        public override void IndexB(OzHttpRequestParams r)
        {
            // The same user as last time keeps the existing details node and only renders.
            if (_user != null && _user.ID == r.Session.UserID)
            {
                base.IndexB(r);
                return;
            }
            var user = OzUserManager.Instance[r.Session.UserID];
            _user = user as OzUser;
            // _user is now null, so the next request looks the user up again. base.IndexB is
            // skipped and any earlier user's node stays in place.
            if (_user == null)
                return;

            var extensionSelector = CreateSelectorGPC(typeof(OzUser), "Manage your user details.");
            var extensionPage = _user.GPC_Details_Main(r);

            var extensionNode = new OzGPC_NavigationPanelNode(extensionSelector, extensionPage);
            // The user details page goes first, in place of the previous user's, and is selected
            // by default.
            RemoveNode(_userNode);
            _userNode = InsertNode(extensionNode, 0);
            SelectNode(extensionNode, false);

            base.IndexB(r);
        }

    }
}
