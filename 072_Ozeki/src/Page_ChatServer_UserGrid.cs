/*
 * Users page showing a grid over every connection held by OzConnectionManager, filtered down to
 * chat users. Grid rows use the OzChatUserBase description and the edit form uses OzUser's. The
 * grid's filters are cleared and replaced by a default filter that keeps a connection only if
 * isChatUser accepts it.
 */
namespace Ozeki
{
    public class Page_ChatServer_UserGrid : OzGPC_List
    {
        public Page_ChatServer_UserGrid()
        {
            Orientation = OzListItemType.Vertical;
            OzGPC userGrid = createUserGrid();
            // The grid fills the full width and height of the list.
            Add(userGrid, "100%", "100%");
        }

        private OzGPC createUserGrid()
        {
            OzEntityDescription rowDescription = OzEntityDescription.Create(typeof(OzChatUserBase));
            OzEntityDescription formDescription = OzEntityDescription.Create(typeof(OzUser));
         
            OzItemManager<OzC> userManager = OzConnectionManager.Instance;

            //We use standard grid to lower CPU usage
            OzGPC_GWF<OzC> g = new OzGPC_GWF<OzC>(new OzGPC_Grid<OzC>(userManager, formDescription), rowDescription, true);
            g.CSS.Box.Height = "100%";
            g.CSSUpdate();

            OzGPC_Grid<OzC> grid = g.Grid;

            grid.Display.SetTitleLabel("Users");
            // Existing filters are cleared, so only the default filter below decides which rows
            // appear.
            grid.FilterManager.Filter.Clear();
            grid.FilterManager.Filter.Default = x => isChatUser(x);
            return g;
        }

        /// <summary>
        /// Accepts a connection only when all of these hold: its type counts as a chat user, it is
        /// neither a relay nor a domain controller, its visibility is Visible, and its ID is none
        /// of three built-in IDs. For example, a visible OzUser with any other ID passes, while the
        /// same user with another visibility is rejected.
        /// </summary>
        private bool isChatUser(OzC x)
        {
            if (isChatUserType(x))
            {
                if (x is OzRelayController)
                    return false;
                if (x is OzDomainController)
                    return false;
                if (x.GetVisiblity() == OzVisibility.Visible)
                {
                    if (x.ID == "Guest@localhost")
                        return false;
                    if (x.ID == "admin@localhost")
                        return false;
                    if (x.ID == "ChatClient@localhost")
                        return false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each type field on Loader_ChatServer may be null, and each is tested only when set.
        /// IsAssignableFrom lets subclasses match too. Last, any connection whose power host has
        /// the forward-out-to-network power also counts.
        /// </summary>
        private bool isChatUserType(OzC x)
        {
            if (x is OzUser)
                return true;
            if (Loader_ChatServer.tChatMailIMAP != null && Loader_ChatServer.tChatMailIMAP.IsAssignableFrom(x.GetType()))
                return true;
            if (Loader_ChatServer.tChatMailPOP3 != null && Loader_ChatServer.tChatMailPOP3.IsAssignableFrom(x.GetType()))
                return true;
            if (Loader_ChatServer.tChatMailGmail != null && Loader_ChatServer.tChatMailGmail.IsAssignableFrom(x.GetType()))
                return true;
            if (Loader_ChatServer.tDatabaseMessaging != null && Loader_ChatServer.tDatabaseMessaging.IsAssignableFrom(x.GetType()))
                return true;
            if (Loader_ChatServer.tHttpUser != null && Loader_ChatServer.tHttpUser.IsAssignableFrom(x.GetType()))
                return true;
            if (x.PowerHost.HasPower<OzPowerChat_ForwardOutToNetwork>())
                return true;
            return false;
        }

    }
}
