using CefSharp;
using CefSharp.WinForms;

using Ozeki.Common;

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Ozeki.Browser.CEF
{
    /// <summary>
    /// This class implements IOzBrowserWindow interface and provides an OZeki BrowserWindow wrapper for Chromium Embedded Framework that
    /// handles everything related to the creation, manipulation and destruction of native system browser windows using the native UI.
    /// </summary>
    /// <remarks>
    /// This module provides a uniform interface for Ozeki to communicate and manipulate native browser windows and to handle
    /// the CEF framework under the hood.
    /// It could be used as a pattern how to write an Ozeki BrowserWindow wrapper for different Chromium browsers.
    /// </remarks>
    public class OzWebBrowserCEF : IOzBrowserWindow, IDisposable
    {
        #region Member variables

        /// <summary>
        /// One-shot timer shared by every window; it fires one second after the last loading-state
        /// change and runs the deferred script.
        /// </summary>
        System.Timers.Timer _invokeJSTimer;
        /// <summary>
        /// Only one deferred-script handler exists at a time; while it is set, further InvokeJS
        /// calls on loading pages are dropped rather than queued.
        /// </summary>
        EventHandler<LoadingStateChangedEventArgs> _loadingStateChangedHandler;
        /// <summary>
        /// Description and script of the currently deferred script, read by the timer when it fires.
        /// </summary>
        OzBrowserWindowDescription _invokeJSDesc;
        string _invokeJSScript;
        #endregion

        
        /// <summary>
        /// Indicates, whether the BrowserWindow app is active or in the foreground or not.
        /// Returns
        /// * true, if the browser window is the active one, meaning that one of it windows are on the top and in the foreground.
        /// * false, if the browser window is inactive, meaning that all browser windows are behind the other apps windows.
        /// </summary>
        public bool IsBrowserWindowActive
        {
            // Nothing shown in this class assigns this property, so it keeps its default of false.
            get;
            private set;
        }


#region Browser window native operations interface

        /// <summary>
        /// This property provides a default BrowserWindow description instance
        /// </summary>
        public OzBrowserWindowDescription DefaultWindow { get; private set; }

        

        /// <summary>
        /// This function initializes the OzWebBrowserCEF instance.
        /// </summary>
        public void Initialize()
        {
        }


        /// <summary>
        /// Create a BrowserWindow with the parameters described in the BrowserWindowDescription.
        /// </summary>
        /// <param name="desc">BrowserWindowDescription instance, that holds BrowserWindow parameters.</param>
        public void CreateWindow(OzBrowserWindowDescription desc)
        {
            CreateWindow(desc, false);
        }


        /// <summary>
        /// Create a BrowserWindow with the parameters described in the BrowserWindowDescription.
        /// </summary>
        /// <param name="desc">BrowserWindowDescription instance, that holds BrowserWindow parameters.</param>
        /// <param name="isPopup">Tells whether the window is a popup window or not</param>
        public void CreateWindow(OzBrowserWindowDescription desc, bool isPopup)
        {
            OzBrowserWindowCEF w = new OzBrowserWindowCEF(desc, isPopup, null);

            

            // The description is corrected to fit the screen before its values are copied onto the
            // window.
            OzNativeScreenHelper.Instance.CorrectWindowPositionAndSize(desc);            
            this.setWindowPosition(w, desc);
            // This must follow setWindowPosition: the description handlers are attached only after
            // the initial size and position are set.
            this.signupForWindowEvents(w, desc);            
            this.showWindow(w, desc.StartHidden);
            // Measure runs after Show, with the description's size, once the window has content.
            w.Measure(new Size(desc.Width, desc.Height));
        }


        /// <summary>
        /// Show the BrowserWindow.
        /// </summary>
        /// <param name="w">OzBrowserWindowCEF instance.</param>
        /// <param name="hidden">Indicates whether all windows must be hidden or not. (true - hidden, false - shown explicitly)</param>
        private void showWindow(OzBrowserWindowCEF w, bool hidden)
        {
            //show or hide browser window
            w.Show(hidden);
        }


        /// <summary>
        ///  Set the postion, size and snap behaviour of native UI owned by a BrowserWindowDescription instance.
        /// </summary>
        /// <param name="w">OzBrowserWindowCEF instance.</param>
        /// <param name="desc">BrowserWindowDescription instance that holds the window's metrics.</param>
        private void setWindowPosition(OzBrowserWindowCEF w, OzBrowserWindowDescription desc)
        {

            w.Width = desc.Width;
            w.Height = desc.Height;




            w.Top = desc.PositionY;
            w.Left = desc.PositionX;

            w.MinHeight = desc.MinHeight;
            // The minimum width is fixed at 180, whatever the description says.
            w.MinWidth = 180;

            w.SnapToBorder = desc.SnapToBorder;

        }

        


        /// <summary>
        /// Loads a given URL in the web browser window
        /// </summary>
        /// <param name="desc">BrowserWindow description</param>
        /// <param name="url">the URL to load</param>
        public void LoadURL(OzBrowserWindowDescription desc, string url)
        {
            desc.URL = url;

            OzBrowserWindowCEF w = (OzBrowserWindowCEF)desc.Window;
            ChromiumWebBrowser browser = w.ChromeBrowser;
            browser.Load(url);
        }

        /// <summary>
        /// Invoke a given JS code when page is ready to accept API commands.
        /// </summary>
        /// <param name="desc">BrowserWindow description</param>
        /// <param name="js">The JS code to be invoked</param>
        public void InvokeJS(OzBrowserWindowDescription desc, string js)
        {
            OzBrowserWindowCEF w = (OzBrowserWindowCEF)desc.Window;
            ChromiumWebBrowser browser = w.ChromeBrowser;

            // Scripts run at once when the page is idle. Otherwise they are deferred until loading
            // settles.
            if (browser.IsLoading == false)
            {
                browser.ExecuteScriptAsync(js);
                return;
            }


            executeJSWhenLoadingCopmlete(desc, js);
        }

        /// <summary>
        /// Invoke a given JS code asynchronously
        /// </summary>
        /// <param name="desc">BrowserWindow description</param>
        /// <param name="js">The JS code to be invoked</param>
        public void InvokeJSAsync(OzBrowserWindowDescription desc, string js)
        {
            OzBrowserWindowCEF w = (OzBrowserWindowCEF)desc.Window;
            ChromiumWebBrowser browser = w.ChromeBrowser;

            // This runs without waiting for loading, so a script sent during navigation may reach
            // the old page or be lost.
            browser.ExecuteScriptAsync(js);
            return;
        }

        private void executeJSWhenLoadingCopmlete(OzBrowserWindowDescription desc, string js)
        {
            // A second script requested while the first is still waiting is ignored, not chained.
            if (_loadingStateChangedHandler != null)
                return;
            
            _loadingStateChangedHandler = (sender, args) =>
            {
                myLoadingStateChangeHandler(sender, args, desc, js);
            };

            OzBrowserWindowCEF w = (OzBrowserWindowCEF)desc.Window;
            w.ChromeBrowser.LoadingStateChanged += _loadingStateChangedHandler;
        }

        private void myLoadingStateChangeHandler(object sender, LoadingStateChangedEventArgs args, OzBrowserWindowDescription desc, string js)
        {
            // The timer and its Elapsed lambda are created once; the lambda reads the current
            // desc and js from fields, which are refreshed on every call.
            _invokeJSDesc = desc;
            _invokeJSScript = js;
            if (_invokeJSTimer == null)
            {
                _invokeJSTimer = new System.Timers.Timer(1000); //trigger every one seconds
                _invokeJSTimer.AutoReset = false;

                _invokeJSTimer.Elapsed += new System.Timers.ElapsedEventHandler(
                    (object timer, System.Timers.ElapsedEventArgs e) =>
                    {
                        
                        // This checks the current browser state of the deferred description.
                        var w = (OzBrowserWindowCEF)_invokeJSDesc.Window;
                        if (w != null)
                        {
                            var browser = w.ChromeBrowser;

                            if (browser != null && browser.IsDisposed == false && browser.IsLoading == false)
                            {
                                var mf = browser.GetBrowser().MainFrame;
                                // The script runs in the main frame with "about:blank" as its
                                // source URL and 1 as its starting line number.
                                mf.ExecuteJavaScriptAsync(_invokeJSScript, "about:blank", 1);
                                // The handler is detached from the browser and the field is
                                // cleared, so a later call can defer a new script.
                                browser.LoadingStateChanged -= _loadingStateChangedHandler;
                                _loadingStateChangedHandler = null;
                            }
                        }
                    }
                    );
            }

            // Stop then Start restarts the one-second countdown, so the script waits until loading
            // events have been quiet for a full second.
            _invokeJSTimer.Stop();
            _invokeJSTimer.Start();
        }

        /// <summary>
        /// Hides a BrowserWindow. It calls the hide function of the native UI 
        /// </summary>
        /// <param name="desc">the BrowserWindow description to be hidden</param>
        public void HideWindow(OzBrowserWindowDescription desc)
        {
            OzBrowserWindowCEF w = (OzBrowserWindowCEF)desc.Window;
            w.Hide();
        }

        /// <summary>
        /// Creates a new window in case if the browser window is null
        /// </summary>
        /// <param name="desc">BrowserWindow description</param>
        /// <returns>True, if a new window has been already created, False, otherwise</returns>
        private Boolean createNewWindow(OzBrowserWindowDescription desc)
        {
            // A null window and a destroyed window both lead to a new window. The caller then
            // skips the show logic, because CreateWindow already shows the window.
            if (desc.Window == null)
            {
                this.CreateWindow(desc);
                return true;
            }

            if (desc.Window.IsDestroyed)
            {
                this.CreateWindow(desc);
                return true;
            }

            return false;

        }

        /// <summary>
        /// Shows a BrowserWindow. It calls the show function of the native UI 
        /// </summary>
        /// <param name="desc">BrowserWindowDescription instance that holds the window's metrics</param>
        public void ShowWindow(OzBrowserWindowDescription desc)
        {
            // if the window is already destroyed for some reason, e.g. due to page reset
            // create a new one
            if (this.createNewWindow(desc) == true)
                return;

            OzBrowserWindowCEF w = (OzBrowserWindowCEF)desc.Window;
            // Snapping is turned off before resizing, so the window lands exactly at the described
            // position.
            w.EnableSnap = false;

            w.Tag = desc;
           

            
            
            // Position and size events are detached while the window is resized and corrected, so
            // these programmatic moves are not reported to the host as user changes.
            desc.UnSubscribeWindow();

            // resize browser window
            w.ShowAndSize(desc);
            OzNativeScreenHelper.Instance.CorrectWindowPositionAndSize(desc);

            desc.SubscribeWindow();          

           
            // show browser window in front of other windows and activate it            
            w.BringUpAndActivate();


            // ShowWindow reloads only if the normalized URLs differ. This keeps the current page
            // state when the same page is shown again.
            if (isSamePage(w.ChromeBrowser.Address, desc.URL))
            {
                return;
            }

            // load window content
            LoadURL(desc, desc.URL);


            
        }

        private static bool isSamePage(string currentUrl, string targetUrl)
        {
            string normalizedCurrentUrl = normalizeUrlForComparison(currentUrl);
            string normalizedTargetUrl = normalizeUrlForComparison(targetUrl);

            return string.Equals(normalizedCurrentUrl, normalizedTargetUrl, StringComparison.OrdinalIgnoreCase);
        }

        private static string normalizeUrlForComparison(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            // Cache-busting and page-view markers are stripped first, so two URLs that differ only
            // in those compare equal.
            string normalized = CyneTraStrings.NoCacheRandomStringRemove(CyneTraStrings.NoCacheRandomStringRemove(url));

            // The fragment is cut before the query is split. Without this, "#x" would stay glued
            // to the last query part.
            int fragmentStart = normalized.IndexOf('#');
            if (fragmentStart >= 0)
            {
                normalized = normalized.Substring(0, fragmentStart);
            }

            int queryStart = normalized.IndexOf('?');
            if (queryStart < 0)
            {
                return normalized;
            }

            string baseUrl = normalized.Substring(0, queryStart);
            string query = normalized.Substring(queryStart + 1);

            // Query parts are sorted case-insensitively, so "?b=1&a=2" and "?A=2&b=1" normalize to
            // the same string. Empty parts from "&&" or a trailing "&" are dropped.
            string[] orderedQueryParts = query
                .Split(new[] { '&' }, StringSplitOptions.None)
                .Where(part => !string.IsNullOrEmpty(part))
                .Where(part => !isVolatileQueryParameter(part))
                .OrderBy(part => part, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            // If every parameter was volatile or empty, the "?" is dropped too, so "page?save=1"
            // equals "page".
            if (orderedQueryParts.Length == 0)
            {
                return baseUrl;
            }

            return baseUrl + "?" + string.Join("&", orderedQueryParts);
        }

        private static bool isVolatileQueryParameter(string queryPart)
        {
            int separatorIndex = queryPart.IndexOf('=');
            string parameterName = separatorIndex >= 0
                ? queryPart.Substring(0, separatorIndex)
                : queryPart;

            // These parameter names are ignored when comparing pages, with or without a value
            // ("save" and "save=1" both match).
            return string.Equals(parameterName, "savewindowid", StringComparison.OrdinalIgnoreCase)
                || string.Equals(parameterName, "save", StringComparison.OrdinalIgnoreCase)
                || string.Equals(parameterName, "slave", StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Closes (destroys) a BrowserWindow. It calls the close function of the native UI 
        /// </summary>
        /// <param name="desc">the BrowserWindow description to be closed</param>
        public void CloseWindow(OzBrowserWindowDescription desc)
        {
            OzBrowserWindowCEF w = (OzBrowserWindowCEF)desc.Window;

            // A description with no window is a no-op, so closing twice does nothing.
            if (w == null)
                return;
            
            
            w.Close();
        }

        /// <summary>
        /// Reloads a BrowserWindow. 
        /// </summary>
        /// <param name="desc">the BrowserWindow description to be reloaded</param>
        public void ReloadWindow(OzBrowserWindowDescription desc)
        {
            OzBrowserWindowCEF w = (OzBrowserWindowCEF)desc.Window;

            // Reload(true) bypasses the cache. A missing, destroyed or uninitialized browser is
            // skipped silently.
            if (w != null && !w.IsDestroyed && w.IsBrowserInitialized)
                w.ChromeBrowser.Reload(true);
        }


        /// <summary>
        /// Set a default template
        /// </summary>
        /// <param name="desc">BrowserWindow description to be set default.</param>
        public void SetDefaultWindow(OzBrowserWindowDescription desc)
        {
            
            this.DefaultWindow = desc;

            
        }

#endregion

#region Browser event handling interface

        /// <summary>
        /// This event occurs when a BrowserWindow has been activated
        /// </summary>
        public event EventHandler<OzEventArgs<OzBrowserWindowDescription>> OnWindowActivated;

        /// <summary>
        /// This event occurs when a BrowserWindow has been moved or resized. The event returns the BrowserWindow description that describes the new location and size.
        /// Returns:
        /// * position of the window
        /// * size of the window
        /// </summary>
        public event EventHandler<OzEventArgs<OzBrowserWindowDescription>> OnWindowPositionOrSizeChanged;

        /// <summary>
        /// This event occurs when a BrowserWindow has been closed. The event returns the BrowserWindow description that describes the window.
        /// Returns:
        /// * the closed window description
        /// </summary>
        public event EventHandler<OzEventArgs<OzBrowserWindowDescription>> OnWindowClosed;

        /// <summary>
        /// This event occurs if a HTML element is clicked on a web page loaded in the browser gui
        /// The event returns the HTML element that has clicked.
        /// Returns:
        /// * the name of the clicked element
        /// </summary>
        public event EventHandler<OzEventArgs<String>> OnHTMLElementClicked;

        /// <summary>
        /// This event occures when browser can not load given url. It occures also if SSL certificate error encountered.
        /// Returns:
        /// * Error code
        /// * URL 
        /// </summary>
        public event EventHandler<OzEventArgs<OzBrowserWindowDescription, string, string>> OnPageLoadError;


        /// <summary>
        /// This event occurs message sent by the HTML page.
        /// </summary>
        public event EventHandler<OzEventArgs<OzBCM>> OnBrowserCallback;

        /// <summary>
        /// This event occurs when browser begins to navigate URL.
        /// </summary>
        public event EventHandler<OzEventArgs<String>> OnNavigatingTo;

        /// <summary>
        /// This event is triggered when the loading state has changed. This will be fired twice. Once when loading is initiated and once when loading is completed.
        /// To check actual state of loading getter IsLoading should be used
        /// </summary>
        public event EventHandler OnLoadingStateChanged;
        
        /// <summary>
        /// Signup CEF browser window object for specific native events
        /// </summary>
        /// <param name="w">OzBrowserWindowCEF instance</param>
        /// <param name="desc">BrowserWindow description related to w parameter</param>
        private void signupForWindowEvents(OzBrowserWindowCEF w, OzBrowserWindowDescription desc)
        {
     

            // Each window carries its description in Tag, and every handler maps sender back to
            // the description through it. Tag must be set before any event can fire.
            w.Tag = desc; // set browser window description as tag so it can be retrieved in event handlers
                
            desc.Window = (IOzNativeUIWindow)w;

            // Closed is not removed in signOffWindowEvents; FormClosedHandler detaches itself
            // instead.
            w.Closed += FormClosedHandler;           
            
            
            // closing event signup
            w.Closing += W_Closing;

          
            // java script custom events signup
            w.OnBrowserCallback += Form_OnBrowserCallback;
            w.OnWindowActivated += W_OnWindowActivated;
            w.OnPageLoadError += w_OnPageLoadError;

            desc.OnWindowPositionOrSizeChanged += Desc_OnWindowPositionOrSizeChanged;

        }

        // Signoff all events from window
        private void signOffWindowEvents(OzBrowserWindowCEF w)
        {
            
            w.Closing -= this.W_Closing;
          
            // java script custom events signoff
            w.OnBrowserCallback -= this.Form_OnBrowserCallback;
            w.OnWindowActivated -= this.W_OnWindowActivated;
            w.OnPageLoadError -= w_OnPageLoadError;


            var bwd = w.Tag as OzBrowserWindowDescription;
            if (bwd != null)
            {
                // The description handler is removed through Tag, so Tag must still hold the
                // description when Closing runs. It is cleared later, in CallOnWindowClosed.
                bwd.OnWindowPositionOrSizeChanged -= this.Desc_OnWindowPositionOrSizeChanged;
            }
        }

       
        /// <summary>
        /// Handles the OzEventArgs raised by a a OzBrowserWindow instance 
        /// </summary>
        private void W_OnWindowActivated(object sender, OzEventArgs<IOzNativeUIWindow> e)
        {
            OnWindowActivated.Raise(this,
                                    new OzEventArgs<OzBrowserWindowDescription>((sender as OzBrowserWindowCEF).Tag as OzBrowserWindowDescription));
        }


        /// <summary>
        /// Every time a window gets resized or moved it calls this instance
        /// </summary>
        /// <param name="sender">OzBrowserWindowDescription instance</param>
        /// <param name="e">EventArgs instance</param>
        private void Desc_OnWindowPositionOrSizeChanged(object sender, System.EventArgs e)
        {
   

            OzBrowserWindowDescription desc = sender as OzBrowserWindowDescription;

            if (desc != null)
            {

                this.CallOnWindowPositionChanged(desc);
            }
        }

        
        /// <summary>
        /// This function should be called every time an OzBrowserWindowDescription have been changed
        /// </summary>
        /// <param name="desc"></param>
        private void CallOnWindowPositionChanged(OzBrowserWindowDescription desc)
        {

            OnWindowPositionOrSizeChanged.Raise(this, new OzEventArgs<OzBrowserWindowDescription>(desc));
        }


        /// <summary>
        /// This event handler is triggered when a native window is closed
        /// </summary>
        /// <param name="sender">an OzBrowserWindowCEF instance</param>
        /// <param name="e">empty event args</param>
        private void FormClosedHandler(object sender, EventArgs e)
        {
            Window w = (Window)sender;
            OzBrowserWindowDescription desc = (OzBrowserWindowDescription)w.Tag;

            // The handler detaches itself, so the closed event is raised once per window.
            w.Closed -= FormClosedHandler;

            this.CallOnWindowClosed(desc);
        }

        /// <summary>
        /// This event handler is triggered when an OzBrowserWindowDescription instance has been closed.
        /// It raises the OnWindowClosed event.
        /// </summary>
        /// <param name="desc">BrowserWindowDescription instance that has been closed.</param>
        private void CallOnWindowClosed(OzBrowserWindowDescription desc)
        {

            // Host handlers run while desc.Window is still set; only afterwards is the link
            // cleared. The order matters for handlers that read desc.Window.
            OnWindowClosed.Raise(this, new OzEventArgs<OzBrowserWindowDescription>(desc));
            desc.Window.Tag = null; // release memory            
            desc.Window = null;            
        }


        /// <summary>
        /// This event handler is triggered when an OzBrowserWindowCEF instance is about to be closed. (Called when user press the red X button)
        /// </summary>
        /// <param name="sender">an OzBrowserWindowCEF instance</param>
        /// <param name="e">empty event args</param>
        private void W_Closing(object sender, CancelEventArgs e)
        {
            
            

            Window w = (Window)sender;



            // Only W_Closing reads CanClose; Close() from CloseWindow also passes through here and
            // can be turned into a minimize.
            bool canClose = ((OzBrowserWindowDescription)w.Tag).CanClose;

            // if the window has its CanClose property set to false
            // cancel the closing and minimize the window
            if (canClose == false)
            {
                // A window that may not close is minimized instead, and its events stay attached.
                w.WindowState = System.Windows.WindowState.Minimized;
                e.Cancel = true;
                return;
            }
            else
            {
                e.Cancel = false;
                // Events are removed only when the close is allowed, so a cancelled close keeps
                // the window fully wired.
                this.signOffWindowEvents((OzBrowserWindowCEF)w);            
            }


            
        }


        /// <summary>
        /// Triggered when an HTML page invokes an web api call and calls OnHTMLElementClicked in api function
        /// </summary>
        /// <param name="sender">OzBrowserWindowCEF instance</param>
        /// <param name="e">OzEventArgs with a string value that carries an url or identifier of HTML element</param>
        private void Form_OnHTMLElementClicked(object sender, OzEventArgs<String> e)
        {
            this.CallOnHTMLElementClicked(e.Item);
        }

        /// <summary>
        /// Calls when an HTML Element clicked
        /// </summary>
        /// <param name="URL"></param>
        private void CallOnHTMLElementClicked(String URL)
        {
            OnHTMLElementClicked.Raise(this, new OzEventArgs<String>(URL));
        }


        /// <summary>
        /// Triggered when an HTML when page is loading after start navigating on URL.
        /// </summary>
        /// <param name="sender">OzBrowserWindowCEF instance</param>
        /// <param name="e">OzEventArgs with a string value that carries an url or identifier of HTML element</param>
        private void Form_OnNavigatingTo(object sender, OzEventArgs<String> e)
        {
            this.CallOnNavigatingTo(e.Item);
        }


        /// <summary>
        /// Triggered when chould be redirected to another URL.
        /// </summary>
        /// <param name="URL"></param>
        private void CallOnNavigatingTo(String URL)
        {
            OnNavigatingTo.Raise(this, new OzEventArgs<String>(URL));
        }

        /// <summary>
        /// This function calls OnPageLoadError
        /// </summary>
        /// <param name="sender">Object of OzBrowserWindowCEF</param>
        /// <param name="e">OzEventArgs with a two string values. The first is the error code and the second is URL.</param>
        private void w_OnPageLoadError(object sender, OzEventArgs<string, string> e)
        {
            // Load errors from a window already detached from its description (Tag cleared) are
            // dropped instead of being raised with a null description.
            OzBrowserWindowCEF w = sender as OzBrowserWindowCEF;
            if (w == null)
                return;

            OzBrowserWindowDescription bwd = w.Tag as OzBrowserWindowDescription;
            if (bwd == null)
                return;

            OnPageLoadError.Raise(this, new OzEventArgs<OzBrowserWindowDescription, string, string>(bwd, e.Item1, e.Item2));
        }

        /// <summary>
        /// Triggered when an HTML page invokes a browser callback
        /// </summary>
        /// <param name="sender">OzBrowserWindowCEF instance</param>
        /// <param name="e">OzEventArgs with a string value that carries an url or identifier of HTML element</param>
        void Form_OnBrowserCallback(object sender, OzEventArgs<OzBCM> e)
        {
            this.CallOnBrowserCallback(e.Item);
        }

        /// <summary>
        /// Calls when an browser callbackgot
        /// </summary>
        /// <param name="browserMessage"></param>
        private void CallOnBrowserCallback(OzBCM browserMessage)
        {

            OnBrowserCallback.Raise(this, new OzEventArgs<OzBCM>(browserMessage));
        }

        /// <summary>
        /// This function calls OnLoadingStateChanged
        /// </summary>
        public void CallOnLoadingStateChanged()
        {
            OnLoadingStateChanged.Raise(this, System.EventArgs.Empty);
        }

#endregion

#region IDisposable Members

        public void Dispose()
        {
            // Only the shared script timer is released here. Windows and their event subscriptions
            // are not touched.
            if (_invokeJSTimer != null)
            {
                _invokeJSTimer.Stop();
                _invokeJSTimer.Dispose();
                _invokeJSTimer = null;
            }

            
        }

#endregion
    }
}
