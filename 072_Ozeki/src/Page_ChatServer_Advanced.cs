/*
 * Icon navigation panel for the chat server, with content stored server-side. AddPanelNodes adds
 * the nodes in a fixed order and attaches each separator to the node added last. Each Add_ method
 * builds its page inside try/catch. A page whose constructor throws is logged to the chat server's
 * log source with the exception message and left out, while the remaining nodes still appear.
 */
using System;
using System.Linq;
using Ozeki.Gui;
using Ozeki.Ext.P2P.Server;
using Ozeki.Ext.P2P.GUI;
using Ozeki.Ext.P2P;
using Ozeki.Ext.P2P.S2S;

using System.Linq;
using Ozeki.Common;

namespace Ozeki
{
    [OzA_Icon("smart_icon.svg")]
    [OzA_NiceTypeName("Velmora Chat")]
    [OzA_Description("Manage your chat system")]
    public class Page_ChatServer_Advanced : OzGPC_NavigationPanelWithIcons
    {

        public Page_ChatServer_Advanced()
            : base(OzContentStoreMode.ServerSide)
        {
        }

        /// <summary>
        /// Nodes appear in call order. A separator goes to whichever node is last at that moment.
        /// If Add_ChatDNS_Node and Add_ChatAccounts both fail, the following separator lands on the
        /// Settings node.
        /// </summary>
        protected override void AddPanelNodes()
        {
            Add_Settings_Node();

            Add_Separator();

            Add_ChatDNS_Node();
            Add_ChatAccounts();

            Add_Relay();
            Add_FileExchange_Node();

            Add_Separator();

            Add_DeliveryQueue_Node();

            Add_Separator();

            Add_Authecintication_Node();

            Add_Separator();

            Add_BackupRestoreNode();
        }

        /// <summary>
        /// If no node has been added yet, node is null and is passed on as such.
        /// </summary>
        private void Add_Separator()
        {
            var node = Nodes.LastOrDefault();
            AddSeparatorToNode(node);
        }

        /// <summary>
        /// Uses OzGPC_SmartWelcome.Setup_icon as its icon. default(LogLevel) passes the enum's zero
        /// value as the log level, as every other Add_ method here does.
        /// </summary>
        private void Add_Settings_Node()
        {
            try
            {
                string title = "Settings";
                string subTitle = "Network settings for your chat server";
                AddNode(CreatePanelNode(title, subTitle, OzGPC_SmartWelcome.Setup_icon, new Page_ChatServerSettings()));
            }
            catch (Exception exp)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, default(LogLevel), "Cannot create chat server settings tab. " + exp.Message);
            }
        }

        /// <summary>
        /// Adds the Chat DNS node for Page_ChatDNS. A constructor failure is logged and the node is
        /// skipped.
        /// </summary>
        private void Add_ChatDNS_Node()
        {
            try
            {
                string title = "Chat DNS";
                string subTitle = "Register your chat Domain or check your DNS records";
                AddNode(CreatePanelNode(title, subTitle, "OzIcon_web_hosting/041-computer.svg", new Page_ChatDNS()));
            }
            catch (Exception exp)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, default(LogLevel), "Cannot create chat domains tab. " + exp.Message);
            }
        }

        /// <summary>
        /// Page_Relay is built before AddNode, so a constructor failure skips both the node and the
        /// call.
        /// </summary>
        private void Add_Relay()
        {
            try
            {
                string title = "Relay";
                string subTitle = "View the events in your message relay";

                var tabContainer = new Page_Relay();
                AddNode(CreatePanelNode(title, subTitle, "OzIcon_web_hosting/036-globe-1.svg", tabContainer));
            }
            catch (Exception exp)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, default(LogLevel), "Cannot create registered controllers tab. " + exp.Message);
            }
        }

        /// <summary>
        /// File exchange node. On failure it is logged and left out, like the others.
        /// </summary>
        private void Add_FileExchange_Node()
        {
            try
            {
                string title = "File exchange";
                string subTitle = "Setup a file exchange server to enable file transfers";
                AddNode(CreatePanelNode(title, subTitle, "FileExchangeConfig_Toolbar.svg", new Page_FileExchange()));
            }
            catch (Exception exp)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, default(LogLevel), "Cannot create file exchange tab. " + exp.Message);
            }
        }

        /// <summary>
        /// Delivery queue node for Page_ChatServer_DeliveryQueue. It has a separator on each side
        /// in AddPanelNodes.
        /// </summary>
        private void Add_DeliveryQueue_Node()
        {
            try
            {
                string title = "Delivery queue";
                string subTitle = "Check the messages queued for delivery";
                var tabContainer = new Page_ChatServer_DeliveryQueue();
                AddNode(CreatePanelNode(title, subTitle, "PushNotifServiceProvider_desktop.svg", tabContainer));
            }
            catch (Exception exp)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, default(LogLevel), "Cannot create delivery queue tab. " + exp.Message);
            }
        }

        /// <summary>
        /// Authentication node for Page_ChatServer_Authentication, which builds its own tabs on
        /// construction.
        /// </summary>
        private void Add_Authecintication_Node()
        {
            try
            {
                string title = "Authentication";
                string subTitle = "Setup advanced user authentication for your chat domain";
                var tabContainer = new Page_ChatServer_Authentication();
                AddNode(CreatePanelNode(title, subTitle, "Authentication_TypeIcon.svg", tabContainer));
            }
            catch (Exception exp)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, default(LogLevel), "Cannot create authentication tab. " + exp.Message);
            }
        }

        private void Add_Conversations()
        {
            try
            {
                string title = "Conversations";
                string subTitle = "View and edit the conversations on this host";
                var tabContainer = OzConversationManagerLocal.Instance.Admin();
                AddNode(CreatePanelNode(title, subTitle, "Authentication_TypeIcon.svg", tabContainer));
            }
            catch (Exception exp)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, default(LogLevel), "Cannot create conversations tab. " + exp.Message);
            }
        }

        /// <summary>
        /// Chat accounts node. It shares its download icon with the Backup/restore node.
        /// </summary>
        private void Add_ChatAccounts()
        {
            try
            {
                string title = "Chat accounts";
                string subTitle = "The active chat accounts in your system";
                var tabContainer = new Page_ChatServer_Accounts();
                AddNode(CreatePanelNode(title, subTitle, "OzIcon_social_media/029-download.svg", tabContainer));
            }
            catch (Exception exp)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, default(LogLevel), "Cannot create chat accounts tab. " + exp.Message);
            }
        }

        /// <summary>
        /// Last node in the panel, with no separator after it.
        /// </summary>
        private void Add_BackupRestoreNode()
        {
            try
            {
                string title = "Backup/restore";
                string subTitle = "Backup or restory your configuration";
                var tabContainer = new Page_BackupRestore();
                AddNode(CreatePanelNode(title, subTitle, "OzIcon_social_media/029-download.svg", tabContainer));
            }
            catch (Exception exp)
            {
                OzLogger.Log(OzAppChatServer.Instance.LogSource, default(LogLevel), "Cannot create backup restore tab. " + exp.Message);
            }
        }



    }
}
