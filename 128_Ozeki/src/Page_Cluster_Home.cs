/*
 * Cluster home page: a left column of status and control panels beside a log viewer for the
 * cluster log source. The left list is 500px wide and scrolls vertically. It stacks details,
 * cluster IP, start/stop, this computer, nodes and services in that order. The splitter ranges are
 * set in the createSplitter override.
 */
using Ozeki.Admin.Components;
using Ozeki.Admin.GUI.Cluster;
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.GUIContainers;
using Ozeki.Admin.GUIContainers.admin_gui_containers.decoration;

namespace Ozeki
{
    public class Page_Cluster_Home : OzGPC_SplitContainer_LeftRight
    {
        public Page_Cluster_Home()
        {
            Left = createLeftList();
            Right = InitLogViewer();
        }

        protected override void createSplitter()
        {
            base.createSplitter();
            // Calls the base first so Splitter exists before its ranges are set.
            Splitter.SetMinRange(1, 350);
            Splitter.SetRangesInPixels(350);
        }

        private OzGPC_List createLeftList()
        {
            OzGPC_List e = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "20px",
                IsResponsive = true,
                CSS =
                {
                    Box =
                    {
                        Width = "500px",
                        OverflowY = BoxOverflow.Auto
                    }
                }
            };
            e.CSSUpdate();
            e.Add(InitTopDescription(), "100%", "auto");
            e.Add(InitClusterIP(), "100%", "auto");
            e.Add(InitClusterStartStop(), "100%", "auto");
            e.Add(InitCurrentNode(), "100%", "auto");
            e.Add(InitClusterNodes(), "100%", "auto");
            e.Add(InitClusterServices(), "100%", "auto");
            return e;
        }

        private OzGPC InitTopDescription()
        {
            OzGPC node = new OzGPC_ClusterDetails();
            // Flex "0 0 auto" stops the panel from growing or shrinking, so each panel keeps its
            // natural height and the column scrolls instead, through its OverflowY setting.
            node.CSS.Box.Flex = "0 0 auto";
            node.CSSUpdate();
            return node;
        }

        private OzGPC InitClusterStartStop()
        {
            OzGPC node = new OzGPC_ClusterStartStop();
            node.CSS.Box.Flex = "0 0 auto";
            node.CSSUpdate();
            return node;
        }

        private OzGPC InitClusterIP()
        {
            OzGPC node = new OzGPC_ClusterIP();
            node.CSS.Box.Flex = "0 0 auto";
            node.CSSUpdate();
            return node;
        }

        private OzGPC InitCurrentNode()
        {
            OzGPC node = new OzGPC_CurrentNode();
            node.CSS.Box.Flex = "0 0 auto";
            node.CSSUpdate();
            return node;
        }

        private OzGPC InitClusterNodes()
        {
            OzGPC node = new OzGPC_ClusterNodes();
            node.CSS.Box.Flex = "0 0 auto";
            node.CSSUpdate();
            return node;
        }

        private OzGPC InitClusterServices()
        {
            OzGPC node = new OzGPC_ClusterServices();
            node.CSS.Box.Flex = "0 0 auto";
            node.CSSUpdate();
            return node;
        }

        private OzGPC InitLogViewer()
        {
            // Reads the same log source the cluster panels write to, so messages such as the
            // config and computer-list results appear here.
            OzGPC_Logviewer logviewer = new OzGPC_Logviewer(OzAppCluster.Instance.LogSource, 500);
            logviewer.SetBorderFullStyle();
            logviewer.CSS.Box.Width = "auto";
            logviewer.CSSUpdate();
            return logviewer;
        }
    }

}
