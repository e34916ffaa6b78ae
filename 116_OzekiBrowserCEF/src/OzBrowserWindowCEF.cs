using CefSharp;
using CefSharp.Handler;
using CefSharp.WinForms;
using Ozeki.Libs.Rest;
using Ozeki.VoIP;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
using WS = System.Windows;
using Window = System.Windows.Window;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Timer = System.Timers.Timer;

namespace Ozeki.Browser.CEF
{
    public class OzBrowserWindowCEF : Window, IOzNativeUIWindow
    {
        private const int _debugPort = 8668;

        private const int WM_INPUTLANGCHANGEREQUEST = 0x0050;
        private const uint GA_ROOT = 2;
        private const int BORDER_LIMIT = 10;

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, uint flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private static ImageSource _icon;
        private Dispatcher _chromeThread;
        private ManualResetEventSlim _initFlag;
        private Timer _reloadTimer;
        private string _failedUrl;
        private bool _isMinimizing;

        private string _initURL;

        private OzLogSource _logSource;
        private OzBrowserCallback _jscallback;
        private bool _isClosing;
        private bool _isClosed;
        private OzBrowserWindowDescription _desc;
        internal ChromiumWebBrowser ChromeBrowser { get; set; }

        public bool EnableConnectionRefusedHandling = true;

        public bool EnableSnap = true;
        public bool SnapToBorder { get; set; }
        public bool IsBrowserInitialized { get; private set; }

        public OzBrowserWindowCEF(OzBrowserWindowDescription d, bool isPopup, string windowTitle = null)
        {
            _desc = d;
            Title = windowTitle ?? Labeling.ProductTitle;
            _initURL = _desc.URL;
            var userScripts = d.UserScripts ?? Array.Empty<OzBrowserUserScript>();

            InitWindow(userScripts, isPopup);

            Icon = _icon;

            _logSource = OzLogSource.Create("BrowserWindow");
            SizeChanged += new SizeChangedEventHandler(OzBrowserWindowCEF_SizeChanged);
            LocationChanged += new EventHandler(OzBrowserWindowCEF_LocationChanged);

            HookInputLanguageChange();
        }

        private void InitWindow(OzBrowserUserScript[] userScripts, bool isPopup)
        {
            _initFlag = new ManualResetEventSlim();
            _initFlag.Reset();

            _reloadTimer = new Timer(2000);
            _reloadTimer.Elapsed += ReloadTimer_Elapsed;
            _reloadTimer.AutoReset = false;

            _jscallback = new OzBrowserCallback();
            _jscallback.OnBrowserCallback += Form_OnBrowserCallback;

            ChromeBrowser = new ChromiumWebBrowser("", null);
            ChromeBrowser.IsBrowserInitializedChanged += ChromeBrowser_IsBrowserInitializedChanged;
            ChromeBrowser.FrameLoadEnd += ChromeBrowser_FrameLoadEnd;
            ChromeBrowser.LoadError += ChromeBrowser_LoadError;
            ChromeBrowser.TitleChanged += ChromeBrowser_TitleChanged;
            ChromeBrowser.LoadingStateChanged += ChromeBrowser_LoadingStateChanged;

            ChromeBrowser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
            ChromeBrowser.JavascriptObjectRepository.Register("OzBrowserCallback", _jscallback, BindingOptions.DefaultBinder);

            foreach (var userScript in userScripts)
            {
                ChromeBrowser.JavascriptObjectRepository.Register(userScript.Name, userScript.ObjectToBind, BindingOptions.DefaultBinder);
            }

            ChromeBrowser.DragHandler = new OzCefDragHandler();
            ChromeBrowser.DownloadHandler = new OzCefDownloadHandler();
            ChromeBrowser.LifeSpanHandler = new OzCefLifeSpanHandler(_desc);
            ChromeBrowser.MenuHandler = new OzCefContextMenuHandler();
            ChromeBrowser.FocusHandler = new OzCefFocusHandler();
            ChromeBrowser.RequestHandler = new OzCefRequestHandler(_desc);
            ChromeBrowser.JsDialogHandler = new OzCefJsDialogHandler(this);
            ChromeBrowser.PermissionHandler = new OzCefPermissionHandler();

            if (isPopup)
            {
                ChromeBrowser.SetAsPopup();
            }
            else
            {
                ChromeBrowser.Load(_initURL);
            }

            var host = new System.Windows.Forms.Integration.WindowsFormsHost
            {
                Child = ChromeBrowser,
            };

            Content = host;
        }

        #region events

        public event EventHandler<OzEventArgs<OzBCM>> OnBrowserCallback;
        public event EventHandler<OzEventArgs<int>> OnProgressValueChanged;
        public event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowClosed;
        public event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowClosing;
        public event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowSizeChanging;
        public event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowLocationChanging;
        public event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowSizeOrPositionChanged;
        public event EventHandler<OzEventArgs<IOzNativeUIWindow>> OnWindowActivated;
        public event EventHandler<FrameLoadEndEventArgs> OnFrameLoaded;
        public event EventHandler<OzEventArgs<string, string>> OnPageLoadError;
        private void CallOnSizeOrPositionChanged()
        {
            OnWindowSizeOrPositionChanged.Raise(this, new OzEventArgs<IOzNativeUIWindow>(this));
        }
        private void CallOnLocationChanging()
        {
            OnWindowLocationChanging.Raise(this, new OzEventArgs<IOzNativeUIWindow>(this));
        }
        private void CallOnSizeChanging()
        {
            OnWindowSizeChanging.Raise(this, new OzEventArgs<IOzNativeUIWindow>(this));
        }
        private void CallOnProgressValueChanged(int percent)
        {
            OnProgressValueChanged.Raise(this, new OzEventArgs<int>(percent));
        }
        private void CallOnClosed()
        {
            OnWindowClosed.Raise(this, new OzEventArgs<IOzNativeUIWindow>(this));
        }
        private void CallOnClosing()
        {
            OnWindowClosing.Raise(this, new OzEventArgs<IOzNativeUIWindow>(this));
        }
        protected override void OnActivated(EventArgs e)
        {
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
            {
                OnWindowActivated.Raise(this, new OzEventArgs<IOzNativeUIWindow>(this));
            });
            base.OnActivated(e);
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }
        protected override void OnClosed(EventArgs e)
        {
            UnhookInputLanguageChange();
            CallOnClosed();
            if (ChromeBrowser != null && !ChromeBrowser.IsDisposed)
            {
                try
                {
                    ((System.Windows.Forms.Integration.WindowsFormsHost)Content).Child = null;
                    SizeChanged -= new SizeChangedEventHandler(OzBrowserWindowCEF_SizeChanged);
                    LocationChanged -= new EventHandler(OzBrowserWindowCEF_LocationChanged);
                    ChromeBrowser.FrameLoadEnd -= ChromeBrowser_FrameLoadEnd;
                    ChromeBrowser.IsBrowserInitializedChanged -= ChromeBrowser_IsBrowserInitializedChanged;
                    ChromeBrowser.TitleChanged -= ChromeBrowser_TitleChanged;
                    ChromeBrowser.LoadError -= ChromeBrowser_LoadError;
                    ChromeBrowser.LoadingStateChanged -= ChromeBrowser_LoadingStateChanged;
                    _jscallback.OnBrowserCallback -= Form_OnBrowserCallback;

                    if (_initFlag.IsSet)
                    {
                        _chromeThread.InvokeAsync(() =>
                        {
                            ChromeBrowser.GetBrowser().CloseBrowser(forceClose: true);
                        });
                    }
                    else
                    {
                        ChromeBrowser.Dispose();
                    }
                    
                    if (_reloadTimer != null)
                    {
                        _reloadTimer.Elapsed -= ReloadTimer_Elapsed;
                        _reloadTimer.Stop();
                        _reloadTimer.Dispose();
                        _reloadTimer = null;
                    }
                }
                catch
                {
                }
            }
            base.OnClosed(e);
            _isClosed = true;
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                var desc = this.Tag as OzBrowserWindowDescription;
                string conGPC_ID = desc.ContentGPC_ID;
                
                if (ChromeBrowser.CanExecuteJavascriptInMainFrame && !String.IsNullOrEmpty(conGPC_ID))
                {
                    ChromeBrowser.EvaluateScriptAsync($"clientAction('{conGPC_ID}', 'ca=OnDisposeBeforeClose');");
                }
                _isClosing = true;
                CallOnClosing();
            }
        }
        protected override void OnStateChanged(EventArgs e)
        {
            _isMinimizing = false;
            base.OnStateChanged(e);
        }
        private void Form_OnBrowserCallback(object sender, OzBCM e)
        {
            CallOnBrowserCallback(e);
        }
        private void CallOnBrowserCallback(OzBCM bcm)
        {
            bcm.HostWindowID = this._desc.ID;
            OnBrowserCallback.Raise(this, new OzEventArgs<OzBCM>(bcm));
        }
        private void OnDownloadUpdatedHandler(object sender, OzEventArgs<DownloadItem> e)
        {
            var downloadItem = e.Item;
            Dispatcher.InvokeAsync(() =>
            {
                if (TaskbarItemInfo == null
                    || TaskbarItemInfo.ProgressValue == 0)
                {
                    TaskbarItemInfo = new TaskbarItemInfo()
                    {
                        ProgressState = TaskbarItemProgressState.Normal,
                    };
                }

                if (downloadItem.IsInProgress)
                {
                    TaskbarItemInfo.ProgressValue = downloadItem.PercentComplete / 100d;
                }

                if (downloadItem.IsComplete)
                {
                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                }
            });
        }
        private void ReloadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (string.IsNullOrEmpty(_failedUrl))
            {
                return;
            }
            ChromeBrowser.Load(_failedUrl);
        }
        private void ChromeBrowser_LoadError(object sender, LoadErrorEventArgs e)
        {
            if (e.ErrorCode != CefErrorCode.Aborted)
            {
                callOnPageLoadError(e.FailedUrl, e.ErrorText);
            }
            
            if (this.EnableConnectionRefusedHandling && e.ErrorCode == CefErrorCode.ConnectionRefused)
            {
                OzBrowserWindowDescription desc = Tag as OzBrowserWindowDescription;
                if (desc == null) return;

                if (desc != OzFeatureBrowser.Instance.Browser.DefaultWindow) return;
                string loadingPath = OzWebserverGui.LoadingHtmlPath;
                if (File.Exists(loadingPath))
                    ChromeBrowser.Load(@"file:///" + loadingPath);
                else
                    _reloadTimer.Start();

                _failedUrl = e.FailedUrl;
            }

        }
        private void ChromeBrowser_IsBrowserInitializedChanged(object sender, EventArgs e)
        {
            _chromeThread = Dispatcher.CurrentDispatcher;
            if (sender is ChromiumWebBrowser browser && browser.IsBrowserInitialized)
            {
                IsBrowserInitialized = true;
                _initFlag.Set();
            }
            else
            {
                IsBrowserInitialized = false;
            }
        }
        private void ChromeBrowser_TitleChanged(object sender, TitleChangedEventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                Title = e.Title;
            });
        }


        private void OzBrowserWindowCEF_LocationChanged(object sender, EventArgs e)
        {
            if (_isMinimizing)
            {
                return;
            }
            LocationChangedCalcuation();
            CallOnLocationChanging();
        }
        private void OzBrowserWindowCEF_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LocationChangedCalcuation();
            CallOnSizeChanging();
        }

        private void ChromeBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            if (e.IsLoading || e.Browser.Identifier != 1)
                return;

            OzFeatureBrowser.Instance.Browser.CallOnLoadingStateChanged();
        }

        private void ChromeBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (e == null || ChromeBrowser == null) return;

            OnFrameLoaded?.Invoke(sender, e);
            if (e.Url == null) return;
            if (e.HttpStatusCode == (int)CefErrorCode.Aborted || e.Url.Contains("youtube.com/") || e.Url.Contains("youtu.be/")) return;

            Dispatcher.Invoke(() => ChromeBrowser.Focus());

            return;
        }

        private void callOnPageLoadError(string failedUrl, string errorText)
        {
            OnPageLoadError.Raise(this, new OzEventArgs<string, string>(failedUrl, errorText));
        }

        private void HookInputLanguageChange()
        {
            System.Windows.Interop.ComponentDispatcher.ThreadFilterMessage += ComponentDispatcher_ThreadFilterMessage;
        }

        private void UnhookInputLanguageChange()
        {
            System.Windows.Interop.ComponentDispatcher.ThreadFilterMessage -= ComponentDispatcher_ThreadFilterMessage;
        }

        private void ComponentDispatcher_ThreadFilterMessage(ref System.Windows.Interop.MSG msg, ref bool handled)
        {
            if (msg.message != WM_INPUTLANGCHANGEREQUEST)
                return;

            if (ChromeBrowser == null || !ChromeBrowser.IsBrowserInitialized)
                return;

            IntPtr windowHwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            if (windowHwnd == IntPtr.Zero)
                return;

            if (GetAncestor(msg.hwnd, GA_ROOT) != windowHwnd)
                return;

            ForwardInputLanguageChangeToBrowser(ChromeBrowser.BrowserHwnd, msg.wParam, msg.lParam);
        }

        private static void ForwardInputLanguageChangeToBrowser(IntPtr browserHwnd, IntPtr wParam, IntPtr lParam)
        {
            if (browserHwnd == IntPtr.Zero)
                return;

            try
            {
                PostMessage(browserHwnd, WM_INPUTLANGCHANGEREQUEST, wParam, lParam);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(OzLogger.DefaultLogSource, ex, "Error during input language change forwarding");
            }
        }

        private void LocationChangedCalcuation()
        {
            if (SnapToBorder)
            {
                Point pos = GetSnapPosition();
                if (pos.X >= 0 && pos.Y >= 0)
                {
                    this.Top = pos.Y;
                    this.Left = pos.X;
                }
            }
        }
        private Point GetSnapPosition()
        {
            double posX = this.Left;
            double posY = this.Top;
            double width = GetSnapWidth();
            if (width != -1) posX = width;
            double height = GetSnapHeight();
            if (height != -1) posY = height;
            Point p = new(posX, posY);
            return p;
        }
        private double GetSnapWidth()
        {
            double area = 0;
            foreach (System.Windows.Forms.Screen sc in System.Windows.Forms.Screen.AllScreens)
            {
                if (this.Left > area + sc.Bounds.Width)
                {
                    area += sc.Bounds.Width;
                    continue;
                }
                if (this.Left < area + BORDER_LIMIT && this.Left >= area) return area;
                area += sc.Bounds.Width;
                double limit = (int)this.Left + this.Width;
                if (limit > area - BORDER_LIMIT && limit <= area) return area - this.Width;
            }
            return -1;
        }
        private double GetSnapHeight()
        {
            var screen = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point((int)this.Left, (int)this.Top));
            int height = screen.Height;
            if (this.Top < BORDER_LIMIT && this.Top >= 0)
            {
                return 0;
            }
            if (this.Top + this.Height > height - BORDER_LIMIT && this.Top + this.Height <= height) return height - this.Height;
            return -1;
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0112:
                    if ((wParam.ToInt32() & 0xFFF0) == 0xF020)
                    {
                        _isMinimizing = true;
                    }
                    break;
                case 0x0232:
                    this.CallOnSizeOrPositionChanged();
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion events

        #region WinForms form member redirections
        public void Show()
        {
            this.Show(false);
        }
        public void Show(bool hidden)
        {
            if (IsDestroyed)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() => showWindow(hidden)));
        }
        private void showWindow(bool hidden)
        {
            if (hidden)
            {
                WindowState = WindowState.Minimized;
            }
            base.Show();
        }
        public void ShowAndSize(OzBrowserWindowDescription desc)
        {
            this.Width = desc.Width;
            this.Height = desc.Height;
            this.Top = desc.PositionY;
            this.Left = desc.PositionX;
            this.EnableSnap = true;
            this.Show();
        }
        public void Close()
        {
            if (_isClosed)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() => base.Close()));
        }
        public void BringUp()
        {
            if (IsDestroyed)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() => this.WindowState = WindowState.Normal));
        }
        public void Activate()
        {
            if (IsDestroyed)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() => base.Activate()));
        }
        public void Hide()
        {
            if (IsDestroyed)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() => base.Hide()));
        }
        public void BringUpAndActivate()
        {
            if (IsDestroyed)
            {
                return;
            }

            BringUp();
            Activate();
        }
        public void BringToTop()
        {
            if (IsDestroyed)
            {
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                // Bring window up if it is minimized
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                IntPtr windowHwnd = new WindowInteropHelper(this).Handle;
                if (windowHwnd == IntPtr.Zero)
                {
                    return;
                }

                bool originalTopmost = Topmost;
                Topmost = true;
                Activate();
                SetForegroundWindow(windowHwnd);
                Topmost = originalTopmost;
            });
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        public void Minimize()
        {
            if (IsDestroyed)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() => this.WindowState = WindowState.Minimized));
        }
        public void Maximize()
        {
            if (IsDestroyed)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() => this.WindowState = WindowState.Maximized));
        }

        public void FlashIcon(uint count)
        {
            if (IsDestroyed)
            {
                return;
            }
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
            {
                OzFlashWindow.FlashIcon(this, count);
            });
        }

        public void Highlight()
        {
            if (IsDestroyed)
            {
                return;
            }
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
            {
                OzFlashWindow.Start(this);
            });
        }
        public void Unhighlight()
        {
            if (IsDestroyed)
            {
                return;
            }
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
            {
                OzFlashWindow.Stop(this);
            });
        }
        #endregion

        #region WinForms form member overrides
        public new object Tag
        {
            get 
            {
                if (this.Dispatcher.CheckAccess())
                {
                    return base.Tag;
                }
                else
                {
                    return this.Dispatcher.Invoke(() => base.Tag);
                }
            }
            set
            {
                if (this.Dispatcher.CheckAccess())
                {
                    base.Tag = value;
                }
                else
                {
                    this.Dispatcher.Invoke(() => base.Tag = value);
                }
            }
        }
        public new double Width
        {
            get { return base.Width; }
            set { this.Dispatcher.Invoke(() => base.Width = value); }
        }
        public new double Height
        {
            get { return base.Height; }
            set { this.Dispatcher.Invoke(() => base.Height = value); }
        }
        public new double MinWidth
        {
            get { return base.MinWidth; }
            set { this.Dispatcher.Invoke(() => base.MinWidth = value); }
        }
        public new double MinHeight
        {
            get { return base.MinHeight; }
            set { this.Dispatcher.Invoke(() => base.MinHeight = value); }
        }
        public new double Top
        {
            get { return base.Top; }
            set { this.Dispatcher.Invoke(() => base.Top = value); }
        }
        public new double Left
        {
            get { return base.Left; }
            set { this.Dispatcher.Invoke(() => base.Left = value); }
        }
        public new bool IsActive
        {
            get { return this.Dispatcher.Invoke(() => base.IsActive); }
        }
        public bool IsMinimized
        {
            get { return this.Dispatcher.Invoke(() => this.WindowState == WindowState.Minimized); }
        }
        public bool IsDestroyed => _isClosed || _isClosing;

        public bool Focused
        {
            get
            {
                bool focused = false;
                this.Dispatcher.Invoke(() => focused = this.IsKeyboardFocusWithin);
                return focused;
            }
        }
        #endregion WinForms form member overrides

        #region static initialization
        private static bool initialized = false;
        private static object _initLock = new object();
        public static bool InitializeChromium()
        {
            if (initialized)
            {
                return true;
            }
            lock (_initLock)
            {
                if (initialized)
                {
                    return true;
                }
                initialized = true;
                var cacheDir = Path.Combine(ZenbeNex.DataDir, "Web", "Cookies");
                Directory.CreateDirectory(cacheDir);
                string suffix = CyneTraStrings.md5(OzFeatureMyComputer.HardwareID);
                string agent = OzA_NiceTypeName.Get(OzEmbeddedBrowserType.CefSharp);
                CefSettings settings = new()
                {
                    MultiThreadedMessageLoop = true,
                    CachePath = cacheDir,
                    LogSeverity = LogSeverity.Disable,
#if DEBUG
                    RemoteDebuggingPort = _debugPort,
#endif
                    UserAgentProduct = $"Chrome/{Cef.ChromiumVersion} Ozeki/{Labeling.ProductVersion} ({suffix}) {agent}",
                };

                settings.CefCommandLineArgs.Add("disable-popup-blocking", "1");
                settings.CefCommandLineArgs.Add("--no-proxy-server", "--no-proxy-server");
                settings.CefCommandLineArgs.Add("enable-media-stream", "enable-media-stream");
                settings.CefCommandLineArgs.Add("remote-allow-origins", "http://localhost:" + _debugPort.ToString());
                settings.CefCommandLineArgs.Add("--enable-print-preview", "--enable-print-preview");
                settings.CefCommandLineArgs.Add("autoplay-policy", "no-user-gesture-required");

                bool success = true;
                try
                {
                    success &= Cef.Initialize(settings);
                    _icon = GetIcon();
                }
                catch (Exception ex)
                {
                    initialized = false;
                    OzLoggerAdvanced.LogException(OzLogger.DefaultLogSource, ex, "Error during Cef initialization ");
                    return false;
                }
                
                return success;
            }
        }

        private static ImageSource GetIcon()
        {
            try
            {
                string fileName = Labeling.OzekiLogo.Replace("\\", ".");
                if (OzEmbeddedResourceManager.Instance
                    .TryGetResource(fileName, out var packageIcon))
                {
                    ImageSource icon = null;
                    using (var stream = new MemoryStream(packageIcon.Decompress()))
                    {
                        icon = BitmapFrame.Create(stream);
                    }
                    return icon;
                }
            }
            catch { }

            OzLogger.Log(OzFeatureCEF.Instance.LogSource, LogLevel.Information, $"Cannot find {Labeling.OzekiLogo} file. Using default WinForms icon.");
            return null;
        }
        public static void Shutdown()
        {
            if (!initialized)
            {
                return;
            }
            lock (_initLock)
            {
                if (!initialized)
                {
                    return;
                }
                initialized = false;

                Cef.Shutdown();
            }
        }
        #endregion static initialization
    }
}
