/*
 * Admin page for the chat message queues, built once in the constructor as a top tab control with
 * two tabs. "Under submit" holds a grid of submitted P2P data and its event log. "Queued" holds a
 * grid of the immediate delivery queue, that queue's event log and the store-and-forward queue's
 * event log. Each group is a left-side tab control made by createTabPageCollections. Both grids
 * get a Cleanup button whose click handler runs the matching manager's cleanup.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Chat delivery queue")]
    [OzA_Description("Chat delivery queue stores messages waiting to be delivered over the network")]
    [OzA_Icon("MessageSettings_top_menu.svg")]
    public class Page_ChatServer_DeliveryQueue : OzGPC_List
    {
        public Page_ChatServer_DeliveryQueue()
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            var tabControl = createTabControl();

            // SUBMIT QUEUE: TABLE + LOG 
            tabControl.AddTab(createTabPageCollections("Under submit",
                createTab_SubmitQueue(),
                createTab_SubmitQueue_LogViewer()));

            // DELIVERY: IMMEDIATE QUEUE + LOG; STOREANDFORWARD LOG
            tabControl.AddTab(createTabPageCollections("Queued",
                createTab_DeliveryQueueImmediate(), createTab_DeliveryQueueImmediate_LogViewer(),
                createTab_DeliveryQueueStoreAndForward_LogViewer() 
                ));

            Add(tabControl, "100%", "auto");
        }

        /// <summary>
        /// Top-positioned, full-page tab control; its Bottom part is given 100% height as well, so
        /// the tab content area can stretch along with the control itself.
        /// </summary>
        private OzGPC_TabControl createTabControl()
        {
            var tab = new OzGPC_TabControl(TabPosition.Top, OzGPC_TabControl.TabControlStyle.Fullpage, OzContentStoreMode.ClientSide)
            {
                CSS = { Box = { Width = "100%", Height = "100%", Flex = "1" } },
            };
            tab.CSSUpdate();

            tab.Model.Bottom.CSS.Box.Height = "100%";
            tab.Model.Bottom.CSSUpdate();
            return tab;
        }

        /// <summary>
        /// Nests the given tabs, in argument order, in a left-positioned tab control and returns it
        /// as one tab with the given title; with no tabs the nested control stays empty.
        /// </summary>
        private OzGPC_TabItem createTabPageCollections(string title, params OzGPC_TabItem[] tabs)
        {
            var tabControl = new OzGPC_TabControl(TabPosition.Left, OzGPC_TabControl.TabControlStyle.Fullpage, OzContentStoreMode.ClientSide);
            tabControl.Model.Top.CSS.Box.Height = "100%";
            tabControl.Model.Top.CSSUpdate();

            foreach (var tab in tabs)
                tabControl.AddTab(tab);

            var result = new OzGPC_TabItem(title, tabControl)
            {
                CSS = { Box = { Height = "100%", Flex = "1" } },
            };
            result.CSSUpdate();
            return result;
        }

        private OzGPC_TabItem createTab_SubmitQueue()
        {
            var content = createSubmitQueue();
            var tab = new OzGPC_TabItem("Waiting for submit", content)
            {
                CSS = { Box = { Height = "100%", Flex = "1" } },
            };
            tab.CSSUpdate();
            return tab;
        }

        /// <summary>
        /// Reuses the submitted-data manager's own admin view, cast to OzGPC_GWF so the Cleanup
        /// button can be added to its grid's action buttons.
        /// </summary>
        private OzGPC createSubmitQueue()
        {
            var grid = (OzP2PSubmittedDataManager.Instance.Admin()) as OzGPC_GWF<OzP2PSubmittedData>;
            grid.CSS.Box.Width = "100%";
            grid.CSS.Box.Flex = "1";
            grid.CSSUpdate();

            var button = new OzGPC_Button("Cleanup");
            button.JS.OnClick += CleanupSubmitted_OnClick;
            grid.Grid.ActionsButtons.Add(button);

            return grid;
        }

        /// <summary>
        /// Ignores sender and arguments and only calls DoCleanup on the submitted-data manager
        /// singleton.
        /// </summary>
        private void CleanupSubmitted_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzP2PSubmittedDataManager.Instance.DoCleanup();
        }

        /// <summary>
        /// Log tab for the submitted-data manager; sizing is set on both the viewer and the tab
        /// item, and each is followed by CSSUpdate to apply it.
        /// </summary>
        private OzGPC_TabItem createTab_SubmitQueue_LogViewer()
        {
            var page = new OzGPC_Logviewer(OzP2PSubmittedDataManager.Instance.M.LogSource)
            {
                CSS = { Box = { Height = "100%", Flex = "1" } }
            };
            page.CSSUpdate();

            var item = new OzGPC_TabItem("Submit events", page)
            {
                CSS = { Box = { Height = "100%", Flex = "1" } },
            };
            item.CSSUpdate();
            return item;
        }

        private OzGPC_TabItem createTab_DeliveryQueueImmediate()
        {
            var content = createQueuedMessageAdmin();
            var item = new OzGPC_TabItem("Queued  messages", content) {
                CSS = { Box = { Height = "100%", Flex = "1" } },
            };
            item.CSSUpdate();
            return item;
        }

        private OzGPC createQueuedMessageAdmin()
        {
            // Same pattern as createSubmitQueue, but for OzDeliveryQueueImmediate, whose rows are
            // OzDeliveryQueueItem.
            var grid = (OzDeliveryQueueImmediate.Instance.Admin()) as OzGPC_GWF<OzDeliveryQueueItem>;
            grid.CSS.Box.Width = "100%";
            grid.CSS.Box.Flex = "1";
            grid.CSSUpdate();

            var button = new OzGPC_Button("Cleanup");
            button.JS.OnClick += Cleanup_OnClick;
            grid.Grid.ActionsButtons.Add(button);

            return grid;
        }

        /// <summary>
        /// Runs Cleanup on the immediate queue; the store-and-forward queue gets no button on this
        /// page, only its log tab.
        /// </summary>
        private void Cleanup_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzDeliveryQueueImmediate.Instance.Cleanup();
        }

        private OzGPC_TabItem createTab_DeliveryQueueImmediate_LogViewer()
        {
            var page = new OzGPC_Logviewer(OzDeliveryQueueImmediate.Instance.M.LogSource)
            {
                CSS = { Box = { Height = "100%", Flex = "1" } }
            };
            page.CSSUpdate();

            var item = new OzGPC_TabItem("Delivery events", page)
            {
                CSS = { Box = { Height = "100%", Flex = "1" } },
            };
            item.CSSUpdate();
            return item;
        }

        /// <summary>
        /// Only a log viewer is shown for the store-and-forward queue; the tab and the viewer both
        /// get height 100% and flex 1, like the other log tabs.
        /// </summary>
        private OzGPC_TabItem createTab_DeliveryQueueStoreAndForward_LogViewer()
        {
            var page = new OzGPC_Logviewer(OzDeliveryQueueStoreAndForward.Instance.M.LogSource)
            {
                CSS = { Box = { Height = "100%", Flex = "1" } }
            };
            page.CSSUpdate();

            var item = new OzGPC_TabItem("Stored events", page)
            {
                CSS = { Box = { Height = "100%", Flex = "1" } },
            };
            item.CSSUpdate();
            return item;
        }

    }

}
