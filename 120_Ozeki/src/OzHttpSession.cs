using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace Ozeki
{
    /// <summary>
    /// One browser of the web GUI, known by its session cookie. It holds the user logged in with
    /// it, data kept for the lifetime of the server (session data) and data kept on disk across
    /// restarts (persistent session data), and the scripts waiting to be run in the browser.
    /// </summary>
    public class OzHttpSession : OzManagedItem
    {
        public const string CookieName = "OzSessionID";
        public const string RememberDeviceCookieName = "OzRememberDevice";

        public delegate bool DeSerializerType(string serializeddata, out object obj, out string errorMessage);

        /// <summary>
        /// How persistent session data is written to and read from disk; set by the web server
        /// feature at start.
        /// </summary>
        public static Func<object, string> Serializer;
        public static DeSerializerType DeSerializer;

        /// <summary>
        /// A session of nobody, for calls made outside a request.
        /// </summary>
        public static OzHttpSession Empty
        {
            get { return new OzHttpSession(); }
        }

        private static readonly HashSet<string> systemParameters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "a", "mode", "id", "ca", "tick", "boottick", "browsertabid", "sessionid", "User-Agent"
        };

        /// <summary>
        /// Request parameters the GUI itself sends with every request.
        /// </summary>
        public static bool IsSytemHttpRequestParameter(string name)
        {
            return name != null && systemParameters.Contains(name);
        }

        private string _userID;
        private readonly ConcurrentDictionary<string, object> _sessionData = new ConcurrentDictionary<string, object>();
        private ConcurrentDictionary<string, string> _persistentData;
        private readonly List<string> _executes = new List<string>();
        private readonly ConcurrentDictionary<string, List<string>> _tabExecutes = new ConcurrentDictionary<string, List<string>>();

        /// <summary>
        /// Raised with the key and the new value when session data or persistent session data is
        /// set.
        /// </summary>
        public event EventHandler<OzEventArgs<string, object>> OnSessionDataUpdated;

        public ConcurrentDictionary<string, int> LastVisitOfBrowserTabs = new ConcurrentDictionary<string, int>();

        public string Domain;
        public string LastKnownUsername;
        public string AuthenticatedBy;
        public string RemoteNetworkId;
        public string LastUserAgent;
        public DateTime Created = OzDateTime.Now;
        public DateTime LastVisitDateTime = OzDateTime.Now;
        public DateTime LastVisitDateTimeByHuman = OzDateTime.Now;

        public OzHttpSession() : base()
        {
        }

        public OzHttpSession(string id) : base()
        {
            if (!string.IsNullOrEmpty(id))
                ID = id;
        }

        /// <summary>
        /// The user logged in with this browser; null before login.
        /// </summary>
        public string UserID
        {
            get { return _userID; }
            set
            {
                if (_userID == value)
                    return;
                _userID = value;
                CallOnPropertyChanged("UserID", value);
            }
        }

        public string SessionId
        {
            get { return ID; }
        }

        public bool IsLoggedIn
        {
            get { return !string.IsNullOrEmpty(UserID); }
        }

        /// <summary>
        /// The IP address the browser last came from; null before its first request.
        /// </summary>
        public string VisitorIP
        {
            get { return IPEndPoint.TryParse(RemoteNetworkId ?? "", out IPEndPoint endPoint) ? endPoint.Address.ToString() : null; }
        }

        /// <summary>
        /// The browser runs on this computer (it came from a loopback address).
        /// </summary>
        public bool IsLocalClient
        {
            get { return IPEndPoint.TryParse(RemoteNetworkId ?? "", out IPEndPoint endPoint) && IPAddress.IsLoopback(endPoint.Address); }
        }

        /// <summary>
        /// A new random ID; the persistent data moves with it.
        /// </summary>
        public void CreateNewID()
        {
            var data = persistentData;
            deletePersistentFile();
            ID = DoCreateNewID();
            _persistentData = data;
            savePersistentData();
        }

        protected override string DoCreateNewID()
        {
            return Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Logs the user out and forgets the session data; persistent data stays.
        /// </summary>
        public void Reset()
        {
            UserID = null;
            Domain = null;
            AuthenticatedBy = null;
            LastKnownUsername = null;
            _sessionData.Clear();
            ExecutesClear();
            _tabExecutes.Clear();
        }

        public void LogoutAndGoToLogin()
        {
            Reset();
            NavigateTo("/?a=Login" + CyneTraStrings.NoCacheRandomString());
        }

        /// <summary>
        /// Notes a visit of the browser; a person's visit also counts for the idle logout.
        /// </summary>
        public void Touch(bool byHuman)
        {
            LastVisitDateTime = OzDateTime.Now;
            if (byHuman)
                LastVisitDateTimeByHuman = LastVisitDateTime;
        }

        #region Scripts for the browser

        /// <summary>
        /// Runs the script in the browser: through its web socket when one is open, else with
        /// the next answer to it.
        /// </summary>
        public void Execute(string script)
        {
            if (string.IsNullOrEmpty(script))
                return;
            lock (_executes)
                _executes.Add(script);
        }

        /// <summary>
        /// Runs the script in one browser tab of the session only, with the next answer to that
        /// tab.
        /// </summary>
        public void ExecuteInBrowserTab(string browserTabID, string script)
        {
            if (string.IsNullOrEmpty(browserTabID))
            {
                Execute(script);
                return;
            }
            if (string.IsNullOrEmpty(script))
                return;
            var list = _tabExecutes.GetOrAdd(browserTabID, _ => new List<string>());
            lock (list)
                list.Add(script);
        }

        public void NavigateTo(string url)
        {
            Execute("window.location.href=" + JsonSerializer.Serialize(url ?? "") + ";");
        }

        public void ExecutesClear()
        {
            lock (_executes)
                _executes.Clear();
        }

        /// <summary>
        /// Takes the scripts waiting for the browser.
        /// </summary>
        public List<string> TakeExecutes()
        {
            lock (_executes)
            {
                var list = _executes.ToList();
                _executes.Clear();
                return list;
            }
        }

        /// <summary>
        /// Takes the scripts waiting for the browser and those waiting for the given tab of it.
        /// </summary>
        public List<string> TakeExecutes(string browserTabID)
        {
            var list = TakeExecutes();
            if (!string.IsNullOrEmpty(browserTabID) && _tabExecutes.TryRemove(browserTabID, out var tabList))
            {
                lock (tabList)
                    list.AddRange(tabList);
            }
            return list;
        }

        #endregion

        #region Session data

        public void AddOrUpdateSessionData(string key, object value)
        {
            _sessionData[key] = value;
            OnSessionDataUpdated.Raise(this, new OzEventArgs<string, object>(key, value));
        }

        public object GetSessionData(string key)
        {
            return GetSessionData(key, null);
        }

        public object GetSessionData(string key, object defaultValue)
        {
            return _sessionData.TryGetValue(key, out object value) ? value : defaultValue;
        }

        public bool GetSessionData(string key, out object value)
        {
            return _sessionData.TryGetValue(key, out value);
        }

        public bool DeleteSessionData(string key)
        {
            return _sessionData.TryRemove(key, out _);
        }

        #endregion

        #region Persistent session data

        private static string persistentDir
        {
            get { return Path.Combine(ZenbeNex.DataDir, "Web", "Sessions"); }
        }

        private string persistentFile
        {
            get { return Path.Combine(persistentDir, ID + ".txt"); }
        }

        private ConcurrentDictionary<string, string> persistentData
        {
            get
            {
                if (_persistentData == null)
                    _persistentData = loadPersistentData();
                return _persistentData;
            }
        }

        private ConcurrentDictionary<string, string> loadPersistentData()
        {
            var data = new ConcurrentDictionary<string, string>();
            try
            {
                string file = persistentFile;
                if (DeSerializer == null || !File.Exists(file))
                    return data;
                if (DeSerializer(File.ReadAllText(file), out object obj, out _) && obj is Dictionary<string, string> dict)
                {
                    foreach (var kv in dict)
                        data[kv.Key] = kv.Value;
                }
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFeatureWebserver.LogSourceGpc, LogLevel.Error, "Cannot load session data " + ID + ". " + e.Message);
            }
            return data;
        }

        private void savePersistentData()
        {
            if (Serializer == null || _persistentData == null)
                return;
            try
            {
                Directory.CreateDirectory(persistentDir);
                File.WriteAllText(persistentFile, Serializer(new Dictionary<string, string>(_persistentData)));
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFeatureWebserver.LogSourceGpc, LogLevel.Error, "Cannot save session data " + ID + ". " + e.Message);
            }
        }

        private void deletePersistentFile()
        {
            try
            {
                if (File.Exists(persistentFile))
                    File.Delete(persistentFile);
            }
            catch
            {
                // The file is rewritten at the next change.
            }
        }

        public void AddOrUpdatePersistentSessionData(string key, string value)
        {
            persistentData[key] = value;
            savePersistentData();
            OnSessionDataUpdated.Raise(this, new OzEventArgs<string, object>(key, value));
        }

        /// <summary>
        /// Keeps an object across restarts, serialized among the persistent session data.
        /// </summary>
        public void AddOrUpdatePersistentSessionObject(string key, object value)
        {
            if (Serializer == null)
                return;
            string serialized = Serializer(value);
            if (serialized == null)
                return;
            AddOrUpdatePersistentSessionData(key, serialized);
        }

        public bool TryGetPersistentSessionObject(string key, out object value)
        {
            value = null;
            if (DeSerializer == null || !TryGetPersistentSessionData(key, out string serialized) || string.IsNullOrEmpty(serialized))
                return false;
            return DeSerializer(serialized, out value, out _);
        }

        public bool TryGetPersistentSessionData(string key, out string value)
        {
            return persistentData.TryGetValue(key, out value);
        }

        public string GetPersistentSessionData(string key, string defaultValue)
        {
            return persistentData.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public Dictionary<string, string> GetPersistentSessionDataCopy()
        {
            return new Dictionary<string, string>(persistentData);
        }

        public void DeletePersistentSessionData(string key)
        {
            if (persistentData.TryRemove(key, out _))
                savePersistentData();
        }

        /// <summary>
        /// Forgets all persistent data of the session, on disk too.
        /// </summary>
        public void DeletePersistentSession()
        {
            _persistentData = new ConcurrentDictionary<string, string>();
            deletePersistentFile();
        }

        #endregion

        #region Browser

        public bool IsOurEmbeddedBrowser()
        {
            return TryGetPersistentSessionData("User-Agent", out string ua) && !string.IsNullOrEmpty(ua);
        }

        public bool IsOurMobileEmbeddedBrowser()
        {
            return TryGetPersistentSessionData("User-Agent", out string ua) && isMobile(ua);
        }

        /// <summary>
        /// Our embedded browser on a desktop PC (not the mobile one).
        /// </summary>
        public bool IsOurPCEmbeddedBrowser()
        {
            return IsOurEmbeddedBrowser() && !IsOurMobileEmbeddedBrowser();
        }

        /// <summary>
        /// Our desktop browser: its login names the CEF browser in the user agent it sends.
        /// </summary>
        public bool IsOurCefSharpBrowser()
        {
            return TryGetPersistentSessionData("User-Agent", out string ua) && !string.IsNullOrEmpty(ua)
                && ua.Contains(OzA_NiceTypeName.Get(OzEmbeddedBrowserType.CefSharp));
        }

        public bool IsAndroidBrowser()
        {
            return !string.IsNullOrEmpty(LastUserAgent) && LastUserAgent.Contains("Android");
        }

        public bool IsMobileChatUser()
        {
            return isMobile(LastUserAgent);
        }

        private static bool isMobile(string userAgent)
        {
            if (string.IsNullOrEmpty(userAgent))
                return false;
            return userAgent.Contains("Mobile") || userAgent.Contains("Android") || userAgent.Contains("iPhone");
        }

        /// <summary>
        /// The remember-device token the browser sent in its cookie.
        /// </summary>
        public static bool TryGetRememberDeviceTokenFromBrowser(IOzHttpListenerContext context, out string token)
        {
            token = null;
            Cookie cookie = context?.Request?.Cookies?[RememberDeviceCookieName];
            if (cookie == null || string.IsNullOrEmpty(cookie.Value))
                return false;
            token = Uri.UnescapeDataString(cookie.Value);
            return true;
        }

        /// <summary>
        /// The browser stores the token as a cookie when it runs the next scripts.
        /// </summary>
        public void ScheduleSaveRememberDeviceTokenInBrowser(string token)
        {
            int days = (int)OzPowerTwoFactorAuth.RememberDeviceTokenLifetime.TotalDays;
            Execute("document.cookie=" + JsonSerializer.Serialize(RememberDeviceCookieName + "=" + Uri.EscapeDataString(token ?? "") + "; path=/; max-age=" + (days * 86400) + "; SameSite=Strict") + ";");
        }

        /// <summary>
        /// Offers the password to the browser's password store by filling the login form's
        /// password field.
        /// </summary>
        public void SavePasswordToBrowser(IOzHttpListenerContext context, string password)
        {
            Execute("var p=document.querySelector('input[type=password]'); if(p){p.value=" + JsonSerializer.Serialize(password ?? "") + ";}");
        }

        /// <summary>
        /// The password the browser keeps for this session. SavePasswordToBrowser only fills the
        /// login form's field, so no request carries it back: the password is empty, and callers
        /// take the user account's.
        /// </summary>
        public bool LoadPasswordFromBrowser(IOzHttpListenerContext context, out string password, out string passwordDetails)
        {
            password = null;
            passwordDetails = null;
            return true;
        }

        #endregion

        public override string ToString()
        {
            return "Session " + ID + (string.IsNullOrEmpty(UserID) ? "" : " (" + UserID + ")");
        }
    }
}
