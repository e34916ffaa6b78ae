/*
 * Chat network quick-start page with two columns, both tagged col-2. The left column shows a "Chat
 * network" heading and this computer's details icon. The right column shows a "Network elements"
 * heading above the static picture chat-network.png. A handler for remote-station item-count
 * changes rebuilds the details text from OzLinkManager_TCP's connection count and refreshes the
 * page.
 */
using System;
using Ozeki.Gui;
using Ozeki.Ext.P2P.GUI;

using Ozeki.Common;
using Ozeki.Ext.P2P;

namespace Ozeki
{
    public partial class Page_QuickStart_Chat_Network : Page_QuickStart
    {
        OzGPC_Label MyComputerDetailsTitle;
        OzGPC_Label MyComputerDetailsDescription;
        OzGPC_Label MyComputerDetailsExtra;

        public Page_QuickStart_Chat_Network()
            : base()
        {

        }

        protected override void CreateColumns()
        {
            var page1 = CreateCol1();
            // Both columns carry the same col-2 class, unlike the single col-1 column of the main
            // quick-start page.
            page1.Class += " col-2";
            Add(page1);
            var page2 = CreateCol2();
            page2.Class += " col-2";
            Add(page2);
        }

        /// <summary>
        /// The content list is wrapped in a further vertical list with zero spacing, and that
        /// wrapper is what gets returned.
        /// </summary>
        private OzGPC CreateCol1()
        {
            OzGPC_List content = new OzGPC_List();
            content.Orientation = OzListItemType.Vertical;
            content.ItemDistance = "0";

            var elem = content.Add(new OzGPC_SectionSubTitle("Chat network"));
            elem.CSS.Box.PaddingRight = "30px";
            elem.CSSUpdate();

            content.Add(MyComputerDetailsIcon());

            var container = new OzGPC_List();
            container.Orientation = OzListItemType.Vertical;
            container.ItemDistance = "0";
            container.Add(content);


            return container;
        }

        private OzGPC CreateCol2()
        {
            OzGPC_List content = new OzGPC_List();
            content.Orientation = OzListItemType.Vertical;
            content.ItemDistance = "0";

            content.Add(new OzGPC_SectionSubTitle("Network elements"));

            OzGPC_List layout = new OzGPC_List();
            layout.ItemDistance = "0";
            content.Add(layout);

            OzGPC_Image picture = new OzGPC_Image(@"chat-network.png");
            layout.Add(picture);
  

            return content;
        }

        /// <summary>
        /// Ignores sender and the event args and only rewrites the details text.
        /// </summary>
        void ConnectedRemoteStations_OnItemCountChanged(object sender, EventArgs e)
        {

            updateMyComputerDetailsDescription();
        }

        void updateMyComputerDetailsDescription()
        {
            int allConnectionCount = OzLinkManager_TCP.Instance.Count;
            int activeConnectionCount = OzLinkManager_TCP.Instance.Count;
            int totalConnectionCount = allConnectionCount + activeConnectionCount;

            // The number is joined into the sentence by string concatenation.
            MyComputerDetailsExtra.Text = "This computer is currently connected to " + totalConnectionCount + " other nodes";

            // Refresh follows the text change so the updated label is shown.
            this.Refresh();
        }

    }
}
