/*
 * Network links page: a tab control with a "Links" grid from the combined link manager, a
 * "Reconnect" grid of scheduled reconnects and a "Home relay" tab embedding
 * Page_ChatServer_MyHomeRelay. createTabs must call createTabControl first, since the add methods
 * all append to the tabControl field it sets. createNewLinkInput builds a horizontal text box with
 * a Connect button. Clicking the button sends a punch message for the typed station ID through
 * that station's home relay.
 */
using System;

namespace Ozeki
{
    [OzA_NiceTypeName("Network links")]
    [OzA_Description("Check the active P2P links of this host")]
    [OzA_Icon("PC_Icon.svg")]
    public class Page_Chat_NetworkLinks : OzGPC_List
    {
        private OzGPC_Button _button;
        private OzGPC_TextBox _textBox;
        /// <summary>
        /// Set by createNewLinkInput; the click handler uses it as the anchor for its error dialog.
        /// </summary>
        private OzGPC_List list;

        public const string Setup_icon = "Authentication_top_menu.svg";

        private OzGPC_TabControl tabControl;

        public Page_Chat_NetworkLinks()
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            Add(createTabs(), "100%", "auto");
        }

        private void addCreateLinkBar(OzGPC_Grid<OzP2PLink> grid)
        {

        }

        private OzGPC createNewLinkInput()
        {
            list = new OzGPC_List();
            list.Orientation = OzListItemType.Horizontal;
            _textBox = new OzGPC_TextBox();
            list.Add(_textBox);

            _button = new OzGPC_Button("Connect");
            _button.JS.OnClick += JS_OnClick;
            list.Add(_button);
            return list;
        }

        /// <summary>
        /// Builds a punch PDU from this station to the typed station, finds the target's relays and
        /// sends the PDU through the first one, passing that relay's public key. For example, a
        /// typed "B" whose first relay has ID "R" is sent from "ChatClient@localhost@" plus the own
        /// station ID to "RelayController@localhost@R".
        /// </summary>
        private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var StationID2 = _textBox.Value;
            var msg = new OzPDU_U2U_Punch()
            {
                InitiatingStation = OzFeatureMyComputer.StationID,
                TargetStation = StationID2,
            };

            OzRelayManager.Instance.LookupRelay("localhost", StationID2, out var relays, out var _, out var _);
            // With no relay found, an error dialog is shown and nothing is sent; the lookup's
            // other two outputs are discarded.
            if (relays.Count == 0)
            {
                OzGPC_ListDialog.ShowMessage(list, OzDialogType.Error, "Could not find the home relay of this station: " + StationID2);
                return;
            }

            var relay = relays[0];
            var myRelayID = "RelayController@localhost@" + relay.StationID;
            var RelayPublicKey = relay.PublicKey;
            var Me = "ChatClient@localhost@" + OzFeatureMyComputer.StationID;
            OzChatClient.Instance.MasterSendMessage(
                OzFeatureP2P.Instance.LogSource, RelayPublicKey, Me, myRelayID, msg);
        }

        private OzGPC createTabs()
        {
            createTabControl();
            addTabnetworkLinks_Combined();
            addTabReconnect();
            addTabHomeRelay();
            return tabControl;
        }

        /// <summary>
        /// Replaces tabControl with a new default tab control whose Bottom part also gets full
        /// height.
        /// </summary>
        private void createTabControl()
        {
            tabControl = new OzGPC_TabControl();
            tabControl.CSS.Box.Width = "100%";
            tabControl.CSS.Box.Height = "100%";
            tabControl.CSS.Box.Flex = "1";
            tabControl.CSSUpdate();

            tabControl.Model.Bottom.CSS.Box.Height = "100%";
            tabControl.Model.Bottom.CSSUpdate();
        }

        private void addTabReconnect()
        {
            // The reconnect grid is used as returned by Admin(OzAdminType.Grid); only its width
            // and flex are changed before it is wrapped in the tab.
            var contentReconnect = OzScheduledReconnectManager.Instance.Admin(OzAdminType.Grid);
            contentReconnect.CSS.Box.Width = "100%";
            contentReconnect.CSS.Box.Flex = "1";
            contentReconnect.CSSUpdate();
            var tx = new OzGPC_TabItem("Reconnect", contentReconnect);
            tx.CSS.Box.Height = "100%";
            tx.CSS.Box.Flex = "1";
            tx.CSSUpdate();

            tabControl.AddTab(tx);
        }

        private void addTabHomeRelay()
        {
            var content = createPageMyRelay();
            var page = new OzGPC_TabItem("Home relay", content);
            page.CSS.Box.Height = "100%";
            page.CSS.Box.Flex = "1";
            page.CSSUpdate();
            tabControl.AddTab(page);
        }

        private void addTabnetworkLinks_Combined()
        {
            var grid = OzLinkManager_Combined.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzP2PLink>;

            var content = grid as OzGPC;
            ((OzGPC_Label)grid.Title).Text = "Links";
            content.CSS.Box.Width = "100%";
            content.CSS.Box.Flex = "1";
            content.CSSUpdate();

            var sendPage = new OzGPC_TabItem("Links", content);
            sendPage.CSS.Box.Height = "100%";
            sendPage.CSS.Box.Flex = "1";
            sendPage.CSSUpdate();
            tabControl.AddTab(sendPage);
        }

        private OzGPC createPageMyRelay()
        {
            try
            {
                // The home relay page is built here; if construction throws, the exception
                // message is shown in its place.
                return new OzGPC_Container(new Page_ChatServer_MyHomeRelay());
            }
            catch (Exception e)
            {
                return new OzGPC_Label(e.Message);
            }
        }
    }
}
