using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki;
using Ozeki.GUI;

namespace Ozeki
{
    /// <summary>
    /// Item manager to store browser windows of a user.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("UserBrowserWindowManager")]
    [DataContract(Name = "OzBrowserWindowManagerOfUser", Namespace = "Ozeki")]
    public class OzBrowserWindowManagerOfUser : OzItemManager<OzBrowserWindowDescription>
    {
        /// <summary>
        /// Name of the user
        /// </summary>
        [DataMember]
        public string UserName
        {
            // UserName doubles as the item ID, so renaming a user also re-keys the manager; the
            // constructor sets both anyway, and a deserialized manager keeps them equal through
            // this setter.
            get { return _userName; }
            set 
            { 
                ID = value;
                _userName = value;
            }
        }

        /// <summary>
        /// Kept apart from ID so the name reads back unchanged even if ID is reassigned elsewhere.
        /// </summary>
        private string _userName;
        private bool displayed;

        /// <summary>
        /// Two separate locks: _syncDisplay guards showing and closing windows, _syncUpdate guards
        /// changes to the stored collection driven by browser events. Both are created in
        /// InitLoadedOrCreated, so every locking member assumes that has already run.
        /// </summary>
        private object _syncDisplay;
        private object _syncUpdate;

        /// <summary>
        /// Add item to manager
        /// </summary>
        /// <param name="item">Item to add</param>
        /// <param name="eventMode">Mode of the event</param>
        /// <param name="errorMessage">Error message</param>
        /// <returns>True if successful, otherwise false</returns>
        public override bool MasterAdd(OzBrowserWindowDescription item, OzUpdateEventType eventMode, out string errorMessage)
        {
            // Serializes adds with the browser callbacks that remove or update items, which arrive
            // on browser threads.
            lock (_syncUpdate)
            {
                return base.MasterAdd(item, eventMode, out errorMessage);
            }
        }

        /// <summary>
        /// Closes and saves all the windows of a user
        /// </summary>
        /// <param name="defaultwindow">Default window</param>
        public void CloseAndSaveWindows(OzBrowserWindowDescription defaultwindow)
        {
            lock (_syncDisplay)
            {
                foreach (var window in Select().Query())
                {
                    // Marked before the default-window check, so even the skipped default window
                    // is flagged to save; OnWindowClosedCallback then keeps every one of these
                    // windows stored instead of removing it.
                    window.ShouldSave = true;
                    // URLs are compared with the no-cache random part stripped, so a default
                    // window reloaded with a different cache-busting suffix still counts as the
                    // same window and stays open.
                    if (defaultwindow != null && (CyneTraStrings.NoCacheRandomStringRemove(defaultwindow.URL) == CyneTraStrings.NoCacheRandomStringRemove(window.URL)))
                    {
                        continue;
                    }
                    window.ForceClose = true;
                    if (OzFeatureBrowser.Instance.Browser != null)
                    {
                        OzFeatureBrowser.Instance.Browser.CloseWindow(window);
                    }
                }
                // Resetting the flag lets a later DisplayWindows call run its attach step again.
                displayed = false;
            }
        }
        /// <summary>
        /// Close a window of a user
        /// </summary>
        /// <param name="defaultwindow">Default window</param>
        /// <param name="windowID">Window ID</param>
        public void CloseWindow(OzBrowserWindowDescription defaultwindow, String windowID = "")
        {
            List<OzBrowserWindowDescription> windows;

            // An empty or null windowID means every window of the user is closed, not none.
            if (string.IsNullOrEmpty(windowID))
                windows = Select().Query();
            else
                windows = Select().Where(x => x.ID == windowID).Query();

            foreach (var window in windows)
            {
                // Unlike CloseAndSaveWindows, this compares raw URLs, so a default window whose
                // URL differs only in its no-cache suffix will be closed here.
                if (defaultwindow != null && (defaultwindow.URL == window.URL))
                    continue;

                // ShouldSave is left untouched, so a window closed here is removed from the store
                // by OnWindowClosedCallback unless it was already marked to save.
                window.ForceClose = true;

                OzFeatureBrowser.Instance.Browser.CloseWindow(window);
            }
        }

        /// <summary>
        /// Displays the windows of a user
        /// </summary>
        /// <param name="defaultWindow">Default window</param>
        public void DisplayWindows(OzBrowserWindowDescription defaultWindow)
        {
            // Double-checked: the unlocked test skips the lock once the windows are shown, and the
            // locked test stops two callers from both attaching.
            if (displayed)
                return;

            lock (_syncDisplay)
            {
                if (displayed)
                    return;

                foreach (var engine in Select().Query())
                {
                    // Only the stored entry with the default window's ID gets the live window
                    // handle; other stored windows are left as they are.
                    if (engine.ID != defaultWindow.ID)
                        continue;

                    engine.Window = defaultWindow.Window;
                    break;
                }

                displayed = true;
            }
        }

        /// <summary>
        /// Subscribes to the singleton's current Browser only; if Browser is null at this point,
        /// this manager never receives window events, even if a browser is set up later.
        /// </summary>
        private void SignUpForWindowEvents()
        {
            if (OzFeatureBrowser.Instance.Browser == null)
                return;
            OzFeatureBrowser.Instance.Browser.OnWindowClosed += OnWindowClosedCallback;

            OzFeatureBrowser.Instance.Browser.OnWindowPositionOrSizeChanged += OnWindowPositionOrSizeChangedCallback;

            OzFeatureBrowser.Instance.Browser.OnPageLoadError += Browser_OnPageLoadError;
        }

        private void unsubscribeFromEvents()
        {
            if (OzFeatureBrowser.Instance.Browser == null)
                return;
            OzFeatureBrowser.Instance.Browser.OnWindowClosed -= OnWindowClosedCallback;
            OzFeatureBrowser.Instance.Browser.OnWindowPositionOrSizeChanged -= OnWindowPositionOrSizeChangedCallback;
            OzFeatureBrowser.Instance.Browser.OnPageLoadError -= Browser_OnPageLoadError;
        }

        private void OnWindowClosedCallback(object sender, OzEventArgs<OzBrowserWindowDescription> e)
        {
            OzBrowserWindowDescription windowDesc = e.Item;
            // Windows closed during a save-and-close keep their stored description, so they can be
            // restored later; any other closed window is forgotten.
            if (windowDesc.ShouldSave)
                return;

            lock (_syncUpdate)
            {
                // The close event can arrive for a window this user never stored, or after it was
                // already removed.
                if (!ContainsKey(windowDesc.ID))
                    return;

                Remove(windowDesc);
            }
        }

        private void OnWindowPositionOrSizeChangedCallback(object sender, OzEventArgs<OzBrowserWindowDescription> e)
        {
            lock (_syncUpdate)
            {
                OzBrowserWindowDescription windowDesc = e.Item;

                UpdateItem(windowDesc);
            }
        }

        /// <summary>
        /// Item2 is matched as the failed URL. Only the first matching non-default window is
        /// closed, then the loop stops.
        /// </summary>
        private void Browser_OnPageLoadError(object sender, OzEventArgs<OzBrowserWindowDescription, string, string> e)
        {
            foreach (var window in Select().Query())
            {
                if (window.URL != e.Item2 || window == OzFeatureBrowser.Instance.Browser.DefaultWindow)
                    continue;

                // CanClose and ForceClose are both set, so the window closes even if it would
                // otherwise refuse.
                window.CanClose = true;
                window.ForceClose = true;
                OzFeatureBrowser.Instance.Browser.CloseWindow(window);
                return;
            }
        }

        /// <summary>
        /// Creates an instanec of a OzBrowserWindowManagerOfUser class
        /// </summary>
        public OzBrowserWindowManagerOfUser()
        {
            
        }

        /// <summary>
        /// Creates an instanec of a OzBrowserWindowManagerOfUser class
        /// </summary>
        /// <param name="userName">Name of the user</param>
        public OzBrowserWindowManagerOfUser(string userName) : this()
        {
            ID = userName;
            UserName = userName;
            Name = userName;
            // Persists under Browsers/Users/<user> with the "Window_" prefix; OnDeserialized
            // repeats this, because a loaded manager never passes through this constructor.
            MakePersistent("Browsers", "Users", UserName, "Window_");
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            MakePersistent("Browsers", "Users", UserName, "Window_");
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // Runs for both loaded and new managers, so the lock objects and the displayed flag
            // never depend on serialized state.
            displayed = false;

            _syncDisplay = new object();
            _syncUpdate = new object();

            // Registers this manager as the default store for window descriptions; the last
            // manager to be loaded or created is the one that stays registered.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzBrowserWindowDescription), this, true);

            SignUpForWindowEvents();
        }

        protected override void SafeDispose()
        {
            // Unsubscribes before base disposal so the browser stops calling into a disposed
            // manager.
            unsubscribeFromEvents();
            base.SafeDispose();
        }

    }

    /// <summary>
    /// Item manager to store the windows of the browser
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("BrowserWindowManager")]
    [DataContract(Name = "OzBrowserWindowManager", Namespace = "Ozeki")]
    public class OzBrowserWindowManager : OzItemManager<OzBrowserWindowManagerOfUser>
    {
        /// <summary>
        /// Displays the windows of a user
        /// </summary>
        /// <param name="userName">Name of the user</param>
        /// <param name="defaultWindow">Default window</param>
        public void DisplayWindows(string userName, OzBrowserWindowDescription defaultWindow)
        {
            // All per-user operations share one static lock, so finding or creating a user manager
            // can't race with closing that user's windows.
            lock (_sync)
            {
                var manager = findOrCreateBrowserWindowManager(userName);
                // The passed window is always stored, so the user's manager knows it afterwards.
                if (manager.FirstOrDefault(x => x.WindowID == defaultWindow.WindowID) == null)
                {
                    manager.Add(defaultWindow);
                }
                manager.DisplayWindows(defaultWindow);
            }
        }

        private OzBrowserWindowManagerOfUser findOrCreateBrowserWindowManager(string userName)
        {
            // Looked up by UserName instead of by key; a missing user gets a new, persistent
            // manager.
            var manager = Select().Where(x => x.UserName == userName).First();
            if (manager == null)
            {
                manager = new OzBrowserWindowManagerOfUser(userName);
                Add(manager);
            }

            return manager;
        }

        /// <summary>
        /// Creates new windows
        /// </summary>
        /// <param name="userName">Name of the user</param>
        /// <param name="windowDesc">Window description</param>
        public void CreateOrLoadWindow(string userName, OzBrowserWindowDescription windowDesc, bool shouldOpenWindow = true)
        {
            OzLoggerAdvanced.LogDebug("AddWindow");
            OzLoggerAdvanced.LogDebug("userName: " + userName);

            lock (_sync)
            {
                var manager = findOrCreateBrowserWindowManager(userName);
                if (manager == null)
                {
                    OzLoggerAdvanced.LogDebug("manager is null, return");
                    return;
                }

                var window = manager.FirstOrDefault(x => x.WindowID == windowDesc.WindowID);
                if (window == null)
                {
                    OzLoggerAdvanced.LogDebug("CreateWindow");
                    manager.Add(windowDesc);
                    if (shouldOpenWindow)
                    {
                        OzFeatureBrowser.Instance.Browser.CreateWindow(windowDesc);
                    }
                }
                else
                {
                    if (shouldOpenWindow)
                    {
                        OzLoggerAdvanced.LogDebug("ShowWindow");
                        OzFeatureBrowser.Instance.Browser.ShowWindow(window);
                    }
                }
            }
        }

        /// <summary>
        /// Closes and saves all the windows of all user
        /// </summary>
        /// <param name="userName">Name of the user</param>
        /// <param name="defaultwindow">Default window</param>
        public void CloseAndSaveWindows(string userName, OzBrowserWindowDescription defaultwindow)
        {
            lock (_sync)
            {
                var manager = FindManagerOfUser(userName);
                manager?.CloseAndSaveWindows(defaultwindow);
            }
        }

        /// <summary>
        /// Close a certain windo of a user
        /// </summary>
        /// <param name="userName">Name of the user</param>
        /// <param name="hostwindowID">Host window ID</param>
        /// <param name="defaultwindow">Default window</param>
        public void CloseWindow(String userName, String hostwindowID, OzBrowserWindowDescription defaultwindow)
        {
            lock (_sync)
            {
                var manager = FindManagerOfUser(userName);
                manager?.CloseWindow(defaultwindow, hostwindowID);
            }
        }

        /// <summary>
        /// Close a certain window
        /// </summary>
        /// <param name="hostwindowID">Host window ID</param>
        /// <param name="defaultwindow">Default window</param>
        public void CloseWindow(String hostwindowID, OzBrowserWindowDescription defaultwindow)
        {
            lock (_sync)
            {
                foreach (var manager in Select().Query())
                {
                    // A window ID is searched for in every user's manager, so each user holding
                    // that ID has it closed.
                    if (manager.ContainsKey(hostwindowID))
                    {
                        manager.CloseWindow(defaultwindow, hostwindowID);
                    }
                }
            }
        }

        /// <summary>
        /// Find the manager of a user
        /// </summary>
        /// <param name="userName">Name of the user</param>
        /// <returns>The manager of the user</returns>
        public OzBrowserWindowManagerOfUser FindManagerOfUser(string userName)
        {
            return Select().Where(x => x.UserName == userName).First();
        }

        /// <summary>
        /// Singleton of the class.
        /// </summary>
        public static OzBrowserWindowManager Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzBrowserWindowManager();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Singleton of the class.
        /// </summary>
        private OzBrowserWindowManager()
        {
            // Unique names per user manager, since Name is set to the user name.
            AddConstraint_UniqueName();
            MakePersistent("Browsers", "Browser_");
        }

        private static OzBrowserWindowManager _instance;

        private static readonly object _sync = new();
    }

    /// <summary>
    /// System functions of the HTML browser. Use Device GUI for rich visual interface
    /// </summary>
    [OzA_NiceTypeName("Browser")]
    public class OzFeatureBrowser : OzFeature
    {
        /// <summary>
        /// Set the provider type before calling initialize.
        /// </summary>
        public static Type BrowserProviderType;

        /// <summary>
        /// Device HTML browser instance. To create a browser, configure the advanced browser BrowserProviderType.
        /// </summary>
        public IOzBrowserWindow Browser { get; private set; }

        /// <summary>
        /// Sets up the browser
        /// </summary>
        /// <returns>Feature browser</returns>
        public OzFeatureBrowser Setup()
        {
            // Setup does nothing without a provider type; DoInitialize then logs a warning and
            // skips Initialize because _configured stays false.
            if (BrowserProviderType==null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "Please define a borwser provider type in the setup.");
                return this;
            }
            // The provider type must have a public parameterless constructor and implement
            // IOzBrowserWindow, or this call throws.
            Browser = (IOzBrowserWindow)Activator.CreateInstance(BrowserProviderType);
            _configured = true;
            return this;
        }

        private bool _configured;

        /// <inheritdoc />
        protected override void DoInitialize()
        {
            base.DoInitialize();

            if (!_configured)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "Cannot initilize the browser windows. It was not configured.");
                return;
            }
            Browser.Initialize();
        }

        /// <inheritdoc />
        protected override void DoStop()
        {
            if (Browser!=null)
            {
                Browser.Dispose();
                // Cleared so the browser-null checks elsewhere treat a stopped feature as having
                // no browser.
                Browser = null;
            }
            base.DoStop();
        }

        /// <summary>
        /// Instance of the class.
        /// </summary>
        public static OzFeatureBrowser Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;
                    _instance = new OzFeatureBrowser();
                    return _instance;
                }
            }
        }

        private OzFeatureBrowser()
        {
            _configured = false;
        }

        private static OzFeatureBrowser _instance;
        private static readonly object _sync = new object();
    }

}
