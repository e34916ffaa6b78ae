/*
 * Base class for a web-desktop application hosted by the server. It supplies the app's name,
 * branding and URLs, builds its sitemap node, menu, title bar and toolbar, and tracks which HTTP
 * sessions have it open. Starting runs InitLogSource, CreateApp and CreatePages in that order,
 * then SafeStart, whose flag keeps StartApp from running twice per start. Stopping runs StopApp,
 * clears that flag, stops the base and finally runs DestroyApp. Subclasses customise it by
 * overriding the virtual name, label, page and lifecycle hooks, while the sealed init, start and
 * stop methods keep that order fixed. The session list is created during init and must exist
 * before any session is registered.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki;
using Ozeki.ThirdParty;

namespace Ozeki
{
    [OzA_NiceTypeName("App", Plural = "Apps")]
    [OzA_Icon("OzApp_icon.svg")]
    [DataContract(Name = "OzApp", Namespace = "Ozeki")]
    public class OzApp : OzC, IOzSingleInstance
    {
        public const string CPU_icon = "OzApp_icon.svg";

        /// <summary>
        /// Caches for the derived names below. Each is computed from AppName on first use and then
        /// kept, so a later change in what AppName returns does not update it. An empty result is
        /// not cached and is recomputed on the next read.
        /// </summary>
        private string _nameAsValidFileName;
        private string _nameUrlEncoded;

        /// <summary>
        /// Set by CreateShortCut to the last shortcut it built.
        /// </summary>
        public OzDesktopShortcut ShortCut;

        /// <summary>
        /// The consumer an application sets up to write its log (e.g. to a file of its own).
        /// </summary>
        [NonSerialized]
        protected OzLogConsumer LogConsumer;

        /// <summary>
        /// Virtual identity hooks for subclasses to override. AppName feeds the sitemap node name
        /// and prefix, the URLs, the shortcut file name and the cached names.
        /// </summary>
        public virtual string ProductCode
        {
            get
            {
                return "UNDEFI";
            }
        }

        public virtual string AppName
        {
            get
            {
                return "Untitled App";
            }
        }

        /// <summary>
        /// Builds the object name from AppName with spaces turned into underscores, e.g. "Untitled
        /// App" becomes "Untitled_App".
        /// </summary>
        public override string CreateName(Type t)
        {
            return AppName.Replace(" ", "_");
        }

        public string NameAsValidFileName
        {
            get
            {
                if (string.IsNullOrEmpty(_nameAsValidFileName))
                {
                    _nameAsValidFileName = CyneTraStrings.MakeValidFileName(AppName);
                }

                return _nameAsValidFileName;
            }
        }

        public string NameUrlEncoded
        {
            get
            {
                if (string.IsNullOrEmpty(_nameUrlEncoded))
                {
                    _nameUrlEncoded = OzHttpUtility.UrlEncode(AppName);
                }

                return _nameUrlEncoded;
            }
        }

        public virtual string BrandName
        {
            get
            {
                return Labeling.BrandNameLabeled;
            }
        }

        public virtual string Slogen
        {
            get
            {
                return Labeling.ProductSlogen;
            }
        }

        public virtual OzGPC Title
        {
            get
            {
                // Links the displayed name (label or AppName) to HomeURL, which is rebuilt with a
                // new no-cache suffix each time this property is read.
                return new OzGPC_Hyperlink(HomeURL, AppNameLabel());
            }
        }

        public virtual string Icon
        {
            get
            {
                return CPU_icon;
            }
        }

        public virtual OzDesktopShortcut CreateShortCut()
        {
            // The visible name uses the labelled product name, while the shortcut file and the
            // referred URL use the raw AppName.
            OzDesktopShortcut sh = new OzDesktopShortcut();
            sh.Name = AppNameLabel();
            sh.ShortcutFile = AppName;
            sh.ReferredURL = GetAppReferredURL();
            sh.SRC = Icon;
            ShortCut = sh;
            return sh;
        }

        public string GetAppReferredURL()
        {
            // Opens the desktop page with this app selected by its URL-encoded AppName.
            return "/?a=Desktop&AppName=" + CyneTraStrings.UrlEncode(AppName);
        }


        public const string PageName_File = "File";
        public const string PageName_Home = "Home";
        public const string PageName_About = "About";
        public const string PageName_Events = "Events";
        public const string PageName_Settings = "Settings";
        public const string PageName_Help = "Help";
        public const string PageName_Advanced = "Advanced";
        public const string PageName_Preferences = "Preferences";
        
        /// <summary>
        /// Returns the explicitly set labeling, or else DefaultLabel(). With the default hook that
        /// is null, so the *Label methods below fall back to the built-in names.
        /// </summary>
        public OzAppLabeling Labels
        {
            get
            {
                if (_labeling != null)
                {
                    return _labeling;
                }

                return DefaultLabel();
            }

            set
            {
                _labeling = value;
            }
        }
        private OzAppLabeling _labeling;

        protected virtual OzAppLabeling DefaultLabel()
        {
            return null;
        }

        /// <summary>
        /// Prefers the labeling's brand name; a null labeling or a null or empty BrandName falls
        /// back to the BrandName property. AppNameLabel and SlogenLabel follow the same rule for
        /// ProductName and ProductSlogen, e.g. a labeling whose ProductName is "" still yields
        /// AppName.
        /// </summary>
        public string BrandNameLabel()
        {
            if (Labels == null)
            {
                return BrandName;
            }
            else if (string.IsNullOrEmpty(Labels.BrandName))
            {
                return BrandName;
            }
            else
            {
                return Labels.BrandName;
            }
        }

        public string AppNameLabel()
        {
            if (Labels == null)
            {
                return AppName;
            }
            else if (string.IsNullOrEmpty(Labels.ProductName))
            {
                return AppName;
            }
            else
            {
                return Labels.ProductName;
            }
        }

        public string SlogenLabel()
        {
            if (Labels == null)
            {
                return Slogen;
            }
            else if (string.IsNullOrEmpty(Labels.ProductSlogen))
            {
                return Slogen;
            }
            else
            {
                return Labels.ProductSlogen;
            }
        }

        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.Visible;
        }

        public virtual string HomeURL
        {
            get
            {
                // The app name is URL-encoded into the path segment, followed by the Home action
                // and a random no-cache string, so the URL is rebuilt on every read.
                return "/" + OzHttpUtility.UrlEncode(AppName) + "/?a=Home" + CyneTraStrings.NoCacheRandomString();
            }
        }

        /// <summary>
        /// Indicate following:
        /// The app is interested in instance selection. 
        /// </summary>
        public virtual bool IsMultiInstance()
        {
            return false;
        }

        /// <summary>
        /// The instances will be selected by URL. 
        /// The pattern will be matched agains the HTTP_URL retrived by the webserver.
        /// </summary>
        public virtual string InstanceMatchPattern()
        {
            // An empty pattern makes GetMatchedURL return an empty string, so instances created
            // for this app carry no URL.
            return string.Empty;
        }
        
        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.Virtual;
            }
        }

        public virtual OzItemManager<OzConf> GetConfigManager()
        {
            return null;
        }

        public override OzThreadingModel ThreadModel()
        {
            return OzThreadingModel.Centeral;
        }


        protected override void SafeDispose()
        {
            Stop();
            base.SafeDispose();
        }

        public virtual bool CanInstallOnDesktop
        { 
            get; 
            set; 
        }

        public virtual bool CanInstallInStartMenu
        { 
            get; 
            set; 
        }

        public string StartmenuSubfolder       
        {  
            get; 
            set;  
        }

        /// <summary>
        /// Hook run from RegisterSession whenever a session registers while the list is empty, i.e.
        /// on the first open after start and again after every session has left.
        /// </summary>
        protected virtual void FirstOpenAfterStart()
        { 
        
        }



        /// <summary>
        /// IDs of HTTP sessions that currently have the app open. The list is created in
        /// PerformInitLoadedOrCreated, guarded by locking the list itself, and holds no duplicates.
        /// </summary>
        private List<string> Sessions;

        public void RegisterSession(OzHttpSession session)
        {
            lock (Sessions)
            {
                // FirstOpenAfterStart runs inside the lock and before the ID is added, so other
                // sessions registering at the same moment wait until it returns.
                if(Sessions.Count == 0)
                {
                    FirstOpenAfterStart();
                }
                
                if (!Sessions.Contains(session.ID))
                {
                    Sessions.Add(session.ID);
                }
            }
        }

        public void UnRegisterSession(string sessionID)
        {
            lock (Sessions)
            {
                // Unregistering a listed session also removes this app's instances from that
                // session's desktop; an unknown ID removes nothing.
                if (Sessions.Contains(sessionID))
                {
                    Sessions.Remove(sessionID);
                    RemoveFromDesktop(sessionID); 
                }

                // Checked even when the ID was not listed, so an unregister while the list is
                // already empty still calls DesktopClose.
                if (Sessions.Count == 0)
                {
                    DesktopClose();
                }
            }
        }

        /// <summary>
        /// Removes this app's instances from the desktop of every registered session, leaving the
        /// session list itself unchanged.
        /// </summary>
        public void RemoveFromDesktops()
        {
            lock (Sessions)
            {
                foreach (var session in Sessions)
                {
                    RemoveFromDesktop(session);
                }
            }
        }

        private void RemoveFromDesktop(string sessionID)
        {
            // Matches on both the executing app reference and the session ID, so instances of
            // other apps in the same session are kept.
            OzApplicationInstance_Manager.Instance.Remove(x => x.ExecutingApp == this && x.SessionID == sessionID);
        }

        private OzGPC_TaskbarContainer GetTaskbar(string sessionID)
        {
            // Looks up the session container registered as "Statusbar", then that session's
            // component map, and returns the component stored under "-" if it is a taskbar. A
            // missing container or session yields null.
            OzGPC_SessionContainer componentContainer = OzSiteMap.Instance.GetComponent("Statusbar") as OzGPC_SessionContainer;
            if (componentContainer == null)
            {
                return null;
            }

            ConcurrentDictionary<string, OzSessionGPCInstance> gpcInstancesByName = null;
            if (componentContainer.SessionGpcInstancesByURL.TryGetValue(sessionID, out gpcInstancesByName))
            {
                // The ConcurrentDictionary indexer throws KeyNotFoundException if the session's
                // map has no "-" entry.
                OzSessionGPCInstance taskbarSessionGPCInstance = gpcInstancesByName["-"];
                return taskbarSessionGPCInstance.GPC as OzGPC_TaskbarContainer;
            }

            return null;
        }
        
        protected virtual void DesktopClose()
        { 
        }

        #region Uninstall
        public virtual void Uninstall()
        {
            RemoveIconFromDesktop();
            RemoveEntryInStartMenu();
        }

        private void RemoveIconFromDesktop()
        {          
        }

        private void RemoveEntryInStartMenu()
        {            
        }
#endregion

        protected OzGPC_Toolbar Toolbar;


        public event EventHandler<OzEventArgs<OzHttpSession>> OnClose;
        
        /// <summary>
        /// Subscribers to OnClose are notified before the running-app manager is asked to stop this
        /// app for the session.
        /// </summary>
        public void Close(OzHttpSession session)
        {
            CallOnClose(session);
            OzAppMan_Running.Instance.StopIfRunning(session, this);            
        }

        private void CallOnClose(OzHttpSession session)
        {
            OnClose.Raise(this, new OzEventArgs<OzHttpSession>(session));
        }

        public override bool IsReadyForFriendship()
        {
            return false;
        }

        protected override bool IsResetLogWhenCreated()
        {
            return false;
        }


        #region GUI

        public OzGSN AppSitemap
        {
            get;
            set;
        }
        
        /// <summary>
        /// Order matters: CreateRootPage sets AppSitemap, which the menu and toolbar steps use, and
        /// SetupAccess runs only after the pages, menu and toolbar buttons exist.
        /// </summary>
        public virtual void CreatePages()
        {                                   
            CreateRootPage();
            CreateGuiPages();
            
            CreateRootMenu();

            CreateToolbarButtons();

            SetupAccess();
        }


        protected virtual void CreateRootPage()
        {
            // Adds a visible sitemap node named after AppName, with AppName as its prefix, and
            // grants the Administrators group access. The title bar and toolbar are attached only
            // after this node exists.
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Visible, "");
            AppSitemap.Prefix = AppName;
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);

            CreateTitleBar();
            CreateToolbar();            
        }

        protected virtual void CreateGuiPages()
        {
        }

        protected virtual void SetupAccess()
        { 
        
        }

        public void SelectInstance(OzHttpRequestParamsBasic r)
        {
            // Builds a default instance for the request's session and adds it to the instance
            // manager, where RemoveFromDesktop later finds it by app and session ID.
            OzApplicationInstance instance = CreateApplicationInstance(r);
            OzApplicationInstance_Manager.Instance.Add(instance);
        }

        protected virtual OzApplicationInstance CreateApplicationInstance(OzHttpRequestParamsBasic r, OzApplicationInstanceType type = OzApplicationInstanceType.Default)
        {
            OzApplicationInstance instance = null;
            // Only the Connection type selects the connection subclass; every other value gives a
            // plain instance.
            if (type == OzApplicationInstanceType.Connection)
            {
                instance = new OzApplicationInstance_Connection();
            }
            else
            {
                instance = new OzApplicationInstance();
            }
            instance.Name = AppNameLabel();
            instance.Icon = Icon;
            instance.ExecutingApp = this;
            instance.SessionID = r.Session.ID;
            instance.URL = GetMatchedURL(r);
            return instance;
        }

        /// <summary>
        /// Returns the first match of InstanceMatchPattern in the request's "HTTP URL" parameter.
        /// It returns an empty string when the pattern is empty, the parameter is missing, nothing
        /// matches or the regex throws. Example: the pattern "^/Demo/\d+" against "/Demo/42/page"
        /// returns "/Demo/42".
        /// </summary>
        public virtual string GetMatchedURL(OzHttpRequestParamsBasic r)
        {
            string pattern = InstanceMatchPattern();
            if (string.IsNullOrEmpty(pattern))
            {
                return string.Empty;
            }

            String url = null;
            if (r.RequestParamList.TryGetValue("HTTP URL", out url) == false)
            {
                return string.Empty;
            }

            try
            {
                // An invalid pattern throws here; the exception is logged and the method falls
                // through to the empty result.
                var regEx = new System.Text.RegularExpressions.Regex(pattern);
                var matchCol = regEx.Matches(url);
                if (matchCol.Count > 0)
                {
                    return matchCol[0].Value;
                }
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(LogSource, e, "An error occured ");                
            }


            return string.Empty;
        }


        protected virtual void CreateRootMenu()
        {
            // By default CreateMenu returns the app's own sitemap node, so the menu is built from
            // that node unless a subclass supplies another.
            OzGPC_AppMenu appMenu = new OzGPC_AppMenu(CreateMenu());            
            AppSitemap.SetMenu(appMenu);
        }

        public virtual OzGSN CreateMenu()
        {
            return AppSitemap;
        }
        

        /// <summary>
        /// may be overriden to set the title depending on the requested url e.g.: webserver instance
        /// </summary>
        protected virtual void CreateTitleBar()
        {
            // The session container creates a title bar per request and gets this app through
            // InitParam. Each new title bar is passed through Cont_OnGPCInstanceCreated to the
            // TitleBarCreated hook together with its request.
            OzGPC_SessionContainer<OzGPC_TitleBarWithX> gpcContainer = new OzGPC_SessionContainer<OzGPC_TitleBarWithX>();
            gpcContainer.OnGPCInstanceCreated += new EventHandler<OzEventArgs<OzGPC, OzHttpRequestParamsBasic>>(Cont_OnGPCInstanceCreated);
            gpcContainer.InitParam = new object[]{this};            
            AppSitemap.SetTitle(gpcContainer);            
        }

        void Cont_OnGPCInstanceCreated(object sender, OzEventArgs<OzGPC, OzHttpRequestParamsBasic> e)
        {
            TitleBarCreated((OzGPC_TitleBarWithX)e.Item1, e.Item2);
        }

        protected virtual void TitleBarCreated(OzGPC_TitleBarWithX gpc, OzHttpRequestParamsBasic r)
        {
        }


        protected virtual void CreateToolbarButtons()
        {        
        }

        protected virtual void CreateToolbar()
        {
            // The toolbar image is built for this app, and the toolbar is kept in the protected
            // Toolbar field so subclasses can reach it.
            OzGPC_AppToolbarImage ss = new OzGPC_AppToolbarImage(this);
            Toolbar = new OzGPC_Toolbar(ss, "Default_image.png", true);
            AppSitemap.SetToolbar(Toolbar);
        }
        #endregion

        public OzApp()
        {
        }

        /// <summary>
        /// Runs on both the load and the create path. It creates the session list and resets both
        /// install flags to true on each run, then calls PerformInitLoadedOrCreated2, because this
        /// method is sealed and that call is the subclass hook.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);
            Sessions = new List<string>();
            CanInstallInStartMenu = true;
            CanInstallOnDesktop = true;
            PerformInitLoadedOrCreated2(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        { 
        
        }

        /// <summary>
        /// The app and its pages are created on every start. StartApp follows here only if the
        /// desktop feature has already started; otherwise SafeStart has to be called later, as the
        /// apps feature does for each installed app.
        /// </summary>
        protected sealed override void StartImplementation()
        {
            InitLogSource();
            CreateApp();
            CreatePages();
            
            if (OzFeatureDesktop.Started)
            {
                SafeStart();
            }
        }

        /// <summary>
        /// Runs first on start, before the app and its pages are created: an app that logs to
        /// log sources of its own creates them here.
        /// </summary>
        protected virtual void InitLogSource()
        {
        }

        protected virtual void CreateApp()
        { 
        
        }

        private bool safeStarted = false;
        public void SafeStart()
        {
            // Guards against the double call from StartImplementation and the boot loop. The flag
            // is cleared on stop, so StartApp runs at most once per start.
            if (safeStarted)
            {
                return;
            }

            safeStarted = true;

            try
            {
                StartApp();
            }
            catch (Exception e)
            {
                // A failing StartApp is logged at Info level and swallowed. The flag stays set, so
                // further SafeStart calls do nothing until the app is stopped.
                OzLogger.Log(LogSource, LogLevel.Info, "Could not start app. " + e.Message);
            }
        }


        protected virtual void StartApp()
        {   
        }
        
        /// <summary>
        /// StopApp runs before the base stop and DestroyApp after it. The flag is cleared in
        /// between so the next start can call StartApp again.
        /// </summary>
        protected sealed override void StopImplementation()
        {
            StopApp();
            safeStarted = false;

            base.StopImplementation();

            DestroyApp();
        }
        
        protected virtual void StopApp()
        {
        }

        protected virtual void DestroyApp()
        {
        }	    
    }
}
