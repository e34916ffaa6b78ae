/*
 * Shows the connection's log source in a log viewer stretched to full height as the user page
 * content.
 */
namespace Ozeki
{
    public class Page_SMSMessenger_Events : Page_Container_User
    {
        protected override OzGPC CreateContentForUser(OzHttpRequestParams r, OzC C)
        {
            OzGPC logviewer = new OzGPC_Logviewer(C.LogSource);
            logviewer.CSS.Box.Height = "100%";
            logviewer.CSSUpdate();
            return logviewer;
        }
    }
}
