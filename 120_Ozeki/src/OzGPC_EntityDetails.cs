using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Libs.Rest;
using Ozeki.Libs.XCL;

namespace Ozeki
{
    /// <summary>
    /// The generic entity details page.
    /// Contains the common header, etc.
    /// </summary>
    public class OzGPC_EntityDetails : OzGPC_List
    {
        /// <summary>
        /// Request parameter specifying table item to show at startup. This
        /// is used for showing configuration screens for device links,
        /// when a new type of device link is added. 
        /// </summary>
        public const string TableItemParameter = "TableItem";
        /// <summary>
        /// Maps a control-table button to the content it shows in the right panel. Keys are the
        /// button objects themselves, and Content_OnClick looks them up by the click sender.
        /// </summary>
        private ConcurrentDictionary<object, OzGPC> _tableEntryClickContent;
        /// <summary>Left panel, normally contains list of information pertaining to the item. </summary>
        public OzGPC_BlueBox LeftBlueBox { get; private set; }
        /// <summary>Right panel, normally contains controls which are useful when interacting with the item.</summary>
        public OzGPC_BlueBox RightBlueBox { get; private set; }
        /// <summary>Left panel, normally contains list of information pertaining to the item. </summary>
        public OzGPC_List LeftPanel { get; private set; }
        /// <summary>Right panel, normally contains controls which are useful when interacting with the item.</summary>
        public OzGPC_Container RightPanel { get; private set; }

        protected object Item { get; private set; }
        protected OzManagedItemWithName ManagedItemWithName
        {
            get { return Item as OzManagedItemWithName; }
        }
        protected OzManagedItem ManagedItem
        {
            get { return Item as OzManagedItem; }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElemList = base.HeadElements();
            headElemList.Add(new OzHtmlHead_CSS("EntityDetails.css"));
            return headElemList;
        }

        /// <summary>
        /// Text to be displayed on the title bar of the Left panels Blue box.
        /// </summary>
        protected string getTitleBarText()
        {
            // Fallback chain for the title: display name, then Name, then ToString(), then the
            // type's nice name. Each step is tried only when the previous result is null or empty.
            string titleBarText = null;
            IOzDisplayName itemWithDisplayName = Item as IOzDisplayName;

            if (itemWithDisplayName != null)
            {
                titleBarText = itemWithDisplayName.GetDisplayName();
            }

            if (string.IsNullOrEmpty(titleBarText) == true)
            {
                var itemWithName = Item as IOzName;
                if (itemWithName != null)
                {
                    titleBarText = itemWithName.Name;
                }
            }

            if (string.IsNullOrEmpty(titleBarText) == true)
            {
                titleBarText = Item.ToString();
            }

            if (string.IsNullOrEmpty(titleBarText) == true)
            {
                titleBarText = ManagedItemWithName.EntityDescription.NiceTypeName;
            }

            return titleBarText;
        }

        private OzGPC CreateHorizontalLayout(OzHttpRequestParams r)
        {
            OzGPC_List contentList = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "0",
                IsResponsive = true,
                CSS =
                { Box = { Flex = "1", Height = "100%" } }
            };
            // The flex and height settings make the two panels fill the page, and IsResponsive
            // lets the horizontal layout adapt to narrow windows.
            contentList.CSSUpdate();

            createLeftPanel(r);
            createRightPanel(r);

            contentList.Add(LeftBlueBox);
            contentList.Add(RightBlueBox);

            return contentList;
        }

        #region "GuiUpdate"

        private void subscribeForGuiUpdateEvents()
        {
            if (ManagedItem == null) return;
            // gui update request event: 
            ManagedItem.M.OnGuiUpdateRequested += M_OnGuiUpdateRequested;
        }

        private void unsubscribeFromGuiUpdateEvents()
        {
            if (ManagedItem == null) return;
            // gui update request event: 
            ManagedItem.M.OnGuiUpdateRequested -= M_OnGuiUpdateRequested;
        }

        /// <summary>
        /// A GUI update request carries no HTTP request, so the whole layout is rebuilt with the
        /// parameters saved when the page was first created. The page is cleared first so that the
        /// old layout is not kept next to the new one.
        /// </summary>
        private void M_OnGuiUpdateRequested(object sender, EventArgs e)
        {
            this.Clear(false);
            // add top bar and content to this window
            this.Add(CreateHorizontalLayout(_pageCreateHttpRequestParams), "100%", "100%");
            this.Refresh();
        }

        #endregion


        #region "Left Panel"

        private void addTitleImageAndQuicklinks()
        {
            imageInfoContainer = new OzGPC_Container();
            UpdateImageInfo();
            CreateQuickLinks();

            OzGPC_List itemContent = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
            };
            itemContent.CSS.Box.Flex = "0 0 auto";
            itemContent.CSSUpdate();

            itemContent.AddItems(imageInfoContainer, _quickLinks);

            LeftPanel.Add(itemContent);
        }

        private void UpdateImageInfo()
        {
            if (imageInfoContainer.Content != null)
            {
                imageInfoContainer.Dispose();
                imageInfoContainer = null;
            }

            imageInfoContainer.Content = TypeIcon;
            imageInfoContainer.Refresh();
        }

        private OzGPC_Button _quickEvents;
        protected OzGPC TypeIcon;
        private OzGPC_Container _tcsContent;
        private OzGPC_ControlTable _controlTable;
        private bool controltableRefreshNeeded;

        private OzGPC_Button _quickLink;
        private const string EventsIconPath = "events.svg";
        private const string ConFigureIconPath = "configure.svg";
        protected OzGPC_Container imageInfoContainer;
        private ConcurrentDictionary<OzGPC, int> quickClickContent;

        /// <summary>This property is the GPC list containing
        /// and managing quick links. You can for example
        /// add new image to have new quicklinks to pages,
        /// provided it has not already been added. </summary>
        protected OzGPC_List _quickLinks;

        /// <summary>
        /// Create quicklinks area. This is a GPC_List, so these can also be
        /// listed vertically using property QuickLinksOrientation.
        /// </summary>
        protected OzGPC CreateQuickLinks()
        {
            quickClickContent = new ConcurrentDictionary<OzGPC, int>();
            _quickLinks = new OzGPC_List()
            {
                ItemDistance = "10px"
            };
            _quickLinks.AddClass("EntityDetailsQuickLinks");
            return _quickLinks;
        }

        /// <summary>
        /// Create GPC_Button (and if suitable icon is possible, 
        /// GPC_ButtonWithImage) with optional icon and a 'padded
        /// rectangle' look. 
        /// <para>
        /// The resulting control button is normally added to quick links box
        /// for the page, but can be added elsewhere too if more suitable. 
        /// </para>
        /// </summary>
        /// <param name="buttonCaption">Optional button caption text.</param>
        /// <param name="buttonIcon">Optional button icon file name.</param>
        /// <returns>The created button.</returns>
        protected OzGPC_Button CreateQuickButton(string buttonCaption, string buttonIcon, string CSSClass)
        {
            OzGPC_Button button;
            if (string.IsNullOrEmpty(buttonIcon) == false)
            {
                button = new OzGPC_ButtonWithImage(buttonIcon, buttonCaption, "16px", "16px");
            }
            else
            {
                button = new OzGPC_Button(buttonCaption);
            }

            AddQuickButton(button, CSSClass);

            return button;
        }
        protected void AddQuickButton(OzGPC_Button button, string CSSClass)
        {
            button.Class = CSSClass;
            button.CSS.Box.Margin = "3px";
            button.CSS.Box.MinWidth = "110px";
            button.CSSUpdate();

            _quickLinks.Add(button);
        }

        /// <summary>
        /// A tab page that asks for its own button event handles the click itself. Otherwise the
        /// tab index registered for the button is looked up by control ID. If no entry matches,
        /// FirstOrDefault yields a default pair whose value is 0, so the first tab is selected.
        /// </summary>
        private void QuickLinkButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (handlProvidedTabpageClick(sender, e))
                return;

            var ozgpc = sender as OzGPC;
            // Quick buttons are matched by ID rather than by reference, because the sender may not
            // be the same instance as the key stored in the dictionary.
            var pair = quickClickContent.FirstOrDefault(x => x.Key.ID == ozgpc.ID);
            DefaultTabControl.SetIndex(pair.Value, true);

            // The tab control is only put back into the right panel, and the panel refreshed, when
            // other content (for example a control-table page) is currently shown there. Otherwise
            // it is only told that it is displayed again.
            if (DefaultTabControl != RightPanel.Content)
            {
                RightPanel.Content = DefaultTabControl;
                RightPanel.Content.DisplayRequested(e.Request);
                RightPanel.Refresh();
            }
            else
            {
                RightPanel.Content.DisplayRequested(e.Request);
            }
        }

        /// <summary>
        /// Returns true only when the sender is tagged with an OzProvidedTabPage whose
        /// RaiseButtonEvent is set. In that case the page's own handler replaces the default tab
        /// switching.
        /// </summary>
        private bool handlProvidedTabpageClick(object sender, OzAjaxUpdateArgs e)
        {
            var gpc = sender as OzGPC;
            if (gpc == null)
                return false;

            object providedTabPage;
            if (gpc.Tags.TryGetValue("TabPage", out providedTabPage) == false)
                return false;

            var odtp = providedTabPage as OzProvidedTabPage;

            if (odtp == null)
                return false;

            if (odtp.RaiseButtonEvent == false)
                return false;

            odtp.CallOnButtonClick(e);

            return true;
        }

        private void RightPanelContentDispose()
        {
            if (RightPanel.Content != null)
            {
                lock (RightPanel.Content)
                {
                    RightPanel.Content.Dispose();
                    RightPanel.Content = null;
                }
            }
        }
        protected IOzConnectionManagement ConnMan
        {
            get { return Item as IOzConnectionManagement; }
        }

        /// <summary>
        /// If the item supplies its own icon, it is used as is. Otherwise a 96×96 icon is created
        /// from the item's type. Only that default OzGPC_Icon can receive the connection status
        /// overlays.
        /// </summary>
        private void initTypeIcon()
        {
            if (ManagedItem == null) return;

            // the icon can be provided by the managed item itself
            // if it supports it
            TypeIcon = null;
            if (ManagedItemWithName != null) TypeIcon = ManagedItemWithName.GPC_Details_TypeIcon();

            // if no icon, create a default one
            if (TypeIcon == null)
            {
                OzGPC_Icon gpcIcon = new OzGPC_Icon(ManagedItem.GetType(), isType: false);
                gpcIcon.Resolution(96, 96);
                TypeIcon = gpcIcon;
            }

            SetConnectionStatus(false);

            subscribeForConnStatChange();
        }

        private void subscribeForConnStatChange()
        {
            if (ConnMan == null) return;

            ConnMan.OnConnected += _device_OnConnected;
            ConnMan.OnDisconnected += _device_OnDisconnected;
            ConnMan.OnDisposed += ConnMan_OnDisposed;
        }

        private void unsubscribeFromConnStatChange()
        {
            if (ConnMan == null) return;

            ConnMan.OnDisposed -= ConnMan_OnDisposed;
            ConnMan.OnConnected -= _device_OnConnected;
            ConnMan.OnDisconnected -= _device_OnDisconnected;
        }

        private void _device_OnDisconnected(object sender, OzConnEventArgs e)
        {
            SetConnectionStatus();
        }

        private void _device_OnConnected(object sender, OzConnEventArgs e)
        {
            SetConnectionStatus();
        }
        /// <summary>
        /// When the item is disposed, this page disposes itself, so it never keeps showing an item
        /// that no longer exists.
        /// </summary>
        private void ConnMan_OnDisposed(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// An overlay is only set for Ethernet connections, and only for the Connected and
        /// Disconnected states. Other modes or states leave the icon unchanged. During
        /// initialisation isrefresh is false, because the icon is not on the page yet.
        /// </summary>
        private void SetConnectionStatus(bool isrefresh = true)
        {
            if (ConnMan == null) return;

            switch (ConnMan.ConnectionMode)
            {
                case OzConnectionMode.Ethernet:
                    {
                        var stat = ConnMan.ConnectionState.Get;
                        if (stat == OzConnectionState.Disconnected)
                        {
                            if (TypeIcon is OzGPC_Icon) (TypeIcon as OzGPC_Icon).OverLay("redX_Icon.png");
                            if (isrefresh) TypeIcon.Refresh();
                        }
                        else if (stat == OzConnectionState.Connected)
                        {
                            if (TypeIcon is OzGPC_Icon) (TypeIcon as OzGPC_Icon).OverLay("greenTick_Icon.png");
                            if (isrefresh) TypeIcon.Refresh();
                        }
                        break;
                    }
            }

        }

        private void addControlTables(OzHttpRequestParams r)
        {
            if (IsDisposed) return;
            // the whole 'control table' area
            _tcsContent = new OzGPC_Container();
            _tcsContent.CSS.Box.Width = "100%";
            _tcsContent.CSSUpdate();
            // The container is kept, while its content (the control table) is rebuilt on every
            // refresh by populateControlTableItems.
            populateControlTableItems(r);
            
            LeftPanel.Add(_tcsContent);
        }
        private void populateControlTableItems(OzHttpRequestParams r)
        {
            if (IsDisposed) return;
            if (ManagedItem == null) return;

            // The previous table is disposed before a new one is built, so repeated refreshes do
            // not accumulate tables.
            if (_controlTable != null) _controlTable.Dispose();
            // the 'control table' for the item
            _controlTable = new OzGPC_ControlTable(ManagedItem);

            addControlTableItems_GenerateFromAttributes(r);
            // Attribute-driven entries are added first, then the entries the item supplies through
            // IOzControlTableProvider. Both go into the same named sections.
            addControlTableItems_GenerateFromInterface(r);

            _tcsContent.Content = _controlTable;
        }

        // key is GPC used as the button to have a specific click response 
        // value is GPC acting as the right side content for the button.
        public void AddControlTableEntry(OzControlTableItem controlTableItem)
        {
            if (IsDisposed) return;
            // Entries without a section go to "General"; sections are created on first use, in
            // order of appearance.
            string section = controlTableItem.Section ?? "General";

            var labelGPC = controlTableItem.Label;
            var rightPanelButtonGPC = controlTableItem.RightPanelButton;
            var rightPanelContent = controlTableItem.RightPanelContent;

            var contentGPC = controlTableItem.Content;

            OzGPC_ControlTableSection tcs = GetControlTableSection(section);
            tcs.Table.AddRow();

            // label on top left
            if (labelGPC != null)
            {
                tcs.Table.AddItem(labelGPC, width: "auto");
            }

            OzGPC_List listContent = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px"
            };

            if (rightPanelButtonGPC != null)
            {
                // button on the left side
                listContent.Add(rightPanelButtonGPC);
            }

            if (contentGPC != null)
            {
                // content on the right side of the button (if any defined above, otherwise 
                // this is the first item of the 'line'), it is also right of stuff below.
                listContent.Add(contentGPC);
            }

            var tableDatum = tcs.Table.AddItem(listContent, width: "auto");

            // Without a label the content spans both columns, so a row never leaves an empty label
            // cell.
            if (labelGPC == null)
            {
                // make content colspan 2 if there is no label above
                tableDatum.Colspan = 2;
            }

            // A click handler is only attached when the button has content to show. TryAdd ensures
            // that a button already registered does not get a second handler, so one click never
            // runs Content_OnClick twice.
            if (rightPanelButtonGPC != null && rightPanelContent != null)
            {
                if (_tableEntryClickContent.ContainsKey(rightPanelButtonGPC) == false)
                {
                    if (_tableEntryClickContent.TryAdd(rightPanelButtonGPC, rightPanelContent))
                    {
                        rightPanelButtonGPC.JS.OnClick += Content_OnClick;
                    }
                }
            }
        }

        /// <summary>
        /// Clicks from buttons that were never registered are ignored. Clicking the button of the
        /// content already shown re-sends the display request without swapping or refreshing the
        /// panel.
        /// </summary>
        private void Content_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_tableEntryClickContent.ContainsKey(sender) == false) return;

            var gpc = _tableEntryClickContent[sender]; // content for the clicked button

            if (gpc == RightPanel.Content)
            {
                RightPanel.Content.DisplayRequested(e.Request);
                return;
            }
            RightPanel.Content = gpc;
            RightPanel.Content.DisplayRequested(e.Request);
            RightPanel.Refresh();
        }

        /// <summary>
        /// Runs under SYNC so that concurrent callers cannot create two sections with the same
        /// name. Each section name maps to exactly one table, which is added to the GUI once at
        /// 100% width.
        /// </summary>
        private OzGPC_ControlTableSection GetControlTableSection(string section)
        {
            lock (SYNC)
            {
                if (_controlTable.Tables.ContainsKey(section))
                {
                    return _controlTable.Tables[section];
                }

                // create new line control table for the section

                OzGPC_ControlTableSection res = new OzGPC_ControlTableSection(ManagedItem);

                res.SetSectionTitle(section);
                // add this line controltable to the controltable collection with
                // section name as the key
                _controlTable.Tables.Add(section, res);
                // add this line controltable to the gui
                _controlTable.Add(res, "100%", "auto");

                return res;
            }
        }

        /// <summary>
        /// Add control table items created from 
        /// OzA_Details_ControlTable attributes.
        /// </summary>
        /// <param name="r"></param>
        public void addControlTableItems_GenerateFromAttributes(OzHttpRequestParams r)
        {
            var props = getPropertyDescriptions_PowersIncluded();

            if (props.Count == 0) return;

            // sort by order, then by section
            var plist = (from a in props orderby a.GetAttribute<OzA_Details_ControlTable>().Order ascending select a).ThenBy(x => x.GetAttribute<OzA_Details_ControlTable>().Section).ToList();
            foreach (var p in plist) addControlTableEntry(p);
        }

        private void addControlTableEntry(OzPropertyDesc prop)
        {
            OzA_Details_ControlTable attrib = prop.GetAttribute<OzA_Details_ControlTable>();
            // An empty section name is replaced with "NotDefined" on the attribute itself, so the
            // change is visible to every later reader of that attribute.
            if (string.IsNullOrEmpty(attrib.Section))
            {
                attrib.Section = "NotDefined";
            }
            var sec = GetControlTableSection(attrib.Section);
            sec.AddValueRow(attrib, prop);
        }

        /// <summary>
        /// Gets a list of property descriptions from the item
        /// plus the powers which are included in the item.
        /// </summary>
        /// <returns></returns>
        private List<OzPropertyDesc> getPropertyDescriptions_PowersIncluded()
        {
            // Properties of the item come first, then those of each power. A property description
            // already in the list is not added twice.
            var props = ManagedItem.EntityDescription.GetPropertiesWithAttribute(typeof(OzA_Details_ControlTable));

            var ph = ManagedItem as IOzPowerHost;
            if (ph == null) return props;
            var ptypes = ph.PowerHost.GetPowers();

            foreach (var pt in ptypes)
            {
                var pod = ph.PowerHost.GetPower(pt);
                var plist = pod.EntityDescription.GetPropertiesWithAttribute(typeof(OzA_Details_ControlTable));
                foreach (var p in plist)
                {
                    if (props.Contains(p) == false) props.Add(p);
                }
            }

            return props;
        }

        private IOzControlTableProvider ControlTableProvider
        {
            get { return Item as IOzControlTableProvider; }
        }

        private bool addControlTableItems_GenerateFromInterface(OzHttpRequestParams r)
        {
            if (IsDisposed) return false;
            if (!(Item is IOzControlTableProvider)) return false;
            var ls = ControlTableProvider.GetControlTableItems(r);

            bool res = false;

            // Null entries are skipped. The method returns true only if at least one entry was
            // added.
            foreach (var item in ls)
            {
                if (item == null)
                {
                    continue;
                }
                AddControlTableEntry(item);
                res = true;
            }

            return res;
        }
        void initUpdateRefresh()
        {
            var p = Item as IOzUpdateNotification;
            if (p == null) return;
            p.OnUpdated += Item_OnUpdated;
        }
        void disposeUpdateRefresh()
        {
            var p = Item as IOzUpdateNotification;
            if (p == null) return;
            p.OnUpdated -= Item_OnUpdated;
        }

        /// <summary>
        /// Only Updated events trigger a refresh; other update types are ignored here.
        /// </summary>
        private void Item_OnUpdated(object sender, OzArgsItemUpdate e)
        {
            if (e.UpdateEventType == OzUpdateEventType.Updated)
            {
                RefreshEntityDetails();
            }
        }

        public virtual void RefreshEntityDetails()
        {
            if (IsDisposed) return;
            // Only named managed items are refreshed this way; for other items the call does
            // nothing.
            if (ManagedItemWithName == null) return;

            // Only marks the control table as stale. The rebuild happens in
            // IndexAjax_UpdateIfNeeded, so several update events that arrive between two AJAX
            // polls cause a single rebuild.
            controltableRefreshNeeded = true;

            _tcsContent.Refresh();
        }

        #region Description Help

        /// <summary>
        /// The shorter Description100 text is preferred, with Description as the fallback. Null is
        /// returned when there is no text, so no empty "Description" section is shown.
        /// </summary>
        private OzGPC GetDescription()
        {
            OzEntityDescription desc = OzEntityDescription.Create(Item.GetType());
            if (desc == null)
                return null;

            var res = desc.GetCustomAttribute(typeof(OzA_Description));
            if (res == null)
                return null;

            var odesc = res as OzA_Description;

            var descStr = odesc.Description100 ?? odesc.Description;

            if (string.IsNullOrEmpty(descStr))
                return null;

            OzGPC_List container = new OzGPC_List()
            {
                ItemDistance="0"
            };

            OzGPC_SectionSubTitle title = new OzGPC_SectionSubTitle("Description");
            container.Add(title, "100%", "auto");

            OzGPC label = CreateDescriptionLabel(descStr);
            container.Add(label);

            return container;
        }

        /// <summary>
        /// Null is returned when the type has no OzA_Help attribute or its text is empty, so the
        /// Help section is simply not shown.
        /// </summary>
        private OzGPC GetHelp()
        {
            OzEntityDescription desc = OzEntityDescription.Create(Item.GetType());
            if (desc == null)
                return null;

            var res = desc.GetCustomAttribute(typeof(OzA_Help));
            var odesc = res as OzA_Help;
            if (odesc == null || string.IsNullOrEmpty(odesc.Description))
                return null;

            OzGPC_List container = new OzGPC_List()
            {
                ItemDistance = "0"
            };

            OzGPC_SectionSubTitle title = new OzGPC_SectionSubTitle("Help");
            container.Add(title, "100%", "auto");

            OzGPC label = CreateDescriptionLabel(odesc.Description);
            container.Add(label);

            return container;
        }

        private OzGPC CreateDescriptionLabel(string html)
        {
            OzGPC label = new OzGPC_Label(html, OzGPC_Label.ContentMode.Html);
            label.CSS.Text.TextAlign = TextAlign.Left;
            label.CSS.Text.FontSize = "12px";
            label.CSS.Box.MarginTop = "5px";
            label.CSS.Box.MarginLeft = "15px";
            label.CSS.Box.MarginRight = "25px";
            label.CSSUpdate();
            return label;
        }


        #endregion

        #endregion

        #region "Right Panel"

        /// <summary>
        /// Holds default tab control.
        /// </summary>
        public OzGPC_TabControl _defaultTabControl;
        public const string TabControlPrefix = "EntityDetails_TabControl_";
        private const string TagContainer = "Container";

        private OzGPC_List createLeftPanelList()
        {
            OzGPC_List res = new OzGPC_List()
            {
                ItemDistance = "5px",
                IsResponsive = true,
            };
            res.AddClass("EntityDetailsLeftPanel");
            return res;
        }

        private void createLeftPanel(OzHttpRequestParams r)
        {
            createLeftBlueBox();
            addTitleImageAndQuicklinks();
            addControlTables(r);
            addDescription();
            addHelp();
        }

        private void createLeftBlueBox()
        {
            LeftBlueBox = new OzGPC_BlueBox();
            LeftBlueBox.AddClass("EntityDetailsBlueBox");
            LeftBlueBox.CaptionLeft.Content = new OzGPC_Label(getTitleBarText());
            LeftBlueBox.CaptionLeft.Content.AddClass("BlueBoxLabel");
            LeftBlueBox.CaptionLeft.Content.AddClass("BlueBoxLabelOverflow");
            // Horizontal scrolling keeps wide control tables reachable instead of letting them
            // clip in a narrow left panel.
            LeftBlueBox.Main.CSS.Box.OverflowX = BoxOverflow.Scroll;
            LeftBlueBox.Main.CSSUpdate();
            LeftPanel = createLeftPanelList();
            LeftBlueBox.Main.Content = LeftPanel;
        }

        private void addDescription()
        {
            LeftPanel.Add(GetDescription());
        }
        private void addHelp()
        {
            LeftPanel.Add(GetHelp());
        }

        /// <summary>
        /// Creates default tab buttons + DefaultTabControl
        /// and fills the tab control with default tab pages.
        /// Use when item supports IOzTabpageProvider
        /// </summary>
        private bool addTabpagesOfITabpageProvider(OzHttpRequestParams r)
        {
            // When tabs were added, the item may choose the start tab through
            // IOzTabpageIndexProvider; otherwise the first tab is selected.
            bool added = addTabsOfITabpageProvider(r);
            if (added == false)
                return false;

            if (TabpageProviderItem == null)
                return false;

            if (TabpageProviderItem is IOzTabpageIndexProvider)
            {
                DefaultTabControl.SetIndex((TabpageProviderItem as IOzTabpageIndexProvider).GetDefaultTabIndex(), true);
            }
            else
            {
                DefaultTabControl.SetIndex(0, true);
            }

            return added;
        }

        /// <summary>
        /// Generates tab pages + buttons for each of provided tabpages.
        /// </summary>
        private bool addTabsOfITabpageProvider(OzHttpRequestParams r)
        {
            var startPage = Item as IOzTabpageProvider;

            if (startPage == null)
                return false;

            List<OzProvidedTabPage> providedTabPages = TabpageProviderItem.GetTabs(r);

            // sort tabs based on Order
            providedTabPages.Sort(delegate (OzProvidedTabPage x, OzProvidedTabPage y)
            {
                if (x == null || y == null)
                    return (x == null ? 0 : 1) - (y == null ? 0 : 1);
                return x.Order.CompareTo(y.Order);
            });

            bool added = false;
            foreach (var tp in providedTabPages)
            {
                if (tp == null)
                    continue;

                // A button visibility that names an audience shows the quick button to that
                // audience alone; the tab page (TabVisible) stays for everybody else too.
                AddTab(tp, tp.ButtonVisible.Admits(r?.Session?.UserID));
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Adds the tab page to the default tab control, which is shown
        /// in the right panel, and creates its quick button (unless withButton is false).
        /// </summary>
        /// <param name="tabPage"></param>
        protected OzGPC_Button AddTab(OzProvidedTabPage tabPage, bool withButton = true)
        {
            // Adding any tab puts the default tab control into the right panel, replacing what was
            // shown there.
            RightPanel.Content = DefaultTabControl;

            int tabIndex;
            createTabPage(tabPage, out tabIndex);
            return withButton ? createTabButton(tabPage, tabIndex) : null;
        }

        private void createTabPage(OzProvidedTabPage tabPage, out int tabIndex)
        {
            // If the page has no GPC or is hidden, no tab is added and the index stays 0. A
            // visible button for such a page then selects the first tab.
            tabIndex = 0;

            if (tabPage.GPC == null)
                return;

            if (tabPage.TabVisible == OzVisibility.Hidden)
                return;

            DefaultTabControl.AddTab(tabPage.Label, tabPage.GPC);

            // The new tab is last, so its index is Count - 1. For example, the third tab added
            // gets index 2.
            tabIndex = DefaultTabControl.TabItems.Count - 1;

            if (tabPage.DefaultTabPage)
            {
                DefaultTabControl.SetIndex(tabIndex, false);
            }
        }

        private OzGPC_Button createTabButton(OzProvidedTabPage tabPage, int tabIndex)
        {
            OzGPC_Button button = null;

            // create a button
            if (tabPage.ButtonVisible != OzVisibility.Visible && !tabPage.ButtonVisible.NamesAudience())
                return null;

            button = CreateQuickButton(tabPage.Label, tabPage.ButtonIcon, tabPage.ButtonStyle);

            button.Tags.TryAdd("TabPage", tabPage);

            // Each button gets one tab index. The click handler is attached only when the button
            // is newly registered, so it never runs twice.
            if (quickClickContent.TryAdd(button, tabIndex))
            {
                button.JS.OnClick += QuickLinkButton_OnClick;
            }

            return button;
        }

        private IOzTabpageProvider TabpageProviderItem
        {
            get
            {
                return Item as IOzTabpageProvider;
            }
        }

        /// <summary>
        /// Tab control used by the page. Is created only
        /// on demand. 
        /// </summary>
        public OzGPC_TabControl DefaultTabControl
        {
            // The tab control is created lazily and recreated after disposal, so callers always
            // get a usable instance.
            get
            {
                if (_defaultTabControl == null || _defaultTabControl.IsDisposed)
                {
                    _defaultTabControl= createDefaultTabControl();
                }
                return _defaultTabControl;
            }
        }

        private OzGPC_TabControl createDefaultTabControl()
        {
            string idStr;
            if (ManagedItem != null)
            {
                // managed item (of OzCore), so can use item ID
                idStr = ManagedItem.ID;
            }
            else
            {
                // other random item, generate random ID strings
                idStr = CyneTraStrings.RandomIntString();
            }

            var dtabcontrol = new OzGPC_TabControl(TabPosition.Bottom, OzGPC_TabControl.TabControlStyle.Topline, OzContentStoreMode.ClientSide);
            // Gives the control a stable ID, the prefix followed by the item ID. For an item with
            // ID "42" the result is "EntityDetails_TabControl_42". Items without a managed ID get
            // a random suffix.
            dtabcontrol.ID = TabControlPrefix + idStr;

            dtabcontrol.CSS.Box.Flex = "1";
            dtabcontrol.CSS.Box.Height = "100%";
            dtabcontrol.CSSUpdate();

            // Items implementing IOzTabControlProvider receive the new control, so they can reach
            // the tab control shown for them.
            var tp = Item as IOzTabControlProvider;
            if (tp != null) tp.TabControl = dtabcontrol;

            return dtabcontrol;
        }

        #region static methods

        /// <summary>
        /// Creates test tab for IOzTestFormProvider interface.
        /// Returns null if provider is null.
        /// If exception encounterd then tab will only have provided error text.
        /// </summary>
        /// <returns></returns>
        public static OzProvidedTabPage createTab_Test(IOzTestFormProvider connectionTest)
        {
            if (connectionTest == null)
                return null;

            OzGPC Res;
            try
            {
                // Exceptions thrown while building the test form are turned into a label
                // containing the message, so the tab still appears. A null result means no tab at
                // all.
                Res = connectionTest.GetTestGPC();
                if (Res == null)
                    return null;
            }
            catch (Exception ex)
            {
                Res = new OzGPC_Label(ex.Message);
            }

            if (Res == null)
                return null;

            return new OzProvidedTabPage("Test", Res, "Axe_toolbar.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", true);
        }

        /// <summary>
        /// Creates tab for IOzLogSource interface.
        /// Max 500 entries will be displayed.
        /// </summary>
        public static OzProvidedTabPage createTab_Events(IOzLogSource eventLogProvider)
        {
            if (eventLogProvider == null)
                return null;

            OzGPC_Logviewer lv = new OzGPC_Logviewer(eventLogProvider.LogSource, 500);

            return new OzProvidedTabPage("Events", lv, EventsIconPath);
        }
        /// <summary>
        /// Creates tab with events from specified logsource.
        /// Max 500 entries will be displayed.
        /// </summary>
        public static OzProvidedTabPage createTab_Events(string name, OzLogSource logSource)
        {
            OzGPC_Logviewer lv = new OzGPC_Logviewer(logSource, 500);
            return new OzProvidedTabPage(name, lv, EventsIconPath);
        }

        /// <summary>
        /// Returns a hidden tab with the admin page of the specified item manager.
        /// </summary>
        /// <param name="itemManager">Manager for item.</param>
        /// <returns></returns>
        public static OzProvidedTabPage createTab_ItemManager(string label, OzItemManager itemManager)
        {
            // The tab is hidden, so no quick button is created for it. Its icon is the icon of the
            // manager's item type.
            OzGPC admin = itemManager.Admin();
            var icon = OzEntityDescription.Create(itemManager.ItemType).Icon.Name;
            return new OzProvidedTabPage(label, admin, icon, OzVisibility.Hidden);
        }

        /// <summary>
        /// Creates tab for IOzHelp interface.
        /// </summary>
        /// <param name="helpProvider">Provider for help. If null method returns null.</param>
        public static OzProvidedTabPage createTab_Help(IOzHelp helpProvider)
        {
            if (helpProvider == null)
                return null;

            var gpc = helpProvider.GetHelpGPC();
            return new OzProvidedTabPage("Help", gpc, EventsIconPath);
        }

        /// <summary>
        /// Creates configuration tab based on OzConfigForm.
        /// <para>
        /// If the configprovider is not OzManagedItemWithName, this returns null (no configuration
        /// possible), or the provided configuration data can be inconsistent with the actual content
        /// of the item being configured.
        /// </para>
        /// </summary>
        /// <param name="configProvider">Provider for on-line config options.</param>
        public static OzProvidedTabPage createTab_Configure(IOzConfigProvider configProvider)
        {
            OzGPC_Container res = new OzGPC_Container();
            try
            {
                if (configProvider == null)
                    return null;

                OzManagedItemWithName item = configProvider as OzManagedItemWithName;

                if (item == null)
                    return null;

                // The form is built while holding the item's lock, so it reads the item's
                // configuration in one consistent pass. Failures become an error label inside the
                // tab.
                lock (item)
                {
                    // item's configuration form factory
                    OzGPC configForm = createConfigForm(item);

                    res.Content = configForm;
                }
            }
            catch (Exception ex)
            {
                res.Content = new OzGPC_Label("Could not create config form. " + ex.Message);
            }

            return new OzProvidedTabPage("Configure", res, ConFigureIconPath);
        }

        private static OzGPC createConfigForm(OzManagedItemWithName item)
        {
            OzGPC_ConfigForm configForm = new OzGPC_ConfigForm(item);
            configForm.Form.CSS.Box.Padding = "10px";
            configForm.Form.CSSUpdate();
            // The Cancel button is hidden; the form lives in a tab, so there is no dialog for it
            // to close.
            configForm.Form.Cancel.CSS.Box.Display = BoxDisplay.None;
            configForm.Form.Cancel.CSSUpdate();
            return configForm;
        }

        #endregion

        /// <summary>
        /// Creates right panels contents, based on
        /// the provided IOzTabpageProvider interface (if any).
        /// </summary>
        private void createRightPanel(OzHttpRequestParams r)
        {
            // On a rebuild the previous panel is disposed before a new blue box replaces it. A
            // null request falls back to the parameters stored at page creation.
            if (RightPanel != null)
            {
                if (RightPanel.Content != null)
                {
                    RightPanel.Content.Dispose();
                    RightPanel.Dispose();
                }
            }

            if (r == null)
            {
                // Rebuilds triggered by events have no request of their own, so the one stored at
                // page creation is used.
                r = _pageCreateHttpRequestParams;
            }

            RightBlueBox = new OzGPC_BlueBox();
            RightBlueBox.CaptionLeft.Content = new OzGPC_Label(getTitleBarText() + " details");
            RightBlueBox.CaptionLeft.Content.AddClass("BlueBoxLabel");

            RightPanel = RightBlueBox.Main;

            // Without a managed item, the right panel stays empty. Otherwise the order is:
            // provided tab pages first, then the item's own home page, then the generic admin
            // form.
            if (ManagedItem == null)
                return;

            if (ManagedItem is IOzTabpageProvider)
            {
                // If the provider added at least one tab, the tab control is the right panel's
                // content and no home page is set.
                if (addTabpagesOfITabpageProvider(r))
                    return;
            }

            if (ManagedItemWithName == null)
                return; // otherwise the default content 

            var homePage = ManagedItemWithName.GPC_Details_HomeOnRight();
            // if no special content defined inside the item, use default
            if (homePage == null)
            {
                // The generic admin form is used only when the item defines no home page of its
                // own.
                homePage = OzGFormAdmin.Admin(ManagedItemWithName);
            }

            RightPanel.Content = homePage;
        }

        #endregion

        #region "Page create"

        /// <summary>
        /// Handles the creation of the page. Actual content
        /// here needs to be overridden in a subclass.
        /// </summary>
        /// <param name="requestParams">Session for user.</param>
        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // The parameters are saved before base.IndexB runs, because later rebuilds (GUI update
            // events, or createRightPanel with a null request) fall back to them.
            _pageCreateHttpRequestParams = requestParams;
            showRequestedControlTableItem(requestParams);
            base.IndexB(requestParams);
        }

        /// <summary>
        /// The TableItem request parameter opens the matching control-table entry's content in the
        /// right panel at startup. Entries are matched by Name. The step is skipped when the
        /// parameter is missing or empty, when the item provides no entries, or when that content
        /// is already shown.
        /// </summary>
        private void showRequestedControlTableItem(OzHttpRequestParams r)
        {
            string tableItemName;
            if (r.RequestParamList.TryGetValue(TableItemParameter, out tableItemName) == false)
                return;

            if (string.IsNullOrEmpty(tableItemName))
                return;

            if (ControlTableProvider == null) return;

            var tableItems = ControlTableProvider.GetControlTableItems(r);

            var itemFound = tableItems.FirstOrDefault(x => x != null && x.Name == tableItemName);
            if (itemFound == null)
                return;

            var gpc = itemFound.RightPanelContent;
            if (gpc == null)
                return;
            if (RightPanel.Content== gpc)
                return;

            RightPanel.Content = gpc;
            // The panel is told it is displayed, so the preselected content renders on the first
            // page load.
            RightPanel.DisplayRequested(r);
        }

        OzHttpRequestParams _pageCreateHttpRequestParams;

        /// <summary>
        /// Handles the creation of the page. Override in subclass.
        /// </summary>
        /// <param name="r">Session for user.</param>
        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            return base.Index(r);
        }

        /// <summary>
        /// Refreshes requested through RefreshEntityDetails are applied here, on the next AJAX
        /// update, rather than in the event handler. The control table is rebuilt from the current
        /// request, and the flag is cleared before the base update sends the changes. If the flag
        /// is not set, only the base update runs.
        /// </summary>
        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams r)
        {
            if (controltableRefreshNeeded == false)
            {
                base.IndexAjax_UpdateIfNeeded(r);
                return;
            }

            populateControlTableItems(r);
            controltableRefreshNeeded = false;
            base.IndexAjax_UpdateIfNeeded(r);
        }

        #endregion

        public OzGPC_EntityDetails(OzHttpRequestParams r, object item)
        {
            this.Orientation = OzListItemType.Vertical;

            this.ItemDistance = "0";

            // allows for the div to fill the window area, and full horizontal width
            this.CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();

            // Item must be set first, because every following step reads it through the typed
            // views (ManagedItem, ConnMan, and so on).
            this.Item = item;
            subscribeForGuiUpdateEvents();
            
            // initialize "item type icon" which goes to the 
            // top left corner of the page:
            initTypeIcon();
            initUpdateRefresh();

            // This must exist before CreateHorizontalLayout is called below, because building the
            // control tables calls AddControlTableEntry, which writes into this dictionary.
            _tableEntryClickContent = new ConcurrentDictionary<object, OzGPC>();

            // add top bar and content to this window
            this.Add(CreateHorizontalLayout(r), "100%", "100%");
        }

        public override void Dispose()
        {

            // The state is checked before and again inside the lock, so two threads disposing at
            // the same time run the cleanup only once.
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                // Event subscriptions are removed first, so that no item event can rebuild or
                // refresh parts of the page while they are being disposed.
                disposeUpdateRefresh();

                unsubscribeFromConnStatChange();

                unsubscribeFromGuiUpdateEvents();

                if (_controlTable != null)
                {
                    _controlTable.Dispose();
                    _controlTable = null;
                }

                if (quickClickContent != null)
                {
                    quickClickContent.Clear();
                    quickClickContent = null;
                }

                disposeQuickLinks();

                if (_quickLink != null)
                {
                    _quickLink.Dispose();
                    _quickLink = null;
                }

                if (_defaultTabControl != null)
                {
                    _defaultTabControl.Dispose();
                    _defaultTabControl = null;
                }

                if (_quickEvents != null)
                {
                    _quickEvents.Dispose();
                    _quickEvents = null;
                }

                if (LeftPanel != null)
                {
                    LeftPanel.Dispose();
                    LeftPanel = null;
                }

                if (RightPanel != null)
                {
                    RightPanel.Dispose();
                    RightPanel = null;
                }

                if (TypeIcon != null)
                {
                    TypeIcon.Dispose();
                    TypeIcon = null;
                }

                if (imageInfoContainer != null)
                {
                    imageInfoContainer.Dispose();
                    imageInfoContainer = null;
                }

                // The control table content inside the container is disposed last.
                disposeControlTableContent();

                // The base class is disposed only after all parts of this page have been released.
                base.Dispose();

            }

        }

        private void disposeControlTableContent()
        {
            if (_tcsContent != null)
            {
                if (_tcsContent.Content!=null)
                {
                    _tcsContent.Content.Dispose();
                    _tcsContent.Content = null;
                }
            }
        }

        /// <summary>
        /// Click handlers are detached before each button is disposed. The loop works on ItemsCopy,
        /// so disposing items cannot change the collection being iterated.
        /// </summary>
        private void disposeQuickLinks()
        {
            if (_quickLinks == null)
                return;

            var items = _quickLinks.ItemsCopy;

            if (items == null)
                return;

            foreach (var item in items)
            {
                if (item != null)
                {
                    var button = item as OzGPC_Button;
                    if (button != null)
                    {
                        if (button.JS!=null)
                        {
                            button.JS.OnClick -= QuickLinkButton_OnClick;
                        }
                    }

                    item.Dispose();
                }
            }

            _quickLinks.Clear(true);
            _quickLinks.Dispose();
            _quickLinks = null;
        }
    }
}
