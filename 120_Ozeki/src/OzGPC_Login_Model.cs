/*
 * Renders the login box as one HTML string. A div holds the title and logo, then a form with
 * username, password and submit button, then the optional error, status, read-more and version
 * parts. IndexChildren visits the four child components before the base does, and Dispose releases
 * the ones the model owns.
 */
using System;
using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// The login form: title, logo, the username and password fields with the login button, the
    /// status lines and the version. In page mode the form posts to the page; in ajax mode the
    /// button sends the fields with a client action.
    /// </summary>
    public class OzGPC_Login_Model : OzGPC_Model
    {
        public OzGPC Title { get; set; }
        public OzGPC Logo { get; set; }
        public string UserWatermark { get; set; }
        public string PasswordWatermark { get; set; }
        public string Error { get; set; }
        public OzGPC StatusIndication { get; set; }
        public OzGPC ReadMore { get; set; }
        public string Version { get; set; }
        public bool IsAjaxSubmit { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new StringBuilder();
            sb.Append("<div id=\"").Append(ID).Append("\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, Visibility);
            Append(sb, CustomData);
            sb.Append('>');
            Append(sb, Title, req);
            Append(sb, Logo, req);

            // Element IDs come from the model ID: "login1" gives "login1_form", "login1_username"
            // and "login1_password".
            string formId = ID + "_form";
            sb.Append("<form id=\"").Append(formId).Append("\" class=\"LoginFormFields\" method=\"post\" autocomplete=\"on\"");
            // encodeURIComponent escapes the values, so the password "a&b" arrives as a%26b and
            // does not split the ca=Login query. Returning false stops the browser's normal post.
            if (IsAjaxSubmit)
                sb.Append(" onsubmit=\"clientAction('").Append(ID).Append("', 'ca=Login&Username=' + encodeURIComponent(this.Username.value) + '&Password=' + encodeURIComponent(this.Password.value)); return false;\"");
            sb.Append('>');
            // Placeholders are HTML-encoded and fall back to "Username" and "Password" when null.
            sb.Append("<input id=\"").Append(ID).Append("_username\" type=\"text\" name=\"Username\" autocomplete=\"username\" autofocus placeholder=\"")
              .Append(WebUtility.HtmlEncode(UserWatermark ?? "Username")).Append("\"/>");
            sb.Append("<input id=\"").Append(ID).Append("_password\" type=\"password\" name=\"Password\" autocomplete=\"current-password\" placeholder=\"")
              .Append(WebUtility.HtmlEncode(PasswordWatermark ?? "Password")).Append("\"/>");
            sb.Append("<input type=\"submit\" class=\"OzButton LoginButton\" value=\"Login\"/>");
            sb.Append("</form>");

            // The error and the version go through AppendEncoded and are left out when empty.
            if (!string.IsNullOrEmpty(Error))
            {
                sb.Append("<div class=\"LoginError\">");
                AppendEncoded(sb, Error);
                sb.Append("</div>");
            }

            Append(sb, StatusIndication, req);
            Append(sb, ReadMore, req);
            if (!string.IsNullOrEmpty(Version))
            {
                sb.Append("<div class=\"LoginVersion\">");
                AppendEncoded(sb, Version);
                sb.Append("</div>");
            }
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Returns true as soon as the walk of one child returns true; otherwise the base decides.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (IndexChildren(Title, function)) return true;
            if (IndexChildren(Logo, function)) return true;
            if (IndexChildren(StatusIndication, function)) return true;
            if (IndexChildren(ReadMore, function)) return true;
            return base.IndexChildren(function);
        }

        public override void Dispose()
        {
            // Nulling each field after disposing stops a second Dispose from disposing the same
            // child again.
            Title?.Dispose(); Title = null;
            Logo?.Dispose(); Logo = null;
            ReadMore?.Dispose(); ReadMore = null;
            // The status list belongs to the page that handed it over.
            StatusIndication = null;
            base.Dispose();
        }
    }
}
