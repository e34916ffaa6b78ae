using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Tab control which functions appear as colored tabheaders on a tabpage.
    /// </summary>
    [OzA_Model(typeof(OzGPC_TabControl_Model), "TabControl")]
    public class OzGPC_TabControl : OzGPC_List
    {
        /// <summary>
        /// Client side TabControl style
        /// </summary>
        public enum TabControlStyle : sbyte
        {
            /// <summary>
            /// only the selected button will be red and there will be a red line above it like it is joined to the content
            /// </summary>
            Topline = 0,
            /// <summary>
            /// the whole selected bottom will become red, and the background of the content will become white
            /// </summary>
            Fullpage = 1
        }

        /// <summary>
        /// Decides whether every tab is rendered and shown or hidden in the browser (ClientSide) or
        /// only the selected tab is placed into the content container (ServerSide). It is set once,
        /// in the constructor.
        /// </summary>
        protected OzContentStoreMode ContentStoreMode = OzContentStoreMode.ClientSide;

        /// <summary>
        /// Request keys are matched by containment, so a key is this name followed by the control's
        /// ID; ChangeContentOfKey strips this name and compares the rest with ID.
        /// </summary>
        public const string RequestParameterName = "_SelectedTab";

        /// <summary>
        /// Whether the tabs are meant for small screens only; false (the default) shows them on
        /// every screen.
        /// </summary>
        public bool ShowOnSmallScreenOnly { get; set; }

        public OzGPC_TabControl_Model Model { get { return base.Model as OzGPC_TabControl_Model; } }

        private List<OzGPC_TabHeader> _headers;
        private List<OzGPC_TabItem> _tabs;
        /// <summary>
        /// -1 means no tab is selected. _headers and _tabs are kept parallel, so a valid index
        /// addresses the same tab in both lists.
        /// </summary>
        private int _selectedIndex = -1;

        /// <summary>
        /// Contains the OzGPCs inside the TabControl. In the ClientSide mode, every
        /// element of it will render separately. In the ServerSide mode, only the
        /// selected tab will be rendered each time. Other OzGPCs will wait until user 
        /// selects another index.
        /// </summary>
        public List<OzGPC_TabItem> TabItems { get { return _tabs; } set { 
                // Swapping the list only resets each tab's display; _headers is not rebuilt, so
                // headers and tabs can fall out of step unless the caller keeps the counts equal.
                _tabs = value;
                for (int i=0; i<_tabs.Count; i++)
                {
                    OzGPC_TabItem t = _tabs[i];
                    if (i== SelectedIndex)
                    {
                        t.CSS.Box.Display = BoxDisplay.Flex;
                    }
                    else
                    {
                        t.CSS.Box.Display = BoxDisplay.None;
                    }
                    t.CSSUpdate();
                }
             } }

        public OzGPC GetTabHeader(int index)
        {
            // Out-of-range or missing lists give null instead of throwing, so callers can probe
            // any index.
            if (_headers == null || index >= _headers.Count || index < 0)
            {
                return null;
            }
            return _headers[index].Content;
        }
        public OzGPC GetTabContent(int index)
        {
            if (_tabs == null || index >= _tabs.Count || index < 0)
            {
                return null;
            }
            return _tabs[index].Content;
        }

        /// <summary>
        /// Sends back the OzGPCs of the selected tab to the content container object and refreshes it.
        /// </summary>
        /// <param name="selected">Selected tab</param>
        /// <param name="refresh">Value that tells if the index must be refreshed or not</param>
        private void SendBackContent(int selected, bool refresh)
        {
            // Only the header class changes here. In ServerSide mode the content container holds
            // just the selected tab, so the previous tab needs no hiding.
            OzGPC_TabHeader th;
            if (SelectedIndex >= 0)
            {
                th = _headers[SelectedIndex];
                th.Class = "";
                if (refresh)
                {
                    th.RefreshClass();
                }
            }
            // Assigned before indexing so that SelectedIndex, read on the next lines, already
            // refers to the new tab.
            _selectedIndex = selected;
            var selTab = _tabs[SelectedIndex];
            th = _headers[SelectedIndex];
            th.Class = "active";
            // Replaces the container's content with a single tab. This is why DisplayRequested,
            // which expects a list, does nothing in ServerSide mode.
            ContentContainer.Content = selTab;
            if (refresh)
            {
                th.RefreshClass();
                ContentContainer.Refresh();
            }
        }

        public override string ToString()
        {
            return "TabControl " + TabItems.Count.ToString();
        }

        public void ChangeSelectedIndex(int index, OzHttpResp resp)
        {
            // Negative indexes pass this check; SetIndex then turns them into 0.
            if (index >= _tabs.Count || index >= _headers.Count)
            {
                return;
            }
            SetIndex(index, true);
            // The client script receives the IDs of the tab and header at the index SetIndex
            // settled on, which is not always the index that was asked for.
            string runOnClient = $"ChangeSelectedTabIndex('{_tabs[SelectedIndex].ID}','{_headers[SelectedIndex].ID}');";
            resp.ExecuteInCurrentResponse(runOnClient);
        }


        /// <summary>
        /// Calls Display request function of the last selected tabs content too. Goes to Index requested function first.
        /// </summary>
        /// <param name="r">OzHttpRequestParams object</param>
        public override void DisplayRequested(OzHttpRequestParams r)
        {
            if (_selectedIndex < 0) return;
            // Works only when the container holds the whole tab list, as it does in ClientSide
            // mode; any other content type returns quietly.
            if (ContentContainer.Content is not List<OzGPC_TabItem> container) return;
            if (container.Count <= _selectedIndex) return;

            var content = container[_selectedIndex].Content;
            if (content == null) return;
            content.DisplayRequested(r);
        }

        /// <summary>
        /// Adds tabs to TabControl
        /// </summary>
        /// <param name="tabItem"></param>
        /// <returns></returns>
        public OzGPC_TabItem AddTab(OzGPC_TabItem tabItem)
        {
            switch (ContentStoreMode)
            {
                case OzContentStoreMode.ClientSide:
                    var th = new OzGPC_TabHeader(tabItem.ID, tabItem.Header);
                    // Access keys start at 1 and are taken from the header count, so the third tab
                    // added gets key 3. InsertTab and DeleteTab do not renumber them.
                    th.AccessKey = _headers.Count + 1;
                    _headers.Add(th);
                    _tabs.Add(tabItem);
                    // The first tab added becomes selected without a refresh, so a page that has
                    // not been sent yet shows it right away.
                    if (_tabs.Count == 1)
                    {
                        tabItem.CSS.Box.Display = BoxDisplay.Flex;
                        SetIndex(0, false);
                    }
                    else
                    {
                        tabItem.CSS.Box.Display = BoxDisplay.None;
                    }
                    tabItem.CSSUpdate();
                    break;
                case OzContentStoreMode.ServerSide:
                    // The header link is an empty JS string literal, because in ServerSide mode
                    // the tab content is never sent to the browser to show or hide.
                    th = new OzGPC_TabHeader("''", tabItem.Header);
                    th.AccessKey = _headers.Count + 1;
                    _headers.Add(th);
                    _tabs.Add(tabItem);
                    break;
            }
            return tabItem;
        }
        /// <summary>
        /// Adds tabs to TabControl with tabs title.
        /// </summary>
        /// <param name="tabTitle"></param>
        /// <param name="tabPageContent"></param>
        /// <returns></returns>
        public OzGPC_TabItem AddTab(OzGPC tabTitle, OzGPC tabPageContent)
        {
            return AddTab(new OzGPC_TabItem(tabTitle, tabPageContent));
        }
        /// <summary>
        /// Adds tabs to TabControl with tabs title.
        /// </summary>
        /// <param name="tabTitle"></param>
        /// <param name="tabPageContent"></param>
        /// <returns></returns>
        public OzGPC_TabItem AddTab(string tabTitle, OzGPC tabPageContent)
        {
            return AddTab(new OzGPC_TabItem(tabTitle, tabPageContent));
        }
        /// <summary>
        /// Adds a new tab to TabControl with tabs title and empty content.
        /// </summary>
        /// <param name="tabTitle"></param>
        /// <returns></returns>
        public OzGPC_TabItem AddTab(string tabTitle)
        {
            return AddTab(new OzGPC_TabItem(tabTitle));
        }

        /// <summary>
        /// Deletes a tab by its index
        /// </summary>
        /// <param name="index"></param>
        public void DeleteTab(int index)
        {
            // The bounds check uses _headers. Deleting shifts later tabs down by one, so the
            // selection is moved to follow them.
            if (index >= _headers.Count || index < 0)
            {
                return;
            }
            _tabs.RemoveAt(index);
            _headers.RemoveAt(index);
            if (index == SelectedIndex)
            {
                // Reset to -1 first because SetIndex returns early when the value is unchanged,
                // and because the old index may now be past the end of the list.
                _selectedIndex = -1;
                SetIndex(0, true);
            }
            else if (SelectedIndex > index)
            {
                // For example, with tab 3 selected, deleting tab 1 reselects index 2, which is the
                // same tab in its new position.
                int si = SelectedIndex;
                si--;
                _selectedIndex = -1;
                SetIndex(si, true);
            }
        }
        /// <summary>
        /// Deletes all of the tabs
        /// </summary>
        public void DeleteAll()
        {
            foreach (var t in _headers)
            {
                t.Dispose();
            }
            _headers.Clear();
            foreach (var h in _tabs)
            {
                h.Dispose();
            }
            _tabs.Clear();
            // Both lists are now empty, so SetIndex only sets the index to -1 and never reaches
            // the refresh.
            _selectedIndex = -1;
            SetIndex(0, true);
        }
        /// <summary>
        /// Inserts a tab at the specified index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="tabItem"></param>
        public void InsertTab(int index, OzGPC_TabItem tabItem)
        {
            // An index equal to Count appends the tab. In ClientSide mode the new tab starts hidden. Its
            // header gets no AccessKey, so it renders without an accesskey attribute.
            if (index > _tabs.Count || index < 0)
            {
                return;
            }
            var th = new OzGPC_TabHeader(ContentStoreMode == OzContentStoreMode.ServerSide ? "''" : tabItem.ID, tabItem.Header);
            _headers.Insert(index, th);
            _tabs.Insert(index, tabItem);
            if (ContentStoreMode == OzContentStoreMode.ClientSide)
            {
                tabItem.CSS.Box.Display = BoxDisplay.None;
                tabItem.CSSUpdate();
            }
            // The selected tab moved one place right, so the index is bumped to keep pointing at
            // the same tab.
            if (index <= SelectedIndex)
            {
                _selectedIndex++;
            }
        }
        /// <summary>
        /// Replaces a tab at the specified index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="content"></param>
        public void ReplaceTab(int index, OzGPC_TabItem content)
        {
            // DeleteTab moves the selection to 0 when the replaced tab was selected; the saved
            // index is used afterwards to select the replacement.
            int si = SelectedIndex;
            DeleteTab(index);
            InsertTab(index, content);
            if (si == index)
            {
                SetIndex(si, true);
            }
        }

        public OzGPC_ContainerObject ContentContainer = null;
        public OzGPC_TabControl() : this(Ozeki.TabPosition.Top) { }

        private TabControlStyle _tabStyle;
        private TabPosition _position;
        /// <summary>
        /// Client side part of the builder to choose a TabControl style. Choose between TabControlStyle.Topline or TabControlStyle.Fullpage.
        /// </summary>
        public TabControlStyle TabStyle
        {
            get => _tabStyle;
            set { _tabStyle = value; SetPosition(); }
        }

        /// <summary>
        /// Decides which model container holds the headers and which becomes ContentContainer. The
        /// Topline classes apply only to Top and Bottom; the EmptyContent variants ignore TabStyle.
        /// </summary>
        private void SetPosition()
        {
            switch (_position)
            {
                case TabPosition.Top:
                    Model.Top.Class = "tab-links";
                    Model.Bottom.Class = "tab-content";
                    Model.Top.Content = _headers;
                    // ContentContainer is set here, so TabStyle must be assigned before anything
                    // reads ContentContainer; the constructor relies on this order.
                    ContentContainer = Model.Bottom;
                    if (TabStyle == TabControlStyle.Topline)
                    {
                        Model.Bottom.Class = "tab-content-topline";
                        Model.Top.Class = "tab-links tab-links-topline";
                    }
                    break;
                case TabPosition.TopEmptyContent:
                    Model.Top.Class = "tab-links tab-links-empty";
                    Model.Bottom.Class = "";
                    Model.Top.Content = _headers;
                    ContentContainer = Model.Bottom;
                    break;
                case TabPosition.Bottom:
                    Model.Top.Class = "tab-content-reverse";
                    Model.Bottom.Class = "tab-links-reverse";
                    ContentContainer = Model.Top;
                    Model.Bottom.Content = _headers;
                    if (TabStyle == TabControlStyle.Topline)
                    {
                        Model.Top.Class = "tab-content-reverse-topline";
                        Model.Bottom.Class = "tab-links-reverse tab-links-topline";
                    }
                    break;
                case TabPosition.Left:
                    // Headers in the first box, content beside them in the second.
                    Model.Top.Class = "tab-links tab-links-left";
                    Model.Bottom.Class = "tab-content tab-content-left";
                    Model.Top.Content = _headers;
                    ContentContainer = Model.Bottom;
                    break;
                case TabPosition.BottomEmptyContent:
                    Model.Top.Class = "";
                    Model.Bottom.Class = "tab-links-reverse tab-links-reverse-empty";
                    ContentContainer = Model.Top;
                    Model.Bottom.Content = _headers;
                    break;
            }
        }

        /// <summary>
        /// Event that is raised when the selected index changes
        /// </summary>
        public event System.EventHandler<OzTabControlEventArgs> OnSelectionChange;

        /// <summary>
        /// Calls the OnSelectionChanged event
        /// </summary>
        /// <returns></returns>
        protected virtual bool CallOnSelectionChanged(OzTabControlEventArgs e)
        {
            return OnSelectionChange.Raise(this, e);
        }
        private void CallOnSelectionChanged(int selectedIndex)
        {
            CallOnSelectionChanged(new OzTabControlEventArgs(selectedIndex));
        }


        public override void IndexB(OzHttpRequestParams r)
        {
            // The first index request on a control whose tabs were never selected picks tab 0 and
            // skips any tab change carried in the request.
            if (SelectedIndex == -1 && TabItems.Count > 0) 
            { 
                SetIndex(0, false);
                base.IndexB(r);
                return;
            }
            if (r != null && r.RequestParamList.ContainsKey("mode") && r.DownloadMode == OzHttpDownloadMode.PageDownload)
            {
                ChangeContent(r);
            }
            base.IndexB(r);
        }

        /// <summary>
        /// Takes a OzHttpRequestParams object and checks if it is for the specific TabControl model
        /// if it is, calls functions to do the change of tabs
        /// </summary>
        /// <param name="r">OzHttpRequestParams object</param>
        protected void ChangeContent(OzHttpRequestParams r)
        {
            // Every key containing the parameter name is collected; the first key that belongs to
            // this control ends the search.
            var ll = r.RequestParamList.Where((d) => { return d.Key.Contains(RequestParameterName); }).ToDictionary((d) => { return d.Key; }, (d) => { return d.Value; });
            foreach (var k in ll.Keys)
            {
                if (ChangeContentOfKey(k, r))
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Changes the content by a key that has been queried via an OzHttpRequestParams object. The ID of the GPC and the value of the key must be the same.
        /// Non negative int values are valid for index changement, or the label textvalue of one of the TabHeaders. 
        /// </summary>
        /// <param name="keyid">key of the dictionary in OzHttpRequestParams object</param>
        /// <param name="r">OzHttpRequestParams object that has queried the client</param>
        /// <returns>True if the change was successful, the key was relevant</returns>
        private bool ChangeContentOfKey(string keyid, OzHttpRequestParams r)
        {
            if (keyid.Replace(RequestParameterName, string.Empty) != this.ID)
            {
                return false;
            }
            // A numeric value is an index. An out-of-range number, like any unmatched label, falls
            // back to tab 0 inside SetIndex.
            if (int.TryParse(r.RequestParamList[keyid], out int resu)) // value must be an integer 
            {
                SetIndex(resu, r.ForceRefresh);
                return true;
            }
            string value = r.RequestParamList[keyid];
            foreach (var th in _headers)
            {
                // Otherwise the value is compared with each header's label text; the first header
                // that matches wins.
                if (OzGPC_Label.GetLabelTextOfGPC(th.Content)== value)
                {
                    SetIndex(_headers.IndexOf(th), r.ForceRefresh);
                    return true;
                }
            }
            SetIndex(0, r.ForceRefresh);
            return true;
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            selectByIndex(request);
        }

        /// <summary>
        /// Getter of selected index property
        /// </summary>
        public int SelectedIndex { get => _selectedIndex; }

        /// <summary>
        /// Setter of selected index. Index must between the boundaries of TabControl
        /// </summary>
        /// <param name="value"></param>
        public void SetIndex(int value, bool refresh = true)
        {
            // Returns early when the index is unchanged, so no event is raised and nothing is
            // refreshed. Callers that must re-apply a selection reset _selectedIndex to -1 first.
            if (_selectedIndex == value)
            {
                return;
            }
            if (_tabs.Count == 0)
            {
                _selectedIndex = -1;
                return;
            }
            // Out-of-range values fall back to the first tab rather than being rejected.
            if (value >= _tabs.Count || value < 0)
            {
                value = 0;
            }
            switch (ContentStoreMode)
            {
                case OzContentStoreMode.ClientSide:
                    SetSelectedIndexStyle(value, refresh);
                    break;
                case OzContentStoreMode.ServerSide:
                    SendBackContent(value, refresh);
                    break;
            }
            // The event gets the index that was actually applied, which may be 0 after the
            // fallback above.
            CallOnSelectionChanged(SelectedIndex);
        }

        /// <summary>
        /// Changes the selected index according to the selected tab
        /// </summary>
        /// <param name="request"></param>
        private void selectByIndex(OzHttpRequestParams request)
        {
            if (request.RequestParamList.ContainsKey("SelectedIndex") == false)
            {
                return; // no index request
            }
            if (!int.TryParse(request.RequestParamList["SelectedIndex"], out var newIndex))
            {
                return; // param is not an int
            }
            if (_selectedIndex == newIndex)
            {
                return; // it is the same, no need to do anything
            }
            switch (ContentStoreMode)
            {
                case OzContentStoreMode.ClientSide:
                    // No refresh, because the browser already switched the tab itself. This path
                    // has no bounds check, so an out-of-range index from the client would throw
                    // when the lists are indexed.
                    SetSelectedIndexStyle(newIndex, false);
                    break;
                case OzContentStoreMode.ServerSide:
                    SetIndex(newIndex);
                    break;
            }
            // In ServerSide mode SetIndex has already raised the event, so it is raised here only
            // in ClientSide mode.
            if (ContentStoreMode == OzContentStoreMode.ClientSide)
            {
                CallOnSelectionChanged(newIndex); // this function does NOT the display
            }

            DisplayRequested(request);
        }


        /// <summary>
        /// Client part of the setting of the Selected Index. Works on the browser.
        /// </summary>
        /// <param name="selected"></param>
        /// <param name="isRefresh"></param>
        private void SetSelectedIndexStyle(int selected, bool isRefresh)
        {
            OzGPC_TabItem item;
            OzGPC_TabHeader th;
            // Hides the previously shown tab first so that only one tab is displayed at a time.
            // RefreshStyle pushes the change to the browser; CSSUpdate only updates the markup
            // that gets rendered.
            if (SelectedIndex > -1)
            {
                item = _tabs[SelectedIndex];
                th = _headers[SelectedIndex];
                item.CSS.Box.Display = BoxDisplay.None;
                th.Class = string.Empty;
                if (isRefresh)
                {
                    item.RefreshStyle();
                    th.RefreshClass();
                }
                else
                {
                    item.CSSUpdate();
                }
            }
            _selectedIndex = selected;
            item = _tabs[SelectedIndex];
            th = _headers[SelectedIndex];
            item.CSS.Box.Display = BoxDisplay.Flex;
            th.Class = "active";
            if (isRefresh)
            {
                item.RefreshStyle();
                th.RefreshClass();
            }
            else
            {
                item.CSSUpdate();
            }
        }

        /// <summary>
        /// Constructor for the TabControl. If it is ClientStore so every tabheader and content item
        /// will be sewn into the html code and will show waiting for cliendide hide / show commands.
        /// Only the selected one will be rendered and shown, as well as the tabcontainer.
        /// </summary>
        /// <param name="appearance">TabPosition enum, change the positions of headers and content.</param>
        /// <param name="tabstyle">TabControlStyle enum, change the style of the tab control. Work only in ClientSide mode.</param>
        /// <param name="mode">OzContentSoreMode, Client or Server</param>
        public OzGPC_TabControl(TabPosition appearance = TabPosition.Top, TabControlStyle tabstyle = TabControlStyle.Fullpage, OzContentStoreMode mode = OzContentStoreMode.ClientSide) : base()
        {
            ContentStoreMode = mode;
            _position = appearance;
            _headers = new List<OzGPC_TabHeader>();
            _tabs = new List<OzGPC_TabItem>();
            Class = "tabs";
            // Relative positioning gives the tab parts a positioning context inside the control.
            CSS.Box.Display = BoxDisplay.Flex;
            CSS.Box.Position = BoxPosition.Relative;
            CSSUpdate();
            Model.Top = new OzGPC_ContainerObject();
            Model.Bottom = new OzGPC_ContainerObject();
            AddItems(Model.Top, Model.Bottom);
            // Assigning TabStyle runs SetPosition, which creates ContentContainer; it must come
            // before the next line uses it.
            TabStyle = tabstyle;
            if (mode == OzContentStoreMode.ClientSide)
            {
                // In ClientSide mode the container holds the same list object as _tabs, so tabs
                // added later show up without reassigning it.
                ContentContainer.Content = _tabs;
            }

            UseGroupHeaders();
        }

        /// <summary>
        /// Sets if the tab headers should be included on every index change or not.
        /// </summary>
        private void UseGroupHeaders()
        {
            // The EmptyContent positions get no OnLoad script at all.
            switch (_position)
            {
                case TabPosition.Top:
                case TabPosition.Left:
                    OnLoad = "InitTabControl('" + Model.Top.ID + "', 'true'); ";
                    break;
                case TabPosition.Bottom:
                    OnLoad = "InitTabControl('" + Model.Bottom.ID + "', 'false'); ";
                    break;
            }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>() {
                new OzHtmlHead_Script("TabControl.js"),
                new OzHtmlHead_CSS("TabControl.css")
            };
        }

        #region IDisposable Support
        public override void Dispose()
        {
            if (IsDisposed) return;
            // IsDisposed is checked again inside the lock so that two threads disposing at the
            // same moment do not both release the children.
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (_headers != null)
                {
                    foreach (var h in _headers)
                    {
                        h?.Dispose();
                    }
                    _headers.Clear();
                    _headers = null;
                }
                if (_tabs != null)
                {
                    foreach (var t in _tabs)
                    {
                        t?.Dispose();
                    }
                    _tabs.Clear();
                    _tabs = null;
                }
                if (ContentContainer != null)
                {
                    // ContentContainer is the same object as Model.Top or Model.Bottom, so that
                    // one is disposed twice; the IsDisposed checks in Dispose make the second call
                    // return.
                    ContentContainer.Dispose();
                    ContentContainer = null;
                }
                if (Model != null)
                {
                    if (Model.Bottom != null)
                    {
                        Model.Bottom.Dispose();
                        Model.Bottom = null;
                    }
                    if (Model.Top != null)
                    {
                        Model.Top.Dispose();
                        Model.Top = null;
                    }
                }
                base.Dispose();
            }
        }
        #endregion IDiposable Support
    }

    /// <summary>
    /// Tab control's model class
    /// </summary>
    public class OzGPC_TabControl_Model : OzGPC_List_Model
    {
        public OzGPC_ContainerObject Top { get; set; }

        public OzGPC_ContainerObject Bottom { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            List<OzGPC> items = GetItemsCopy();
            StringBuilder sb = new StringBuilder();
            sb.Append("<div id=\"").Append(ID).Append("\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, JS);
            Append(sb, CustomData);
            sb.Append(">");
            Append(sb, items, req);
            sb.Append("</div>");
            return sb.ToString();
        }
    }

    /// <summary>
    /// TabHeader which is a link for the content of the TabItem
    /// </summary>
    [OzA_Model(typeof(OzGPC_TabHeader_Model), "TabHeader")]
    public class OzGPC_TabHeader : OzGPC
    {
        private OzGPC_TabHeader_Model Model { get { return base.Model as OzGPC_TabHeader_Model; } }

        /// <summary>
        /// The object that will be displayed in a header (OzGPC object)
        /// </summary>
        public OzGPC Content { get { return Model.Content; } }

        public int AccessKey { get => Model.AccessKey; set { Model.AccessKey = value; }  }

        public OzGPC_TabHeader(string link, OzGPC header) : base()
        {
            Model.Link = link;
            Model.Content = header;
        }

        public override string ToString()
        {
            if (Content == null)
            {
                return "NULL";
            }
            return Content.ToString();
        }

        #region IDisposable Support 
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (Model != null && Model.Content != null)
                {
                    Model.Content.Dispose();
                    Model.Content = null;
                }
                base.Dispose();
            }
        }
        #endregion IDisposable Support 
    }

    /// <summary>
    /// TabHeader models html code
    /// </summary>
    public class OzGPC_TabHeader_Model : OzGPC_Container_Model
    {
        /// <summary>
        /// Link of the header, relates to the TabControls ID
        /// </summary>
        public string Link { get; set; }
        public int AccessKey { get; set; }

        public OzGPC_TabHeader_Model() : base()
        {
            AccessKey = -1;
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<li id=\"").Append(ID).Append("\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);
            sb.Append(">");

            // Link is placed into the onclick call as raw JavaScript, so it must already be a
            // valid script expression, such as the quoted empty string used in ServerSide mode.
            sb.Append("<a onclick=\"TabChange(this, ");
            sb.Append(Link);
            sb.Append(")\"");
            // -1, the model's default, means no keyboard shortcut is rendered.
            if (AccessKey != -1)
            {
                sb.Append(" accesskey=").Append(AccessKey);
            }
            sb.Append(">");

            Append(sb, Content, req);

            sb.Append("</a></li>");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Element of TabControl, which is a individual page,
    /// it has a header (tabTitle) and a content (tabContent)
    /// </summary>
    public class OzGPC_TabItem : OzGPC_Container
    {
        /// <summary>
        /// Title of the tab
        /// </summary>
        public OzGPC Header { get; set; }

        public OzGPC_TabItem(OzGPC header, OzGPC content) : base()
        {
            Class = "TabItem";
            Header = header;
            Content = content;
        }
        /// <summary>
        /// A tab created with only a title gets an empty list as its content, so Content is never
        /// null from this constructor.
        /// </summary>
        public OzGPC_TabItem(string header) : this(header, new OzGPC_List()) { }
        public OzGPC_TabItem(string header, OzGPC content) : this(new OzGPC_Label(header), content) { }

        public override string ToString()
        {
            if (Header == null)
            {
                return "TabItem NULL";
            }
            return "TabItem " + Header.ToString();
        }

        #region IDisposable Support
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (Header != null)
                {
                    Header.Dispose();
                    Header = null;
                }
                if (Content != null)
                {
                    Content.Dispose();
                    Content = null;
                }
                base.Dispose();
            }
        }
        #endregion IDisposable Support 
    }
}
