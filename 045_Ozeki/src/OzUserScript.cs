/*
 * Two classes expose the same set of methods to a page in the browser, each object tied to one
 * window through Owner. The first forwards login, logout and workspace changes to the
 * OzMyOzekiClient singleton, taskbar highlighting to the tray icon, and window management to
 * OzFeatureP2PMyOzeki. The second keeps the same method names so a page can call them in either
 * window, but only GetClientInfo and the two taskbar methods act; the rest do nothing or return
 * false.
 */
using Newtonsoft.Json;

namespace Ozeki
{
    [DoNotObfuscate]
    public class OzBrowserUserScriptOzWebView
    {
        public OzBrowserWindowDescription Owner;

        public object GetClientInfo()
        {
            return new
            {
                platform = "windows",
                version = Labeling.ProductVersion
            };
        }

        public void login(string apiKey, string privateKeyPem)
        {
            OzMyOzekiClient.Instance.Login(apiKey, privateKeyPem);
        }

        public void logout()
        {
            OzMyOzekiClient.Instance.Logout();
        }

        /// <summary>
        /// On failure the page is told through a workspaceconnectfailed event; on success the
        /// default window navigates to the returned URL, or to the workspace selector when none
        /// came back.
        /// </summary>
        public void workspaceConnect(string workspaceUrl)
        {
            string browserUrl;
            string errorMessage;
            bool connectionSuccessful = OzMyOzekiClient.Instance.ChangeWorkspace(workspaceUrl, out browserUrl, out errorMessage);
            if (!connectionSuccessful)
            {
                // JsonConvert.ToString yields a quoted, escaped JSON string, so an error text
                // containing quotes, like say "no", is written as "say \"no\"" and cannot end the
                // script's string literal early.
                string escapedWorkspaceUrl = JsonConvert.ToString(workspaceUrl)!;
                string escapedErrorMessage = JsonConvert.ToString(errorMessage)!;

                OzFeatureBrowser.Instance.Browser.InvokeJS(OzFeatureBrowser.Instance.Browser.DefaultWindow,
                    $"ozWebView.dispatchEvent('workspaceconnectfailed', {escapedWorkspaceUrl}, {escapedErrorMessage})");
                return;
            }

            if (string.IsNullOrEmpty(browserUrl))
            {
                browserUrl = OzMyOzekiClient.GetWorkspaceSelectorUrl();
            }
            OzFeatureBrowser.Instance.Browser.LoadURL(OzFeatureBrowser.Instance.Browser.DefaultWindow, browserUrl);
        }

        public void showWorkspaceSelector()
        {
            OzMyOzekiClient.Instance.RemoveWorkSpace();
            OzFeatureBrowser.Instance.Browser.LoadURL(OzFeatureBrowser.Instance.Browser.DefaultWindow, OzMyOzekiClient.GetWorkspaceSelectorUrl());
        }

        public void error(string error)
        {
            // Does nothing
        }

        public void blinkWindow()
        {
            // The tray icon is driven on the main thread; the call is queued and returns at once.
            // Owner must be set before the page calls this, since the queued action reads
            // Owner.ID.
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
            {
                OzFeatureTrayIcon.Instance.Icon.BlinkWindowOnTaskBar(Owner.ID, 1);
            });
        }

        public void cancelBlinkWindow()
        {
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
            {
                OzFeatureTrayIcon.Instance.Icon.UnhighlightOnTaskBar(Owner.ID);
            });
        }

        public void closeOtherWindows()
        {
            OzFeatureP2PMyOzeki.Instance.CloseOtherWindows();
        }

        public bool isMultiWindowModeEnabled()
        {
            return OzFeatureP2PMyOzeki.Instance.IsMultiWindowModeEnabledInConfig();
        }

        public bool isMainWindow()
        {
            return OzFeatureP2PMyOzeki.Instance.IsMainWindow(Owner.ID);
        }

        public void resetWindowProperties()
        {
            OzFeatureP2PMyOzeki.Instance.ResetWindowProperties();
        }
    }

    [DoNotObfuscate]
    public class OzBrowserUserScriptOzWebViewAI
    {
        /// <summary>
        /// Must be set before blinkWindow or cancelBlinkWindow run, since both read its ID.
        /// </summary>
        public OzBrowserWindowDescription Owner;

        public object GetClientInfo()
        {
            return new
            {
                platform = "windows",
                version = Labeling.ProductVersion
            };
        }

        public void login(string apiKey, string privateKeyPem)
        {
            // Does nothing
        }

        public void logout()
        {
            // Does nothing
        }

        public void workspaceConnect(string workspaceUrl)
        {
            // Does nothing
        }

        public void showWorkspaceSelector()
        {
            // Does nothing
        }

        public void error(string error)
        {
            // Does nothing
        }

        public void blinkWindow()
        {
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
            {
                OzFeatureTrayIcon.Instance.Icon.BlinkWindowOnTaskBar(Owner.ID, 1);
            });
        }

        public void cancelBlinkWindow()
        {
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
            {
                OzFeatureTrayIcon.Instance.Icon.UnhighlightOnTaskBar(Owner.ID);
            });
        }

        public void closeOtherWindows()
        {
            // Does nothing
        }

        public bool isMultiWindowModeEnabled()
        {
            // Returning false for both window queries makes a page in this window see it as
            // neither in multi-window mode nor the main window.
            return false;
        }

        public bool isMainWindow()
        {
            return false;
        }

        public void resetWindowProperties()
        {
            // Does nothing
        }
    }
}
