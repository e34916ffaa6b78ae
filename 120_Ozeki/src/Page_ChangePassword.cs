/*
 * Page that wraps the change password form between two large labels. One label shows the optional
 * "Info" request parameter and the other the session's user name. Both are refreshed on each
 * render before the base handling runs. The static helpers test a password's length, character
 * classes and whether it contains the user name.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Ozeki
{
    [OzA_Icon("passw_change_top_menu.svg")]
    [OzA_NiceTypeName("Change password")]
    [OzA_Description("Manage your password")]
    public class Page_ChangePassword : OzGPC_List
    {
        private OzGPC_Label _infoLabel;
        private OzGPC_Label _usernameLabel;
        private OzGPC_ChangePassword _loginChangePasswordForm;

        public Page_ChangePassword()
        {
            CSS.Text.TextAlign = TextAlign.Center;
            CSS.Box.Width = "100%";
            CSSUpdate();

            _infoLabel = createInfoLabel();
            Add(_infoLabel);

            _usernameLabel = createUsernameLabel();
            Add(_usernameLabel);

            _loginChangePasswordForm = new OzGPC_ChangePassword();
            Add(_loginChangePasswordForm);

            // Page updates are then not done through Ajax.
            DisableAjax();
        }

        private OzGPC_Label createInfoLabel()
        {
            var label = new OzGPC_Label { CSS = { Text = { FontSize = "28px" }, Box = { Width = "100%", MarginTop = "28px", MarginBottom = "10px" } } };
            label.CSSUpdate();
            return label;
        }

        private OzGPC_Label createUsernameLabel()
        {
            var label = new OzGPC_Label { CSS = { Text = { FontSize = "28px" }, Box = { Width = "100%", MarginTop = "0px", MarginBottom = "28px" } } };
            label.CSSUpdate();
            return label;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            setInfoLabel(r);
            setUsernameLabel(r);

            base.IndexB(r);
        }

        private void setInfoLabel(OzHttpRequestParams r)
        {
            // A missing "Info" parameter clears the label, so text from an earlier request does
            // not remain.
            if (!r.RequestParamList.ContainsKey("Info"))
            {
                _infoLabel.Text = "";
                _infoLabel.Refresh();
                return;
            }

            var info = r.RequestParamList["Info"];

            _infoLabel.Text = info;
            _infoLabel.Refresh();
        }

        private void setUsernameLabel(OzHttpRequestParams r)
        {
            // The user ID is HTML-encoded because it goes into raw HTML; "a<b" is shown as
            // "a&lt;b".
            _usernameLabel.DangerousHtml =
                $"User name: <B>{WebUtility.HtmlEncode(r.Session.UserID)}</B>";
            _usernameLabel.Refresh();
        }

        /// <summary>
        /// Returns true when the password does NOT contain the user name, compared
        /// case-insensitively: user "Bob" with "myBOB1" gives false. An empty user name is
        /// contained in any password, so it gives false.
        /// </summary>
        private static bool ContainsUsername(string user, string pass)
        {
            var username = user.ToLower();

            return !pass.ToLower().Contains(username);
        }

        /// <summary>
        /// True for eight or more characters of any kind, digits or not.
        /// </summary>
        private static bool ContainsAtLeast8Digit(string pass)
        {
            return pass.Length >= 8;
        }

        private static bool ContainsDigit(string pass)
        {
            return pass.Any(char.IsDigit);
        }

        private static bool ContainsLowerLetter(string pass)
        {
            return pass.Any(char.IsLower);
        }

        private static bool ContainsUpperLetter(string pass)
        {
            return pass.Any(char.IsUpper);
        }

        /// <summary>
        /// True when any character falls outside ASCII letters, digits and space: "abc 1" gives
        /// false, "abc!" and "é" give true.
        /// </summary>
        private static bool ContainsSymbol(string pass)
        {
            var regex = new Regex("^[a-zA-Z0-9 ]*$");

            return !regex.IsMatch(pass);
        }
    }
}
