/*
 * Builds the login bar at the top of a page: IndexB composes, per request, the user's name in bold
 * with a Logout link, and IndexAsHTML wraps that stored text in a flex div. IndexB has to run
 * before IndexAsHTML, which only reads LoginInformation.
 */
using System.Text;

namespace Ozeki;

/// <summary>
/// Displays login information at the top of the page.
/// </summary>
public class OzGPC_AppLoginHeader : OzGPC
{
    /// <summary>
    /// Gets the username of the logged in user
    /// </summary>
    public static string GetUserName(OzHttpSession session)
    {
        if (string.IsNullOrEmpty(session.UserID) == true)
        {
            return "";
        }

        return CyneTraStrings.GetUsername(session.UserID);
    }

    /// <summary>
    /// The login information
    /// </summary>
    public string LoginInformation { get; private set; }

    public OzGPC_AppLoginHeader()
    {

    }

    public override void IndexB(OzHttpRequestParams r)
    {
        // Cleared on every request so an anonymous session renders an empty bar instead of a
        // previous user's name.
        this.LoginInformation = string.Empty;
        if (string.IsNullOrEmpty(r.Session.UserID) == false)
        {
            string userName = OzGPC_AppLoginHeader.GetUserName(r.Session);
            // The Logout link carries CyneTraStrings.NoCacheRandomString() after its query so each
            // rendering produces a different URL.
            this.LoginInformation = "<div style='white-space: nowrap;'><b>" + userName 
                + "</b> (<a href='/?a=Login&Logout=true"
                + CyneTraStrings.NoCacheRandomString()
                + "' style='text-decoration: none;'>Logout</a>) </div>";
        }

        base.IndexB(r);
    }

    public override string IndexAsHTML(OzHttpRequestParams requestParams)
    {
        StringBuilder br = new StringBuilder();

        br.Append("<div style=\"display:flex; align-items:center;\">");

        br.Append(this.LoginInformation).Append("</div>");

        return br.ToString();
    }
}
