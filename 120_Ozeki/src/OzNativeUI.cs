/*
 * Defines the saved state of a native browser window, the messages passed between web pages and
 * the host, and the object that receives calls from a page. OzBrowserWindowDescription keeps
 * serializable size, position, snapping and URL settings, and copies the live window's size and
 * location into those fields through window events. It also lets the host answer navigation and
 * popup requests through delegates. OzBCM subclasses are data contracts: EncodeToJS serializes and
 * URL-encodes a message into a script that calls window.OzBrowserCallback.notifyBrowser.
 * OzBrowserCallback.NotifyBrowser decodes such a string on the main thread and raises
 * OnBrowserCallback, and its other entry points build request messages from plain arguments and
 * raise the same event.
 */
using Ozeki;
using System.Drawing;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Only [DataMember] members are persisted; ShouldSave, ForceClose, ContentGPC_ID, UserScripts,
    /// the live window and the delegates are not, and InitLoadedOrCreated resets the two flags.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("BrowserWindowDescription")]
    [DataContract(Name = "OzBrowserWindowDescription", Namespace = "Ozeki")]
    public class OzBrowserWindowDescription : OzManagedItem
    {
        /// <summary>
        /// Serialized window identifier; the managed-item ID is taken from the URL instead, as
        /// GetID shows.
        /// </summary>
        [DataMember] public string WindowID;

        public bool ShouldSave = false;

        [DataMember] 
        public string URL {
            get;
            set;
        }

        /// <summary>
        /// Width of the window in pixels
        /// </summary>
        [DataMember] public int Width;

        /// <summary>
        /// Height of the window in pixels
        /// </summary>
        [DataMember] public int Height;

        /// <summary>
        /// Minimum width of the window
        /// </summary>
        [DataMember] public int MinWidth;

        /// <summary>
        /// Minimum height of the window
        /// </summary>
        [DataMember] public int MinHeight;

        /// <summary>
        /// X coordinate of the top left corner of the window
        /// </summary>
        [DataMember] public int PositionX;

        /// <summary>
        /// Y coordinate of the top left corner of the window
        /// </summary>
        [DataMember] public int PositionY;

        private const int BORDER_LIMIT = 10;
        /// <summary>
        /// The persisted snapping flag is kept even while no window is attached and is handed to
        /// each window that is later assigned.
        /// </summary>
        [DataMember] private bool _snap;

        [DataMember]
        public bool StartHidden {
            get; set;
        }

        [DataMember]
        public bool CanClose { get; set; }

        public bool ForceClose { get; set; }

        public string ContentGPC_ID;

        public OzBrowserUserScript[] UserScripts;
        
        private IOzNativeUIWindow? _window;

        /// <summary>
        /// The setter detaches from the old window before swapping, so the old window stops writing
        /// size and position here; a new window first receives the stored snap flag and is then
        /// subscribed.
        /// </summary>
        public IOzNativeUIWindow? Window
        {
            get => _window;
            set {
                UnSubscribeWindow();
                _window = value;
                if (_window == null) return;
                _window.SnapToBorder = _snap;

                SubscribeWindow();
            }
        }

        
        /// <summary>
        /// With no window attached, the description counts as inactive but as minimized.
        /// </summary>
        public bool IsActive => _window != null && _window.IsActive;

        public bool IsMinimized => _window == null || _window.IsMinimized;
        
        public event EventHandler? OnCloseRequested;

        public void CallOnCloseRequested()
        {
            OnCloseRequested.Raise(this);
        }

        protected override string GetID()
        {
            // The ID is the MD5 of the URL after NoCacheRandomStringRemove, so two URLs that this
            // call reduces to the same text share one managed item.
            return CyneTraStrings.md5(CyneTraStrings.NoCacheRandomStringRemove(URL));
        }

        protected override void SafeDispose()
        {
            UnSubscribeWindow();
        }

        public event EventHandler<EventArgs>? OnWindowPositionOrSizeChanged;

        private void CallOnWindowPositionOrSizeChanged()
        {
            this.OnWindowPositionOrSizeChanged.Raise(this, new EventArgs());
        }

        /// <summary>
        /// Each call adds the handlers again, so outside callers must pair it with
        /// UnSubscribeWindow; the Window setter already does both.
        /// </summary>
        public void SubscribeWindow() {
            if (_window == null) return;
            _window.OnWindowSizeOrPositionChanged += Window_SizeOrPositionChanged; 
            _window.OnWindowSizeChanging += Window_SizeChanged;
            _window.OnWindowLocationChanging += Window_LocationChanged;
        }

        public void UnSubscribeWindow() {
            if (_window == null) return;
            _window.OnWindowSizeOrPositionChanged -= Window_SizeOrPositionChanged; 
            _window.OnWindowSizeChanging -= Window_SizeChanged;
            _window.OnWindowLocationChanging -= Window_LocationChanged;
        }

        /// <summary>
        /// The combined event is only forwarded, while the separate size and location events update
        /// the stored fields.
        /// </summary>
        private void Window_SizeOrPositionChanged(object? sender, OzEventArgs<IOzNativeUIWindow> e)
        {
            CallOnWindowPositionOrSizeChanged();
        }

        /// <summary>
        /// Copies the live window's left and top edges, cast to int, into the persisted position.
        /// </summary>
        private void Window_LocationChanged(object? sender, OzEventArgs<IOzNativeUIWindow> e) {
            PositionX = (int)_window!.Left;
            PositionY = (int)_window!.Top;
        }

        private void Window_SizeChanged(object? sender, OzEventArgs<IOzNativeUIWindow> e) {
            Width = (int)_window!.Width;
            Height = (int)_window!.Height;
        }

        /// <summary>
        /// Stores the flag and passes it to an attached window; without one, the flag is applied
        /// when Window is next set.
        /// </summary>
        public bool SnapToBorder {
            get => _snap;
            set {
                if (_window != null) _window.SnapToBorder = value;
                _snap = value;
            }
        }

        /// <summary>
        /// New descriptions start at 400 x 600, with snapping on, visible and closable. The default
        /// navigation hook always answers false, and the default popup hook supplies no
        /// description.
        /// </summary>
        public OzBrowserWindowDescription()
        {
            Width = 400;
            Height = 600;
            SnapToBorder = true;
            StartHidden = false;
            CanClose = true;
            OverrideUrlLoading = ((url, referrerUrl, isTransitionTypeAutoSubFrame) => { return false; });
            OnBeforePopup = OnBeforePopup_Default;
        }

        public OzBrowserWindowDescription(string url) : this()
        {
            URL = url;
        }

        /// <summary>
        /// Both runtime flags are cleared whether the item was loaded or newly created, so a
        /// restored window never starts marked for saving or for forced closing.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            ShouldSave = false;
            ForceClose = false;
        }


        /// <summary>
        /// Signature of the host's answer for a navigation to url from referrerUrl; the
        /// constructor's default always returns false.
        /// </summary>
        public delegate bool ShouldOverrideUrlLoading(string url, string referrerUrl, bool isTransitionTypeAutoSubFrame);

        public ShouldOverrideUrlLoading OverrideUrlLoading;

        /// <summary>
        /// Popup hook: a handler can return a description for the popup window through desc, while
        /// the default sets desc to null and returns false.
        /// </summary>
        public delegate bool OnBeforePopupDelegate(string url, Rectangle windowSettings, out OzBrowserWindowDescription? desc);

        public OnBeforePopupDelegate OnBeforePopup;
        
        static bool OnBeforePopup_Default(string url, Rectangle windowSettings, out OzBrowserWindowDescription? desc)
        {
            desc = null;
            windowSettings = new Rectangle();
            return false;
        }
    }


    /// <summary>
    /// Immutable pairing of a name, an object and an async flag, fixed in the constructor and
    /// listed in a window's UserScripts.
    /// </summary>
    public class OzBrowserUserScript
    {
        public readonly string Name;
        public readonly object ObjectToBind;
        public readonly bool IsAsync;

        public OzBrowserUserScript(string name, object objectToBind, bool isAsync)
        {
            Name = name;
            ObjectToBind = objectToBind;
            IsAsync = isAsync;
        }
    }

    
    /// <summary>
    /// KnownType points the data-contract serializer at GetKnownTypes, so any OzBCM subclass found
    /// in loaded assemblies can be read back through the base type.
    /// </summary>
    [OzA_NiceTypeName("Browser Callback Message")]
    [DataContract(Name = "OzBCM", Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    public abstract class OzBCM
    {
        [DataMember]
        public string HostURL {
            get;
            set;
        }

        // This variable stores this object's known types, 
        // so it is not necessary to look it up in assemblies.
        // Only the child class's known types are included.
        // The runtime type of this object will be added later
        // for each child type.
        private static bool _flag = false;

        private static Type[] _knownTypes;

        /// <summary>
        /// Not a data member, so this value is not part of Encode's output and arrives unset after
        /// Decode.
        /// </summary>
        public string HostWindowID {
            get;
            set;
        }

        /// <summary>
        /// Each message subclass overrides this with its own command; the base reports Null.
        /// </summary>
        public virtual OzBCMCommandTypes Command => OzBCMCommandTypes.Null;

        /// <summary>
        /// The derived-type scan runs once, when OzBCM is first used, and GetKnownTypes reuses its
        /// result.
        /// </summary>
        static OzBCM()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzBCM), false);
        }

        /// <summary>
        /// Named by the KnownType attribute, so it must keep this name; the first call sets _flag,
        /// and later calls return the cached array directly.
        /// </summary>
        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            if (_flag) return _knownTypes;
            var tempTypes = new Type[0];
            var allTypes = new Type[_knownTypes.Length + tempTypes.Length];
            tempTypes.CopyTo(allTypes, 0);
            _knownTypes.CopyTo(allTypes, tempTypes.Length);
            _knownTypes = allTypes;
            _flag = true;
            return _knownTypes;
        }
                
        private string Encode()
        {
            // Serializes through Serialize_Env and then URL-encodes the result; Decode undoes
            // these two steps in reverse order.
            return OzHttpUtility.UrlEncode(OzSerialize.Serialize_Env(this));
        }
        
        public OzBCM() { }
        
        /// <summary>
        /// The type name reported by the deserializer is discarded, so callers must cast the
        /// returned object themselves.
        /// </summary>
        public static object? Decode(string encodedString)
        {
            string name;
            return OzSerialize.Deserialize_Env(OzHttpUtility.UrlDecode(encodedString), out name);                       
        }
        
        public string EncodeToJS() {
            string encoded = Encode();
            // The script does nothing when the page has no window.OzBrowserCallback object, and it
            // logs the message's full type name to the browser console.
            return $"if(!(typeof window.OzBrowserCallback === 'undefined')) window.OzBrowserCallback.notifyBrowser('{encoded}');console.log('sending {GetType().FullName} bcm');";        
        }
    }
    
    
    [OzA_NiceTypeName("OzBCM_AppListRequest")]
    [DataContract(Name = "OzBCM_AppListRequest", Namespace = "Ozeki")]

    public class OzBCM_AppListRequest : OzBCM { 
        [DataMember]
        public string MessageId {
            get;
            set;
        }

        [DataMember]
        public string FileExtension {
            get;
            set;
        }

        public override OzBCMCommandTypes Command => OzBCMCommandTypes.AppListRequest;

        public OzBCM_AppListRequest(string messageId, string fileExtension)
        {
            MessageId = messageId;
            FileExtension = fileExtension;
        }
    }
    
    [OzA_NiceTypeName("OzBCM_CloseBrowser")]
    [DataContract(Name = "OzBCM_CloseBrowser", Namespace = "Ozeki")]
    public class OzBCM_CloseBrowser : OzBCM
    {
        [DataMember]
        public string Username {
            get;
            set;
        }

        public override OzBCMCommandTypes Command => OzBCMCommandTypes.CloseBrowser;

        public OzBCM_CloseBrowser(string username)
        {
            Username = username;
        }
    }
    
    [OzA_NiceTypeName("OzBCM_CloseWindows")]
    [DataContract(Name = "OzBCM_CloseWindows", Namespace = "Ozeki")]
    public class OzBCM_CloseWindows:OzBCM_SuccessfulLogout
    {

        public override OzBCMCommandTypes Command => OzBCMCommandTypes.CloseWindows;

        public OzBCM_CloseWindows(string username, string domain) : base(username, domain) { }        
    }
    
    
    [OzA_NiceTypeName("OzBCM_ConversationCreated")]
    [DataContract(Name = "OzBCM_ConversationCreated", Namespace = "Ozeki")]
    
    public class OzBCM_ConversationCreated : OzBCM
    {

        [DataMember]
        public string GPC_ID {
            get;
            set;
        }

        public override OzBCMCommandTypes Command => OzBCMCommandTypes.ConversationCreated;

        public OzBCM_ConversationCreated(string gpcID)
        {
            GPC_ID = gpcID;
        }
    }
    
    [OzA_NiceTypeName("OzBCM_FileOpenRequest")]
    [DataContract(Name = "OzBCM_FileOpenRequest", Namespace = "Ozeki")]
    public class OzBCM_FileOpenRequest : OzBCM
    {
        [DataMember]
        public string AppId {
            get;
            set;
        }

        [DataMember]
        public string FileName {
            get;
            set;
        }

        [DataMember]
        public byte[] Data {
            get;
            set;
        }

        public override OzBCMCommandTypes Command => OzBCMCommandTypes.FileOpenRequest;

        public OzBCM_FileOpenRequest(string appId, string fileName, byte[] data)
        {
            AppId = appId;
            FileName = fileName;
            Data = data;
        }
    }


    [OzA_NiceTypeName("OzBCM_FriendAvailabilityChange")]
    [DataContract(Name = "OzBCM_FriendAvailabilityChange", Namespace = "Ozeki")]
    public class OzBCM_FriendAvailabilityChange : OzBCM
    {

        [DataMember]
        public string Friend {
            get;
            set;
        }

        [DataMember]
        public string Status {
            get;
            set;
        }

        [DataMember]
        public string IconPath {
            get;
            set;
        }

        public override OzBCMCommandTypes Command => OzBCMCommandTypes.FriendAvailabilityChange;

        public OzBCM_FriendAvailabilityChange(string friend, string status, string icon)
        {
            Friend = friend;
            Status = status;
            IconPath = icon;
        }
    }
    
    
    [OzA_NiceTypeName("OzBCC_LoginWindow")]
    [DataContract(Name = "OzBCM_LoginWindow", Namespace = "Ozeki")]

    public class OzBCM_LoginWindow:OzBCM
    {
        /// <summary>
        /// There is no constructor here, so UserName stays null until it is assigned.
        /// </summary>
        [DataMember]
        public string UserName;
        
        public override OzBCMCommandTypes Command => OzBCMCommandTypes.LoginWindow;
    }
    
    
    [OzA_NiceTypeName("OzBCM_OpenBrowser")]
    [DataContract(Name = "OzBCM_OpenBrowser", Namespace = "Ozeki")]
    public class OzBCM_OpenBrowser : OzBCM
    {
        public override OzBCMCommandTypes Command => OzBCMCommandTypes.OpenBrowser;

        public OzBCM_OpenBrowser(string url)
        {
            if (!url.ToLowerInvariant().StartsWith("http")) {
                url = OzWebserverGui.Instance.GetServiceURL() + url;
            }
            // HostURL is the inherited data member, so the resolved address is what gets
            // serialized.
            HostURL = url;
        }
    }
    
    
    [OzA_NiceTypeName("OzBCM_ShowStatusHint")]
    [DataContract(Name = "OzBCM_ShowStatusHint", Namespace = "Ozeki")]
    public class OzBCM_ShowStatusHint : OzBCM
    {

        [DataMember]
        public string Title {
            get;
            set;
        }

        [DataMember]
        public string Message {
            get;
            set;
        }

        [DataMember]
        public string Sender {
            get;
            set;
        }

        [DataMember]
        public string BlinkWindowID {
            get;
            set;
        }

        public override OzBCMCommandTypes Command => OzBCMCommandTypes.ShowStatusHint;

        /// <summary>
        /// Only the title and message are set here; Sender and BlinkWindowID stay null unless they
        /// are assigned afterwards.
        /// </summary>
        public OzBCM_ShowStatusHint(string title, string message)
        {
            Title = title;
            Message = message;
        }
    }
    
    
    [OzA_NiceTypeName("OzBMC_SuccessFullLogin")]
    [DataContract(Name = "OzBMC_SuccessFullLogin", Namespace = "Ozeki")]

    public class OzBCM_SuccessfulLogin : OzBCM
    {
        [DataMember]
        public string UserName {
            get;
            set;
        }

        [DataMember]
        public string Domain {
            get;
            set;
        }

        [DataMember]
        public string ContentGPC_ID {
            get;
            set;
        }

        public override OzBCMCommandTypes Command => OzBCMCommandTypes.SuccessfulLogin;

        /// <summary>
        /// ContentGPC_ID is not set by the constructor and stays null unless it is assigned
        /// afterwards.
        /// </summary>
        public OzBCM_SuccessfulLogin(string username, string domain)
        {
            UserName = username;
            Domain = domain;
        }
    }
    
    [OzA_NiceTypeName("OzBCM_SuccessfullLogout")]
    [DataContract(Name = "OzBCM_SuccessfullLogout", Namespace = "Ozeki")]

    public class OzBCM_SuccessfulLogout : OzBCM
    {
        [DataMember]
        public string UserName {
            get;
            set;
        }
        [DataMember]
        public string Domain {
            get;
            set;
        }

        public override OzBCMCommandTypes Command => OzBCMCommandTypes.SuccessfulLogout;

        public OzBCM_SuccessfulLogout(string username, string domain)
        {
            UserName = username;
            Domain = domain;
        }
    }
    
}

// js to interact here

namespace Ozeki
{
    /// <summary>
    /// The entry points take strings from a page and raise OnPageReady or OnBrowserCallback with a
    /// built or decoded message.
    /// </summary>
    [DoNotObfuscate]
    public class OzBrowserCallback
    {
        public event EventHandler? OnPageReady;

        public event EventHandler<OzBCM>? OnBrowserCallback;
        
        private void CallOnPageReady()
        {
            OnPageReady.Raise(this, EventArgs.Empty);
        }

        private void CallOnBrowserCallback(OzBCM browserMessage)
        {
            OnBrowserCallback.Raise(this, browserMessage);
        }
        
        /// <summary>
        /// Raises OnPageReady directly on the calling thread, unlike the other entry points, which
        /// queue their work onto the main thread.
        /// </summary>
        public void PageContentsLoaded()
        {
            CallOnPageReady();
        }
        
        public void NotifyBrowser(string message)
        {
            // Ignored on Xamarin; elsewhere, decoding and the event both run later on the main
            // thread, so the caller returns before any handler runs.
            if (!CyneTraWindows.IsRunningOnXamarin()) {
                ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
                {
                    object bcm = OzBCM.Decode(message)!;
                    CallOnBrowserCallback((OzBCM)bcm);

                });
            }
        }
        
        public void OpenFileWithApp(string appId, string fileName,
            string dataBase64Encoded)
        {
            // Runs only on Windows; on the main thread the base64 text becomes bytes, for example
            // "AQI=" gives {1, 2}, wrapped in a file-open message.
            if (!CyneTraWindows.IsRunningOnWindows()) return;
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
            {
                var data = Convert.FromBase64String(dataBase64Encoded);
                var fileOpenRequest = new OzBCM_FileOpenRequest(appId, fileName, data);
                CallOnBrowserCallback(fileOpenRequest);
            });
        }

        

        public void LoadAppsAssocWithExt(string messageId, string fileExtension)
        {
            // Runs only on Windows; the page's message ID and file extension are passed unchanged
            // in an app-list request on the main thread.
            if (!CyneTraWindows.IsRunningOnWindows()) return;
            ProgramInit.Instance.InvokeAsyncActionOnMainThread(() =>
            {
                var naiListRequest = new OzBCM_AppListRequest(messageId, fileExtension);
                
                CallOnBrowserCallback(naiListRequest);

            });
        }
    }
}
