/*
 * Builds a user's SMS messenger home view as two side-by-side blue boxes. The left box holds an
 * icon, a column of quick buttons and control tables filled from the user's folder-list power. The
 * right box holds a tab control with New and Events tabs, plus Charts when database reporting is
 * configured. Quick buttons select their tab, while control-table buttons swap their own content
 * into the right panel; both map the clicked sender back to its target through concurrent
 * dictionaries. The left panel must be built before the right one, because creating tab buttons
 * adds them to the quick-link list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace Ozeki
{
    /// <summary>
    /// Supplies a fresh Page_SMSMessenger_Main as the content for each user page.
    /// </summary>
    public class Page_SMSMessenger_Home : Page_Container_User
    {
        protected override OzGPC CreateContentForUser(OzHttpRequestParams r, OzC C)
        {
            return new Page_SMSMessenger_Main(r, C);
        }
    }

    class Page_SMSMessenger_Main : OzGPC_List
    {
        OzC C;
        public OzGPC_BlueBox LeftBlueBox;
        public OzGPC_BlueBox RightBlueBox;

        public OzGPC_List LeftPanel;
        public OzGPC_Container RightPanel;

        OzGPC_Container imageInfoContainer;
        /// <summary>
        /// Maps each quick button to the tab index it selects.
        /// </summary>
        ConcurrentDictionary<OzGPC, int> quickClickContent;
        protected OzGPC_List _quickLinks;

        OzGPC_Button _quickEvents;
        OzGPC_Button _quickLink;

        private const string EventsIconPath = "events.svg";

        OzGPC_Container _tcsContent;
        OzGPC_ControlTable _controlTable;
        /// <summary>
        /// Maps each control-table button to the content it shows in the right panel.
        /// </summary>
        ConcurrentDictionary<object, OzGPC> _tableEntryClickContent;
        OzGPC_TabControl DefaultTabControl;
        /// <summary>
        /// Random prefix that, together with the connection ID, forms the tab control's ID.
        /// </summary>
        string TabControlPrefix;

        public Page_SMSMessenger_Main(OzHttpRequestParams r, OzC c)
        {
            C = c;
            this.Orientation = OzListItemType.Vertical;
            this.ItemDistance = "0";
            this.CSS.Box.Width = "100%";
            this.CSS.Box.Height = "100%";
            this.CSSUpdate();
            this.Add(CreateHorizontalLayout(r), "100%", "100%");
        }

        private OzGPC CreateHorizontalLayout(OzHttpRequestParams r)
        {
            OzGPC_List HorizontalListLayout = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "0",
                IsResponsive = true,
            };
            HorizontalListLayout.CSS.Box.Flex = "1";
            HorizontalListLayout.CSS.Box.Height = "100%";
            HorizontalListLayout.CSSUpdate();

            // The left panel goes first: createRightPanel adds tab buttons to _quickLinks, which
            // only exists after the left panel is built.
            createLeftPanel(r);
            createRightPanel(r);

            HorizontalListLayout.Add(LeftBlueBox);
            HorizontalListLayout.Add(RightBlueBox);
            return HorizontalListLayout;
        }

        private void createLeftPanel(OzHttpRequestParams r)
        {
            createLeftBlueBox();
            addTitleImageAndQuicklinks();
            addControlTables(r);
        }


        private void createLeftBlueBox()
        {
            LeftBlueBox = new OzGPC_BlueBox();
            LeftBlueBox.AddClass("EntityDetailsBlueBox");
            LeftBlueBox.CaptionLeft.Content = new OzGPC_Label(C.Name);
            LeftBlueBox.CaptionLeft.Content.AddClass("BlueBoxLabel");
            LeftBlueBox.CaptionLeft.Content.AddClass("BlueBoxLabelOverflow");

            // safari requires its parent to overflow hidden
            LeftBlueBox.Main.CSS.Box.OverflowX = BoxOverflow.Hidden;
            LeftBlueBox.Main.CSSUpdate();

            // Caps the left column so the right panel takes the remaining width.
            LeftBlueBox.CSS.Box.MaxWidth = "250px";
            LeftBlueBox.CSSUpdate();
            LeftPanel = createLeftPanelList();
            LeftBlueBox.Main.Content = LeftPanel;
        }

        private OzGPC_List createLeftPanelList()
        {
            OzGPC_List listLayout = new OzGPC_List { ItemDistance = "5px", IsResponsive = true };
            listLayout.AddClass("EntityDetailsLeftPanel");
            return listLayout;
        }


        private void createRightPanel(OzHttpRequestParams r)
        {
            // When the right panel is built again, the previous panel and its content are disposed
            // before being replaced.
            if (RightPanel != null && RightPanel.Content != null)
            {
                RightPanel.Content.Dispose();
                RightPanel.Dispose();
            }

            RightBlueBox = new OzGPC_BlueBox();
            RightBlueBox.CaptionLeft.Content = new OzGPC_Label(C.Name + " details");
            RightBlueBox.CaptionLeft.Content.AddClass("BlueBoxLabel");
            // RightPanel is the right box's main area, so assigning its Content swaps what that
            // box shows.
            RightPanel = RightBlueBox.Main;
            addTabpagesOfITabpageProvider(r);
        }

        private void addTitleImageAndQuicklinks()
        {
            imageInfoContainer = new OzGPC_Container();
            UpdateImageInfo();
            CreateQuickLinks();
            // The icon sits above the quick buttons in a column that does not grow or shrink.
            OzGPC_List footerPair = new OzGPC_List() { Orientation = OzListItemType.Vertical };
            footerPair.CSS.Box.Flex = "0 0 auto";
            footerPair.CSSUpdate();
            footerPair.AddItems(new OzGPC[] { imageInfoContainer, _quickLinks });


            LeftPanel.Add<OzGPC_List>(footerPair);
        }

        private void UpdateImageInfo()
        {
            if (imageInfoContainer.Content != null)
            {
                imageInfoContainer.Dispose();
                imageInfoContainer = null;
            }

            // Create image block
            OzGPC_Image image = new OzGPC_Image("smsmessenger_sms.svg");
            image.AddClass("OzIcon_Image");
            image.CSS.Box.Width = "96px";
            image.CSS.Box.Width = "96px";
            image.CSSUpdate();

            imageInfoContainer.Content = image;
            imageInfoContainer.Refresh();
        }

        protected OzGPC CreateQuickLinks()
        {
            // Replaces both the tab-index map and the button list, so buttons added earlier are no
            // longer reachable through them.
            quickClickContent = new ConcurrentDictionary<OzGPC, int>();
            _quickLinks = new OzGPC_List() { ItemDistance = "10px" };
            _quickLinks.AddClass("EntityDetailsQuickLinks");


            return _quickLinks;
        }

        /// <param name="CSSClass">
        /// OzRed Control Button
        /// OzOrange Control Button
        /// OzGreen Control Button
        /// OzBlue Control Button
        /// OzPurple Control Button
        /// </param>
        protected OzGPC_Button CreateQuickButton(string buttonCaption, string buttonIcon, string CSSClass)
        {
            // With an icon, the button shows a 16px image beside its caption; otherwise it is a
            // plain text button.
            OzGPC_Button button;
            if (!string.IsNullOrEmpty(buttonIcon))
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
            // Class takes the full class string from the caller, such as "OzGreenControlButton
            // OzControlButton" for the New tab.
            button.Class = CSSClass;
            button.CSS.Box.Margin = "3px";
            button.CSS.Box.MinWidth = "110px";
            button.CSSUpdate();
            _quickLinks.Add(button);
        }

        /// <summary>
        /// A tab page that handles its own button event takes the click. Otherwise the button's tab
        /// is selected, and the tab control is put back into the right panel if control-table
        /// content had replaced it.
        /// </summary>
        private void QuickLinkButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // these static tabpages simply performs the ajax itself
            if (handlProvidedTabpageClick(sender, e))
            {
                return;
            }

            OzGPC quicklink = sender as OzGPC;

            // Matches by control ID. With no match, the default pair yields tab index 0.
            var item = quickClickContent.FirstOrDefault(x => x.Key.ID == quicklink.ID);
            int tabindex = item.Value;
            DefaultTabControl.SetIndex(tabindex, true);

            // Refresh is needed only when the panel content changed; otherwise DisplayRequested
            // alone updates the shown tab.
            if (DefaultTabControl != RightPanel.Content)
            {
                RightPanel.Content = DefaultTabControl;
                RightPanel.Content.DisplayRequested(e.Request);
                RightPanel.Refresh(); // also causes the ajax to update
            }
            else
            {
                RightPanel.Content.DisplayRequested(e.Request);
            }

        }

        /// <summary>
        /// Returns true only when the sender carries a "TabPage" tag holding a provided tab page
        /// whose RaiseButtonEvent is true. The click is then passed to that page.
        /// </summary>
        private bool handlProvidedTabpageClick(object sender, OzAjaxUpdateArgs e)
        {
            OzGPC ozgpc = sender as OzGPC;
            if (ozgpc == null)
            {
                return false;
            }

            if (!ozgpc.Tags.TryGetValue("TabPage", out object gpctabpage))
            {
                return false;
            }

            OzProvidedTabPage providedTabpage = gpctabpage as OzProvidedTabPage;
            if (providedTabpage == null)
            {
                return false;
            }


            if (providedTabpage.RaiseButtonEvent == false)
            {
                return false;
            }

            providedTabpage.CallOnButtonClick(e);
            return true;
        }

        private void addControlTables(OzHttpRequestParams r)
        {
            if (IsDisposed)
            {
                return;
            }

            // Fresh click map and container; the container is added to the left panel after it has
            // been filled.
            _tableEntryClickContent = new ConcurrentDictionary<object, OzGPC>();
            _tcsContent = new OzGPC_Container();
            _tcsContent.CSS.Box.Width = "100%";
            _tcsContent.CSSUpdate();

            populateControlTableItems(r);

            LeftPanel.Add<OzGPC_Container>(_tcsContent);
        }

        private void populateControlTableItems(OzHttpRequestParams r)
        {
            if (IsDisposed)
            {
                return;
            }

            if (C == null)
            {
                return;
            }

            // The previous table is disposed before a new one replaces it in _tcsContent.
            if(_controlTable != null)
            {
                _controlTable.Dispose();
            }

            _controlTable = new OzGPC_ControlTable(C);
            addControlTableItems(r);
            _tcsContent.Content = _controlTable;
        }

        /// <summary>
        /// Adds one row to the entry's section, which defaults to "General". The label goes in the
        /// first cell and a column list holding the button and content goes in the second; the
        /// second cell spans both columns when there is no label.
        /// </summary>
        public void AddControlTableEntry(OzControlTableItem controlTableItem)
        {
            if (IsDisposed)
            {
                return;
            }

            string currentSection = controlTableItem.Section ?? "General";
            OzGPC label = controlTableItem.Label;
            OzGPC button = controlTableItem.RightPanelButton;
            OzGPC rightcontent = controlTableItem.RightPanelContent;
            OzGPC content = controlTableItem.Content;

            var currentTable = GetControlTableSection(currentSection); // table within table
            currentTable.Table.AddRow();

            if (label != null)
            {
                currentTable.Table.AddItem(label, "auto", "auto");
            }

            OzGPC_List itemlist = new OzGPC_List() { Orientation = OzListItemType.Vertical, ItemDistance = "5px" };

            if (button != null)
            {
                itemlist.Add(button);
            }

            if (content != null)
            {
                itemlist.Add(content);
            }

            var tablecolumn = currentTable.Table.AddItem(itemlist, "auto", "auto");
            if (label == null)
            {
                tablecolumn.Colspan = 2;
            }

            // Only entries with both a right-panel button and content get a click handler.
            if (button != null && rightcontent != null)
            {
                // The ContainsKey and TryAdd guards attach the handler only on a button's first
                // registration, so a reused button is never subscribed twice.
                if (!_tableEntryClickContent.ContainsKey(button) && _tableEntryClickContent.TryAdd(button, rightcontent))
                {
                    button.JS.OnClick += new EventHandler<OzAjaxUpdateArgs>(Content_OnClick);
                }
            }
        }

        /// <summary>
        /// Shows the clicked button's content in the right panel. If that content is already shown,
        /// it only forwards the request and skips the refresh.
        /// </summary>
        private void Content_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (!_tableEntryClickContent.ContainsKey(sender))
            {
                return;
            }

            OzGPC content = _tableEntryClickContent[sender];
            if (content == RightPanel.Content)
            {
                RightPanel.Content.DisplayRequested(e.Request);
            }
            else
            {
                RightPanel.Content = content;
                RightPanel.Content.DisplayRequested(e.Request);
                RightPanel.Refresh();
            }
        }

        /// <summary>
        /// Returns the named section, creating it on first use under the SYNC lock. Sections
        /// therefore appear in the order their first entry arrives.
        /// </summary>
        private OzGPC_ControlTableSection GetControlTableSection(string section)
        {
            lock (SYNC)
            {
                if (_controlTable.Tables.ContainsKey(section))
                {
                    return _controlTable.Tables[section];
                }

                OzGPC_ControlTableSection table = new OzGPC_ControlTableSection(C);
                table.SetSectionTitle(section);
                _controlTable.Tables.Add(section, table);
                _controlTable.Add(table, "100%", "auto");
                return table;
            }
        }

        private void addControlTableItems(OzHttpRequestParams r)
        {
            // The folder-list power is created when the user has none, so control table items are
            // always requested.
            OzPowerFolderListNice powerfolder = C.PowerHost.GetPower<OzPowerFolderListNice>();
            if (powerfolder == null)
            {
                powerfolder = C.PowerHost.CreatePower<OzPowerFolderListNice>();
            }


            var items = powerfolder.GetControlTableItems(r);
            foreach (OzControlTableItem entry in items)
            {
                AddControlTableEntry(entry);
            }
        }



        /// <summary>
        /// Creates the tab control, makes it the right panel's content, then adds each non-null
        /// provided tab and its button.
        /// </summary>
        private void addTabpagesOfITabpageProvider(OzHttpRequestParams r)
        {
            TabControlPrefix = CyneTraStrings.RandomString();
            DefaultTabControl = createDefaultTabControl();
            RightPanel.Content = DefaultTabControl;
            foreach (OzProvidedTabPage page in GetTabs(r))
            {
                if (page != null)
                {
                    AddTab(page);
                }
            }
        }

        /// <summary>
        /// The tab ID is the random prefix plus the connection ID, or a random integer string when
        /// there is no connection.
        /// </summary>
        private OzGPC_TabControl createDefaultTabControl()
        {
            string connectionId;
            if(C != null)
            {
                connectionId = C.ID;
            }
            else
            {
                connectionId = CyneTraStrings.RandomIntString();
            }

            // initially set
            OzGPC_TabControl DefaultTabControl = new OzGPC_TabControl(
                    TabPosition.Top, OzGPC_TabControl.TabControlStyle.Fullpage, OzContentStoreMode.ClientSide)
            {
                ID = TabControlPrefix + connectionId,
                CSS = { Box = { Flex = "1", Height = "100%" } },
            };
            DefaultTabControl.CSSUpdate();
            return DefaultTabControl;
        }

        protected void AddTab(OzProvidedTabPage tabPage)
        {
            int tabIndex;
            createTabPage(tabPage, out tabIndex);
            createTabButton(tabPage, tabIndex);
        }

        /// <summary>
        /// tabIndex stays 0 when the page has no GPC or is hidden, so a button for such a page maps
        /// to the first tab.
        /// </summary>
        private void createTabPage(OzProvidedTabPage tabPage, out int tabIndex)
        {
            tabIndex = 0;
            if(tabPage.GPC == null)
            {
                return;
            }

            if(tabPage.TabVisible == OzVisibility.Hidden)
            {
                return;
            }
            
            DefaultTabControl.AddTab(tabPage.Label, tabPage.GPC);
            // The new tab is last. For New, Events and Charts this gives indices 0, 1 and 2.
            tabIndex = DefaultTabControl.TabItems.Count - 1;
            if (tabPage.DefaultTabPage == true)
            {
                DefaultTabControl.SetIndex(tabIndex);
            }
        }

        /// <summary>
        /// Returns null without a button unless ButtonVisible is Visible. Otherwise the button is
        /// tagged with its tab page and mapped to tabIndex.
        /// </summary>
        private OzGPC_Button createTabButton(OzProvidedTabPage tabPage, int tabIndex)
        {
            OzGPC_Button ClickableLink = null;
            if (tabPage.ButtonVisible != OzVisibility.Visible)
            {
                return null;
            }

            ClickableLink = CreateQuickButton(tabPage.Label, tabPage.ButtonIcon, tabPage.ButtonStyle);
            ClickableLink.Tags.TryAdd("TabPage", tabPage); // sets a reference in the button object tag, if the button was clicked, 
                                                           // calls the alternative click action (e.g new gpc etc.)
            if (quickClickContent.TryAdd(ClickableLink, tabIndex))
            {
                ClickableLink.JS.OnClick += new EventHandler<OzAjaxUpdateArgs>(QuickLinkButton_OnClick);
            }
            return ClickableLink;
        }

        /// <summary>
        /// Tabs are built in the order New, Events, then Charts, which is also their index order.
        /// </summary>
        private List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> pages = new List<OzProvidedTabPage>();
            pages.Add(createTabPage_Batch());
            pages.Add(createTabPage_Events());

            OzProvidedTabPage charts = createTabPage_Charts();
            if (charts != null)
            {
                pages.Add(charts);
            }

            return pages;
        }

        private OzProvidedTabPage createTabPage_Batch()
        {
            OzGPC pane = new Page_SMSMessenger_BatchHost();
            return new OzProvidedTabPage("New", pane, "write.svg", OzVisibility.Visible, "OzGreenControlButton OzControlButton", true);
        }

        private OzProvidedTabPage createTabPage_Events()
        {
            OzGPC logViewer = new OzGPC_Logviewer(C.LogSource);
            return new OzProvidedTabPage("Events", logViewer, EventsIconPath, OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }

        private OzProvidedTabPage createTabPage_Charts()
        {
            OzMessageReporter_Database reporter;
            // Without configured database reporting, this returns null and GetTabs omits the
            // Charts tab.
            if (OzFeatureReporting.IsDatabaseReportingConfigured(out reporter) == false)
            {
                return null;
            }

            // The chart data is filtered to this connection's ID.
            OzDatabaseReportingVisualization visualization = new
                OzDatabaseReportingVisualization()
            {
                DataSource = reporter,
                FilterToConnectionID = C.ID,
            };

            return new OzProvidedTabPage("Charts", visualization,
                "BarChart_top_menu.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }
    }
}
