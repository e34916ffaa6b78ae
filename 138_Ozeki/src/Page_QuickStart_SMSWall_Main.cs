/*
 * Builds the SMS wall quick start menu as a horizontal row of three sections (Home, First steps,
 * Customize) of dashboard icons that link to pages through "?a=" queries. The icon whose link
 * contains the selected page name is highlighted. The connection and address book icons keep their
 * labels in fields and subscribe to the managers' count-changed events, so their titles and texts
 * update live. The post icon has no link; instead it opens a post dialog added to the page itself.
 * Dispose removes the subscriptions and disposes the labels, the post icon and the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class Page_QuickStart_SMSWall_Main : Page_QuickStart
    {
        /// <summary>
        /// The page name given to the constructor, compared against each icon link in
        /// CreateDashboardIcon.
        /// </summary>
        string _selectedPage;

        OzGPC_Label _connectionTitle;
        OzGPC_Label _connectionText;
        /// <summary>
        /// The default texts shown when no connection exists; the change handler restores them when
        /// the count drops to zero.
        /// </summary>
        const string Connect = "Connect to the mobile network";
        const string ConnectionText = "Connect your system to the mobile network to be able to receive SMS messages.";

        OzGPC _postMessage;
        OzGPC_SMSWallPostDialog _postDialog;

        OzGPC_Label _addressBookTitle;
        OzGPC_Label _addressBookText;

        public const string PageName_MessageSettings = "Message settings";
        public const string PageName_BackgroundSettings = "Background settings";
        public const string PageName_SendSMS = "Send reply SMS";

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("SMSWallQuickStart.css"));
            return list;
        }

        /// <summary>
        /// Builds the menu with no selected page. A call with no arguments picks this overload over
        /// the optional-parameter one, because C# prefers the overload that needs no defaulted
        /// parameters.
        /// </summary>
        public Page_QuickStart_SMSWall_Main() : base()
        {
            InitCSS();
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }

        /// <summary>
        /// Removes this instance's handlers and clears the content, then rebuilds once
        /// _selectedPage is set. This way the selected icon gets marked, and the += in
        /// CreateIconConnection and CreateIconAddressBook leave no earlier subscription from this
        /// instance beside the new ones.
        /// </summary>
        public Page_QuickStart_SMSWall_Main(string selectedPage = "") : base()
        {
            _selectedPage = selectedPage;
            OzSMSWallConnectionManager.Instance.OnItemCountChanged -= ConnectionManager_OnItemModified;
            OzAddressbookManager.Instance.OnItemCountChanged -= AddressBook_OnItemModified;
            this.Clear(false);
            this.init();
            InitCSS();
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }

        protected override void CreateColumns()
        {
            var col1 = CreateCol1();
            col1.Class += " col-1";
            Add(col1);
        }
        OzGPC CreateCol1()
        {
            OzGPC_List res = new OzGPC_List();
            res.Add(CreateDashBoardCol1_Home());
            res.Add(CreateDashBoardCol1_Start());
            res.Add(CreateDashBoardCol1_Setup());
            res.Orientation = OzListItemType.Horizontal;
            res.ItemDistance = "0";
            res.Class = "table-responsive";
            return res;
        }

        void InitCSS()
        {
            AddClass("SMSWallQuickStart");
        }

        OzGPC CreateDashboardIcon(string href, string icon, string title, string text)
        {
            return CreateDashboardIcon(href, icon, new OzGPC_Label(title), new OzGPC_Label(text));
        }

        /// <summary>
        /// With no selected page nothing is highlighted; the guard is needed because Contains("")
        /// is true for any link. For example, a selected page of "Connections" highlights the
        /// "?a=Connections" icon.
        /// </summary>
        OzGPC CreateDashboardIcon(string href, string icon, OzGPC_Label titleLabel, OzGPC_Label textLabel)
        {
            bool selected = false;
            if (!string.IsNullOrEmpty(_selectedPage))
            {
                selected = href.Contains(_selectedPage);
            }
            return new OzGPC_DashboardIcon(href, icon, titleLabel, textLabel, selected);
        }

        OzGPC CreateDashBoardCol1_Home()
        {
            OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0" };
            list.Add<OzGPC_SectionSubTitle>(new OzGPC_SectionSubTitle("Home"));
            list.Add(CreateIconHome());
            return list;
        }

        OzGPC CreateIconHome()
        {
            string title = "Home";
            string text = "Click here to return to the home screen of Contoso SMS Wall";
            return CreateDashboardIcon("?a=Home", "img_home.svg", title, text);
        }

        OzGPC CreateDashBoardCol1_Start()
        {
            OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0" };
            list.Add<OzGPC_SectionSubTitle>(new OzGPC_SectionSubTitle("First steps"));
            list.Add(CreateIconPostSomeMessages());
            list.Add(CreateIconConnection());
            // The dialog is added to the page rather than to the section list, and it must exist
            // before PostMessage_OnClick can run.
            _postDialog = new OzGPC_SMSWallPostDialog();
            this.Add(_postDialog);

            return list;
        }
        OzGPC CreateIconConnection()
        {
            OzSMSWallConnectionManager.Instance.OnItemCountChanged += ConnectionManager_OnItemModified;

            _connectionTitle = new OzGPC_Label(Connect);
            _connectionText = new OzGPC_Label(ConnectionText);
            // With 2 connections, for example, the title becomes "SMS Connections (2)"; with none,
            // the default connect texts stay.
            var cons = OzSMSWallConnectionManager.Instance.Count;
            if (cons > 0)
            {
                _connectionTitle.Text = GetConnectionNumber(cons);
                _connectionText.Text = "View the settings for your mobile network connections. You may add a new connection here.";
            }
            return CreateDashboardIcon("?a=Connections", "img_plug_sms.svg", _connectionTitle, _connectionText);
        }

        OzGPC CreateIconDisplay()
        {
            return CreateDashboardIcon("?a=Display", "img_SMSwall_display.svg", "Step 4 - Display", "Display the messages with a projector");
        }

        string GetConnectionNumber(int length)
        {
            return "SMS Connections (" + length.ToString() + ")";
        }

        /// <summary>
        /// Recounts by filtering the general connection manager for OzC_SMSClient items instead of
        /// reusing the count read at creation, and falls back to the default texts when the result
        /// is zero. Each Refresh pushes the changed label to the client.
        /// </summary>
        private void ConnectionManager_OnItemModified(object sender, EventArgs e)
        {
            var cons = OzConnectionManager.Instance.Select().Count(x => x is OzC_SMSClient);
            if (cons > 0)
            {
                _connectionTitle.Text = GetConnectionNumber(cons);
                _connectionTitle.Refresh();
                _connectionText.Text = "View the settings for your mobile network connecttions, that allow you to receive SMS.";
                _connectionText.Refresh();
                return;
            }

            _connectionTitle.Text = Connect;
            _connectionTitle.Refresh();
            _connectionText.Text = ConnectionText;
            _connectionText.Refresh();
        }

        /// <summary>
        /// Unsubscribing from the singleton managers first stops their events from reaching labels
        /// that are about to be disposed; IsDisposed is checked on both sides of the SYNC lock.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }

                OzAddressbookManager.Instance.OnItemCountChanged -= AddressBook_OnItemModified;
                OzSMSWallConnectionManager.Instance.OnItemCountChanged -= ConnectionManager_OnItemModified;

                if (_connectionTitle != null)
                {
                    _connectionTitle.Dispose();
                    _connectionTitle = null;
                }

                if (_connectionText != null)
                {
                    _connectionText.Dispose();
                    _connectionText = null;
                }

                if (_postMessage != null)
                {
                    // The click handler is detached only when JS exists, but the icon is disposed
                    // either way.
                    if (_postMessage.JS != null)
                    {
                        _postMessage.JS.OnClick -= PostMessage_OnClick;
                    }
                    _postMessage.Dispose();
                    _postMessage = null;
                }

                if (_postDialog != null)
                {
                    _postDialog.Dispose();
                    _postDialog = null;
                }

                base.Dispose();
            }
        }
        OzGPC CreateIconPostSomeMessages()
        {
            var title = "Post some messages";
            var text = "Test the Contoso SMS Wall display by posting some messages to the Wall from the browser";
            // The empty href means the icon navigates nowhere and never matches a non-empty
            // selected page; its click is handled by the OnClick script and the server handler
            // attached below.
            _postMessage = CreateDashboardIcon(string.Empty, "img_keyword_moderation.svg", title, text);
            _postMessage.Class = "ozdashboard-icon-and-content";
            _postMessage.CSS.Box.UserSelect = BoxUserSelect.None;
            _postMessage.CSSUpdate();
            _postMessage.JS.Script.InitScript(OzScriptType.OnClick);
            _postMessage.JS.OnClick += PostMessage_OnClick;
            return _postMessage;
        }

        /// <summary>
        /// Opens the dialog created in CreateDashBoardCol1_Start, passing null to Show.
        /// </summary>
        private void PostMessage_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _postDialog.AlertDialog.Show(null);
        }

        /// <summary>
        /// Builds the Customize section with the background, message settings and address book
        /// icons, in that order.
        /// </summary>
        public OzGPC CreateDashBoardCol1_Setup()
        {
            OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0" };
            list.Add<OzGPC_SectionSubTitle>(new OzGPC_SectionSubTitle("Customize"));
            list.Add(CreateIconBackgroundSettings());
            list.Add(CreateIconMessageSettings());
            list.Add(CreateIconAddressBook());
            return list;
        }

        OzGPC CreateIconMessageSettings()
        {
            // The link contains the same text as PageName_MessageSettings, so passing that
            // constant as the selected page highlights this icon; PageName_BackgroundSettings and
            // PageName_SendSMS match their icons the same way.
            return CreateDashboardIcon("?a=Message settings", "img_SMSwall_display.svg", PageName_MessageSettings, "Setup welcome messages, emoji/text replacement, black words and more");
        }

        OzGPC CreateIconBackgroundSettings()
        {
            return CreateDashboardIcon("?a=Background settings", "img_SMSwall_background.svg", PageName_BackgroundSettings, "Customize the appearance of the SMS wall, by setting colours and backgrounds");
        }

        OzGPC CreateIconForbiddenWords()
        {
            return CreateDashboardIcon("?a=Forbidden+words", "img_keyword_moderation.svg", "Keyword moderation", "Add forbidden keywords. Messages with these keywords will not be displayed");
        }

        OzGPC CreateIconAddressBook()
        {
            OzAddressbookManager.Instance.OnItemCountChanged += AddressBook_OnItemModified;
            var couunt = OzAddressbookManager.Instance.Count;
            _addressBookTitle = new OzGPC_Label("Address book");
            _addressBookText = new OzGPC_Label("Create an address book to collect the phone numbers of people who submit SMS to the wall");
            // With one or more address books the title shows the count; for example, 3 gives
            // "Address books (3)". With none, the default texts stay.
            if (couunt >= 1)
            {
                _addressBookTitle.Text = "Address books (" + couunt.ToString() + ")";
                _addressBookText.Text = "Add phone numbers to your address books / Send SMS messages";
            }
            return CreateDashboardIcon("?a=Send reply SMS", "OzAddressBook_Standard.svg", _addressBookTitle, _addressBookText);
        }

        /// <summary>
        /// Unlike the initial build, the title always shows the count, including 0. The text uses
        /// the plural only when more than one book exists, so a count of 1 gives "address book".
        /// </summary>
        void AddressBook_OnItemModified(object sender, EventArgs e)
        {
            var couunt = OzAddressbookManager.Instance.Count;

            _addressBookTitle.Text = "Address books (" + couunt.ToString() + ")";
            _addressBookTitle.Refresh();
            if (couunt > 1)
            {
                _addressBookText.Text = "Add phone numbers to your address books";
            }
            else
            {
                _addressBookText.Text = "Add phone numbers to your address book";
            }
            _addressBookText.Refresh();
        }
    }
}
