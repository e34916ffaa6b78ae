/*
 * Keeps one page component (GPC) per browser session, or per session and URL, and passes each
 * request on to it. Instances sit in a two-level map: the session ID first, then a key that is "-"
 * in session-based mode and otherwise the session ID followed by the cleaned request URL. GetGPC
 * looks an instance up or creates one through loadGPCInstance and createGPCIfNeeded, using the
 * overridable CreateGPC. The AJAX and websocket overrides only find existing instances, matching
 * on the longest stored key prefix. Browser tab events, the manager's daily Cleanup and
 * RemoveSession tear instances down, and the constructor registers each container with the
 * manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ozeki
{
    

    public class OzGPC_SessionContainer : OzGPC, IOzSessionGPC
    {

        /// <summary>
        /// The outer key is the session ID; the inner key is "-" or the session ID followed by the
        /// cleaned URL, as built by GetRequestURL and the tab handlers. Inner values may be null.
        /// </summary>
        public ConcurrentDictionary<
                string,
                ConcurrentDictionary<string, OzSessionGPCInstance>
            > SessionGpcInstancesByURL;

        /// <summary>
        /// Disposes every instance of the session, swallowing errors, then empties its map and
        /// drops it. Unlike RemoveSession it calls OzSessionGPCInstance.Dispose directly, so no
        /// Session_Destroyed callback is raised.
        /// </summary>
        public void Reset(OzHttpSession session)
        {
            if (SessionGpcInstancesByURL == null)
                throw new Exception("The SessionGpcInstancesByURL collection is null");

            if (!SessionGpcInstancesByURL.TryGetValue(session.ID, out var gpcListByUrl))
                return;

            foreach (var instance in gpcListByUrl.Values)
            {
                try
                {
                    instance.Dispose();
                }
                catch
                {
                    // ignored
                }
            }
            gpcListByUrl.Clear();
            SessionGpcInstancesByURL.TryRemove(session.ID, out gpcListByUrl);

        }




        /// <summary>
        /// Builds the inner key: the session ID plus the cleaned query, or plus the raw URL when
        /// the cleaned query is exactly "/". Example, with no no-cache marker: key abc and query
        /// ?a=Home&amp;boottick=5 loses the boottick part and gives abc?a=Home.
        /// </summary>
        private string GetRequestURL(IOzHttpListenerRequest r,string key)
        {
            string query = CleanUrl(r.Url.Query);

            if (query != "/")
                return key + query;

            return key + r.RawUrl;
        }


        private ConcurrentDictionary<string, OzSessionGPCInstance> CreateSessionGPCListByURL(string sessionID,string url)
        {
            var sessionGpcsByUrl = new ConcurrentDictionary<
                string,
                OzSessionGPCInstance
            >();
            // GetOrAdd is used so that a concurrent add wins. This method then returns the stored
            // dictionary, so the component registered in it is kept.
            return SessionGpcInstancesByURL.GetOrAdd(sessionID, sessionGpcsByUrl);
        }

        /// <summary>
        /// Runs from the manager's daily timer with one tick for all sessions; sessions whose map
        /// ends up empty are collected first and removed after the loop, so the map being walked is
        /// not changed during the walk.
        /// </summary>
        public void Cleanup(int tick)
        {
            var sessionsToRemove = new List<string>();

            foreach (var kv in SessionGpcInstancesByURL)
            {
                CleanUpSession(kv.Key, kv.Value,tick);

                if (kv.Value.Count == 0)
                    sessionsToRemove.Add(kv.Key);

            }

            ConcurrentDictionary<string, OzSessionGPCInstance> removed=null;
            foreach (var key in sessionsToRemove)
            {
                SessionGpcInstancesByURL.TryRemove(key, out removed);
            }
        }

        private void CleanUpSession(
            string sessionID,
            ConcurrentDictionary<string, OzSessionGPCInstance> gpcListByUrl,
            int currentTick)
        {
            var keysToRemove = new List<string>();

            foreach (var kv in gpcListByUrl)
            {
                try
                {
                    if (kv.Value == null)
                    {
                        keysToRemove.Add(kv.Key);
                        continue;
                    }
                        
                    // An entry not visited for more than a day (86,400,000 ms, measured by
                    // OzEnvironmentTick.GetInterval) is marked for removal, as is a null entry;
                    // LastVisitTick is refreshed in IndexAjax_UpdateIfNeeded.
                    if (OzEnvironmentTick.GetInterval(currentTick, kv.Value.LastVisitTick) > 60 * 60 * 24 * 1000)
                        keysToRemove.Add(kv.Key);
                }
                catch
                {
                    // ignored
                }
            }

            // Removal runs as a second pass over the collected keys, and each removed instance
            // gets Session_Destroyed and Dispose through destroyGPCInstance.
            foreach (var key in keysToRemove)
            {
                try
                {
                    if (!gpcListByUrl.TryRemove(key, out var item))
                        return;
                    destroyGPCInstance(item.GPC, sessionID);
                }
                catch
                {
                    // ignored
                }
            }
        }


        /// <summary>
        /// Removes the session's entries one key at a time and destroys each non-null instance with
        /// the Session_Destroyed callback, then drops the session. The TryGetValue after
        /// ContainsKey still returns quietly if another thread removed the session in between.
        /// </summary>
        public void RemoveSession(string sessionID)
        {
            if (!SessionGpcInstancesByURL.ContainsKey(sessionID))
                return; // nothing to do

            if (!SessionGpcInstancesByURL.TryGetValue(sessionID, out var gpcListByUrl))
                return; // nothing to do
            ConcurrentDictionary<string, OzSessionGPCInstance> removed;

            foreach (var key in gpcListByUrl.Keys)
            {
                if (gpcListByUrl.TryRemove(key, out var gpcInstance))
                {
                    if (gpcInstance != null)
                        destroyGPCInstance(gpcInstance.GPC, sessionID);
                }
            }

            SessionGpcInstancesByURL.TryRemove(sessionID, out removed);
        }

        /// <summary>
        /// Session_Destroyed runs before Dispose, while the component is not yet disposed; a null
        /// component is ignored.
        /// </summary>
        private void destroyGPCInstance(OzGPC GPC,string sessionID)
        {
            if (GPC == null)
                return;
            CallOnGPCDestroyed(GPC,sessionID);
            GPC.Dispose();
        }

        /// <summary>
        /// When CreateGPC fails, its error text is turned into a label component, so the request
        /// still gets something to show; a successful CreateGPC that yields null gives null here.
        /// OnGPCInstanceCreated and Session_Constructed run before the wrapper is built.
        /// </summary>
        private OzSessionGPCInstance CreateGPCInstance(OzHttpRequestParamsBasic request)
        {

            if (!CreateGPC(request,out var gpc, out var errorMessage))
                gpc = new OzGPC_Label(errorMessage);

            if (gpc == null)
                return null;

            CallOnGPCCreated(gpc,request);

            return new OzSessionGPCInstance(gpc);
        }

        /// <summary>
        /// The base version builds through _createGPCMethod; the derived containers override it to
        /// build from a type.
        /// </summary>
        protected virtual bool CreateGPC(OzHttpRequestParamsBasic request,out OzGPC gpc, out string errorMessage)
        {
            if (_createGPCMethod == null)
            {
                gpc = null;
                errorMessage = "While session container is trying to create GPC instance. The GPC create method was null.";
                return false;
            }

            gpc = _createGPCMethod();
            errorMessage = null;
            return true;
        }

        private CreateGPC _createGPCMethod = null;

        public object[] InitParam = null;
        public OzSessionType OperationMode;
        public bool CleanupOnPageClose;
        public bool DownloadBased;
        /// <summary>
        /// UrlBased_DestroyOnPageClose and DownloadBased are both stored as URLBased with
        /// CleanupOnPageClose set, and DownloadBased also makes CleanUrl rewrite old download
        /// links. Every new container registers itself with the manager, which holds it only by
        /// weak reference.
        /// </summary>
        public OzGPC_SessionContainer(OzSessionType operationMode = OzSessionType.SessionBased)
        {
            SessionGpcInstancesByURL = new ConcurrentDictionary<
                string,
                ConcurrentDictionary<string, OzSessionGPCInstance>
            >();

            OperationMode = operationMode;
            CleanupOnPageClose = false;

            if (operationMode == OzSessionType.UrlBased_DestroyOnPageClose)
            {
                CleanupOnPageClose = true;
                OperationMode = OzSessionType.URLBased;
            }

            if (operationMode == OzSessionType.DownloadBased)
            {
                CleanupOnPageClose = true;
                OperationMode = OzSessionType.URLBased;
                DownloadBased = true;
            }

            
            
            InitParam = null;
            OzGPC_SessionContainer_Manager.Instance.Add(this);
        }

        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            // Returns null once disposed; otherwise the session's own component renders the page.
            if (IsDisposed)
                return null;
            var gpc = GetGPC(r);
            return gpc.Index(r);
        }

        public override string EvaluteToString(OzHttpRequestParams r)
        {
            if (IsDisposed)
                return "";
            return GetGPC(r).EvaluteToString(r);
        }

        /// <summary>
        /// Problems come back as label components that carry a message and the stack trace, so
        /// callers such as Index can call the result directly.
        /// </summary>
        public OzGPC GetGPC(OzHttpRequestParamsBasic r)
        {
            if (IsDisposed)
                return new OzGPC_Label("Trying to download content from a disposed session container. " + Environment.StackTrace);

            if (r.Session == null)
                return new OzGPC_Label("Trying to download content from a session GPC with an empty session. " + Environment.StackTrace);
            if (SessionGpcInstancesByURL == null)
                return new OzGPC_Label("Trying to download content from a session GPC with no registry. " + Environment.StackTrace);

            var session = r.Session;
            string key = session.ID;
            string url;
            

            // Session-based mode uses one fixed key, so every URL in a session shares one
            // instance.
            if (OperationMode == OzSessionType.SessionBased)
            {
                url = "-";
            }
            else
            {
                if (r.Context == null || r.Context.Request == null)
                    return new OzGPC_Label("The context or the context.request parameter is null. This is unexpected. " + Environment.StackTrace);
                IOzHttpListenerRequest request = r.Context.Request;
                // Example: a request with no query string gives an empty cleaned query, so the key
                // is just abc, which becomes abc?a=Home below.
                url = GetRequestURL(request,key); // Client requests: /?Button1=Test&CheckBox1_Checked=true&DateTime1=2015.09.18.&Radio2=Radio%2020&mode=AjaxUpdate&id=PageWithCheckAllCheckBoxes_5&boottick=1008368564
                // GPC-es elerest: /Page5/
                if (url.IndexOf("?a=") == -1)
                    url += "?a=Home";
            }

            if (!SessionGpcInstancesByURL.TryGetValue(key, out var gpcListByUrl))
            {
                gpcListByUrl = CreateSessionGPCListByURL(key,url);
            }

            // Lookup, then create: loadGPCInstance yields null for a missing, null or disposed
            // entry and drops a disposed one, and createGPCIfNeeded fills that gap.
            loadGPCInstance(out var gpcInstance, url, gpcListByUrl);

            createGPCIfNeeded(ref gpcInstance, r, url, gpcListByUrl);

            if (gpcInstance == null)
                return new OzGPC_Label("Cannot create session GPC instance for " + GetType().ToString());



            return gpcInstance.GPC;
        }

        private void loadGPCInstance(out OzSessionGPCInstance sessionGPCInstance, string url,ConcurrentDictionary<string, OzSessionGPCInstance> sessionGPCListByURL)
        {
            if (!sessionGPCListByURL.TryGetValue(url, out sessionGPCInstance)) 
                return;
            if (sessionGPCInstance == null) 
                return;
            if (!sessionGPCInstance.GPC.IsDisposed)
                return;
            // gpc instance was disposed:
            sessionGPCListByURL.TryRemove(url, out sessionGPCInstance);
            sessionGPCInstance = null;
        }

        private void createGPCIfNeeded(ref OzSessionGPCInstance sessionGPCInstance, OzHttpRequestParamsBasic r,string url,ConcurrentDictionary<string, OzSessionGPCInstance> sessionGPCListByURL)
        {
            if (sessionGPCInstance!=null) 
                return;
            
            // The lock on the outer map serialises creation within this container; if another
            // thread stored an instance first, TryAdd fails and the stored one is used.
            lock (SessionGpcInstancesByURL)
            {
                sessionGPCInstance = CreateGPCInstance(r);
                if (!sessionGPCListByURL.TryAdd(url, sessionGPCInstance))
                    sessionGPCListByURL.TryGetValue(url, out sessionGPCInstance);
            }
        }

        /// <summary>
        /// Only components that implement IOzSessionGPC are told about the tab, and their errors
        /// are swallowed; an unknown session or URL is ignored.
        /// </summary>
        public void BrowserTab_Connected(OzHttpSession session,string url,string browserTabID)
        {
            if (session==null)
                return;

            if (SessionGpcInstancesByURL == null)
                return;

            if (!SessionGpcInstancesByURL.TryGetValue(session.ID, out var gpcListByUrl))
                return;

            
            if (OperationMode == OzSessionType.SessionBased)
            {
                url = "-";
            }
            else
            {
                // Maps the tab's URL to the same key as GetGPC: drop the first character (the
                // leading slash), put the session ID in front and clean it. Example: session abc
                // and url /?a=Home give abc?a=Home.
                url = session.ID + url.Substring(1);
                url = CleanUrl(url);
            }

            if (!gpcListByUrl.TryGetValue(url, out var sessionGPCInstance))
                return;
            if (sessionGPCInstance == null)
                return;

            var stateful = sessionGPCInstance.GPC as IOzSessionGPC;
            if (stateful == null)
                return;

            try
            {
                stateful.BrowserTab_Connected(session,url,browserTabID);
            }
            catch (Exception)
            {
               
            }
        }

        public void BrowserTab_Disconnected(OzHttpSession session,string url,string browserTabID)
        {
            if (session==null)
                return;

            if (SessionGpcInstancesByURL == null)
                return;

            if (!SessionGpcInstancesByURL.TryGetValue(session.ID, out var gpcListByUrl))
                return;


            if (OperationMode == OzSessionType.SessionBased)
            {
                url = "-";
            }
            else
            {
                url = session.ID + url.Substring(1);
                // This is cleaned the same way on connect, so both keys match a URL that
                // carries cache or tick parameters.
                url = CleanUrl(url);
            }

            if (!gpcListByUrl.TryGetValue(url, out var sessionGPCInstance))
                return;

            OzGPC gpc = sessionGPCInstance.GPC;

            // call the callbacks

            var container = gpc as IOzSessionGPC;

            if (container != null)
            {
                try
                {
                    container.BrowserTab_Disconnected(session,url,browserTabID);
                }
                catch (Exception)
                {
                    
                }
            }

            // With CleanupOnPageClose the instance is removed and destroyed after the component is
            // notified, so the next visit builds a new one.
            if (CleanupOnPageClose)
            {
                gpcListByUrl.TryRemove(url,out var removed);
                destroyGPCInstance(gpc,session.ID);
            }
        }

      

        public event EventHandler<OzEventArgs<OzGPC,OzHttpRequestParamsBasic>> OnGPCInstanceCreated;

        /// <summary>
        /// OnGPCInstanceCreated fires first, then Session_Constructed for IOzSessionGPC components;
        /// an exception from the latter is logged, not passed on.
        /// </summary>
        private void CallOnGPCCreated(OzGPC gpc, OzHttpRequestParamsBasic request)
        {
            OnGPCInstanceCreated.Raise(this, new OzEventArgs<OzGPC, OzHttpRequestParamsBasic>(gpc, request));

            var statuful = gpc as IOzSessionGPC;
            if (statuful == null)
                return;
            try
            {
                statuful.Session_Constructed(request);
            }
            catch (Exception)
            {
                OzLogger.Log(OzFeatureWebserver.LogSourceGpc,LogLevel.ExceptionHandled, "Error while calling session constructed for " + gpc.ToString());
            }

        }

        /// <summary>
        /// The container's own IOzSessionGPC hooks do nothing; notifications go to the components
        /// inside it.
        /// </summary>
        public void Session_Constructed(OzHttpRequestParamsBasic request)
        {
        }

        public void Session_Destroyed(string sessionID)
        {
        }

        private void CallOnGPCDestroyed(OzGPC gpc,string sessionID)
        {
            var statuful = gpc as IOzSessionGPC;
            if (statuful == null)
                return;
            try
            {
                statuful.Session_Destroyed(sessionID);
            }
            catch (Exception)
            {
                OzLogger.Log(OzFeatureWebserver.LogSourceGpc, LogLevel.ExceptionHandled, "Error while calling session destroyed for " + gpc.ToString());
            }
        }

        

        public override void RegisterInSitemapForWebsocket(OzHttpRequestParamsBase r)
        {
            // These request overrides reach only existing instances through GetGPCforURL and never
            // create one; a miss returns false or does nothing.
            OzSessionGPCInstance instance = GetGPCforURL(r);

            if (instance == null)
                return;

            instance.GPC.RegisterInSitemapForWebsocket(r);
        }

        public override bool SocketActionReceived(OzHttpRequestParams r)
        {
            OzSessionGPCInstance instance = GetGPCforURL(r);

            if (instance == null)
                return false;

            return instance.GPC.SocketActionReceived(r);
        }

        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {
            OzSessionGPCInstance instance = GetGPCforURL(r);

            if (instance == null)
                return false;

            return instance.GPC.IndexAjax_UpdateRequestedByID(r);
        }

        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r)
        {
            OzSessionGPCInstance instance = GetGPCforURL(r);

            if (instance == null)
                return;

            instance.GPC.IndexAjax_UpdateIfNecessary(r);
            // A zero LastVisitTime is skipped, so the daily sweep keeps using the previous tick.
            if (r.LastVisitTime != 0) 
                instance.LastVisitTick = r.LastVisitTime;
        }

        /// <summary>
        /// Picks the stored key that is the longest prefix of the request's key, so a URL with
        /// extra query parts still reaches its page's instance. Example: with abc?a=Home and
        /// abc?a=Home&amp;x=1 stored, abc?a=Home&amp;x=1&amp;y=2 matches the second. An unknown
        /// session triggers a redirect instead of a match.
        /// </summary>
        private OzSessionGPCInstance GetGPCforURL(OzHttpRequestParamsBase r)
        {
            string key = r.Session.ID;
            
            if (SessionGpcInstancesByURL == null)
                return null;

            if (!SessionGpcInstancesByURL.TryGetValue(key, out var sessionGPCListByURL))
            {
                createNewSessionPageInstanceByBrowserRedirect(r);
                return null;
            }

            string url;

            if (OperationMode != OzSessionType.SessionBased)
            {
                url = GetRequestURL(r.Context.Request, key);

                foreach (var storedUrl in sessionGPCListByURL.Keys.OrderByDescending(p=>p.Length).ToList())
                {
                    try
                    {
                        int len = storedUrl.Length;
                        if (url.Length < len)
                            continue;

                        if (url.Substring(0, len) == storedUrl)
                            return sessionGPCListByURL[storedUrl];
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            else
            {
                if (sessionGPCListByURL.TryGetValue("-", out var ret))
                    return ret;
            }

            return null;
        }

        /// <summary>
        /// Sends the browser to the cleaned URL plus a fresh no-cache string, so the page is
        /// requested again through GetGPC and gets an instance; home and login URLs are left alone.
        /// </summary>
        private void createNewSessionPageInstanceByBrowserRedirect(OzHttpRequestParamsBase r)
        {
            OzHttpRequestParams basic = r as OzHttpRequestParams;
            if (basic == null)
                return;

            if (r.Context.Request.RawUrl.StartsWith("/?a=Home"))
                return;

            if (r.Context.Request.RawUrl.StartsWith("/?a=Login"))
                return;
            
            string cleanedUrl = CleanUrl(r.Context.Request.RawUrl);
            basic.Response.NavigateTo(cleanedUrl + CyneTraStrings.NoCacheRandomString());
        }

        /// <summary>
        /// Strips per-request parameters so that repeated requests from one page map to one key.
        /// Example: ?Refresh=true&amp;mode=AjaxUpdate&amp;id=__Document&amp;boottick=0 loses mode,
        /// then id, then boottick, leaving ?Refresh=true. In download mode, an old link's no-cache
        /// ID is first passed to PageViewStringUpdate.
        /// </summary>
        public string CleanUrl(string url)
        {
            if (DownloadBased)
                // ha van benne akkor regi file letoltesi link van benne
                // ilyenkor az ID es a time nem kell
                if (CyneTraStrings.NoCacheRandomStringPresent(url))
                {
                    var id = CyneTraStrings.NoCacheRandomStringID(url);
                    if (!string.IsNullOrEmpty(id))
                        url = CyneTraStrings.PageViewStringUpdate(url, id);
                }


            url = CyneTraStrings.NoCacheRandomStringRemove(url);


            if (url.Contains("AjaxUpdate"))
            {
                //http://localhost:4668/?Refresh=true&mode=AjaxUpdate&id=__Document&boottick=0
                url = url.Replace("&mode=AjaxUpdate", "");
                url = Regex.Replace(url, @"&id=[^&]*", "", RegexOptions.IgnoreCase);
            }

            url = Regex.Replace(url, @"&boottick=[^&]*", "", RegexOptions.IgnoreCase);

            url = Regex.Replace(url, @"&session=[^&]*", "", RegexOptions.IgnoreCase); // Regi

            url = Regex.Replace(url, @"&browsertabid=[^&]*", "", RegexOptions.IgnoreCase);

            // Outside the AjaxUpdate branch, id is removed only when it is empty and sits between
            // two other parameters.
            url = Regex.Replace(url, @"&id=&", "&", RegexOptions.IgnoreCase);

            return url;
        }

        /// <summary>
        /// Checked twice, the second time under SYNC. Each session goes through RemoveSession so
        /// Session_Destroyed runs, then the remaining entries are cleared, the container
        /// unregisters from the manager and the base dispose runs.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (SessionGpcInstancesByURL == null)
                    return;

                foreach (var kv in SessionGpcInstancesByURL)
                {
                    RemoveSession(kv.Key); // session GPC-ket id-nkenti destroyolja es releasolja (feladata, hogy OnUnregister metodusok lefussanak)
                }

                SessionGpcInstancesByURL.Clear(); // a maradekot torli

                OzGPC_SessionContainer_Manager.Instance.Remove(this);

                base.Dispose();
            }
        }
    }
}
