using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// The base of every web GUI component. A component keeps its data in a model (the type named
    /// by its OzA_Model attribute), renders it to HTML for a request, and answers the browser's
    /// ajax polls: a component changed by Refresh since a browser last saw it is sent again as a
    /// whole; otherwise its children are asked.
    /// </summary>
    public class OzGPC : OzGPCBase, IOzEvaluate, IOzGPC, IComparable
    {
        private static int _idCounter;
        private static readonly ConcurrentDictionary<Type, OzA_Model> _modelAttributes = new ConcurrentDictionary<Type, OzA_Model>();
        private static readonly ConcurrentDictionary<Type, OzHTMLTemplate> _templates = new ConcurrentDictionary<Type, OzHTMLTemplate>();

        // Version of the content; Refresh raises it. Each browser (session and tab) remembers the
        // version it was last sent, so a poll sends only what changed since.
        private int _version = 1;
        private readonly ConcurrentDictionary<string, int> _sentVersions = new ConcurrentDictionary<string, int>();

        // Scripts queued for every browser showing the component, with the browsers that got them.
        private readonly List<KeyValuePair<string, HashSet<string>>> _executes = new List<KeyValuePair<string, HashSet<string>>>();

        private readonly List<string> _ownerSitemapNodes = new List<string>();
        private readonly HashSet<string> _classes = new HashSet<string>();
        private bool _indexedOnce;

        public OzGPC()
        {
            JS = new OzGPC_JSEvents(this);
            CSS = new CSSGenerator();
            InitModel();
            if (Model != null && string.IsNullOrEmpty(Model.ID))
                Model.ID = CreateID();
        }

        /// <summary>
        /// Returns a new page-wide unique element ID.
        /// </summary>
        public static string CreateID()
        {
            return "gpc" + Interlocked.Increment(ref _idCounter).ToString();
        }

        public OzGPC GPC()
        {
            return this;
        }

        #region model

        /// <summary>
        /// Creates the model named by the nearest OzA_Model attribute of the class.
        /// </summary>
        public virtual void InitModel()
        {
            OzA_Model attr = GetModelAttribute(GetType());
            Type modelType = attr?.Type ?? typeof(OzGPC_Model);
            Model = Activator.CreateInstance(modelType, true) as OzGPC_Model ?? new OzGPC_Model();
        }

        private static OzA_Model GetModelAttribute(Type type)
        {
            return _modelAttributes.GetOrAdd(type, t => t.GetCustomAttributes(typeof(OzA_Model), true).OfType<OzA_Model>().FirstOrDefault());
        }

        /// <summary>
        /// The HTML template named by the OzA_Model attribute, loaded once per class from the
        /// resources. Null when the class has none; the model's GetHTML builds the HTML then.
        /// </summary>
        protected virtual OzHTMLTemplate GetTemplate()
        {
            return _templates.GetOrAdd(GetType(), t =>
            {
                OzA_Model attr = GetModelAttribute(t);
                if (attr == null || string.IsNullOrEmpty(attr.Html))
                    return null;

                string name = attr.Html.EndsWith(".html") ? attr.Html : attr.Html + ".html";
                string html = null;
                try
                {
                    if (CyneTra.ResourceStreamLoader(name, out var stream) && stream != null)
                        using (var sr = new System.IO.StreamReader(stream))
                            html = sr.ReadToEnd();
                }
                catch
                {
                    html = null;
                }

                if (string.IsNullOrEmpty(html))
                    return null;
                return new OzHTMLTemplate { BodyTemplate = html };
            });
        }

        #endregion

        #region attributes

        public virtual string ID
        {
            get { return Model?.ID; }
            set { if (Model != null) Model.ID = value; }
        }

        public OzGPC_JSEvents JS { get; private set; }

        private OzJavaScript _script;

        /// <summary>
        /// Called by the event scripts of the component so that rendering writes them.
        /// </summary>
        internal void AttachScript(OzJavaScript script)
        {
            _script = script;
        }

        public CSSGenerator CSS { get; set; }

        /// <summary>
        /// Writes the CSS rules into the model's style attribute.
        /// </summary>
        public void CSSUpdate()
        {
            if (Model == null || CSS == null)
                return;
            string style = CSS.ToString();
            Model.CSS = string.IsNullOrEmpty(style) ? null : "style=\"" + style + "\"";
        }

        /// <summary>
        /// Updates the style and sends the component again; returns the style text.
        /// </summary>
        public string RefreshStyle()
        {
            Refresh();
            return CSS?.ToString() ?? "";
        }

        /// <summary>
        /// The space separated class names of the element.
        /// </summary>
        public string Class
        {
            get
            {
                lock (_classes)
                    return string.Join(" ", _classes);
            }
            set
            {
                lock (_classes)
                {
                    _classes.Clear();
                    if (!string.IsNullOrEmpty(value))
                        foreach (string c in value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                            _classes.Add(c);
                }
                updateClass();
            }
        }

        public void AddClass(string className)
        {
            if (string.IsNullOrEmpty(className))
                return;
            lock (_classes)
                foreach (string c in className.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    _classes.Add(c);
            updateClass();
        }

        public void RemoveClass(string className)
        {
            if (string.IsNullOrEmpty(className))
                return;
            lock (_classes)
                foreach (string c in className.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    _classes.Remove(c);
            updateClass();
        }

        public bool HasClass(string className)
        {
            lock (_classes)
                return _classes.Contains(className);
        }

        private void updateClass()
        {
            if (Model == null)
                return;
            string classes = Class;
            Model.Class = string.IsNullOrEmpty(classes) ? null : "class=\"" + classes + "\"";
            // A class script of RefreshClass not yet sent sets the classes the component has now,
            // not those it had then (a file grid row refreshes its classes while it is built).
            lock (_executes)
            {
                if (_executes.Count == 0)
                    return;
                string script = classScript;
                for (int i = 0; i < _executes.Count; i++)
                    if (_executes[i].Key.StartsWith(script, StringComparison.Ordinal))
                        _executes[i] = new KeyValuePair<string, HashSet<string>>(script + classes + "';", _executes[i].Value);
            }
        }

        private string classScript => "var e = document.getElementById('" + ID + "'); if (e) e.className = '";

        private bool? _enabled = true;

        /// <summary>
        /// False renders the element disabled.
        /// </summary>
        public virtual bool? Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                if (Model != null)
                    Model.Enabled = value == false ? "disabled" : null;
            }
        }

        private OzVisibility _visibility = OzVisibility.Visible;

        public virtual OzVisibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                if (Model != null)
                    Model.Visibility = value == OzVisibility.Hidden ? "hidden" : null;
            }
        }

        public bool Visible
        {
            get { return Visibility != OzVisibility.Hidden; }
            set { Visibility = value ? OzVisibility.Visible : OzVisibility.Hidden; }
        }

        /// <summary>
        /// The element's tag name, for components whose model takes one.
        /// </summary>
        public string Tag
        {
            get { return Model?.Tag; }
            set { if (Model != null) Model.Tag = value; }
        }

        /// <summary>
        /// Extra attribute text written into the element as is.
        /// </summary>
        public string CustomData
        {
            get { return Model?.CustomData; }
            set { if (Model != null) Model.CustomData = value; }
        }

        /// <summary>
        /// The tooltip of the element.
        /// </summary>
        public string Title
        {
            get { return Model?.TitleAttribute; }
            set { if (Model != null) Model.TitleAttribute = value; }
        }

        /// <summary>
        /// The tooltip, also where a subclass's Title means something else (a tree node's label).
        /// </summary>
        public string TitleAttribute
        {
            get { return Model?.TitleAttribute; }
            set { if (Model != null) Model.TitleAttribute = value; }
        }

        /// <summary>
        /// Script run in the browser after the component was rendered.
        /// </summary>
        public string OnLoad { get; set; }

        /// <summary>
        /// The component that holds this one, when the holder sets it.
        /// </summary>
        public OzGPC Owner { get; set; }

        /// <summary>
        /// Lists and containers dispose a removed item only when this is true.
        /// </summary>
        public bool IsAutoDisposable { get; set; } = true;

        /// <summary>
        /// Changes are pushed to the browsers through the web socket as well as the ajax polls.
        /// </summary>
        public bool SocketLinkEnabled { get; set; }

        /// <summary>
        /// Values attached to the component by its users.
        /// </summary>
        public ConcurrentDictionary<string, object> Tags { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Hidden on small screens (the HideIfScreenSmall class).
        /// </summary>
        public bool HideIfScreenSmall
        {
            get { return HasClass("HideIfScreenSmall"); }
            set
            {
                if (value)
                    AddClass("HideIfScreenSmall");
                else
                    RemoveClass("HideIfScreenSmall");
            }
        }

        public static OzLogSource LogSourceGPC { get; set; } = CyneTra.LogSourceGPC;

        private OzWebSocketLinkAbstract _socket;

        /// <summary>
        /// Pushes changes of the component to the browsers through the web socket.
        /// </summary>
        public OzWebSocketLinkAbstract Socket
        {
            get
            {
                if (_socket == null)
                    _socket = new OzWebSocketLink(this);
                return _socket;
            }
        }

        public void SetOwnerSitemapNodes(List<string> nodes)
        {
            lock (_ownerSitemapNodes)
            {
                _ownerSitemapNodes.Clear();
                if (nodes != null)
                    _ownerSitemapNodes.AddRange(nodes);
            }
        }

        public List<string> GetOwnerSitemapNodesCopy()
        {
            lock (_ownerSitemapNodes)
                return new List<string>(_ownerSitemapNodes);
        }

        public void AddOwnerSitemapNode(string node)
        {
            lock (_ownerSitemapNodes)
                if (!_ownerSitemapNodes.Contains(node))
                    _ownerSitemapNodes.Add(node);
        }

        #endregion

        #region rendering

        /// <summary>
        /// The script and style files the component needs in the page head.
        /// </summary>
        protected virtual List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>();
        }

        /// <summary>
        /// The head elements the component needs, for those who render it themselves.
        /// </summary>
        public List<OzHtmlHead> GetHeadElements()
        {
            return HeadElements() ?? new List<OzHtmlHead>();
        }

        /// <summary>
        /// The component's HTML after its head elements (style and script tags), for HTML shown
        /// away from the page the component lives on (e.g. kept in a message).
        /// </summary>
        public string GetHtmlWithHeads()
        {
            var sb = new StringBuilder();
            foreach (OzHtmlHead head in GetHeadElements())
                sb.AppendLine(head.ToString());
            sb.Append(GetHTML(null));
            return sb.ToString();
        }

        /// <summary>
        /// Runs before the first rendering only.
        /// </summary>
        protected virtual void IndexOnce(OzHttpRequestParams r)
        {
        }

        /// <summary>
        /// Runs each time before the component is rendered for a request; subclasses update their
        /// model here.
        /// </summary>
        public virtual void IndexB(OzHttpRequestParams r)
        {
        }

        /// <summary>
        /// Registers the head elements and the OnLoad script of the component for the request.
        /// </summary>
        private void registerHeadAndOnLoad(OzHttpRequestParams r)
        {
            if (r == null)
                return;

            if (r.Response != null)
            {
                List<OzHtmlHead> heads = HeadElements();
                if (heads != null && heads.Count > 0)
                    r.Response.AddHead(heads);
            }

            string onLoad = OnLoad;
            if (IsAjaxDisabled)
                onLoad = "ajaxDisabled = true; " + onLoad;
            if (!string.IsNullOrEmpty(onLoad))
            {
                if (r.ForceRefresh && r.Response != null)
                    r.Response.ExecuteInCurrentResponse(onLoad);
                else
                    r.OnLoads?.Add(onLoad);
            }
        }

        /// <summary>
        /// The page showing this component stops polling for ajax updates.
        /// </summary>
        public bool IsAjaxDisabled { get; private set; }

        public void DisableAjax()
        {
            IsAjaxDisabled = true;
        }

        /// <summary>
        /// Renders the component as a page of its own.
        /// </summary>
        public virtual OzHttpRespPage Index(OzHttpRequestParams r = null)
        {
            var page = new OzHttpRespPage();
            page.Body = evaluate(r);
            return page;
        }

        /// <summary>
        /// Renders the component with this request as its caller.
        /// </summary>
        public OzHttpRespPage DoIndex(OzHttpRequestParams r)
        {
            if (IsDisposed)
                return null;
            r?.AddParent(this);
            try
            {
                return Index(r);
            }
            finally
            {
                r?.RemoveParent(this);
            }
        }

        /// <summary>
        /// The HTML of the component for the request, as its Index renders it (a component that
        /// overrides Index is shown by it inside other components too); the browser of the
        /// request is marked as having seen the current version.
        /// </summary>
        public virtual string EvaluteToString(OzHttpRequestParams r)
        {
            if (IsDisposed)
                return "";

            return Index(r)?.Body ?? "";
        }

        private string evaluate(OzHttpRequestParams r)
        {
            if (IsDisposed)
                return "";

            if (!_indexedOnce)
            {
                _indexedOnce = true;
                IndexOnce(r);
            }

            IndexB(r);
            registerHeadAndOnLoad(r);
            markSent(r);
            return IndexAsHTML(r) ?? "";
        }

        /// <summary>
        /// The HTML written for the request; GetHTML unless a subclass builds it another way.
        /// </summary>
        public virtual string IndexAsHTML(OzHttpRequestParams r)
        {
            return GetHTML(r);
        }

        /// <summary>
        /// The HTML from the template when the class has one, else from the model.
        /// </summary>
        public virtual string GetHTML(OzHttpRequestParams r = null)
        {
            OzGPC_Model model = Model;
            if (model == null)
                return "";

            if (_script != null)
                model.JS = _script.ToString();

            OzHTMLTemplate template = GetTemplate();
            if (template == null)
                return model.GetHTML(r) ?? "";

            var instance = new OzHTMLTemplate { BodyTemplate = template.BodyTemplate };
            instance.TemplateKeys = instance.GetTemplateKeys(model, template.BodyTemplate);
            return instance.GenerateBody(model, r) ?? "";
        }

        public string IndexAsString(OzHttpRequestParams r = null)
        {
            return EvaluteToString(r);
        }

        public override string ToString()
        {
            return GetType().Name + " " + ID;
        }

        /// <summary>
        /// Orders components by their text, for sorting lists and grids.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            return string.Compare(ToString(), obj.ToString(), StringComparison.CurrentCulture);
        }

        #endregion

        #region ajax

        private static string browserKey(OzHttpRequestParams r)
        {
            if (r == null || r.Session == null)
                return null;
            return r.Session.SessionId + "|" + r.BrowserTabID;
        }

        private void markSent(OzHttpRequestParams r)
        {
            string key = browserKey(r);
            if (key == null)
                return;
            _sentVersions[key] = _version;
        }

        /// <summary>
        /// The version a browser was last sent. A page is downloaded before its tab has an ID, so
        /// a tab without an entry of its own takes the one of its session.
        /// </summary>
        private bool tryGetSentVersion(OzHttpRequestParams r, string key, out int sent)
        {
            if (_sentVersions.TryGetValue(key, out sent))
                return true;
            string sessionKey = r.Session.SessionId + "|";
            if (sessionKey == key || !_sentVersions.TryGetValue(sessionKey, out sent))
                return false;
            _sentVersions[key] = sent;
            return true;
        }

        /// <summary>
        /// Marks the component changed: every browser showing it gets it again at its next poll,
        /// with its style as its CSS rules are now.
        /// </summary>
        public virtual void Refresh()
        {
            CSSUpdate();
            Interlocked.Increment(ref _version);
            if (SocketLinkEnabled && !IsDisposed)
                Socket.Refresh();
        }

        /// <summary>
        /// Sends the component again after its classes changed.
        /// </summary>
        public void RefreshClass()
        {
            Refresh();
            // A component the browsers got inside a script (a chat balloon's delivery mark) has
            // no version a browser saw, so no update of it is sent: a script sets its classes.
            if (_sentVersions.IsEmpty)
                ExecuteInAllBrowsers(classScript + Class + "';");
        }

        /// <summary>
        /// Runs a script: in the given response, else in the browsers of the given session, else
        /// in every browser that shows the component.
        /// </summary>
        public void Execute(string script, OzHttpResp resp = null, OzHttpSession session = null)
        {
            if (resp != null)
                resp.ExecuteInCurrentResponse(script);
            else if (session != null)
                session.Execute(script);
            else
                ExecuteInAllBrowsers(script);
        }

        /// <summary>
        /// Shows a message box in every browser that shows the component.
        /// </summary>
        public void AlertAllBrowsers(string message)
        {
            ExecuteInAllBrowsers("alert(" + System.Text.Json.JsonSerializer.Serialize(message ?? "") + ");");
        }

        /// <summary>
        /// Creates a component of the given type for a displayed value: the constructor gets the
        /// value followed by the attribute's init parameters, e.g. (path, "", "width:32px").
        /// </summary>
        public static OzGPC Create(Type type, object value, object[] initParameters)
        {
            var args = new object[1 + (initParameters?.Length ?? 0)];
            args[0] = value;
            initParameters?.CopyTo(args, 1);
            return (OzGPC)Activator.CreateInstance(type, args);
        }

        /// <summary>
        /// Disposes a component or other disposable that may be null.
        /// </summary>
        public static void DisposeAndNull(object item)
        {
            (item as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Runs the script in every browser that shows the component, at its next poll.
        /// </summary>
        public virtual void ExecuteInAllBrowsers(string script)
        {
            if (string.IsNullOrEmpty(script))
                return;
            lock (_executes)
                _executes.Add(new KeyValuePair<string, HashSet<string>>(script, new HashSet<string>()));
        }

        public void ClearExecutesFromAllBrowsers()
        {
            lock (_executes)
                _executes.Clear();
        }

        private void sendExecutes(OzHttpRequestParams r)
        {
            string key = browserKey(r);
            if (key == null || r.Response == null)
                return;
            lock (_executes)
            {
                foreach (var item in _executes)
                {
                    if (item.Value.Add(key))
                        r.Response.ExecuteInCurrentResponse(item.Key);
                }
            }
        }

        /// <summary>
        /// Answers a request for this component by ID (the request's GPCID) and returns true, or
        /// asks its children.
        /// </summary>
        public virtual bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {
            if (IsDisposed || r == null)
                return false;

            if (!string.IsNullOrEmpty(r.GPCID) && r.GPCID == ID)
            {
                // A client action ("ca") goes to the component; what it changes reaches the
                // browser with the poll that follows. Without one, the component is sent again.
                if (r.RequestParamList != null && r.RequestParamList.ContainsKey("ca"))
                    OnClientActionReceived(r);
                else
                    r.Response?.AddAjaxUpdate(ID, EvaluteToString(r));
                return true;
            }

            return ProcessByChildren(r, child => child.IndexAjax_UpdateRequestedByID(r));
        }

        /// <summary>
        /// Hands a request to the children until func returns true for one; false when none took
        /// it.
        /// </summary>
        protected virtual bool ProcessByChildren(OzHttpRequestParams request, Func<OzGPC, bool> func)
        {
            return Model != null && Model.IndexChildren(func);
        }

        /// <summary>
        /// Hands a request to the children of the component's model until func returns true for
        /// one; for a holder that shows the component's HTML instead of the component itself.
        /// </summary>
        public bool IndexModelChildren(Func<OzGPC, bool> func)
        {
            return Model != null && Model.IndexChildren(func);
        }

        /// <summary>
        /// Called at each poll of a browser: sends what changed since it last saw the component.
        /// </summary>
        public void IndexAjax_UpdateIfNecessary(OzHttpRequestParams r)
        {
            if (IsDisposed || r == null)
                return;
            IndexAjax_UpdateIfNeeded(r);
        }

        /// <summary>
        /// True when the browser of the request saw an older version of the component than the
        /// current one; dirty is then what it is sent (GetDirty).
        /// </summary>
        public virtual bool IsDirty(OzHttpRequestParams request, out object dirty)
        {
            string key = browserKey(request);
            if (key != null && tryGetSentVersion(request, key, out int sent) && sent != _version)
            {
                dirty = GetDirty(request);
                return true;
            }
            dirty = null;
            return false;
        }

        /// <summary>
        /// The whole component as the browser is sent it.
        /// </summary>
        protected object GetDirty(OzHttpRequestParams request)
        {
            return EvaluteToString(request);
        }

        /// <summary>
        /// Sends the whole component when it changed since the browser saw it; otherwise its
        /// pending scripts, then asks the children.
        /// </summary>
        protected virtual void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r)
        {
            if (IsDirty(r, out object dirty))
            {
                r.Response?.AddAjaxUpdate(ID, dirty as string);
                sendExecutes(r);
                return;
            }

            sendExecutes(r);
            ProcessByChildren(r, child =>
            {
                child.IndexAjax_UpdateIfNecessary(r);
                return false;
            });
        }

        /// <summary>
        /// A browser event for the component ("ca" names it) raises the matching JS event.
        /// </summary>
        public virtual void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request?.RequestParamList == null || !request.RequestParamList.ContainsKey("ca"))
                return;
            JS?.ProcessOnClientAction(request);
        }

        /// <summary>
        /// Finds the component the socket message names (the request's GPCID) among this one and
        /// its descendants and hands it the message.
        /// </summary>
        public virtual bool SocketActionReceived(OzHttpRequestParams r)
        {
            if (IsDisposed || r == null)
                return false;
            if (!string.IsNullOrEmpty(r.GPCID) && r.GPCID == ID)
            {
                OnSocketActionReceived(r);
                return true;
            }
            return ProcessByChildren(r, child => child.SocketActionReceived(r));
        }

        /// <summary>
        /// A message from the browser through the web socket; handled like a client action.
        /// </summary>
        public virtual void OnSocketActionReceived(OzHttpRequestParams request)
        {
            OnClientActionReceived(request);
        }

        /// <summary>
        /// Called when the component is shown again (a tab or panel selected); passed on to the
        /// children.
        /// </summary>
        public virtual void DisplayRequested(OzHttpRequestParams r)
        {
            Model?.IndexChildren(child =>
            {
                child.DisplayRequested(r);
                return false;
            });
        }

        /// <summary>
        /// Records the page of the request as one this component and its children are shown on,
        /// so web socket updates reach the browsers of that page.
        /// </summary>
        public virtual void RegisterInSitemapForWebsocket(OzHttpRequestParamsBase r)
        {
            if (r?.RequestParamList != null && r.RequestParamList.TryGetValue(OzHttpRequestParamsBasic.PageName, out string page) && !string.IsNullOrEmpty(page))
                AddOwnerSitemapNode(page);
            Model?.IndexChildren(child =>
            {
                child.RegisterInSitemapForWebsocket(r);
                return false;
            });
        }

        /// <summary>
        /// Decides whether a click goes on to the OnClick handlers.
        /// </summary>
        public virtual OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            return OzEventPropagation.Continue;
        }

        /// <summary>
        /// Finds the component with this ID among this one and its descendants.
        /// </summary>
        public OzGPC FindByID(string id)
        {
            if (ID == id)
                return this;
            OzGPC found = null;
            Model?.IndexChildren(child =>
            {
                found = child.FindByID(id);
                return found != null;
            });
            return found;
        }

        #endregion

        #region dispose

        /// <summary>
        /// Releases what the subclass holds; runs once, under SYNC.
        /// </summary>
        protected virtual void SafeDispose()
        {
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                SafeDispose();
                JS?.Dispose();
                Model?.Dispose();
                _sentVersions.Clear();
                ClearExecutesFromAllBrowsers();
                base.Dispose();
            }
        }

        #endregion
    }
}
