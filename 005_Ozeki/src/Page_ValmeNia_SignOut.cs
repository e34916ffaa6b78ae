/*
 * The constructor only sets the layout. Every IndexB clears the children and builds one of two
 * views. If the session has no usable ID, the view is the logo plus a "not logged in" label.
 * Otherwise it is the logo, a title, the ID as the user name and a red sign-out button. The
 * button's handler tells the ValmeNia manager to log the session out, then navigates to the home
 * view.
 */
namespace Ozeki 
{
    /// <summary>
    /// Sign-out page whose content is rebuilt on every render from the "ValmeNiaID" session value.
    /// </summary>
    [OzA_NiceTypeName("Sign out")]
    [OzA_Description("Click here to sign out")]
    [OzA_Icon("exit_icon.svg")]
    public class Page_ValmeNia_SignOut : OzGPC_List
    {
        public Page_ValmeNia_SignOut()
        {
            setup();
        }

        private void setup()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "20px";

            CSS.Box.Height = "100%";
            CSS.Box.Width = "100%";
            CSS.Box.MarginTop = "auto";
            CSS.Box.MarginBottom = "auto";
            CSSUpdate();
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            addComponents(r);
            base.IndexB(r);
        }

        private void addComponents(OzHttpRequestParams r)
        {
            // Clear(false) drops the previous render's components, so repeated renders do not
            // stack them.
            Clear(false);

            string username = "You are not logged in";

            // A missing entry and an empty value both count as signed out. For example, an ID of
            // "" gives only the logo and "You are not logged in".
            if (!r.Session.TryGetPersistentSessionData("ValmeNiaID", out string ownerName) || string.IsNullOrEmpty(ownerName))
            {
                Add(addOzekiLogo());
                Add(addUserLabel(username));
                return;
            }

            // The stored ID itself is shown as the user name.
            username = ownerName;

            Add(addOzekiLogo());
            Add(addSingOutTitle());
            Add(addUserLabel(username));
            Add(addExitButton());
        }

        private OzGPC addOzekiLogo()
        {
            OzGPC owner = new OzGPC_Image("Ozeki3D.svg");
            // Auto side margins centre the fixed 200px logo horizontally, and the 100px top margin
            // pushes it down from the top.
            owner.CSS.Box.MarginTop  = "100px";
            owner.CSS.Box.MarginLeft = "auto";
            owner.CSS.Box.MarginRight = "auto";
            owner.CSS.Box.Width  = "200px";
            owner.CSS.Box.Height = "200px";
            owner.CSSUpdate();

            return owner;
        }

        private OzGPC addSingOutTitle()
        {
            OzGPC result = new OzGPC_Label("You are current logged in as:");
            result.CSS.Box.MarginLeft  = "auto";
            result.CSS.Box.MarginRight = "auto";
            result.CSS.Text.FontSize   = "16px";
            result.CSS.Color.ColorStr  = "#303030";
            result.CSSUpdate();

            return result;
        }

        private OzGPC addUserLabel(string username)
        {
            OzGPC result = new OzGPC_Label(username);
            result.CSS.Box.MarginLeft  = "auto";
            result.CSS.Box.MarginRight = "auto";
            result.CSS.Text.FontSize   = "48px";
            result.CSS.Text.FontWeight = OzFontWeight.Bold;
            result.CSSUpdate();

            return result;
        }

        private OzGPC addExitButton()
        {
            OzGPC result = new OzGPC_Button("Sign out");
            result.Class = "OzRedControlButton OzControlButton";
            result.CSS.Box.Width  = "200px";
            result.CSS.Box.Height = "40px";
            result.CSS.Box.MarginLeft  = "auto";
            result.CSS.Box.MarginRight = "auto";
            result.CSSUpdate();

            // Each signed-in render creates a new button with its own handler subscription, and
            // the next render's Clear removes that button.
            result.JS.OnClick += JS_OnClick;

            return result;
        }

        private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The manager is notified with this session before the session is navigated away.
            OzValmeNiaManager.Instance.CallOnGuiLogout(e.Session);
            e.Session.NavigateTo("?a=Home");
        }
    }
}
