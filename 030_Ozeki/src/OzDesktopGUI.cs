/*
 * Drives the desktop user interface: it builds a tray icon menu, opens one default browser window
 * on a local loading page or the local web server, and reacts to the callback messages that the
 * page sends back through the browser feature. Browser_OnBrowserCallback routes each message by
 * its command to a CaseOf handler, which updates window descriptions, shows tray hints, runs
 * JavaScript in a window or opens files with a media player. Nearly every handler shares
 * _defaultBrowserWindow, which is set in StartBrowserWindow, and _localUserNameWithDomain, which
 * is set only after a successful login. Start must run before events arrive, and Stop detaches the
 * same handlers and cancels any pending page reload.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// Class representing the graphical user interface of a desktop Ozeki application.
    /// You can initiate this class in your BootLoader class and it provides a Start() method,
    /// that starts the graphical user interface which includes a browser, a tray icon with menu and platform dependent other GUI elements.
    /// </summary>
    public partial class OzDesktopGUI
    {
        /// <summary>
        /// Null until the first successful login. It is the key under which the window manager
        /// stores, saves and closes this user's windows, and status hints whose sender equals it
        /// are ignored.
        /// </summary>
        private string _localUserNameWithDomain;
        /// <summary>
        /// Created in StartBrowserWindow with CanClose false. Several handlers use it without a
        /// null check, so they depend on Start having run first.
        /// </summary>
        private OzBrowserWindowDescription _defaultBrowserWindow;
        /// <summary>
        /// Default size and position, computed by CalculateDefaultWindowPosition from the default
        /// screen's working area and reused by SetWindowPosition. They stay zero on platforms
        /// without window management.
        /// </summary>
        private int _defaultWindowHeight;
        private int _defaultWindowWidth;
        private int _defaultWindowPositionX;
        private int _defaultWindowPositionY;
        /// <summary>
        /// Copied into the default window description when the browser window is created, so it
        /// must be set before Start to take effect.
        /// </summary>
        public static bool StartHidden;

        /// <summary>
        /// Lock object guarding _hbeReloadPage, so that scheduling and unscheduling a reload cannot
        /// interleave.
        /// </summary>
        private readonly object _reloadPageSync = new object();
        /// <summary>
        /// Handle of the pending delayed reload. A non-null value means a reload is already
        /// scheduled.
        /// </summary>
        private OzHeartBeatEntry _hbeReloadPage;

        private OzLogSource _logSource;
        /// <summary>
        /// These headers are both the menu item text and the values matched in the menu event
        /// handlers, so changing a constant keeps both in step.
        /// </summary>
        private const string OpenMenu = "Ozeki desktop";
        private const string ChatWindowMenu = "Chat window";
        private const string StartWithSystemMenu = "Start with system";
        private const string ExitMenu = "Exit";
        /// <summary>
        /// File name of the shortcut that is copied into, looked up in and deleted from the user's
        /// Startup folder.
        /// </summary>
        private const string ShortCutName = "Chat.lnk";

        /// <summary>
        /// Start independent browser, tray icon with menu, and other GUI elements.
        /// </summary>
        public void Start()
        {
            // Each step only attaches handlers or creates the default window. Stop undoes them in
            // roughly reverse order.
            StartTrayIcon();
            StartAvailability();
            StartBrowserWindow();
            SubscribeToNetworkChangedEvent();
        }

        /// <summary>
        /// Stop the browser window, the tray icon and the other GUI elements.
        /// </summary>
        public void Stop()
        {
            // The browser window is closed first, so the logged-in user's windows are saved while
            // _defaultBrowserWindow is still set. Handlers are detached after that, and any
            // pending reload is cancelled.
            StopBrowserWindow();
            StopAvailability();
            StopTrayIcon();
            UnsubscribeFromNetworkChangedEvent();
        }

        /// <summary>
        /// Dispatches each browser callback by its Command, and commands not listed here are
        /// ignored. Most handlers cast the message directly to the OzBCM subtype that matches the
        /// command, so a message whose runtime type does not match its Command throws
        /// InvalidCastException.
        /// </summary>
        private void Browser_OnBrowserCallback(object sender, OzEventArgs<OzBCM> e)
        {
            OzBCM callbackMessage = e.Item;
            OzLoggerAdvanced.LogDebug(string.Format("[BROWSER] Callback received: '{0}'", callbackMessage.Command));

            switch (callbackMessage.Command)
            {
                case OzBCMCommandTypes.CloseBrowser:
                    CaseOfCloseBrowser(callbackMessage);
                    break;
                case OzBCMCommandTypes.CloseWindows:
                    CaseOfCloseWindows(callbackMessage);
                    break;
                case OzBCMCommandTypes.ConversationCreated:
                    CaseOfConversationCreated(callbackMessage);
                    break;
                case OzBCMCommandTypes.FriendAvailabilityChange:
                    CaseOfFriendAvailabilityChange(callbackMessage);
                    break;
                case OzBCMCommandTypes.LoginWindow:
                    CaseOfLoginWindow();
                    break;
                case OzBCMCommandTypes.OpenBrowser:
                    CaseOfOpenBrowser(callbackMessage);
                    break;
                case OzBCMCommandTypes.ShowStatusHint:
                    CaseOfShowStatusHint(callbackMessage);
                    break;
                case OzBCMCommandTypes.SuccessfulLogin:
                    CaseOfSuccessfulLogin(callbackMessage);
                    break;
                case OzBCMCommandTypes.SuccessfulLogout:
                    CaseOfSuccessfulLogout(callbackMessage);
                    break;
                case OzBCMCommandTypes.AppListRequest:
                    CaseOfAppListRequest(callbackMessage);
                    break;
                case OzBCMCommandTypes.FileOpenRequest:
                    CaseOfFileOpenRequest(callbackMessage);
                    break;
            }
        }

        private void CaseOfSuccessfulLogin(OzBCM callbackMessage)
        {
            var message = (OzBCM_SuccessfulLogin)callbackMessage;

            // A login reported from any window other than the default one closes that window and
            // stops here, so only the default window's login sets the local user.
            var hostWindowId = message.HostWindowID;
            if (_defaultBrowserWindow.ID != hostWindowId)
            {
                OzBrowserWindowManager.Instance.CloseWindow(hostWindowId, _defaultBrowserWindow);
                return;
            }

            // For example, user "user" with domain "corp" gives "user@corp", while "user@corp" is
            // kept unchanged.
            _localUserNameWithDomain = message.UserName.Contains("@")
                ? message.UserName
                : message.UserName + "@" + message.Domain;

            // A non-null content ID lets the user-activity handlers push availability to the page,
            // and logout clears it again.
            _defaultBrowserWindow.ContentGPC_ID = message.ContentGPC_ID;
            if (IsWindowManagementSupported())
            {
                OzBrowserWindowManager.Instance.DisplayWindows(_localUserNameWithDomain, _defaultBrowserWindow);
            }
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Successful logon with user '" + _localUserNameWithDomain + "'");
        }

        /// <summary>
        /// Places a window left of the default window with a small random offset. For example, with
        /// a default X of 1520 and a width of 400, X = 1520 - 400 - 10 - r with r from 0 to 39,
        /// giving 1071 to 1110. With a default Y of 52, Y = 52 - 10 + r with r from 0 to 19, giving
        /// 42 to 61. The on-screen check runs after X is set but before Y is assigned.
        /// </summary>
        private void SetWindowPosition(OzBrowserWindowDescription window)
        {
            OzLoggerAdvanced.LogDebug("SetWindowPosition");

            Random random = new Random();
            window.Width = _defaultWindowWidth;
            window.Height = _defaultWindowHeight;
            window.PositionX = _defaultWindowPositionX - window.Width - 10 - random.Next(40);
            if (!IsOnScreen(window))
            {
                PutOnScreen(window);
            }
            window.PositionY = _defaultWindowPositionY - 10 + random.Next(20);
        }

        private void CaseOfCloseBrowser(OzBCM callbackMessage)
        {
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Close browser request.");
            // Closes the requesting window for the user named in the message, not for the locally
            // logged-in user.
            OzBCM_CloseBrowser message = (OzBCM_CloseBrowser)callbackMessage;
            OzBrowserWindowManager.Instance.CloseWindow(message.Username, message.HostWindowID, _defaultBrowserWindow);
        }

        /// <summary>
        /// Brings the default window into view. No message fields are needed.
        /// </summary>
        private void CaseOfLoginWindow()
        {
            OzFeatureBrowser.Instance.Browser.ShowWindow(_defaultBrowserWindow);
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Show login window.");
        }

        private void CaseOfSuccessfulLogout(OzBCM callbackMessage)
        {
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Logout request.");
            OzBCM_SuccessfulLogout message = (OzBCM_SuccessfulLogout)callbackMessage;
            // Clearing the content ID stops the activity handlers from sending availability
            // updates to the page after logout.
            if (_defaultBrowserWindow.ContentGPC_ID != null)
            {
                _defaultBrowserWindow.ContentGPC_ID = null;
            }
            // On platforms without window management, only the content ID is cleared.
            if (!IsWindowManagementSupported())
            {
                return;
            }
            string userName = _localUserNameWithDomain;
            OzBrowserWindowManager.Instance.CloseAndSaveWindows(userName, _defaultBrowserWindow);
        }

        private void CaseOfCloseWindows(OzBCM callbackMessage)
        {
            // Closes windows for the logged-in user with an empty host window ID. The message
            // fields are not used.
            if (!IsWindowManagementSupported())
            {
                return;
            }

            OzBCM_CloseWindows message = (OzBCM_CloseWindows)callbackMessage;
            string userName = _localUserNameWithDomain;
            OzBrowserWindowManager.Instance.CloseWindow(userName, "", _defaultBrowserWindow);
        }

        private void CaseOfConversationCreated(OzBCM callbackMessage)
        {
            OzBCM_ConversationCreated message = (OzBCM_ConversationCreated)callbackMessage;

            // The host window may belong to any user's manager, so every manager is searched.
            FindBrowserWindowAndManager(message.HostWindowID, out var browserWindowDescription, out var manager);

            if (browserWindowDescription == null || browserWindowDescription.Window == null || manager == null)
            {
                return;
            }

            // The native window's Tag carries its description. Windows marked not closable, as the
            // default window is in StartBrowserWindow, keep their content ID.
            OzBrowserWindowDescription descriptor = browserWindowDescription.Window.Tag as OzBrowserWindowDescription;
            if (descriptor.CanClose == false)
            {
                return;
            }
            string gpcId = message.GPC_ID;
            descriptor.ContentGPC_ID = gpcId;
            // UpdateItem stores the changed description back in that user's manager.
            manager.UpdateItem(descriptor);
        }

        /// <summary>
        /// Searches every per-user manager for a window description with the given ID, stopping at
        /// the first hit. Both outputs start null and are set together, so callers only need null
        /// checks.
        /// </summary>
        private void FindBrowserWindowAndManager(string HostWindowID, out OzBrowserWindowDescription browserWindowDescription, out OzBrowserWindowManagerOfUser manager)
        {
            browserWindowDescription = null;
            manager = null;

            var queryable = OzBrowserWindowManager.Instance.Select().Query();
            foreach (OzBrowserWindowManagerOfUser m in queryable)
            {
                var lookup = m.Select().Where(x => x.ID == HostWindowID).First();
                if (lookup == null)
                {
                    continue;
                }

                manager = m;
                browserWindowDescription = lookup;
                break;
            }
        }

        private void CaseOfAppListRequest(OzBCM callbackMessage)
        {
            // Player lists come from OzMediaPlayer and are handled on Windows only.
            if (!CyneTraWindows.IsRunningOnWindows())
                return;

            var message = (OzBCM_AppListRequest)callbackMessage;
            IEnumerable<string> allMediaPlayerJson = OzMediaPlayer.GetMediaPlayersByExtension(message.FileExtension).Select(x => x.ToJson());
            // For example, two players give "[{…},{…}]" and none give "[]". The JSON is passed as
            // a quoted string argument, so it is escaped like the other values.
            string arrayJson = "[" + string.Join(",", allMediaPlayerJson) + "]";

            FindBrowserWindowAndManager(message.HostWindowID, out var browserWindowDescription, out var manager);
            if (browserWindowDescription == null)
            {
                return;
            }

            // The typeof guard makes the call do nothing when the page has not defined
            // CallOnAppListLoaded, instead of raising a JavaScript ReferenceError. The MessageId
            // is echoed back with the result.
            string js = "if(typeof CallOnAppListLoaded === 'function'){" +
                string.Format("CallOnAppListLoaded('{0}','{1}','{2}');", EscapeJsString(message.MessageId), EscapeJsString(message.FileExtension), EscapeJsString(arrayJson)) +
                "}";
            OzFeatureBrowser.Instance.Browser.InvokeJS(browserWindowDescription, js);
        }

        private static string EscapeJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '<': sb.Append("\\u003c"); break;
                    case '>': sb.Append("\\u003e"); break;
                    case '\u2028': sb.Append("\\u2028"); break;
                    case '\u2029': sb.Append("\\u2029"); break;
                    default:
                        // Any other control character below 0x20 becomes a four-digit hex escape,
                        // and everything else passes through unchanged.
                        if (c < 0x20)
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private void CaseOfFileOpenRequest(OzBCM callbackMessage)
        {
            // Opening files is handled on Windows only. The file is saved first, and nothing is
            // launched if saving failed.
            if (!CyneTraWindows.IsRunningOnWindows())
                return;

            var message = (OzBCM_FileOpenRequest)callbackMessage;
            string filePath = saveFileToTempDir(message);
            if (string.IsNullOrEmpty(filePath))
                return;

            openFileWithAppAsync(message.AppId, filePath);
        }

        private string saveFileToTempDir(OzBCM_FileOpenRequest bcm)
        {
            try
            {
                // Files go into a fixed subfolder of the user's temp path. The path returned by
                // ZenbeNex.UniqueFileNameFirstPossible is where the bytes are written, and that
                // same path is returned.
                string tempDirPath = Path.Combine(Path.GetTempPath(), "OzekiTemp");
                ZenbeNex.CreateDirIfNe(tempDirPath);
                string uniqueFileName = ZenbeNex.UniqueFileNameFirstPossible(tempDirPath, bcm.FileName);
                File.WriteAllBytes(uniqueFileName, bcm.Data);
                return uniqueFileName;
            }
            catch (Exception)
            {
                // Any failure, such as an invalid name or a write error, returns an empty string,
                // which CaseOfFileOpenRequest treats as a signal not to open anything.
                return "";
            }
        }

        private void openFileWithAppAsync(string appId, string filePath)
        {
            // A new thread runs the launch, so the browser callback returns without waiting for
            // the player to start.
            Thread thread = new Thread(new ThreadStart(() => openFileWithApp(appId, filePath)));
            thread.Start();
        }

        private void openFileWithApp(string appId, string filePath)
        {
            try
            {
                // An unknown app ID means nothing is opened.
                OzMediaPlayerItem mediaPlayer = OzMediaPlayer.GetMediaPlayerByAppId(appId);
                if (mediaPlayer == null)
                {
                    // not found
                    return;
                }

                // Open returns a process ID, which is resolved with GetProcessById. Any exception
                // here, such as no running process with that ID, is swallowed.
                int pid = mediaPlayer.Open(filePath);
                System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(pid);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Blocks the calling thread until the process exits and then deletes the file, so it must
        /// not run on a thread that has to stay responsive.
        /// </summary>
        private void removeFileWhenProcessExited(System.Diagnostics.Process process, string filePath)
        {
            process.WaitForExit();
            File.Delete(filePath);
        }

        /// <summary>
        /// True on Windows, Mac and Linux. On other platforms the window-manager steps are skipped.
        /// </summary>
        private bool IsWindowManagementSupported()
        {
            return CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnMac() || CyneTraWindows.IsRunningOnLinux();
        }

        private void CaseOfShowStatusHint(OzBCM callbackMessage)
        {
            // Hints are not shown on Android, and messages whose Sender equals the local user are
            // ignored.
            if (CyneTraWindows.IsRunningOnAndroid()) return;

            OzBCM_ShowStatusHint bcm = (OzBCM_ShowStatusHint)callbackMessage;
            if (bcm.Sender == _localUserNameWithDomain)
                return;

            // OverrideExistingText replaces any hint text already shown, and clicking the hint
            // forwards HostURL to StatusHintSelected.
            OzTrayStatusHint trayStatus = new OzTrayStatusHint(bcm.Title, bcm.Message)
            {
                OverrideExistingText = true,
                Sound = true,
                ItemClickAction = e => StatusHintSelected(bcm.HostURL)
            };
            OzFeatureTrayIcon.Instance.Icon.ShowStatusHint(trayStatus);
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Show status hint.");
            // After the hint appears, the taskbar entry of BlinkWindowID flashes three times.
            OzFeatureTrayIcon.Instance.Icon.BlinkWindowOnTaskBar(bcm.BlinkWindowID, 3);
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Blink taskbar icon.");
        }

        private void CaseOfFriendAvailabilityChange(OzBCM callbackMessage)
        {
            // Shown only where window management is supported. This hint carries an icon path, a
            // friend and a status, and a click routes HostURL to StatusHintSelected just as status
            // hints do.
            if (!IsWindowManagementSupported()) return;

            OzBCM_FriendAvailabilityChange bcm = callbackMessage as OzBCM_FriendAvailabilityChange;
            OzTrayStatusHint trayStatus = new OzTrayStatusHint(bcm.IconPath, bcm.Friend, bcm.Status)
            {
                OverrideExistingText = true,
                ItemClickAction = e => StatusHintSelected(bcm.HostURL)
            };
            OzFeatureTrayIcon.Instance.Icon.ShowStatusHint(trayStatus);
        }

        /// <summary>
        /// An empty URL does nothing, and so do iOS and Linux. On Android a new window opens on the
        /// URL. Elsewhere the escaped URL is passed to the default window page's StatusHintClicked
        /// function, if the page defines one.
        /// </summary>
        private void StatusHintSelected(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;

            if (CyneTraWindows.IsRunningOniOS())
                return;

            if (CyneTraWindows.IsRunningOnLinux())
                return;

            if (!CyneTraWindows.IsRunningOnAndroid())
            {
                if (_defaultBrowserWindow != null)
                {
                    OzFeatureBrowser.Instance.Browser.InvokeJS(_defaultBrowserWindow, "if(typeof StatusHintClicked === 'function'){StatusHintClicked('" + EscapeJsString(url) + "');}");
                }
            }
            else
            {
                OzBrowserWindowDescription statusWindow = new OzBrowserWindowDescription(url);
                OzFeatureBrowser.Instance.Browser.ShowWindow(statusWindow);
            }
        }

        /// <summary>
        /// Sizes the default window to 90 percent of the working-area height and 400 pixels wide,
        /// against the right edge and centred vertically. For example, a 1920 by 1040 working area
        /// at 0,0 gives a height of 936 (integer division), X = 0 + 1920 - 400 = 1520 and Y = 0 +
        /// (1040 - 936) / 2 = 52. It writes into _defaultBrowserWindow, so it must run after that
        /// description is created.
        /// </summary>
        private void CalculateDefaultWindowPosition()
        {
            if (!IsWindowManagementSupported()) return;

            int defaultScreenWorkingAreaHeight = OzNativeScreenHelper.Instance.GetDefaultScreenWorkingAreaHeight();
            int defaultScreenWorkingAreaWidth = OzNativeScreenHelper.Instance.GetDefaultScreenWorkingAreaWidth();
            _defaultWindowHeight = defaultScreenWorkingAreaHeight * 90 / 100;
            _defaultWindowWidth = 400;
            _defaultWindowPositionX = OzNativeScreenHelper.Instance.GetDefaultScreenWorKingAreaLeftBorder() + defaultScreenWorkingAreaWidth - _defaultWindowWidth;
            _defaultWindowPositionY = OzNativeScreenHelper.Instance.GetDefaultScreenWorKingAreaTopBorder() + (defaultScreenWorkingAreaHeight - _defaultWindowHeight) / 2;

            _defaultBrowserWindow.Width = _defaultWindowWidth;
            _defaultBrowserWindow.Height = _defaultWindowHeight;
            _defaultBrowserWindow.PositionX = _defaultWindowPositionX;
            _defaultBrowserWindow.PositionY = _defaultWindowPositionY;
        }

        private void StartBrowserWindow()
        {
            OzLoggerAdvanced.LogDebug("[BROWSER] Start browser window");

            string url = CreateHomeURL();
            _defaultBrowserWindow = new OzBrowserWindowDescription(url);
            _defaultBrowserWindow.StartHidden = StartHidden;
            // CaseOfConversationCreated also checks this flag, so the default window keeps its
            // content ID.
            _defaultBrowserWindow.CanClose = false;
            CalculateDefaultWindowPosition();
            // Subscribing before CreateWindow means callbacks from the new window already reach
            // the handler.
            OzFeatureBrowser.Instance.Browser.OnBrowserCallback += Browser_OnBrowserCallback;
            OzFeatureBrowser.Instance.Browser.CreateWindow(_defaultBrowserWindow);
            OzFeatureBrowser.Instance.Browser.SetDefaultWindow(_defaultBrowserWindow);
        }

        private string CreateHomeURL()
        {
            //Show Ozeki loading page only if it is installed
            string commonSpecialFolderProgramFilesPath = System.Environment.ExpandEnvironmentVariables("%ProgramW6432%");
            string loadingFolderPath = Path.Combine(commonSpecialFolderProgramFilesPath, "Ozeki\\Common\\BaseSystem\\v1.0.0\\loading.html");
            string fileOnDisk = OzWebserverGui.LoadingHtmlPath;
            if (File.Exists(fileOnDisk))
            {
                return "file:///" + fileOnDisk;
            }
            else
            {
                OzConf_WebServer webserverConfig = OzConfigManager.Instance.Select<OzConf_WebServer>("Webserver config", out bool found);
                string url = string.Format("https://localhost:{0}", webserverConfig.Port);
                return url + "/?a=Home&command=RequestLoginNotification" + CyneTraStrings.NoCacheRandomString();
            }
        }

        /// <summary>
        /// Runs only where window management is supported. If a user has logged in, their windows
        /// are closed and saved first. CanClose is set to true just before the default window
        /// itself is closed, and that close is skipped when the browser feature has no browser.
        /// </summary>
        private void StopBrowserWindow()
        {
            if (!IsWindowManagementSupported()) return;
            if (_localUserNameWithDomain != null)
            {
                OzBrowserWindowManager.Instance.CloseAndSaveWindows(_localUserNameWithDomain, _defaultBrowserWindow);
            }
            _defaultBrowserWindow.CanClose = true;
            if (OzFeatureBrowser.Instance.Browser != null)
            {
                OzFeatureBrowser.Instance.Browser.CloseWindow(_defaultBrowserWindow);
            }
        }

        /// <summary>
        /// Thin wrappers over OzNativeScreenHelper, used by SetWindowPosition.
        /// </summary>
        private bool IsOnScreen(OzBrowserWindowDescription form)
        {
            return OzNativeScreenHelper.Instance.IsOnScreen(form);
        }

        private void PutOnScreen(OzBrowserWindowDescription form)
        {
            OzNativeScreenHelper.Instance.PutOnScreen(form);
        }

        /// <summary>
        /// Handlers are attached only when availability monitoring is supported and the
        /// user-activity feature instance already exists. Otherwise nothing is subscribed and no
        /// error is raised.
        /// </summary>
        private void StartAvailability()
        {
            if (!IsAvailabilityMonitoringSupported()) return;
            if (!OzFeatureUserActivity.InstanceCreated) return;

            OzFeatureUserActivity.Instance.OnUserActive += UserActivity_OnUserActive;
            OzFeatureUserActivity.Instance.OnUserInactive += UserActivity_OnUserInactive;
        }

        private void StopAvailability()
        {
            // The same guards as StartAvailability, so detaching mirrors attaching.
            if (!IsAvailabilityMonitoringSupported()) return;
            if (!OzFeatureUserActivity.InstanceCreated) return;

            OzFeatureUserActivity.Instance.OnUserActive -= UserActivity_OnUserActive;
            OzFeatureUserActivity.Instance.OnUserInactive -= UserActivity_OnUserInactive;
        }

        /// <summary>
        /// Sends an online status to the page through clientAction only while logged in, because
        /// ContentGPC_ID is set on login and cleared on logout.
        /// </summary>
        private void UserActivity_OnUserActive(object sender, EventArgs e)
        {
            if (_defaultBrowserWindow != null && _defaultBrowserWindow.ContentGPC_ID != null)
            {
                OzFeatureBrowser.Instance.Browser.InvokeJS(_defaultBrowserWindow, "clientAction('" + EscapeJsString(_defaultBrowserWindow.ContentGPC_ID) + "', 'ca=AvailabilityChanged&status=online');");
            }
        }

        /// <summary>
        /// Sends an away status to the page under the same logged-in condition as the active
        /// handler.
        /// </summary>
        private void UserActivity_OnUserInactive(object sender, EventArgs e)
        {
            if (_defaultBrowserWindow != null && _defaultBrowserWindow.ContentGPC_ID != null)
            {
                OzFeatureBrowser.Instance.Browser.InvokeJS(_defaultBrowserWindow, "clientAction('" + EscapeJsString(_defaultBrowserWindow.ContentGPC_ID) + "', 'ca=AvailabilityChanged&status=away');");
            }
        }

        private bool IsAvailabilityMonitoringSupported()
        {
            // Covers the same platforms as IsWindowManagementSupported.
            return CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnMac() || CyneTraWindows.IsRunningOnLinux();
        }

        private void FeatureMyComputer_OnNetworkConnectionEstablished(object sender, EventArgs e)
        {
            ScheduleReloadPage();
        }

        /// <summary>
        /// Coalesces reload requests: while one is pending, further network events are ignored. For
        /// example, events at 0, 3 and 8 seconds produce a single reload at about 10 seconds.
        /// </summary>
        private void ScheduleReloadPage()
        {
            lock (_reloadPageSync)
            {
                if (_hbeReloadPage != null) return;

                _hbeReloadPage = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzDesktopGUI/ScheduleReloadPage", ReloadPage, TimeSpan.FromSeconds(10), true);
            }
        }

        /// <summary>
        /// Cancels the pending reload, if there is one, and clears the handle so that a later
        /// network event can schedule a new one.
        /// </summary>
        private void UnscheduleReloadPage()
        {
            lock (_reloadPageSync)
            {
                if (_hbeReloadPage == null) return;

                OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_hbeReloadPage);
                _hbeReloadPage = null;
            }
        }

        private void ReloadPage()
        {
            // Clearing the handle first lets a network event that arrives during this reload
            // schedule another one.
            UnscheduleReloadPage();

            if (_defaultBrowserWindow == null) return;

            OzFeatureBrowser.Instance.Browser.ReloadWindow(_defaultBrowserWindow);
        }

        private void SubscribeToNetworkChangedEvent()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished += FeatureMyComputer_OnNetworkConnectionEstablished;
        }

        private void UnsubscribeFromNetworkChangedEvent()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished -= FeatureMyComputer_OnNetworkConnectionEstablished;
            // Any pending reload is cancelled, so it cannot run after Stop.
            UnscheduleReloadPage();
        }

        /// <summary>
        /// The current user's Startup folder, or an empty string if the lookup throws. With an
        /// empty string, Path.Combine yields the bare shortcut name, which resolves against the
        /// working directory.
        /// </summary>
        private static string StartupFolder
        {
            get
            {
                try
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// On Windows and Mac, builds the tray menu: open, chat window, a Windows-only checkable
        /// start-with-system item, a separator and exit. It then attaches the icon events. The
        /// checkbox starts in the state given by IsRegisteredInStartup. The left-click handler is
        /// attached on every platform except Mac and Linux.
        /// </summary>
        private void StartTrayIcon()
        {
            if (CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnMac())
            {
                _logSource = OzLogSource.Create("TrayIcon");
                OzLogger.Log(_logSource, LogLevel.Info, "Start tray icon");
                OzFeatureTrayIcon.Instance.Icon.AddPopupMenuItem(OpenMenu, "chat_server_top_menu.png", false, false);
                OzFeatureTrayIcon.Instance.Icon.AddPopupMenuItem(ChatWindowMenu, "ChatWindow_top_menu.png", false, false);

                if (CyneTraWindows.IsRunningOnWindows())
                {
                    bool isRegisterInStartup = IsRegisteredInStartup();
                    OzFeatureTrayIcon.Instance.Icon.AddPopupMenuItem(StartWithSystemMenu, "", true, isRegisterInStartup);
                }

                OzFeatureTrayIcon.Instance.Icon.AddPopupMenuSeparator();
                OzFeatureTrayIcon.Instance.Icon.AddPopupMenuItem(ExitMenu, "exit_top_menu.png", false, false);
                OzFeatureTrayIcon.Instance.Icon.OnPopupMenuItemSelected += Icon_OnPopupMenuItemSelected;
                OzFeatureTrayIcon.Instance.Icon.OnPopupMenuItemChecked += Icon_OnPopupMenuItemChecked;
                OzFeatureTrayIcon.Instance.Icon.OnSecondInstanceAttemptOccured += Icon_OnSecondInstanceAttemptOccured;
                OzFeatureTrayIcon.Instance.Icon.OnTaskBarIconBlink += Icon_OnTaskBarIconBlink;
                OzFeatureTrayIcon.Instance.Icon.OnTaskBarFriendBlink += Icon_OnTaskBarFriendBlink;
                OzFeatureTrayIcon.Instance.Icon.OnTaskbarIconHighlight += Icon_OnTaskbarIconHighlight;
                OzFeatureTrayIcon.Instance.Icon.OnTaskbarIconUnhighlight += Icon_OnTaskbarIconUnhighlight;
            }

            if (!CyneTraWindows.IsRunningOnMac() && !CyneTraWindows.IsRunningOnLinux())
                OzFeatureTrayIcon.Instance.Icon.OnLeftClick += Icon_OnLeftClick;
        }

        /// <summary>
        /// A launch attempt by another instance shows and reloads the default window, the same as a
        /// left click or the chat window menu item.
        /// </summary>
        private void Icon_OnSecondInstanceAttemptOccured(object sender, EventArgs e)
        {
            OzFeatureBrowser.Instance.Browser.ShowWindow(_defaultBrowserWindow);
            OzFeatureBrowser.Instance.Browser.ReloadWindow(_defaultBrowserWindow);
        }

        private void StopTrayIcon()
        {
            // Detaches the tray handlers on Windows and Mac only.
            if (CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnMac())
            {
                OzFeatureTrayIcon.Instance.Icon.OnPopupMenuItemSelected -= Icon_OnPopupMenuItemSelected;
                OzFeatureTrayIcon.Instance.Icon.OnPopupMenuItemChecked -= Icon_OnPopupMenuItemChecked;
                OzFeatureTrayIcon.Instance.Icon.OnTaskBarIconBlink -= Icon_OnTaskBarIconBlink;
                OzFeatureTrayIcon.Instance.Icon.OnTaskBarFriendBlink -= Icon_OnTaskBarFriendBlink;
                OzFeatureTrayIcon.Instance.Icon.OnLeftClick -= Icon_OnLeftClick;
                OzFeatureTrayIcon.Instance.Icon.OnTaskbarIconHighlight -= Icon_OnTaskbarIconHighlight;
                OzFeatureTrayIcon.Instance.Icon.OnTaskbarIconUnhighlight -= Icon_OnTaskbarIconUnhighlight;
            }
        }

        private void Icon_OnTaskBarIconBlink(object sender, OzEventArgs<int> e)
        {
            // Flashes the default window e.Item times.
            if (CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnMac())
            {
                BlinkMainWindow(e.Item);
            }
        }

        private void Icon_OnTaskBarFriendBlink(object sender, OzTaskBarWindowBlinkEventArgs e)
        {
            // Flashes the logged-in user's window named in the event.
            if (CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnMac())
            {
                BlinkWindow(e.WindowID, e.Count);
            }
        }

        private void Icon_OnLeftClick(object sender, EventArgs e)
        {
            OzFeatureBrowser.Instance.Browser.ShowWindow(_defaultBrowserWindow);
            OzFeatureBrowser.Instance.Browser.ReloadWindow(_defaultBrowserWindow);
        }

        /// <summary>
        /// Headers are matched against the constants used when the items were added. The
        /// start-with-system item is a checkbox, so Icon_OnPopupMenuItemChecked handles it instead.
        /// OpenMenu passes the service URL to Process.Start through StartBrowser.
        /// </summary>
        private void Icon_OnPopupMenuItemSelected(object sender, OzEventArgs<string> e)
        {
            string header = e.Item;
            switch (header)
            {
                case OpenMenu:
                    StartBrowser();
                    break;
                case ChatWindowMenu:
                    OzFeatureBrowser.Instance.Browser.ShowWindow(_defaultBrowserWindow);
                    OzFeatureBrowser.Instance.Browser.ReloadWindow(_defaultBrowserWindow);
                    break;
                case ExitMenu:
                    StopRequestedFromTrayIcon();
                    break;
            }
        }

        private void Icon_OnPopupMenuItemChecked(object sender, OzMenuItemCheckedEventArgs e)
        {
            // Checking the item adds the Startup shortcut, and unchecking it removes the shortcut.
            if (e.Header == StartWithSystemMenu)
            {
                if (e.IsChecked)
                {
                    RegisterInStartup();
                }
                else
                {
                    DeleteFromStartup();
                }
            }
        }

        /// <summary>
        /// Reports whether the shortcut exists in the Startup folder on Windows, and returns false
        /// on every other platform.
        /// </summary>
        public static bool IsRegisteredInStartup()
        {
            if (!CyneTraWindows.IsRunningOnWindows())
                return false; // not implemented platform

            return File.Exists(Path.Combine(StartupFolder, ShortCutName));
        }

        /// <summary>
        /// Copies the shortcut from the folder given by ZenbeNex.ExeDir into Startup. A missing
        /// source shortcut, or a shortcut already in Startup, only logs a warning and returns, so
        /// an existing shortcut is never replaced. Copy errors are logged, not thrown.
        /// </summary>
        public static void RegisterInStartup()
        {
            if (!CyneTraWindows.IsRunningOnWindows())
                return; // not implemented platform

            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Registering Ozeki Client to Startup folder...");
            var programPath = Path.Combine(ZenbeNex.ExeDir, ShortCutName);
            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, $"Searching for shortcut on path: {programPath}");
            if (!File.Exists(programPath))
            {
                OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Warn, "Shortcut not found on path: " + programPath);
                return;
            }

            try
            {
                var shortcutPath = Path.Combine(StartupFolder, ShortCutName);
                if (File.Exists(shortcutPath))
                {
                    OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Warn, "Ozeki Client shortcut already exists in Startup.");
                    return;
                }

                File.Copy(programPath, shortcutPath, true);
                OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Ozeki Client shortcut registered in Startup folder.");
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(OzFeatureDesktop.Instance.LogSource, e, "Cannot register shortcut to Startup folder.");
            }
        }

        /// <summary>
        /// Deletes the shortcut if it is present and warns if it is absent. Failures are logged
        /// rather than thrown.
        /// </summary>
        private void DeleteFromStartup()
        {
            if (!CyneTraWindows.IsRunningOnWindows())
                return; // not implemented platform

            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Unregistering Ozeki Client from Startup folder...");

            string shortcutPath = Path.Combine(StartupFolder, ShortCutName);
            try
            {
                if (File.Exists(shortcutPath))
                {
                    File.Delete(shortcutPath);
                    OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Ozeki Client shortcut unregistered from Startup folder.");
                }
                else
                {
                    OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Warn, "Ozeki Client shortcut not exists in Startup.");
                }
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "Cannot delete shortcut from Startup folder.");
            }
        }

        private void StopRequestedFromTrayIcon()
        {
            // Hands shutdown to BootLoader.Stop with a reason text.
            BootLoader.Stop("Stop requestd in from tray icon.");
        }

        /// <summary>
        /// Passes the web server's service URL to Process.Start. Any failure is logged with the
        /// exception's message.
        /// </summary>
        private void StartBrowser()
        {
            try
            {
                System.Diagnostics.Process.Start(OzWebserverGui.Instance.GetServiceURL());
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(_logSource, ex, ex.Message);
            }
        }

        /// <summary>
        /// Flashes the logged-in user's window with the given ID count times. If that window or its
        /// native window is missing, the default window is highlighted instead. An empty ID, or no
        /// manager for the user, does nothing. A negative count makes Convert.ToUInt32 throw
        /// OverflowException.
        /// </summary>
        private void BlinkWindow(string id, int count)
        {
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            OzBrowserWindowManagerOfUser manager = OzBrowserWindowManager.Instance.FirstOrDefault(x => x.UserName == _localUserNameWithDomain);
            if (manager == null)
            {
                return;
            }
            OzBrowserWindowDescription browserWindowDescription = manager[id];
            if (browserWindowDescription != null && browserWindowDescription.Window != null)
            {
                browserWindowDescription.Window.FlashIcon(Convert.ToUInt32(count));
            }
            else
            {
                SetTaskbarIconHighlight(true);
            }
        }

        private void BlinkMainWindow(int count)
        {
            // Flashes the default window count times, but only once its native window exists.
            if (_defaultBrowserWindow != null && _defaultBrowserWindow.Window != null)
            {
                _defaultBrowserWindow.Window.FlashIcon(Convert.ToUInt32(count));
            }
        }

        /// <summary>
        /// An empty window ID targets the default window, and any other ID is looked up among the
        /// user's windows.
        /// </summary>
        private void Icon_OnTaskbarIconHighlight(object sender, OzEventArgs<string> e)
        {
            if (string.IsNullOrEmpty(e.Item))
            {
                SetTaskbarIconHighlight(true);
            }
            else
            {
                SetTaskbarIconHighlight(e.Item, true);
            }
        }

        private void Icon_OnTaskbarIconUnhighlight(object sender, OzEventArgs<string> e)
        {
            // Same routing as the highlight handler, but it removes the highlight.
            if (string.IsNullOrEmpty(e.Item))
            {
                SetTaskbarIconHighlight(false);
            }
            else
            {
                SetTaskbarIconHighlight(e.Item, false);
            }
        }

        /// <summary>
        /// Changes the default window's taskbar highlight, and skips the change until its native
        /// window exists.
        /// </summary>
        private void SetTaskbarIconHighlight(bool highlight)
        {
            if (_defaultBrowserWindow != null && _defaultBrowserWindow.Window != null)
            {
                if (highlight)
                {
                    _defaultBrowserWindow.Window.Highlight();
                }
                else
                {
                    _defaultBrowserWindow.Window.Unhighlight();
                }
            }
        }

        private void SetTaskbarIconHighlight(string windowID, bool highlight)
        {
            if (string.IsNullOrEmpty(windowID))
            {
                return;
            }
            OzBrowserWindowManagerOfUser manager = OzBrowserWindowManager.Instance.FirstOrDefault(x => x.UserName == _localUserNameWithDomain);
            if (manager == null)
            {
                return;
            }
            // Unlike BlinkWindow, this looks up the window by a substring of its URL. The first of
            // the user's windows whose URL contains windowID wins, so an ID of 42 also matches a
            // URL containing 142.
            OzBrowserWindowDescription browserWindowDescription = manager.FirstOrDefault(x => x.URL.Contains(windowID));
            if (browserWindowDescription != null && browserWindowDescription.Window != null)
            {
                if (highlight)
                {
                    browserWindowDescription.Window.Highlight();
                }
                else
                {
                    browserWindowDescription.Window.Unhighlight();
                }
            }
        }
    }
}
