/*
 * Builds a navigation panel: a list of selectable nodes, each paired with a content container,
 * that shows only one node's content at a time. In client-side mode every node's content is
 * wrapped in a hidden container, all of them are rendered, and selection only toggles which one is
 * displayed and which node carries the active class. In server-side mode one shared container is
 * refilled with the selected node's content, and the selected index is tracked separately for each
 * browser tab. Those per-tab choices are applied on that tab's next Ajax update. Selection can
 * come from code, from a page request parameter, or from a client action, and each path raises
 * OnPanelNodeChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_NavigationPanel_Model), "NavigationPanel")]
    public class OzGPC_NavigationPanel : OzGPC
    {
        /// <summary>
        /// Set only in the constructor; it picks between the client-side display toggling and the
        /// server-side content swapping in every selection path.
        /// </summary>
        private OzContentStoreMode _mode;

        private const string Class_Left = "NavPanelLeft";
        private const string Class_Right = "NavPanelRight";
        private const string Class_BeforeSeparator = "PanelNodeBeforeSeparator";
        private const string Class_AfterSeparator = "PanelNodeAfterSeparator";
        private const string Class_Node = "PanelNode";
        private const string Class_Active = "PanelNodeActive";
        /// <summary>
        /// Hides the inherited member of the same name; the constructor adds this class to the
        /// panel.
        /// </summary>
        public new const string Class_Blue = "NavigationPanelBlue";

        private NavPanelOrientation _orientation;
        /// <summary>
        /// Browser tab ID whose selection was changed by a client action and not yet applied;
        /// IndexAjax_UpdateIfNeeded clears it once that tab is refreshed, and IndexB clears it on
        /// every request.
        /// </summary>
        private string _lastUpdatedTab;
        /// <summary>
        /// One entry per browser tab holding that tab's selected index and last activity time; only
        /// the server-side paths read it.
        /// </summary>
        private List<OzNavPanelTabEntry> _tabIndexes;
        /// <summary>
        /// Suffix of the request parameter key that selects a node on page load, appended to this
        /// panel's ID.
        /// </summary>
        public const string SELECTED_PANEL = "_SelectedPanel";
        /// <summary>
        /// Null when nothing is selected, which makes SelectedIndex return -1.
        /// </summary>
        private OzGPC_NavigationPanelNode _selectedNode;

        // ---- Model-backed properties ------------------------------------------------
        public OzGPC_NavigationPanel_Model Model =>
            base.Model as OzGPC_NavigationPanel_Model;

        public List<OzGPC_NavigationPanelNode> Nodes
        {
            get { return Model?.Nodes; }
            // The setters dereference Model without a null check, so the model must exist before
            // the constructor assigns these properties.
            private set { Model.Nodes = value; }
        }

        public OzGPC_ContainerObject ContentContainer
        {
            get { return Model?.ContentContainer; }
            private set { Model.ContentContainer = value; }
        }

        /// <summary>
        /// Index-aligned with Nodes: the container at position i wraps the content of Nodes[i], and
        /// SetHidden and SetVisible rely on this when they index it with Nodes.IndexOf.
        /// </summary>
        public List<OzGPC_Container> ContentList { get; private set; }

        public OzGPC TopInfoPanel
        {
            get { return Model?.TopInfoPanel; }
            set { Model.TopInfoPanel = value; }
        }

        public OzGPC BottomInfoPanel
        {
            get { return Model?.BottomInfoPanel; }
            set { Model.BottomInfoPanel = value; }
        }

        public string MenuWidth
        {
            get => Model.MenuWidth;
            set
            {
                Model.MenuWidth = value;
                // A fixed menu width leaves the remaining width to the content: "200px" gives the
                // content container "calc(100% - 200px)". Because ContentContainer is used here,
                // it must exist before this setter runs.
                if (Model.MenuWidth == "auto")
                    ContentContainer.CSS.Box.Width = "auto";
                else
                    ContentContainer.CSS.Box.Width = "calc(100% - " + Model.MenuWidth + ")";

                ContentContainer.CSSUpdate();
            }
        }

        public OzColor BorderColor
        {
            // Stored in the model as an HTML color string and turned back into a color on every
            // read.
            get => OzColor.FromName(Model.BorderColor);
            set => Model.BorderColor = OzColorTranslator.ToHtml(value);
        }

        public NavPanelOrientation Orientation
        {
            get => _orientation;
            set
            {
                _orientation = value;

                // Both orientation classes are removed first so that only one can be present; a
                // value other than Left or Right leaves neither.
                RemoveClass(Class_Left + " " + Class_Right);

                switch (_orientation)
                {
                    case NavPanelOrientation.Left:
                        AddClass(Class_Left);
                        break;
                    case NavPanelOrientation.Right:
                        AddClass(Class_Right);
                        break;
                }
            }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>
            {
                new OzHtmlHead_CSS("NavigationPanel.css"),
                new OzHtmlHead_Script("PanelNode.js")
            };
        }

        // ---- Node management ---------------------------------------------------------
        public bool NodeExists(OzGPC_NavigationPanelNode node)
        {
            foreach (var n in Nodes)
            {
                if (n == node)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps the node's content in a new container that starts hidden and is inserted at the
        /// same position the caller will use in Nodes. An index below zero or past the end appends,
        /// which keeps the two lists aligned.
        /// </summary>
        private OzGPC_NavigationPanelNode setupNode(OzGPC_NavigationPanelNode node, int index = -1)
        {
            var container = new OzGPC_Container(node.Content);
            container.CSS.Box.Display = BoxDisplay.None;
            container.CSS.Box.Flex = "1";
            container.CSS.Box.Width = "100%";
            container.CSSUpdate();

            if (index < 0 || index >= ContentList.Count)
                ContentList.Add(container);
            else
                ContentList.Insert(index, container);

            node.OnContentChanged += Node_OnContentChanged;
            // In client mode the link names the node's own container, so the client can show it
            // directly; server mode has no per-node container to point at.
            node.Link = _mode == OzContentStoreMode.ClientSide ? container.ID : string.Empty;
            node.NavPanelId = ID;

            return node;
        }

        public void AddSeparator()
        {
            // With no nodes this is null and AddSeparatorToNode does nothing.
            var node = Nodes.LastOrDefault();
            AddSeparatorToNode(node);
        }

        /// <summary>
        /// Only adds a CSS class to the node; nothing is inserted into the list. Without refresh
        /// the class reaches the client on the next render.
        /// </summary>
        public void AddSeparatorToNode(OzGPC_NavigationPanelNode node, bool refresh = false,
            NavPanelSeparatorType separatorType = NavPanelSeparatorType.AfterNode)
        {
            if (node == null)
                return;

            switch (separatorType)
            {
                case NavPanelSeparatorType.AfterNode:
                    node.AddClass(Class_AfterSeparator);
                    break;
                case NavPanelSeparatorType.BeforeNode:
                    node.AddClass(Class_BeforeSeparator);
                    break;
            }

            if (refresh)
                node.RefreshClass();
        }

        /// <summary>
        /// Returns null for a null node or an index of -1. An index past the end appends to both
        /// lists, so with three nodes, index 5 places the node at position 3.
        /// </summary>
        public OzGPC_NavigationPanelNode InsertNode(OzGPC_NavigationPanelNode node, int index)
        {
            if (node == null || index == -1)
                return null;

            node = setupNode(node, index);

            if (index > Nodes.Count - 1)
                Nodes.Add(node);
            else
                Nodes.Insert(index, node);

            // The first node added to an empty panel becomes selected at once, so one node is
            // always shown once any exist.
            if (Nodes.Count == 1)
                SelectNode(Nodes[0]);

            return node;
        }

        public OzGPC_NavigationPanelNode AddNode(OzGPC_NavigationPanelNode node)
        {
            if (node == null)
                return null;

            node = setupNode(node);
            Nodes.Add(node);

            if (Nodes.Count == 1)
                SelectNode(Nodes[0]);

            return node;
        }

        public OzGPC_NavigationPanelNode AddNode(OzGPC title, OzGPC content)
        {
            var node = new OzGPC_NavigationPanelNode(title, content);
            return AddNode(node);
        }

        public OzGPC_NavigationPanelNode AddNode(string title, OzGPC content)
        {
            var node = new OzGPC_NavigationPanelNode(title, content);
            return AddNode(node);
        }

        /// <summary>
        /// Returns false when the node is not in the panel.
        /// </summary>
        public bool RemoveNode(OzGPC_NavigationPanelNode node)
        {
            if (node == null || !Nodes.Contains(node))
                return false;

            // Iterates over a copy because containers are removed from ContentList inside the
            // loop; every container wrapping the same content object is removed.
            var cpList = ContentList.ToList();
            foreach (var c in cpList)
            {
                if (node.Content == c.Content)
                    ContentList.Remove(c);
            }

            // The selection is only forgotten here, not moved to another node, so SelectedIndex
            // reads -1 until something is selected again.
            if (node == _selectedNode)
                _selectedNode = null;

            Nodes.Remove(node);

            return true;
        }

        /// <summary>
        /// Empties both lists and the selection without disposing the nodes or containers.
        /// </summary>
        public void Clear()
        {
            Nodes.Clear();
            ContentList.Clear();
            _selectedNode = null;
        }

        // ---- Ajax / node selection ---------------------------------------------------
        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            // client side mode - update always
            if (_mode != OzContentStoreMode.ServerSide)
            {
                base.IndexAjax_UpdateIfNeeded(request);
                return;
            }

            // Registers this tab with the current shared selection if it is new, marks it active
            // now, and drops tabs idle for more than 30 seconds.
            AddTabIndex(request);
            UpdateActiveTab(request.BrowserTabID);
            CleanupExpiredTabs();

            // Runs only for the tab that last changed its selection through
            // OnClientActionReceived, so other tabs do not have their content swapped.
            if (_tabIndexes != null &&
                !string.IsNullOrEmpty(_lastUpdatedTab) &&
                _lastUpdatedTab == request.BrowserTabID)
            {
                // Cleared first so that the selection is applied only once for this request.
                _lastUpdatedTab = string.Empty;

                var _ = SelectedIndex;
                var tab = _tabIndexes.FirstOrDefault(x => x.BrowserTabID == request.BrowserTabID);
                if (tab != null)
                {
                    int tabSelectedIndex = tab.SelectedIndex;
                    // The stored index can be out of range if nodes were removed after it was
                    // recorded; then only the normal update runs.
                    if (tabSelectedIndex < 0 || tabSelectedIndex >= Nodes.Count)
                    {
                        base.IndexAjax_UpdateIfNeeded(request);
                        return;
                    }
                    
                    // SelectNode swaps the shared container's content. The forced refresh and the
                    // explicit Ajax update then send that container's new HTML to this tab.
                    SelectNode(Nodes[tabSelectedIndex]);
                    SetVisible(false);
                    request.ForceRefresh = true;
                    request.Response.AddAjaxUpdate(ContentContainer.ID,
                        ContentContainer.GetHTML(request));
                }
            }

            base.IndexAjax_UpdateIfNeeded(request);
        }

        /// <summary>
        /// A new tab starts from whatever node is selected on the panel itself at that moment.
        /// </summary>
        private void AddTabIndex(OzHttpRequestParams r)
        {
            if (_tabIndexes == null)
                return;

            var tab = _tabIndexes.FirstOrDefault(x => x.BrowserTabID == r.BrowserTabID);
            if (tab == null)
                _tabIndexes.Add(new OzNavPanelTabEntry(r.BrowserTabID, SelectedIndex));
        }

        private void UpdateActiveTab(string key)
        {
            if (string.IsNullOrEmpty(key) || _tabIndexes == null)
                return;

            _tabIndexes.Where(x => x.BrowserTabID == key)
                       .ToList()
                       .ForEach(x => x.LastUpdated = DateTime.Now);
        }

        /// <summary>
        /// Records a tab's choice and marks it pending; IndexAjax_UpdateIfNeeded applies it on that
        /// tab's next update.
        /// </summary>
        private void UpdateTabIndex(string key, int value)
        {
            if (_tabIndexes == null)
                return;

            var tab = _tabIndexes.FirstOrDefault(x => x.BrowserTabID == key);
            if (tab == null)
                _tabIndexes.Add(new OzNavPanelTabEntry(key, value));
            else
                _tabIndexes.Where(x => x.BrowserTabID == key)
                           .ToList()
                           .ForEach(x => x.SelectedIndex = value);

            _lastUpdatedTab = key;
        }

        private void CleanupExpiredTabs()
        {
            if (_tabIndexes == null)
                return;

            // An entry whose last update was 31 seconds ago is removed; one updated 29 seconds ago
            // is kept. A removed tab is added back with the current shared selection when it next
            // calls.
            _tabIndexes.RemoveAll(x => x.LastUpdated.AddSeconds(30) < DateTime.Now);
        }

        public override void Dispose()
        {
            // Checked again inside the lock so that two concurrent calls cannot both dispose the
            // children.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (Nodes != null)
                {
                    foreach (var i in Nodes) i?.Dispose();
                    Nodes.Clear();
                    Nodes = null;
                }

                if (ContentContainer != null)
                {
                    ContentContainer.Dispose();
                    ContentContainer = null;
                }

                if (ContentList != null)
                {
                    foreach (OzGPC_Container content in ContentList) content?.Dispose();
                    ContentList.Clear();
                    ContentList = null;
                }

                if (BottomInfoPanel != null)
                {
                    BottomInfoPanel.Dispose();
                    BottomInfoPanel = null;
                }

                if (_selectedNode != null)
                {
                    _selectedNode.Dispose();
                    _selectedNode = null;
                }

                base.Dispose();
            }
        }

        // ---- Client-side selection via request params -------------------------------
        public override void IndexB(OzHttpRequestParams r)
        {
            // Any pending per-tab selection is dropped on every request, before the download-mode
            // check.
            _lastUpdatedTab = string.Empty;

            if (r.DownloadMode != OzHttpDownloadMode.PageDownload)
                return;

            // Gathers every parameter whose key contains the suffix; processKeyID then keeps only
            // the one meant for this panel.
            var selectedDict = r.RequestParamList
                                .Where(d => d.Key.Contains(SELECTED_PANEL))
                                .ToDictionary(d => d.Key, d => d.Value);

            foreach (var keyid in selectedDict.Keys)
                processKeyID(r, keyid);
        }

        private void processKeyID(OzHttpRequestParams r, string keyid)
        {
            // For a panel with ID "nav1", the key "nav1_SelectedPanel" is accepted and keys of
            // other panels are skipped.
            if (keyid.Replace(SELECTED_PANEL, "") != ID)
                return;

            // A numeric value in range selects by position: "2" selects the third node.
            if (int.TryParse(r.RequestParamList[keyid], out int intKeyID) &&
                intKeyID >= 0 && intKeyID < Nodes.Count)
            {
                SelectNode(Nodes[intKeyID], r.ForceRefresh);
                return;
            }

            // Any other value, including an out-of-range number, is matched against the text of
            // each node's title label; the first match wins and no match leaves the selection
            // unchanged.
            var strKeyID = r.RequestParamList[keyid];
            foreach (var node in Nodes)
            {
                if (OzGPC_Label.GetLabelTextOfGPC(node.Title) == strKeyID)
                {
                    SelectNode(node, r.ForceRefresh);
                    return;
                }
            }
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // A missing, non-numeric or out-of-range index is ignored without raising the event.
            if (!request.RequestParamList.TryGetValue("SelectedIndex", out string indexStr))
                return;

            if (!int.TryParse(indexStr, out int index))
                return;

            if (index < 0 || index >= Nodes.Count)
                return;

            // SetHidden and SetVisible are called with false, so they only update the stored CSS
            // without pushing changes to the client. In server mode switchToNode does not change
            // _selectedNode, so the same node is hidden and shown again.
            if (_selectedNode != null)
                SetHidden(false);
            switchToNode(request, index);
            if (_selectedNode != null)
                SetVisible(false);

            // The event carries the request and the requested index, even when server mode has
            // only recorded it for the tab.
            CallOnSelectionChanged(request, index);
        }

        /// <summary>
        /// Client mode changes the selection at once; server mode only stores the index for the
        /// requesting tab, to be applied in IndexAjax_UpdateIfNeeded.
        /// </summary>
        private void switchToNode(OzHttpRequestParams request, int selectedIndex)
        {
            switch (_mode)
            {
                case OzContentStoreMode.ClientSide:
                    _selectedNode = Nodes[selectedIndex];
                    break;
                case OzContentStoreMode.ServerSide:
                    UpdateTabIndex(request.BrowserTabID, selectedIndex);
                    break;
            }
        }

        // ---- Selector helpers --------------------------------------------------------
        protected OzGPC CreateSelectorGPC(Type type,
            string descriptionText = null, string caption = null)
        {
            var img = new OzGPC_Image(OzEntityDescription.GetIcon(type));
            if (img == null)
                img = new OzGPC_Image(OzEntityDescription.GetIcon(typeof(OzGPC_NavigationPanelNode)));
            img.CSS.Box.Height = "32px";
            img.CSS.Box.MinWidth = "32px";
            img.CSS.Box.PaddingLeft = "6px";
            img.CSSUpdate();

            var settingsLabelText = OzA_NiceTypeName.GetName(type);
            if (string.IsNullOrEmpty(settingsLabelText))
                settingsLabelText = OzA_NiceTypeName.GetName(typeof(OzGPC_NavigationPanelNode));

            var lbl = caption == null
                ? new OzGPC_Label(settingsLabelText)
                : new OzGPC_Label(caption);
            lbl.Bold = true;
            lbl.FontSize = 16;

            OzGPC_Label desc;
            if (descriptionText == null)
            {
                var result = Get100(type);
                if (result == null)
                    result = Get100(typeof(OzGPC_NavigationPanelNode));
                // Trailing periods are removed, so "Sends messages." becomes "Sends messages".
                result = result.TrimEnd('.');
                desc = new OzGPC_Label(result, OzGPC_Label.ContentMode.EncodeHtml100);
            }
            else
            {
                desc = new OzGPC_Label(descriptionText);
            }

            var listSettings = new OzGPC_List();
            listSettings.Orientation = OzListItemType.Vertical;
            listSettings.ItemDistance = "10px";
            listSettings.CSS.Box.AlignItems = BoxAlignItems.Center;
            listSettings.CSSUpdate();

            var listDesc = new OzGPC_List();
            listDesc.ItemDistance = "3px";

            listSettings.AddItems(img, listDesc);
            listDesc.AddItems(lbl, desc);

            return listSettings;
        }

        /// <summary>
        /// Prefers the short Description100 text and falls back to the full Description; returns an
        /// empty string for a null type or a type without the attribute.
        /// </summary>
        public static string Get100(Type type)
        {
            if (type == null) return string.Empty;
            var desc = OzReflection.GetCustomAttribute<OzA_Description>(type);
            if (desc == null) return string.Empty;

            return desc.Description100 ?? desc.Description;
        }

        // ---- Selection API ----------------------------------------------------------
        public int SelectedIndex
        {
            // Returns -1 when nothing is selected, because IndexOf finds no null entry.
            get => Nodes.IndexOf(_selectedNode);
            set => SelectNode(value);
        }

        /// <summary>
        /// Ignores null and nodes that do not belong to this panel. Reselecting the current node in
        /// client mode hides it and shows it again, and still raises the event with a null request.
        /// </summary>
        public void SelectNode(OzGPC_NavigationPanelNode value, bool refresh = false)
        {
            if (value == null || !NodeExists(value))
                return;

            switch (_mode)
            {
                case OzContentStoreMode.ClientSide:
                    if (_selectedNode != null)
                        SetHidden(refresh);

                    _selectedNode = value;
                    SetVisible(refresh);

                    break;
                case OzContentStoreMode.ServerSide:
                    sendContentToClient(value, refresh);
                    break;
            }

            CallOnSelectionChanged(Nodes.IndexOf(_selectedNode));
        }

        public void SelectNode(int value, bool refresh = false)
        {
            // Negative indexes and indexes at or past the node count are ignored.
            if (value < 0 || value >= Nodes.Count)
                return;

            var node = Nodes[value];
            SelectNode(node, refresh);
        }

        public OzGPC_NavigationPanelNode GetSelectedNode()
        {
            return _selectedNode;
        }

        /// <summary>
        /// Hides the selected node's container and resets the node's classes to the base node
        /// class, keeping a separator class if present. This drops the active class and any others.
        /// With isRefresh the style and class are pushed to the client now; otherwise only the
        /// stored CSS is updated.
        /// </summary>
        private void SetHidden(bool isRefresh = true)
        {
            // Requires a selected node, since IndexOf would return -1 and the lookup would fail
            // otherwise.
            var cp = ContentList[Nodes.IndexOf(_selectedNode)];
            cp.CSS.Box.Display = BoxDisplay.None;

            if (isRefresh)
                cp.RefreshStyle();
            else
                cp.CSSUpdate();

            if (_selectedNode.HasClass(Class_AfterSeparator))
                _selectedNode.Class = Class_Node + " " + Class_AfterSeparator;
            else if (_selectedNode.HasClass(Class_BeforeSeparator))
                _selectedNode.Class = Class_Node + " " + Class_BeforeSeparator;
            else
                _selectedNode.Class = Class_Node;

            if (isRefresh)
                _selectedNode.RefreshClass();
        }

        private void SetVisible(bool isRefresh = true)
        {
            var cp = ContentList[Nodes.IndexOf(_selectedNode)];
            // Shown as inline flex, which matches the flex value given to each container in
            // setupNode.
            cp.CSS.Box.Display = BoxDisplay.Inline_Flex;

            if (isRefresh)
                cp.RefreshStyle();
            else
                cp.CSSUpdate();

            if (!_selectedNode.HasClass(Class_Active))
                _selectedNode.AddClass(Class_Active);

            if (isRefresh)
                _selectedNode.RefreshClass();
        }

        /// <summary>
        /// The previous node loses its active class before the new one gets it, and the shared
        /// container then takes the new node's content. Without refresh the client sees the change
        /// only on the next render.
        /// </summary>
        private void sendContentToClient(OzGPC_NavigationPanelNode node, bool refresh)
        {
            setSelectedNodeClass(refresh);
            _selectedNode = node;

            if (!_selectedNode.HasClass(Class_Active))
                _selectedNode.AddClass(Class_Active);

            ContentContainer.Content = _selectedNode.Content;

            if (refresh)
            {
                _selectedNode.RefreshClass();
                ContentContainer.Refresh();
            }
        }

        /// <summary>
        /// Handles the same class reset as SetHidden without touching any container, since server
        /// mode shows content only through the shared container; it does nothing when nothing was
        /// selected.
        /// </summary>
        private void setSelectedNodeClass(bool refresh)
        {
            if (_selectedNode == null)
                return;

            if (_selectedNode.HasClass(Class_AfterSeparator))
                _selectedNode.Class = Class_Node + " " + Class_AfterSeparator;
            else if (_selectedNode.HasClass(Class_BeforeSeparator))
                _selectedNode.Class = Class_Node + " " + Class_BeforeSeparator;
            else
                _selectedNode.Class = Class_Node;

            if (refresh)
                _selectedNode.RefreshClass();
        }

        // ---- Event dispatch ----------------------------------------------------------
        public event EventHandler<NavigationPanelEventArgs> OnPanelNodeChanged;

        private void CallOnSelectionChanged(OzHttpRequestParams request,
            int selectedIndex)
        {
            OnPanelNodeChanged.Raise(this,
                new NavigationPanelEventArgs(request, selectedIndex));
        }

        /// <summary>
        /// Used for selections made in code, so the event carries no request.
        /// </summary>
        private void CallOnSelectionChanged(int selectedIndex)
        {
            CallOnSelectionChanged(null, selectedIndex);
        }

        // ---- Node content change handling -------------------------------------------
        private void Node_OnContentChanged(object sender, PanelNodeEventArgs e)
        {
            foreach (var item in ContentList)
            {
                if (item.Content == e.OldContent)
                {
                    item.Content = e.NewContent;
                    break;
                }
            }

            if (_mode == OzContentStoreMode.ServerSide)
                ContentContainer.Content = e.NewContent;
        }

        // ---- Constructor -------------------------------------------------------------
        public OzGPC_NavigationPanel(OzContentStoreMode mode = OzContentStoreMode.ClientSide)
        {
            Class = "NavigationPanel";
            _mode = mode;

            // Both lists must exist before nodes are added, and ContentContainer must exist before
            // MenuWidth is set, because that setter styles it.
            Nodes = new List<OzGPC_NavigationPanelNode>();
            ContentList = new List<OzGPC_Container>();

            ContentContainer = new OzGPC_ContainerObject
            {
                ID = ID + "Content",
                Class = "NavigationContent"
            };

            MenuWidth = "auto";
            BorderColor = OzColor.FromArgb(234, 236, 240);
            Orientation = NavPanelOrientation.Left;

            // In client mode the shared container renders every per-node container at once, and
            // display toggling decides which one is visible; in server mode it holds only the
            // selected node's content.
            if (_mode == OzContentStoreMode.ClientSide)
                ContentContainer.Content = ContentList;

            // Created in both modes, though only the server-side paths use it.
            _tabIndexes = new List<OzNavPanelTabEntry>();

            AddClass(Class_Blue);
        }
    }
}
