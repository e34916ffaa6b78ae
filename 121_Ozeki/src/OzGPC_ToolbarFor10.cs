/*
 * Builds a toolbar with five buttons: home, add friend, create group, about and logout. On each
 * render, its OnLoad script shows or hides the whole toolbar based on a persistent session value.
 * The toolbar is shown only when that value is exactly "Visible"; any other value, or no value,
 * hides it.
 */
namespace Ozeki
{
    public class OzGPC_ToolbarFor10 : OzGPC_Toolbar
    {
        private void SetupToolbar()
        {
            this.AddIcon("Home",
                new OzGPC_ToolbarButton("Home.svg", "Home", "Friend list"), false);
            this.AddIcon("Chat client add friend",
                new OzGPC_ToolbarButton("AddFriend_icon.svg", "Friend", "Search for friends"), false);
            this.AddIcon("Chat client create group",
                new OzGPC_ToolbarButton("users3plus.svg", "Group", "Create a group conversation"), false);
            this.AddIcon("Chat client about",
                new OzGPC_ToolbarButton("Info.svg", "About", "About"), false);

            this.AddIcon("Login&Logout=true", new OzGPC_ToolbarButton("exit_icon.svg",
                "Exit", "Logout"), false);
        }

        /// <summary>
        /// OnLoad is replaced, not appended, on every request, so visibility follows the current
        /// session each time. base.IndexB runs after the script and link target are set.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (isMenuVisibile(r.Session))
            {
                this.OnLoad = "$('#" + this.ID + "').show();";
            }
            else
            {
                this.OnLoad = "$('#" + this.ID + "').hide();";
            }

            setDesktopLinkTarget(r);

            base.IndexB(r);
        }

        /// <summary>
        /// Mobile chat users outside the embedded browser get the link in a new tab; all others get
        /// the same tab. Returns early while _desktopLink is null.
        /// </summary>
        private void setDesktopLinkTarget(OzHttpRequestParams r)
        {
            if (_desktopLink == null)
            {
                return;
            }
            if (r.Session.IsMobileChatUser() && !r.Session.IsOurEmbeddedBrowser())
            {
                _desktopLink.Target = OzTargetPage._blank;
            }
            else
            {
                _desktopLink.Target = OzTargetPage._self;
            }
        }

        private OzGPC_Hyperlink _desktopLink;
        private const bool displayDesktopIcon = false;

        public OzGPC_ToolbarFor10()
            : base(null, "Default_image.png", false)
        {
            this.SetupToolbar();
        }

        /// <summary>
        /// Returns false when the data is missing or holds any value other than exactly "Visible",
        /// with case mattering.
        /// </summary>
        private bool isMenuVisibile(OzHttpSession session)
        {
            string ToolbarState;
            if (session.TryGetPersistentSessionData("ToolbarVisibility", out ToolbarState)
                && ToolbarState == "Visible")
            {
                return true;
            }
            return false;
        }
    }
}
