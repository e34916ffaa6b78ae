/*
 * Builds the toolbar of the help app once a session is constructed, picking its buttons from what
 * the session's user may view. The About and Remote icons open the same About page with panel
 * index 0 or 1. Password and 2FA icons are always added, followed by a separator and an exit
 * button. The clock on the right is pulled up when the Remote icon was added. The three other
 * session and browser-tab events do nothing.
 */
namespace Ozeki
{
    // Toolbar to the page for app "Help" for basic users.
    public class OzGPC_Toolbar_Help : OzGPC_Toolbar, IOzSessionGPC
    {
        private OzHttpSession _session;
        private OzGPC_SessionContainer _sessionContainer;

        private string _appPrefix { get { return "/" + OzAppHelp.Instance.AppName; } }

        private void createRightContent(bool admin)
        {

            SetRightContent(createClock(admin));
        }

        /// <summary>
        /// Builds the right-side clock, hidden on small screens, and moves it up by 20px when the
        /// admin flag is set.
        /// </summary>
        private OzGPC createClock(bool admin)
        {
            OzGPC_DateTimeClock clock = new OzGPC_DateTimeClock();
            clock.HideIfScreenSmall = true;

            if (admin)
            {
                clock.CSS.Box.MarginTop = "-20px";
            }
            clock.CSSUpdate();

            return clock;
        }

        // Context events:

        public void Session_Constructed(OzHttpRequestParamsBasic request)
        {
            _session = request.Session;
            // Becomes true only when the remote access page is viewable; the About check does not
            // change it, and it only affects the clock margin.
            bool isAdmin = false;

            string appPrefix = "/" + OzAppHelp.Instance.AppName;

            if (OzAppHelp.Instance.AboutPage.CanView(request.Session.UserID))
            {
                AddIcon(
                    "/?a=About&About_NavigationPanel_SelectedPanel=0" + CyneTraStrings.NoCacheRandomString(),
                    new OzGPC_ToolbarButton("OzekiLogo_top_menu.svg", "About"),
                    false,
                    false,
                    appPrefix,
                    OzTargetPage._self
                    );
                AddSeparator(false);
            }

            AddIcon("/?a=Password" + CyneTraStrings.NoCacheRandomString(), new OzGPC_ToolbarButton("passw_change_top_menu.svg", "Password"), false, false, appPrefix, OzTargetPage._self);
            AddIcon("/?a=2FA" + CyneTraStrings.NoCacheRandomString(), new OzGPC_ToolbarButton("lock-locked.svg", "2FA"), false, false, appPrefix, OzTargetPage._self);

            if (OzAppHelp.Instance.RemoteAccessPage.CanView(request.Session.UserID))
            {
                AddIcon("/?a=About&About_NavigationPanel_SelectedPanel=1" + CyneTraStrings.NoCacheRandomString(),
                    new OzGPC_ToolbarButton("OzGPC_RemoteAccessPage_icon.svg", "Remote"),
                    false,
                    false,
                    appPrefix,
                    OzTargetPage._self
                    );

                isAdmin = true;
            }

            // This separator comes before the exit button in every case; the earlier separator
            // appears only when the About icon was added.
            AddSeparator(false);
            AddExitButton(true, false);

            createRightContent(isAdmin);
        }

        public void BrowserTab_Connected(OzHttpSession request, string url, string browserTabID)
        {

        }


        public void Session_Destroyed(string sessionID)
        {

        }

        public void BrowserTab_Disconnected(OzHttpSession sessionID, string url, string browserTabID)
        {

        }
    }
}
