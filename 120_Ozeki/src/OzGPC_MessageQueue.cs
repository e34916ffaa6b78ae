/*
 * Splits the page into a grid of queued delivery tasks on top and a details pane below, hidden
 * until a task is selected. One constructor shows a single queue; the other gives each queue its
 * own tab, labeled with a live item count. Selecting a row builds a details view, disposes the old
 * one and shows the pane. A "TaskClose" client action and every full render hide the pane again.
 * Grids come from GridCreator when it is set, otherwise from the queue's own admin grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Creates a web page for representing an already existing queue. The top part of the web page is a grid for
    /// displaying the queued messages and the bottom part is for showing detailed information on the selected message. However,
    /// by default the details container is closed.
    /// </summary>
    public class OzGPC_MessageQueue : OzGPC_SplitContainer
    {
        private OzGPC _splitterContent;
        private OzGPC_TabControl _topTabControl;
        private OzGPC_Container _bottomContent;

        private OzGPC_Grid<OzMessageDeliveryTask> _grid;

        /// <summary>
        /// Filled only by the tabbed constructor; the single-queue constructor uses _grid instead,
        /// and Dispose handles both.
        /// </summary>
        private List<OzGPC_Grid<OzMessageDeliveryTask>> _gridList;

        public OzGPC_MessageQueue(OzQueue q, string label = null)
        {
            _grid = CreateGrid(q, label);

            InitBottomContent();
            CreateSplitter(_grid);
        }

        /// <summary>
        /// queueList must hold at least one queue because the tab control ID comes from the first
        /// one, and labels must be at least as long as queueList.
        /// </summary>
        public OzGPC_MessageQueue(OzQueue[] queueList, string[] labels)
        {
            _topTabControl = new OzGPC_TabControl(TabPosition.Top, OzGPC_TabControl.TabControlStyle.Topline, OzContentStoreMode.ServerSide)
            {
                ID = queueList[0].Name + "_TabControl"
            };
            _topTabControl.CSS.Box.Width = "100%";
            _topTabControl.CSSUpdate();

            _gridList = new List<OzGPC_Grid<OzMessageDeliveryTask>>();
            for (int i = 0; i < queueList.Length; i++)
            {
                OzQueue q = queueList[i];
                string label = labels[i];
                AddQueueToTabcontrol(_topTabControl, q, label);
            }

            InitBottomContent();
            CreateSplitter(_topTabControl);
        }

        private void InitBottomContent()
        {
            _bottomContent = new OzGPC_Container();
            _bottomContent.CSS.Box.Width = "100%";
            _bottomContent.CSSUpdate();
        }

        private void AddQueueToTabcontrol(OzGPC_TabControl tabcontrol, OzQueue q, string label)
        {
            // Any exception while building a tab is swallowed, so that queue gets no tab and the
            // other queues still load.
            try
            {
                OzGPC tabLabel = new OzGPC_ItemCountLabelSimple<OzMessageDeliveryTask>(q, true, label);
                OzGPC_Grid<OzMessageDeliveryTask> grid = CreateGrid(q, label);
                _gridList.Add(grid);
                OzGPC_TabItem tabItem = new OzGPC_TabItem(tabLabel, grid);
                tabcontrol.AddTab(tabItem);
            } catch { }
        }

        private void OnItemSelected(object sender, OzAjaxUpdateArgs_ItemSelected e)
        {
            var taskPreview = new OzGPC_EnvelopeDeliveryTaskDetails((OzMessageDeliveryTask)e.SelectedItem);
            UpdateContainerContent(taskPreview);
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string taskCloseValue;
            // TryGetValue leaves taskCloseValue null when the key is missing, so only an exact
            // "true" hides the pane.
            request.RequestParamList.TryGetValue("TaskClose", out taskCloseValue);
            if (taskCloseValue != "true")
            {
                return;
            }

            SplitterDisplayNone();
        }

        // The top element is the one that we want to split
        private void CreateSplitter(OzGPC gpc)
        {
            //setting the basic attributes of the splitter
            ID = "taskviewer";
            CSS.Box.Flex = "1";
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();

            //setting the top element
            SetContent(1, gpc);

            //setting the bottom element
            SetContent(2, _bottomContent);
            // Index 2 is the bottom pane, and its 310px height sets the size of the details area
            // once it is shown.
            var bottomPart = Contents[2];
            bottomPart.CSS.Box.Height = "310px";
            bottomPart.CSSUpdate();

            SetSeparatorColor(1, "transparent");
            SetSeparatorSize(1, 3);
            // Taken after both SetContent calls, so it is the last content entry, the one that the
            // hide and show steps toggle.
            _splitterContent = Contents.Last();

            SplitterDisplayNone();
        }

        private void SplitterDisplayNone()
        {
            //hide the bottom part and its separator
            if (_splitterContent != null)
            {
                _splitterContent.CSS.Box.Display = BoxDisplay.None;
                _splitterContent.CSSUpdate();
                _splitterContent.RefreshStyle();
            }

            // Separator 1 sits between the two panes and is collapsed together with the bottom
            // pane.
            SetSeparatorVisibility(1, BoxVisibility.Collapse, true);
        }

        // Method to update the bottom part of the splitter
        private void UpdateContainerContent(OzGPC taskPreview)
        {
            // Disposing the previous details
            if (_bottomContent.Content != null)
            {
                _bottomContent.Content.Dispose();
                _bottomContent.Content = null;
            }

            if (_splitterContent != null)
            {
                //clear the display none value so as to controll it by the editor component
                _splitterContent.CSS.Remove("display");
                _splitterContent.CSSUpdate();
                _splitterContent.RefreshStyle();
            }

            //setting the taskpreview to the default not visible container
            SetSeparatorVisibility(1, BoxVisibility.Visible, true);
            _bottomContent.Content = taskPreview;
            _bottomContent.CSS.Box.Overflow = BoxOverflow.Hidden;

            _bottomContent.CSSUpdate();

            _bottomContent.Refresh();
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            base.IndexB(requestParams);
            // Hides the details pane again after every full render, so a fresh page load starts
            // with it closed.
            SplitterDisplayNone();
        }
        /// <summary>
        /// An optional static hook shared by all instances; when set, it builds every queue grid
        /// from the description and the queue instead of using the queue's admin grid.
        /// </summary>
        public static Func<OzEntityDescription, OzQueue, OzGPC_Grid<OzMessageDeliveryTask>> GridCreator;
        private OzGPC_Grid<OzMessageDeliveryTask> CreateGrid(OzQueue q, string label = null)
        {
            OzEntityDescription eDesc = OzEntityDescription<OzMessageDeliveryTask>.GetCopy;
            // With no label, the grid is named after the queue type; the singular and plural names
            // are set equal so the grid shows the same title in both places.
            if (label == null)
            {
                eDesc.NiceTypeName = OzA_NiceTypeName.Get(q.QType);
            }
            else
            {
                eDesc.NiceTypeName = label;
            }

            eDesc.NiceTypeNamePlural = eDesc.NiceTypeName;

            OzGPC_Grid<OzMessageDeliveryTask> grid;
            if (GridCreator == null)
            {
                // The admin view must be an OzGPC_Grid<OzMessageDeliveryTask>; otherwise grid is
                // null when OnItemSelected is hooked below.
                grid = q.Admin(eDesc, OzAdminType.Grid) as OzGPC_Grid<OzMessageDeliveryTask>;
            }
            else
            {
                grid = GridCreator(eDesc, q);
            }
            grid.OnItemSelected += OnItemSelected;
            return grid;
        }

        private void DisposeGrid(OzGPC_Grid<OzMessageDeliveryTask> grid)
        {
            if (grid == null)
            {
                return;
            }
            // Unhooked before disposal so the grid no longer calls OnItemSelected on this
            // component.
            grid.OnItemSelected -= OnItemSelected;
            grid.Dispose();
            grid = null;
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // IsDisposed is checked again inside the lock so that concurrent callers dispose only
            // once.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (_gridList != null)
                {
                    foreach (var grid in _gridList)
                    {
                        DisposeGrid(grid);
                    }

                    _gridList.Clear();
                    _gridList = null;
                }

                DisposeGrid(_grid);

                if (_bottomContent != null)
                {
                    _bottomContent.Dispose();
                    _bottomContent = null;
                }

                if (_splitterContent != null)
                {
                    _splitterContent.Dispose();
                    _splitterContent = null;
                }

                base.Dispose();
            }
        }
    }
}
