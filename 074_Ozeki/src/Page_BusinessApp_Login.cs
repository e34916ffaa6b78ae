/*
 * Builds a centered login page from a title row and a table holding username and password inputs,
 * a login button and a result label. The constructor creates the controls before the table places
 * them. A button click reads both inputs and passes them, with the request's session, to
 * AuthenticationProvider. On success it raises the instance and static login events, stores the
 * username and a salted password hash in persistent session data, and shows a status message. Each
 * IndexB call clears the form before delegating to the base, and Dispose detaches the click
 * handler.
 */
using System;

namespace Ozeki
{
    public class Page_BusinessApp_Login : OzGPC_List
    {
        public const string SESSIONVAR_APPLOGIN_USERNAME = "Applogin_Username";
        /// <summary>
        /// The value stored under this key is "salt:hash", never the plain password.
        /// </summary>
        public const string SESSIONVAR_APPLOGIN_PASSWORD = "Applogin_Password";

        /// <summary>
        /// Raised only for logins made through this page instance.
        /// </summary>
        public event EventHandler<OzEventArgs<OzHttpSession, string>> OnLoginSuccess;
        /// <summary>
        /// Static, so every subscriber hears successful logins from any instance of this page.
        /// </summary>
        public static event EventHandler<OzEventArgs<OzHttpSession, string>> OnGlobalLoginSuccess;

        private OzGPC_TextBox _username;
        private OzGPC_PasswordBox _password;
        private OzGPC_Button _buttonLogin;
        private OzGPC_Label _loginResult;
        /// <summary>
        /// Must be assigned before a login click, because authenticate calls it without a null
        /// check.
        /// </summary>
        public OzAuthenticationProvider AuthenticationProvider;

        public Page_BusinessApp_Login()
        {
            setup();
            // Must run before displayLoginForm, which adds the _username, _password, _buttonLogin
            // and _loginResult fields to the table; otherwise those fields would still be null
            // when added.
            createInputs();
            Add(displayTitle());
            Add(new OzGPC_HR("600px", "1px"));
            Add(displayLoginForm());
        }

        private void setup()
        {
            CSS.Box.Width = "100%";
            CSS.Box.MarginTop = "auto";
            CSS.Box.MarginBottom = "auto";
            CSSUpdate();
        }

        private OzGPC displayTitle()
        {
            OzGPC_List titleContainer = new OzGPC_List();
            titleContainer.Orientation = OzListItemType.Horizontal;
            titleContainer.ItemDistance = "10px";
            titleContainer.CSS.Box.MarginTop = "100px";
            titleContainer.CSS.Box.MarginLeft = "auto";
            titleContainer.CSS.Box.MarginRight = "auto";
            titleContainer.CSSUpdate();

            OzGPC_Image titleIcon = new OzGPC_Image("Ozeki2D.svg");
            titleIcon.CSS.Box.Width = "90px";
            titleIcon.CSSUpdate();
            titleContainer.Add(titleIcon);
            OzGPC_Label title = new OzGPC_Label("Login");
            title.CSS.Text.FontSize = "96px";
            title.CSS.Text.FontWeight = OzFontWeight.Bold;
            title.CSSUpdate();
            titleContainer.Add(title);

            return titleContainer;
        }

        private OzGPC displayLoginForm()
        { 
            OzGPC_Table table = new OzGPC_Table();
            table.CSS.Box.MarginLeft = "auto";
            table.CSS.Box.MarginRight = "auto";
            
            table.CSS.Table.BorderSpacing = "10px";
            table.CSSUpdate();

            OzGPC_TableRow username = table.AddRow();
            OzGPC_Label uL = new OzGPC_Label("Username:");
            uL.CSS.Text.FontSize = "24px";
            uL.CSSUpdate();
            username.AddTableData(uL);
            username.AddTableData(_username);

            OzGPC_TableRow password = table.AddRow();
            OzGPC_Label pl = new OzGPC_Label("Password:");
            pl.CSS.Text.FontSize = "24px";
            pl.CSSUpdate();
            password.AddTableData(pl);
            password.AddTableData(_password);

            OzGPC_TableRow b = table.AddRow();
            // The empty first cell keeps the button under the input column rather than the label
            // column.
            b.AddTableData("");
            b.AddTableData(_buttonLogin);

            OzGPC_TableRow l = table.AddRow();
            l.AddTableData("");
            l.AddTableData(_loginResult);

            return table;
        }

        private void createInputs()
        {
            createUsernameInput();
            createPasswordInput();
            createButtonLogin();
            createLoginResult();
        }

        private void createUsernameInput()
        {
            _username = new OzGPC_TextBox("Username", "", "");
            _username.CSS.Text.FontSize = "32px";
            _username.CSS.Box.Width = "400px";
            _username.CSS.Box.Padding = "10px";
            _username.CSSUpdate();
        }

        private void createPasswordInput()
        {
            _password = new OzGPC_PasswordBox("Password", "");
            _password.CSS.Text.FontSize = "32px";
            _password.CSS.Box.Width = "400px";
            _password.CSS.Box.Padding = "10px";
            _password.CSSUpdate();
        }

        private void createButtonLogin()
        {
            _buttonLogin = new OzGPC_Button("Login");
            _buttonLogin.Class = "OzBlueControlButton OzControlButton";
            _buttonLogin.CSS.Box.Width = "150px";
            _buttonLogin.CSS.Box.Height = "50px";
            _buttonLogin.CSS.Text.FontSize = "24px";
            _buttonLogin.CSSUpdate();
            // This subscription is removed again in disposeButton.
            _buttonLogin.JS.OnClick += buttonLoginOnClick;
        }

        private void createLoginResult()
        {
            _loginResult = new OzGPC_Label();
            _loginResult.CSS.Text.FontWeight = OzFontWeight.Bold;
            _loginResult.CSSUpdate();
        }

        private void buttonLoginOnClick(object sender, OzAjaxUpdateArgs e)
        {
            string username = _username.Value;
            string password = _password.Value;
            // The session comes from the click's AJAX request, so any data stored on success lands
            // in the session of the user who clicked.
            authenticate(username, password, e.Request.Session);
        }

        private void authenticate(string username, string password, OzHttpSession session)
        {
            OzAuthenticationRequest authReq = new OzAuthenticationRequest();
            authReq.Username = username;
            authReq.Password = password;
            authReq.StateObject = session;

            OzAuthenticationResult authResult = AuthenticationProvider.Authenticate(authReq);

            // Any status other than UserSuccessfullyLoggedIn shows the provider's ErrorMessage
            // instead.
            if (authResult.Status == OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                // Handlers run before the session data below is written, so they cannot yet read
                // the stored username or hash from the session.
                CallOnLoginSuccess(session, username);
                session.AddOrUpdatePersistentSessionData(SESSIONVAR_APPLOGIN_USERNAME, username);
                // Sixteen random bytes encode to a 24-character Base64 string, for example ending
                // in "==".
                string salt = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16));
                // Base64 has no colon, so splitting the stored value at its first colon gives back
                // the salt and then the hash.
                session.AddOrUpdatePersistentSessionData(SESSIONVAR_APPLOGIN_PASSWORD, salt + ":" + new OzSecurePasswordHash().GetPasswordHash(password, salt));
                displayLoginResult("Successful login");
            }
            else
            {
                displayLoginResult(authResult.ErrorMessage);
            }
        }

        private void displayLoginResult(string status)
        {
            _loginResult.Text = status;
            // Refresh pushes the new text to the already rendered label.
            _loginResult.Refresh();
        }

        private void CallOnLoginSuccess(OzHttpSession session, string username)
        {
            OnLoginSuccess.Raise(this, new OzEventArgs<OzHttpSession, string>(session, username));
            OnGlobalLoginSuccess.Raise(this, new OzEventArgs<OzHttpSession, string>(session, username));
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // Runs before the base IndexB so a revisited page shows no earlier username, password
            // or result message.
            resetForm();
            base.IndexB(r);
        }

        private void resetForm()
        {
            _loginResult.Text = "";
            _loginResult.Refresh();
            _username.Value = "";
            _username.Refresh();
            _password.Value = "";
            _password.Refresh();
        }

        public override void Dispose()
        {
            disposeButton();
            base.Dispose();
        }

        private void disposeButton()
        {
            // The guards let Dispose run even if the button or its JS part was never created.
            if ( _buttonLogin == null) return;
            if ( _buttonLogin.JS == null) return;
            _buttonLogin.JS.OnClick -= buttonLoginOnClick;
        }
    }
}
