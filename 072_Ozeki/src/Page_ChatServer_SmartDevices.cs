/*
 * Navigation panel with three icon nodes, added by AddPanelNodes in this order: smart devices,
 * network links and tunnels. Each node helper builds its page, wraps it in a panel node and adds
 * it inside its own try block. A failure while building one page is logged as an error with the
 * exception message, and the other nodes are still added. The base panel is created in server-side
 * content store mode.
 */
using System;

namespace Ozeki
{
    public class Page_ChatServer_SmartDevices : OzGPC_NavigationPanelWithIcons
    {
        
        public const string UpgradeTypeIcon_Big = "IMSmartDevices_Upgrade_Big.svg";
        public const string UpgradeTypeIcon_Mini = "IMSmartDevices_Upgrade.svg";

        public Page_ChatServer_SmartDevices() : base(OzContentStoreMode.ServerSide) { }

        /// <summary>
        /// The call order here is the order in which the nodes are added to the panel.
        /// </summary>
        protected override void AddPanelNodes()
        {
            Add_SmartDevices_Node();
            Add_NetworkLinks_Node();
            Add_Tunnels_Node();
        }

        private void Add_NetworkLinks_Node()
        {
            try
            {
                string title = "Network links";
                string description = "Check the active P2P links of this host";
                // The page is constructed inside the try block, so a constructor exception skips
                // only this node.
                Page_Chat_NetworkLinks page_ChatServer_NetworkLinks = new Page_Chat_NetworkLinks();
                OzGPC_NavigationPanelNode node = CreatePanelNode(title, description, "PC_Icon.svg", page_ChatServer_NetworkLinks);
                AddNode(node);
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, LogLevel.Error, "Cannot create network links tab. " + ex.Message);
            }
        }

        private void Add_SmartDevices_Node()
        {
            try
            {
                string title = "Smart devices";
                string description = "Connected mobile phones, tables, iot devices, remote computers and more.";
                // Each helper creates its own page instance when the panel nodes are added, not
                // when the node is opened.
                Page_ChatServer_RegisteredStations page_ChatServer_RegisteredStations = new Page_ChatServer_RegisteredStations();
                OzGPC_NavigationPanelNode node = CreatePanelNode(title, description, "OzGPC_SmartDevices_TypeIcon.svg", page_ChatServer_RegisteredStations);
                AddNode(node);
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, LogLevel.Error, "Cannot create smart devices tab. " + ex.Message);
            }
        }

        private void Add_Tunnels_Node() {
            try {
                string tunnels_title = "Tunnels";
                string tunnels_description = "List the TCP tunnels served by this host";
                Page_Tunnels tunnels_page = new Page_Tunnels();
                // This icon path points into a subfolder, unlike the other two nodes' icons.
                OzGPC_NavigationPanelNode tunnels_node = CreatePanelNode(tunnels_title, tunnels_description, "OzIcon_web_hosting/003-bandwidth.svg", tunnels_page);
                AddNode(tunnels_node);
            } catch (Exception ex) {
                // Only the exception message is logged, under a tab-specific prefix that tells
                // which node failed.
                OzLogger.Log(OzAppChatServer.Instance.LogSource, LogLevel.Error, "Cannot create tunnels tab. " + ex.Message);
            }
        }
    }
}
