using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The username and password form. A request carrying Username (posted by the form, or sent
    /// with the Login client action in ajax mode) raises OnLoginRequested.
    /// </summary>
    [OzA_Model(typeof(OzGPC_Login_Model), "Login")]
    public class OzGPC_Login : OzGPC_LoginForm_Base
    {
        public const string ClientActionLogin = "Login";

        private OzGPC_Login_Model Model => base.Model as OzGPC_Login_Model;

        public OzGPC_Login()
        {
            Class = "LoginForm";
            string logoUrl = GetLogoUrl();
            Model.Logo = createLogo(logoUrl);
            Model.ReadMore = CreateReadMoreLine();
            Model.Version = "Version: " + OzFeatureMyComputer.MasterVersion;
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("LoginForm/3/LoginForm.css"));
            return elements;
        }

        public override OzGPC StatusIndication
        {
            get { return Model?.StatusIndication; }
            set { if (Model != null) Model.StatusIndication = value; }
        }

        /// <summary>
        /// The logo shown on the login screens.
        /// </summary>
        public static string GetLogoUrl()
        {
            return "OzekiLogo_top_menu.svg";
        }

        /// <summary>
        /// The line under the form; empty in this build.
        /// </summary>
        public static OzGPC CreateReadMoreLine()
        {
            return new OzGPC_Null();
        }

        private static OzGPC createLogo(string logoUrl)
        {
            OzGPC logo = new OzGPC_Image(logoUrl);
            logo.CSS.Box.MaxWidth = "150px";
            logo.CSS.Box.MaxHeight = "150px";
            logo.CSSUpdate();
            return logo;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            if (Model != null)
                Model.IsAjaxSubmit = SubmitMode == OzSubmitMode.Ajax;

            // A posted form: the login runs once for this request, then the form renders again
            // with the error of the previous attempt cleared.
            if (r?.RequestParamList != null && r.RequestParamList.ContainsKey("Username") && !r.RequestParamList.ContainsKey("ca"))
                requestLogin(r);

            base.IndexB(r);
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.TryGetParam("ca", out string ca) && ca == ClientActionLogin)
            {
                requestLogin(request);
                return;
            }
            base.OnClientActionReceived(request);
        }

        private void requestLogin(OzHttpRequestParams r)
        {
            r.RequestParamList.TryGetValue("Username", out string username);
            r.RequestParamList.TryGetValue("Password", out string password);
            var args = new OzAjaxUpdateArgs(r);
            if (Model != null)
                Model.Error = null;

            if (string.IsNullOrEmpty(username))
            {
                CallOnLoginRequested(new OzLoginEventArgs(args, "Please enter a username."));
                return;
            }

            CallOnLoginRequested(new OzLoginEventArgs(args, username.Trim(), password ?? ""));
        }

        public override void LoginFailed(OzAuthenticationResult result, OzHttpSession session)
        {
            if (Model != null)
                Model.Error = result?.ErrorMessage ?? "Login failed.";
            Refresh();
        }

        public override void LoginSuccess(OzAuthenticationResult result, OzHttpSession session)
        {
            if (Model != null)
                Model.Error = null;
        }
    }
}
