/*
 * Chat quick start dashboard. Its CreateColumns override adds a single column tagged col-1. The
 * column stacks a Chat Server section (setup icon followed by the enabledServices list) above a
 * Chat client section (connect, start and station entries). Three helpers build dashboard icons
 * for the domain controller, relay and post office services. They store each icon's title label in
 * a field, so the label object stays reachable after the icon is built.
 */
using Ozeki.Gui;
using Ozeki.Ext.P2P.Server;
using Ozeki.Ext.P2P.GUI;
using Ozeki.Ext.P2P.Transport;
using Ozeki.Ext.P2P.S2S;
using Ozeki.Ext.P2P;

using Ozeki.Common;

namespace Ozeki
{
    public partial class Page_QuickStart_Chat_Main : Page_QuickStart
    {
        OzGPC_Label ChatClientStartTitle;
        OzGPC_Label ChatClientDirectoriesTitle;
        OzGPC_Label ChatStationTitle;
        /// <summary>
        /// Created empty in CreateDashBoardCol1_ServerControl and placed under the setup icon. The
        /// field keeps a reference to the list after the page is built.
        /// </summary>
        OzGPC_List enabledServices;
        OzGPC_Label ChatServerSetupTitle;
        /// <summary>
        /// These labels are assigned by the CreateIcon helpers; each helper call replaces the
        /// stored label with a new one.
        /// </summary>
        private OzGPC_Label _domainControllerTitle;
        private OzGPC_Label _relayServiceTitle;
        private OzGPC_Label PostOfficeServiceTitle;

        public Page_QuickStart_Chat_Main() : base()
        {
            
        }

        /// <summary>
        /// Appending " col-1" with its leading space keeps any classes the column already has.
        /// </summary>
        protected override void CreateColumns()
        {
            var page1 = CreateCol1();
            page1.Class += " col-1";
            Add(page1);
        }

        /// <summary>
        /// Server section first, then client section, with item spacing set to zero.
        /// </summary>
        private OzGPC CreateCol1()
        {
            OzGPC_List container = new OzGPC_List();
            container.Orientation = OzListItemType.Vertical;
            container.ItemDistance = "0";
            container.Add(CreateDashBoardCol1_ServerControl());
            container.Add(CreateDashBoardCol1_ClientControl());

            return container;
        }

        private OzGPC CreateDashBoardCol1_ClientControl()
        {
            OzGPC_List content = new OzGPC_List();
            content.Orientation = OzListItemType.Vertical;
            content.ItemDistance = "0";

            // The client heading gets 30px top padding to set it apart from the server section
            // above it; the server heading has only right padding.
            var elem = content.Add(new OzGPC_SectionSubTitle("Chat client"));
            elem.CSS.Box.PaddingTop = "30px";
            elem.CSS.Box.PaddingRight = "30px";
            elem.CSSUpdate();

            content.Add(ChatConnectToNewChatServer());
            content.Add(ChatClientStart());
            content.Add(ChatStation());
          

            return content;
        }

        /// <summary>
        /// A new enabledServices list is created on each call, replacing the one held in the field.
        /// </summary>
        private OzGPC CreateDashBoardCol1_ServerControl()
        {
            OzGPC_List content = new OzGPC_List();
            content.Orientation = OzListItemType.Vertical;
            content.ItemDistance = "0";


            var elem = content.Add(new OzGPC_SectionSubTitle("Chat Server"));
            elem.CSS.Box.PaddingRight = "30px";
            elem.CSSUpdate();

            enabledServices = new OzGPC_List();
            enabledServices.ItemDistance = "0";

            content.Add(CreateIconChatServerSetup());
            content.Add(enabledServices);

            return content;
        }

        /// <summary>
        /// Each icon combines a query-string link, an image file, the stored title label and a
        /// description text.
        /// </summary>
        private OzGPC CreateIconDomainController()
        {
            _domainControllerTitle = new OzGPC_Label();
            _domainControllerTitle.Text = "Domain controller";

            string description = "The domain controller maintains a list of user accounts and provides user authentication.";
            return new OzGPC_DashboardIcon("?a=Directory server", "directory_server.png", _domainControllerTitle, description);
        }

        private OzGPC CreateIconRelayService()
        {
            _relayServiceTitle = new OzGPC_Label();
            _relayServiceTitle.Text = "Relay Service";

            string description = "The relay service connects chat clients. If clients are on different networks behind different firewalls, they would not able to communicate with each other without this service";
            return new OzGPC_DashboardIcon("?a=Super node", "supernode_server.png", _relayServiceTitle, description);
        }

        private OzGPC CreateIconPostOfficeService()
        {
            PostOfficeServiceTitle = new OzGPC_Label();
            PostOfficeServiceTitle.Text = "Post Office Service";

            string description = "The post office service stores messages if the recipient is not available when the message is sent. Usually messages are transfered directly between clients in a peer to peer fashion, but if a client is not available the post office service is required to make sure messages are not lost.";
            return new OzGPC_DashboardIcon("?a=Post office", "postoffice_server.png", PostOfficeServiceTitle, description);
        }

        /// <summary>
        /// Adds nothing to the base request handling.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            base.IndexB(r);
        }


    }
}
