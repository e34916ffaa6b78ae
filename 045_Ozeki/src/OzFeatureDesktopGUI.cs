using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
#if(! __IOS__)
using System.Windows.Forms;
#endif

namespace Ozeki
{
    [OzA_NiceTypeName("DesktopGUI")]
    public partial class OzFeatureDesktopGUI : OzFeature
    {

        public static bool shouldOverrideUrlLoading(string url, string referrerUrl, bool isTransitionTypeAutoSubFrame)
        {
            string myozekiUrl, fullAccessUrl;
            OzMyOzekiClient.Instance.GetBrowserBaseURL(out myozekiUrl, out fullAccessUrl);


            string[] validUrls = new string[]
            {
                "https://messenger.example/",
                "http://localhost/",
            };


            string[] loginPrefixUrls = new string[]
            {
                "https://accounts.google.com",
                "https://appleid.apple.com",
            };

            if (validUrls.Any(validBaseUrl => (url.StartsWith(validBaseUrl) || (url.StartsWith("file:///", StringComparison.OrdinalIgnoreCase) && (url.Contains("loading.html") || url.Contains("WorkspaceSelector/index.html"))))))
            {
                return false;
            }

            if (loginPrefixUrls.Any(loginForm => url == loginForm || url.StartsWith(loginForm + "/")))
            {
                return false;
            }

            return true;
        }

        private string _localUserNameWithDomain;
        private OzBrowserWindowDescription _defaultBrowserWindow;
        private OzBrowserUserScriptOzWebView _userScriptOzWebView;

        private int _defaultWindowHeight;
        private int _defaultWindowWidth;
        private int _defaultWindowPositionX;
        private int _defaultWindowPositionY;

        public static bool StartHidden = false;

        private OzHeartBeatEntry _hbeReloadPage;
        readonly object _reloadPageSync = new object();

        OzLogSource _logSource;
        #region Constructor


        private OzFeatureDesktopGUI() { }

        private static readonly object _sync = new object();
        #endregion


        private const string ChatWindowMenu = "Chat window";
        private const string StartWithSystemMenu = "Start with system";
        private const string ExitMenu = "Exit";
        private const string ShortCutName = "Chat.lnk";


        #region Strartup
        protected override void DoStart()
        {
            _userScriptOzWebView = new OzBrowserUserScriptOzWebView();

            StartTrayIcon();

            StartBrowserWindow();

            SubscribeToNetworkChangedEvents();
        }

        protected override void DoStartCompleted()
        {
            #region base method
            if (OzFeatureBrowser.Instance.Browser == null) { return; }
            OzFeatureBrowser.Instance.Browser.CreateWindow(_defaultBrowserWindow);
            #endregion
        }
        #endregion

        #region Terminate

        protected override void DoStop()
        {
            OzMyOzekiClient.Instance.Stop();

            StopBrowserWindow();

            StopTrayIcon();
            UnsubscribeFromNetworkChangedEvents();
        }
        #endregion


        #region MyOzeki
        void Browser_OnBrowserCallback(object sender, OzEventArgs<OzBCM> e)
        {
            OzBCM callbackMessage = e.Item;
            OzLoggerAdvanced.LogDebug(string.Format("[BROWSER] Callback received: '{0}'", callbackMessage.Command));

            switch (callbackMessage.Command)
            {
                case OzBCMCommandTypes.CloseBrowser:
                    {
                        CaseOfCloseBrowser(callbackMessage);
                    }
                    break;
                case OzBCMCommandTypes.CloseWindows:
                    {
                        CaseOfCloseWindows(callbackMessage);
                    }
                    break;
                case OzBCMCommandTypes.ConversationCreated:
                    {
                        CaseOfConversationCreated(callbackMessage);
                    }
                    break;
                case OzBCMCommandTypes.FriendAvailabilityChange:
                    {
                        CaseOfFriendAvailabilityChange(callbackMessage);
                    }
                    break;
                case OzBCMCommandTypes.LoginWindow:
                    {
                        CaseOfLoginWindow();
                    }
                    break;
                case OzBCMCommandTypes.OpenBrowser:
                    {
                        CaseOfOpenBrowser(callbackMessage);
                    }
                    break;
                case OzBCMCommandTypes.ShowStatusHint:
                    {
                        CaseOfShowStatusHint(callbackMessage);
                    }
                    break;
                case OzBCMCommandTypes.SuccessfulLogin:
                    {
                        CaseOfSuccessfulLogin(callbackMessage);
                    }
                    break;
                case OzBCMCommandTypes.SuccessfulLogout:
                    {
                        CaseOfSuccessfulLogout(callbackMessage);
                    }
                    break;
                case OzBCMCommandTypes.AppListRequest:
                    {
                        CaseOfAppListRequest(callbackMessage);
                    }
                    break;
                case OzBCMCommandTypes.FileOpenRequest:
                    {
                        CaseOfFileOpenRequest(callbackMessage);
                    }
                    break;
            }
        }
        #endregion

        #region MyOzeki callbacks
        private void CaseOfSuccessfulLogin(OzBCM callbackMessage)
        {
            OzBCM_SuccessfulLogin bcm = callbackMessage as OzBCM_SuccessfulLogin;

            string callbackWindowId = callbackMessage.HostWindowID;
            if (_defaultBrowserWindow.ID != callbackWindowId)
            {
                OzBrowserWindowManager.Instance.CloseWindow(callbackWindowId, _defaultBrowserWindow);
                return;
            }

            _localUserNameWithDomain = bcm.UserName.Contains("@") ? bcm.UserName : bcm.UserName + "@" + bcm.Domain;

            _defaultBrowserWindow.ContentGPC_ID = bcm.ContentGPC_ID;

            if (IsWindowManagementSupported())
                OzBrowserWindowManager.Instance.DisplayWindows(_localUserNameWithDomain, _defaultBrowserWindow);

            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Successful logon with user '" + _localUserNameWithDomain + "'");
        }


        private void SetWindowPosition(OzBrowserWindowDescription window)
        {
            OzLoggerAdvanced.LogDebug("SetWindowPosition");
            Random rnd = new Random();

            window.Width = _defaultWindowWidth;
            window.Height = _defaultWindowHeight;
            window.PositionX = ( _defaultWindowPositionX - window.Width - 10 - rnd.Next(40));

            if (!OzNativeScreenHelper.Instance.IsOnScreen(window))
            {
                OzNativeScreenHelper.Instance.PutOnScreen(window);
            }

            window.PositionY = (_defaultWindowPositionY - 10 + rnd.Next(20));
        }

        private void CaseOfCloseBrowser(OzBCM callbackMessage)
        {
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Close browser request.");

            OzBCM_CloseBrowser bcm = callbackMessage as OzBCM_CloseBrowser;

            OzBrowserWindowManager.Instance.CloseWindow(bcm.Username, bcm.HostWindowID, _defaultBrowserWindow);
        }

        private void CaseOfLoginWindow()
        {
            OzFeatureBrowser.Instance.Browser.ShowWindow(_defaultBrowserWindow);
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Show login window.");
        }

        private void CaseOfSuccessfulLogout(OzBCM callbackMessage)
        {
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Logout request.");

            OzBCM_SuccessfulLogout bcm = callbackMessage as OzBCM_SuccessfulLogout;

            #region Browser windows

            if (_defaultBrowserWindow.ContentGPC_ID != null)
            {
                _defaultBrowserWindow.ContentGPC_ID = null;
            }


            if (!IsWindowManagementSupported()) { return; }

            string myUsername = _localUserNameWithDomain;
            OzBrowserWindowManager.Instance.CloseAndSaveWindows(myUsername, _defaultBrowserWindow);
            #endregion
        }

        private void CaseOfCloseWindows(OzBCM callbackMessage)
        {
            if (!IsWindowManagementSupported()) { return; }

            OzBCM_CloseWindows bcm = callbackMessage as OzBCM_CloseWindows;

            #region Browser windows

            string myUsername = _localUserNameWithDomain;
            OzBrowserWindowManager.Instance.CloseWindow(myUsername, string.Empty, _defaultBrowserWindow);
            #endregion
        }

        private void CaseOfConversationCreated(OzBCM callbackMessage)
        {
            OzBCM_ConversationCreated bcm = callbackMessage as OzBCM_ConversationCreated;

            OzBrowserWindowDescription browserWindowDescription;
            OzBrowserWindowManagerOfUser manager;
            FindBrowserWindowAndManager(bcm.HostWindowID, out browserWindowDescription, out manager);

            if (browserWindowDescription == null
                || browserWindowDescription.Window == null
                || manager == null)
            {
                return;
            }

            OzBrowserWindowDescription windowDescriptor = browserWindowDescription.Window.Tag as OzBrowserWindowDescription;
            if (!windowDescriptor.CanClose)
            {
                return;
            }

            var newContentGPCId = bcm.GPC_ID;
            windowDescriptor.ContentGPC_ID = newContentGPCId;
            manager.UpdateItem(windowDescriptor);
        }

        void FindBrowserWindowAndManager(string HostWindowID, out OzBrowserWindowDescription browserWindowDescription, out OzBrowserWindowManagerOfUser manager)
        {
            browserWindowDescription = null;
            manager = null;
            IEnumerable<OzBrowserWindowManagerOfUser> managers = OzBrowserWindowManager.Instance.Select().Query();
            foreach (OzBrowserWindowManagerOfUser mgr in managers)
            {
                OzBrowserWindowDescription bwd = mgr.Select().Where(x => x.ID == HostWindowID).First();
                if (bwd != null)
                {
                    manager = mgr;
                    browserWindowDescription = bwd;
                    return;
                }
            }
        }

        void CaseOfAppListRequest(OzBCM callbackMessage)
        {
            if (!CyneTraWindows.IsRunningOnWindows())
                return;

            var appListRequest = callbackMessage as OzBCM_AppListRequest;

            var jsonAppObjects = OzMediaPlayer.GetMediaPlayersByExtension(appListRequest.FileExtension).Select(x => x.ToJson());


            var appListJson = $"[{string.Join(",", jsonAppObjects)}]";

            OzBrowserWindowDescription browserWindowDescription;
            OzBrowserWindowManagerOfUser manager;
            FindBrowserWindowAndManager(callbackMessage.HostWindowID, out browserWindowDescription, out manager);

            if (browserWindowDescription == null)
                return;

            OzFeatureBrowser.Instance.Browser.InvokeJS(browserWindowDescription, $"if(typeof CallOnAppListLoaded === 'function'){{CallOnAppListLoaded('{EscapeJsString(appListRequest.MessageId)}','{EscapeJsString(appListRequest.FileExtension)}','{EscapeJsString(appListJson)}');}}");
        }

        private static string EscapeJsString(string value)
        {
            if (value == null) { return string.Empty; }
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        void CaseOfFileOpenRequest(OzBCM callbackMessage)
        {

            if (!CyneTraWindows.IsRunningOnWindows())
                return;

            var fileOpenRequest = callbackMessage as OzBCM_FileOpenRequest;

            var tempFilePath = saveFileToTempDir(fileOpenRequest);
            if (string.IsNullOrEmpty(tempFilePath))
                return;

            openFileWithAppAsync(fileOpenRequest.AppId, tempFilePath);
        }

        string saveFileToTempDir(OzBCM_FileOpenRequest bcm)
        {
            try
            {
                string systemTempPath = Path.GetTempPath();
                string randomFolderName = Path.Combine(systemTempPath, "OzekiTemp");

                ZenbeNex.CreateDirIfNe(randomFolderName);

                string fileName = Path.GetFileName(bcm.FileName);
                if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                    return "";

                string uniqueFilePath = ZenbeNex.UniqueFileNameFirstPossible(randomFolderName, fileName);

                string targetDir = Path.GetDirectoryName(Path.GetFullPath(uniqueFilePath));
                if (!string.Equals(targetDir, Path.GetFullPath(randomFolderName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    return "";

                File.WriteAllBytes(uniqueFilePath, bcm.Data);

                return uniqueFilePath;
            }
            catch (Exception e)
            {
                return "";
            }
        }


        void openFileWithAppAsync(string appId, string filePath)
        {
            Thread thread = new Thread(() =>
            {
                openFileWithApp(appId, filePath);
            });

            thread.Start();
        }

        void openFileWithApp(string appId, string filePath)
        {
            try
            {
                var applicationData = OzMediaPlayer.GetMediaPlayerByAppId(appId);

                if (applicationData == null)
                    return;

                var processId = applicationData.Open(filePath);

                var process = Process.GetProcessById(processId);
            }
            catch (Exception e)
            {

            }
        }
        // Delete file after Program Shutdown
        void removeFileWhenProcessExited(Process process, string filePath)
        {
            process.WaitForExit();
            File.Delete(filePath);
        }

        bool IsWindowManagementSupported()
        {
            if (CyneTraWindows.IsRunningOnWindows())
            {
                return true;
            }
            if (CyneTraWindows.IsRunningOnMac())
            {
                return true;
            }
            if (CyneTraWindows.IsRunningOnLinux())
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Callback of the Bell Tone

        private void CaseOfShowStatusHint(OzBCM callbackMessage)
        {
            // Message Notification on Android
            if (CyneTraWindows.IsRunningOnAndroid()) { return; }

            OzBCM_ShowStatusHint bcm = callbackMessage as OzBCM_ShowStatusHint;

            if (bcm.Sender == _localUserNameWithDomain) { return; }

            OzTrayStatusHint statusHint = new OzTrayStatusHint(bcm.Title, bcm.Message);
            statusHint.OverrideExistingText = true;
            statusHint.Sound = true;
            statusHint.ItemClickAction = new OzTrayStatusHint.ItemClickActionDelegate(delegate (OzAjaxUpdateArgs e)
            {
                StatusHintSelected(bcm.HostURL);
            });
            OzFeatureTrayIcon.Instance.Icon.ShowStatusHint(new OzTrayStatusHint[] { statusHint });
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Show status hint.");

            OzFeatureTrayIcon.Instance.Icon.BlinkWindowOnTaskBar(bcm.BlinkWindowID, 3);
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "[BROWSER] Blink taskbar icon.");
        }

        #endregion

        #region Callback of the Friend Indicator

        private void CaseOfFriendAvailabilityChange(OzBCM callbackMessage)
        {
            if (!IsWindowManagementSupported())
            {
                return;
            }

            OzBCM_FriendAvailabilityChange bcm = callbackMessage as OzBCM_FriendAvailabilityChange;

            OzTrayStatusHint statusHint = new OzTrayStatusHint(bcm.IconPath, bcm.Friend, bcm.Status);
            statusHint.OverrideExistingText = true;
            statusHint.ItemClickAction = new OzTrayStatusHint.ItemClickActionDelegate(delegate (OzAjaxUpdateArgs e)
            {
                StatusHintSelected(bcm.HostURL);
            });
            OzFeatureTrayIcon.Instance.Icon.ShowStatusHint(new OzTrayStatusHint[] { statusHint });
        }
        #endregion

        #region Server logic
        private void StatusHintSelected(string url)
        {
            // Message Notification on Android
            // show only a hint on these platform.
            if (string.IsNullOrEmpty(url)) { return; }
            if (CyneTraWindows.IsRunningOniOS()) { return; }
            if (CyneTraWindows.IsRunningOnLinux()) { return; }
            if (!CyneTraWindows.IsRunningOnAndroid())
            {
                if (_defaultBrowserWindow == null) { return; }
                OzFeatureBrowser.Instance.Browser.InvokeJS(_defaultBrowserWindow, $"if(typeof StatusHintClicked === 'function'){{StatusHintClicked('{EscapeJsString(url)}');}}");
            }
            else
            {
                OzBrowserWindowDescription window = new OzBrowserWindowDescription(url);
                OzFeatureBrowser.Instance.Browser.ShowWindow(window);
            }
        }
        #endregion

        #region Browser

        private void CalculateDefaultWindowPosition()
        {
            if (IsWindowManagementSupported())
            {
                int screenHeight = OzNativeScreenHelper.Instance.GetDefaultScreenWorkingAreaHeight();
                int screenWidth = OzNativeScreenHelper.Instance.GetDefaultScreenWorkingAreaWidth();

                _defaultWindowHeight = screenHeight * 90 / 100;
                _defaultWindowWidth = 400;

                _defaultWindowPositionX = OzNativeScreenHelper.Instance.GetDefaultScreenWorKingAreaLeftBorder() + screenWidth - _defaultWindowWidth;
                _defaultWindowPositionY = OzNativeScreenHelper.Instance.GetDefaultScreenWorKingAreaTopBorder() + (screenHeight - _defaultWindowHeight) / 2;

                _defaultBrowserWindow.Width = _defaultWindowWidth;
                _defaultBrowserWindow.Height = _defaultWindowHeight;

                _defaultBrowserWindow.PositionX = _defaultWindowPositionX;
                _defaultBrowserWindow.PositionY = _defaultWindowPositionY;

            }
        }


        private void StartBrowserWindow()
        {
            OzLoggerAdvanced.LogDebug("[BROWSER] Start browser window");

            string homeURL = CreateHomeURL();

            OzBrowserUserScript userScriptOzWebView = new OzBrowserUserScript("ozWebView", _userScriptOzWebView, true);

            _defaultBrowserWindow = new OzBrowserWindowDescription(homeURL)
            {
                StartHidden = StartHidden,
                CanClose = false,
                UserScripts = new OzBrowserUserScript[] { userScriptOzWebView },
                OverrideUrlLoading = shouldOverrideUrlLoading
            };
            CalculateDefaultWindowPosition();

            if (OzFeatureBrowser.Instance.Browser == null) { return; }


            OzFeatureBrowser.Instance.Browser.OnBrowserCallback += Browser_OnBrowserCallback;
            OzFeatureBrowser.Instance.Browser.SetDefaultWindow(_defaultBrowserWindow);
        }


        private string CreateHomeURL()
        {
            return "file:///" + OzWebserverGui.LoadingHtmlPath;
        }

        private void StopBrowserWindow()
        {
            if (!IsWindowManagementSupported()) { return; }

            if (_localUserNameWithDomain != null)
                OzBrowserWindowManager.Instance.CloseAndSaveWindows(_localUserNameWithDomain, _defaultBrowserWindow);

            _defaultBrowserWindow.CanClose = true;

            if (OzFeatureBrowser.Instance.Browser != null)
                OzFeatureBrowser.Instance.Browser.CloseWindow(_defaultBrowserWindow);
        }

        #endregion
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureTrayIcon.Instance, OzFeatureBrowser.Instance, OzFeatureMyComputer.Instance };
        }

        #region Reload main window

        private void FeatureMyComputer_OnNetworkConnectionEstablished(object sender, EventArgs e)
        {
            ScheduleReloadPage();
        }

        private void ScheduleReloadPage()
        {
            lock (_reloadPageSync)
            {
                if (_hbeReloadPage != null) { return; }
                _hbeReloadPage = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzDesktopGUI/ScheduleReloadPage", ReloadPage, TimeSpan.FromSeconds(10), true);
            }
        }

        private void UnscheduleReloadPage()
        {
            lock (_reloadPageSync)
            {
                if (_hbeReloadPage == null) { return; }
                OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_hbeReloadPage);
                _hbeReloadPage = null;
            }
        }

        private void ReloadPage()
        {
            UnscheduleReloadPage();

            if (_defaultBrowserWindow == null) { return; }
            OzFeatureBrowser.Instance.Browser.ReloadWindow(_defaultBrowserWindow);
        }

        private void SubscribeToNetworkChangedEvents()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished += FeatureMyComputer_OnNetworkConnectionEstablished;
        }

        private void UnsubscribeFromNetworkChangedEvents()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished -= FeatureMyComputer_OnNetworkConnectionEstablished;
            UnscheduleReloadPage();
        }
        #endregion

        #region feature methods

        public static bool IsRegisteredInStartup()
        {
            if (!CyneTraWindows.IsRunningOnWindows()) { return false; }

            string startupShortutFullPath = Path.Combine(StartupFolder, ShortCutName);
            bool exists = File.Exists(startupShortutFullPath);
            return exists;
        }

        public static void RegisterInStartup()
        {
            if (!CyneTraWindows.IsRunningOnWindows()) { return; }

            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Registering Ozeki Client to Startup folder...");

            string shortcutPath = Path.Combine(ZenbeNex.ExeDir, ShortCutName);

            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Searching for shortcut on path: " + shortcutPath);

            if (!File.Exists(shortcutPath))
            {
                OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Warn, "Shortcut not found on path: " + shortcutPath);
                return;
            }

            try
            {
                string startupShortutFullPath = Path.Combine(StartupFolder, ShortCutName);

                if (File.Exists(startupShortutFullPath))
                {
                    OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Warn, "Ozeki Client shortcut already exists in Startup.");
                    return;
                }

                File.Copy(shortcutPath, startupShortutFullPath, true);
                OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Ozeki Client shortcut registered in Startup folder.");
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(OzFeatureDesktop.Instance.LogSource, e, "Cannot register shortcut to Startup folder.");
            }
        }

        private void DeleteFromStartup()
        {
            if (!CyneTraWindows.IsRunningOnWindows()) { return; }

            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Unregistering Ozeki Client from Startup folder...");

            string startupShortutFullPath = Path.Combine(StartupFolder, ShortCutName);

            try
            {
                if (File.Exists(startupShortutFullPath))
                {
                    File.Delete(startupShortutFullPath);
                    OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Ozeki Client shortcut unregistered from Startup folder.");
                }
                else
                {
                    OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Warn, "Ozeki Client shortcut not exists in Startup.");
                }
            }
            catch (Exception exc)
            {
                OzLoggerAdvanced.LogException(exc, "Cannot delete shortcut from Startup folder.");
            }
        }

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
        #endregion

        #region TrayIcon
        void StartTrayIcon()
        {
            if (CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnMac())
            {
                _logSource = OzLogSource.Create("TrayIcon");
                OzLogger.Log(_logSource, LogLevel.Info, "Start tray icon");

                OzFeatureTrayIcon.Instance.Icon.AddPopupMenuItem(ChatWindowMenu, "ChatWindow_top_menu.png", false, false);

                if (CyneTraWindows.IsRunningOnWindows())
                {
                    bool isRegisteredInStartup = IsRegisteredInStartup();
                    OzFeatureTrayIcon.Instance.Icon.AddPopupMenuItem(StartWithSystemMenu, "", true, isRegisteredInStartup);
                }

                OzFeatureTrayIcon.Instance.Icon.AddPopupMenuSeparator();

                OzFeatureTrayIcon.Instance.Icon.AddPopupMenuItem(ExitMenu, "exit_top_menu.png", false, false);

                OzFeatureTrayIcon.Instance.Icon.OnPopupMenuItemSelected += new EventHandler<OzEventArgs<string>>(Icon_OnPopupMenuItemSelected);
                OzFeatureTrayIcon.Instance.Icon.OnPopupMenuItemChecked += new EventHandler<OzMenuItemCheckedEventArgs>(Icon_OnPopupMenuItemChecked);
                OzFeatureTrayIcon.Instance.Icon.OnSecondInstanceAttemptOccured += new EventHandler(Icon_OnSecondInstanceAttemptOccured);
                OzFeatureTrayIcon.Instance.Icon.OnTaskBarIconBlink += new EventHandler<OzEventArgs<int>>(Icon_OnTaskBarIconBlink);
                OzFeatureTrayIcon.Instance.Icon.OnTaskBarFriendBlink += new EventHandler<OzTaskBarWindowBlinkEventArgs>(Icon_OnTaskBarFriendBlink);
                OzFeatureTrayIcon.Instance.Icon.OnTaskbarIconHighlight += new EventHandler<OzEventArgs<string>>(Icon_OnTaskbarIconHighlight);
                OzFeatureTrayIcon.Instance.Icon.OnTaskbarIconUnhighlight += new EventHandler<OzEventArgs<string>>(Icon_OnTaskbarIconUnhighlight);
            }

            if (!CyneTraWindows.IsRunningOnMac() && !CyneTraWindows.IsRunningOnLinux())
            {
                OzFeatureTrayIcon.Instance.Icon.OnLeftClick += new EventHandler(Icon_OnLeftClick);
            }
        }

        void Icon_OnSecondInstanceAttemptOccured(object sender, EventArgs e)
        {
            OzFeatureBrowser.Instance.Browser.ShowWindow(_defaultBrowserWindow);
            OzFeatureBrowser.Instance.Browser.ReloadWindow(_defaultBrowserWindow);
        }

        void StopTrayIcon()
        {
            if (CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnMac())
            {
                OzFeatureTrayIcon.Instance.Icon.OnPopupMenuItemSelected -= new EventHandler<OzEventArgs<string>>(Icon_OnPopupMenuItemSelected);
                OzFeatureTrayIcon.Instance.Icon.OnPopupMenuItemChecked -= new EventHandler<OzMenuItemCheckedEventArgs>(Icon_OnPopupMenuItemChecked);
                OzFeatureTrayIcon.Instance.Icon.OnTaskBarIconBlink -= new EventHandler<OzEventArgs<int>>(Icon_OnTaskBarIconBlink);
                OzFeatureTrayIcon.Instance.Icon.OnTaskBarFriendBlink -= new EventHandler<OzTaskBarWindowBlinkEventArgs>(Icon_OnTaskBarFriendBlink);
                OzFeatureTrayIcon.Instance.Icon.OnLeftClick -= new EventHandler(Icon_OnLeftClick);
                OzFeatureTrayIcon.Instance.Icon.OnTaskbarIconHighlight -= new EventHandler<OzEventArgs<string>>(Icon_OnTaskbarIconHighlight);
                OzFeatureTrayIcon.Instance.Icon.OnTaskbarIconUnhighlight -= new EventHandler<OzEventArgs<string>>(Icon_OnTaskbarIconUnhighlight);
            }
        }

        void Icon_OnTaskBarIconBlink(object sender, OzEventArgs<int> e)
        {
            if (CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnMac())
            {
                BlinkMainWindow(e.Item);
            }
        }

        void Icon_OnTaskBarFriendBlink(object sender, OzTaskBarWindowBlinkEventArgs e)
        {
            if (CyneTraWindows.IsRunningOnWindows() || CyneTraWindows.IsRunningOnMac())
            {
                BlinkWindow(e.WindowID, e.Count);
            }
        }

        void Icon_OnLeftClick(object sender, EventArgs e)
        {
            OzFeatureBrowser.Instance.Browser.ShowWindow(_defaultBrowserWindow);
            OzFeatureBrowser.Instance.Browser.ReloadWindow(_defaultBrowserWindow);
        }

        void Icon_OnPopupMenuItemSelected(object sender, OzEventArgs<string> e)
        {
            string selectedItem = e.Item;
            switch (selectedItem)
            {
                case ChatWindowMenu:
                    {
                        OzFeatureBrowser.Instance.Browser.ShowWindow(_defaultBrowserWindow);
                        OzFeatureBrowser.Instance.Browser.ReloadWindow(_defaultBrowserWindow);
                        break;
                    }
                case ExitMenu:
                    {
                        StopRequestedFromTrayIcon();
                        break;
                    }
            }
        }

        void Icon_OnPopupMenuItemChecked(object sender, OzMenuItemCheckedEventArgs e)
        {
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

        void StopRequestedFromTrayIcon()
        {
            BootLoader.Stop("Stop requestd in from tray icon.");
        }

        void BlinkWindow(string id, int count)
        {
            if (string.IsNullOrEmpty(id)) { return; }


            OzBrowserWindowManagerOfUser myBrowserWindows = OzBrowserWindowManager.Instance.FirstOrDefault(x => x.UserName == _localUserNameWithDomain);
            if (myBrowserWindows == null)
            {
                return;
            }

            OzBrowserWindowDescription window = myBrowserWindows[id];
            if (window != null && window.Window != null)
            {
                window.Window.FlashIcon(Convert.ToUInt32(count));
            }
            else
            {
                // Alerts on Browser Launch
                // -> in this case ID is unknown
                SetTaskbarIconHighlight(true);
            }
        }

        void BlinkMainWindow(int count)
        {
            if (_defaultBrowserWindow != null && _defaultBrowserWindow.Window != null)
            {
                _defaultBrowserWindow.Window.FlashIcon(Convert.ToUInt32(count));
            }
        }

        void Icon_OnTaskbarIconHighlight(object sender, OzEventArgs<string> e)
        {
            // Id could be 'source' or 'conversationGpcId'
            if (string.IsNullOrEmpty(e.Item))
            {
                SetTaskbarIconHighlight(true);
            }
            else
            {
                SetTaskbarIconHighlight(e.Item, true);
            }
        }

        void Icon_OnTaskbarIconUnhighlight(object sender, OzEventArgs<string> e)
        {
            // Id could be 'source' or 'conversationGpcId'
            if (string.IsNullOrEmpty(e.Item))
            {
                SetTaskbarIconHighlight(false);
            }
            else
            {
                SetTaskbarIconHighlight(e.Item, false);
            }
        }

        void SetTaskbarIconHighlight(bool highlight)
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

        void SetTaskbarIconHighlight(string windowID, bool highlight)
        {
            // Generally don't to anything if id not found
            if (string.IsNullOrEmpty(windowID)) { return; }

            OzBrowserWindowManagerOfUser myBrowserWindows = OzBrowserWindowManager.Instance.FirstOrDefault(x => x.UserName == _localUserNameWithDomain);

            if (myBrowserWindows == null)
            {
                return;
            }
            OzBrowserWindowDescription window = myBrowserWindows.FirstOrDefault(x => x.URL.Contains(windowID));
            if (window != null && window.Window != null)
            {
                if (highlight)
                {
                    window.Window.Highlight();
                }
                else
                {
                    window.Window.Unhighlight();
                }
            }
        }

        #endregion


        public static OzFeatureDesktopGUI Instance
        {
            get
            {
                if (_instance != null) { return _instance; }

                lock (_sync)
                {
                    if (_instance != null) { return _instance; }
                    _instance = new OzFeatureDesktopGUI();
                }
                return _instance;
            }
        }
        private static OzFeatureDesktopGUI _instance;
    }
}
