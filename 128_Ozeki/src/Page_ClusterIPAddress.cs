/*
 * Cluster network settings page with three top tabs in this order: the cluster IP form, the boot
 * delay form and an advanced view of the default network interface's IP addresses.
 */
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.GUIContainers;

namespace Ozeki
{
    public class Page_ClusterIPAddress : OzGPC_TabControl
    {
        public Page_ClusterIPAddress()
            : base(TabPosition.Top)
        {
            setStyle();
            AddTab(createPage1());
            AddTab(createPage2());
            AddTab(createPage3());
        }

        private void setStyle()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Flex = "1";
            CSS.Box.FlexDirection = BoxFlexDirection.Column;
            CSSUpdate();
        }
        
        private OzGPC_TabItem createPage1()
        {
            // Uses the shared config layout directly with the ClusterIP item; the boot delay tab
            // uses a subclass that passes ClusterIP.BootDelay, and both save the ClusterIP.
            OzGPC_ClusterConfigBase content = new OzGPC_ClusterConfigBase(
                    "Cluster IP address",
                    "cluster-illustration-v3.png",
                    OzClusterManager.Instance.ClusterIP);
            return new OzGPC_TabItem(
                "Cluster IP",
                content);
        }

        private OzGPC_TabItem createPage2()
        {
            OzGPC_BootDelay content = new OzGPC_BootDelay();
            return new OzGPC_TabItem(
                "Boot delay",
                content);
        }

        private OzGPC_TabItem createPage3()
        {
            OzGPC_IPManager content = new OzGPC_IPManager();
            return new OzGPC_TabItem(
                "Advanced",
                content);
        }
    }
}
