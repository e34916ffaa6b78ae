/*
 * Header widget that shows the logged-in user's name with a Logout button, or an empty placeholder
 * when nobody is logged in. On each request it reads the user name from session data. It also
 * listens to the login page's static success event, so a login in the same session switches it to
 * the user view without a new request. Logout deletes the session entry, raises an instance event
 * and a static event, and shows the placeholder again.
 */
using System;

namespace Ozeki
{
    public class OzGPC_BusinessApp_UserLogout : OzGPC_Container
    {
        private enum OzCurrentContent { LoggedIn, LoggedOut };
        /// <summary>
        /// Guard for the two display methods: each one runs only when the other ran last, and then
        /// stores the value that blocks a repeat of itself.
        /// </summary>
        private OzCurrentContent _currentContent;

        private OzGPC _loggedOut;
        private OzGPC_Button _logoutButton;

        private string _currentUser;
        private OzHttpSession _currentSession;

        public event EventHandler<OzEventArgs<OzHttpSession, string>> OnLogout;
        /// <summary>
        /// Raised for a logout in any instance, with the session and user name, right after that
        /// instance's OnLogout.
        /// </summary>
        public static event EventHandler<OzEventArgs<OzHttpSession, string>> OnGlobalLogout;

        public override void IndexB(OzHttpRequestParams r)
        {
            // Kept so the static login handler can ignore logins from other sessions.
            _currentSession = r.Session;
            // A stored user name means someone is logged in; without it the placeholder is shown
            // and the early return skips the base rendering.
            if (r.Session.GetSessionData(Page_BusinessApp_Login.SESSIONVAR_APPLOGIN_USERNAME, out object sessUsername))
            {
                _currentUser = (string)sessUsername;
                displayLoggedIn();
            }
            else
            {
                displayLoggedOut();
                return;
            }
            base.IndexB(r);
        }

        private void displayLoggedOut()
        {
            if (_currentContent == OzCurrentContent.LoggedIn)
                return;

            _currentContent = OzCurrentContent.LoggedIn;
            Content = _loggedOut;
            Refresh();
        }

        private void displayLoggedIn()
        {
            if (_currentContent == OzCurrentContent.LoggedOut)
                return;
            _currentContent = OzCurrentContent.LoggedOut;
            Content = createContent_LoggedinUser();
            Refresh();
        }

        public OzGPC_BusinessApp_UserLogout()
        {
            setup();
            _loggedOut = createContent_Loggedout();
            _currentContent = OzCurrentContent.LoggedIn;
            // Static subscription that outlives this widget unless Dispose removes it.
            Page_BusinessApp_Login.OnGlobalLoginSuccess += Page_App_Login_OnGlobalLoginSuccess;
            displayLoggedOut();
        }
        
        private void setup()
        {
            CSS.Box.MarginRight = "10px";
            CSSUpdate();
        }

        private void Page_App_Login_OnGlobalLoginSuccess(object sender, OzEventArgs<OzHttpSession, string> e)
        {
            // The login event is static and fires for every session, so only a login whose session
            // matches the one seen in the last IndexB call is taken.
            if (e.Item1 != _currentSession)
                return;
            _currentUser = e.Item2;
            displayLoggedIn();
        }

        private OzGPC createContent_LoggedinUser()
        {
            OzGPC_List container = new OzGPC_List();
            container.Orientation = OzListItemType.Horizontal;
            container.ItemDistance = "2px";
            OzGPC_List inner = new OzGPC_List();
            inner.Orientation = OzListItemType.Horizontal;
            inner.ItemDistance = "10px";
            inner.Add(createUserNameLabel());
            inner.Add(createLogoutButton());
            container.Add(inner);
            return container;
        }

        private OzGPC createCurrentUserLabel()
        {
            OzGPC label = new OzGPC_Label("Current user:");
            label.CSS.Text.FontSize = "12px";
            label.CSS.Text.FontWeight = OzFontWeight.Normal;
            label.CSSUpdate();
            return label;
        }

        private OzGPC createUserNameLabel()
        {
            OzGPC label = new OzGPC_Label(_currentUser);
            label.CSS.Text.FontSize = "18px";
            label.CSS.Text.FontWeight = OzFontWeight.Bold;
            label.CSS.Box.MarginTop = "auto";
            label.CSS.Box.MarginBottom = "auto";
            label.CSSUpdate();
            return label;
        }

        private OzGPC createLogoutButton()
        {
            // A new button is built each time the user view is rebuilt, so the click handler is
            // first removed from the previous button.
            disposeLogoutButton();
            _logoutButton = new OzGPC_Button("Logout");
            _logoutButton.JS.OnClick += onclick_Logout;
            return _logoutButton;
        }

        private void disposeLogoutButton()
        {
            if (_logoutButton == null) return;
            if (_logoutButton.JS == null) return;
            _logoutButton.JS.OnClick -= onclick_Logout;
        }

        private OzGPC createContent_Loggedout()
        {
            return new OzGPC_Null();
        }

        private void onclick_Logout(object sender, OzAjaxUpdateArgs e)
        {
            // The name is deleted before the events fire, so the next IndexB for this session
            // shows the placeholder.
            e.Session.DeletePersistentSessionData(Page_BusinessApp_Login.SESSIONVAR_APPLOGIN_USERNAME);
            CallOnLogout(e.Session, _currentUser);
            displayLoggedOut();
        }

        private void CallOnLogout(OzHttpSession session, string username)
        {
            OnLogout.Raise(this, new OzEventArgs<OzHttpSession, string>(session, username));
            OnGlobalLogout.Raise(this, new OzEventArgs<OzHttpSession, string>(session, username));
        }

        public override void Dispose()
        {
            Page_BusinessApp_Login.OnGlobalLoginSuccess -= Page_App_Login_OnGlobalLoginSuccess;
            disposeLogoutButton();
            base.Dispose();
        }
    }
}
