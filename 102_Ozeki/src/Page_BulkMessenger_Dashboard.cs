/*
 * Builds the bulk messenger quick-start dashboard as two columns. The first is a vertical list of
 * numbered step icons for address books, messages, connections and sending, plus a system settings
 * icon. The second is an address book panel with a circle counter and a three-column table of
 * import sources. Each step title shows a live count. Each create method subscribes to its
 * manager's OnItemCountChanged event and keeps its title label in a field. The handlers rewrite
 * that label when the count changes, and Dispose removes all four subscriptions.
 */
using System;
using System.Linq;
using System.IO;
using Ozeki.Base;
using Ozeki.Common;
using Ozeki.GUI;
using CyneTra;
using System.Collections.Generic;
using Ozeki.Ext.Business;

namespace Ozeki
{
    public class Page_BulkMessenger_Dashboard : Page_QuickStart
    {
        /// <summary>
        /// Title labels kept after creation so the count-change handlers can rewrite and refresh
        /// them in place; each is assigned by its Create method while CreateColumns runs.
        /// </summary>
        private OzGPC_Label AddressbookTitle;
        private OzGPC_Label connectionLinkTitle;
        private OzGPC_Label contentLinkTitle;
        private OzGPC_Label dialerJobsLinkTitle;

        public Page_BulkMessenger_Dashboard()
        {
        }

        /// <summary>
        /// The icon column is added before the address book panel, which sets their order on the
        /// page; both get the col-2 class.
        /// </summary>
        protected override void CreateColumns()
        {
            OzGPC first = CreateDashBoardIcons();
            first.AddClass("col-2");

            Add(first);

            OzGPC second = CreateAddressBook();
            second.AddClass("col-2");

            Add(second);


        }

        /// <summary>
        /// Detaches the four count handlers from the shared manager instances before base disposal;
        /// while subscribed, those managers hold delegates to this page, keep it reachable and
        /// would keep calling handlers on a disposed page.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                // Checked again inside the lock so that when two threads call Dispose together,
                // only one removes the handlers and calls base.Dispose.
                if (IsDisposed) return;

                OzAddressbookManager.Instance.OnItemCountChanged -= AddressBook_OnItemModified;

                OzContentManager.Instance.OnItemCountChanged -= ContentManager_OnItemModified;

                OzConnectionManager.Instance.OnItemCountChanged -= ConnectionManager_OnItemModified;

                FenreRaBulkMessenger.Instance.DialerJobManager.OnItemCountChanged -= DialerJobManager_OnItemModified;

                base.Dispose();
            }
        }

        /// <summary>
        /// Builds the left column top to bottom: the First steps subtitle, the four step icons in
        /// workflow order, then the Advanced tasks subtitle and the system settings icon.
        /// </summary>
        OzGPC CreateDashBoardIcons()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Vertical;
            l.ItemDistance = "0";

            OzGPC firststeptitle = l.Add<OzGPC_SectionSubTitle>(new OzGPC_SectionSubTitle("First steps"));
            // Each batch of CSS property changes is followed by CSSUpdate, the pattern used
            // throughout this page.
            firststeptitle.CSS.Box.PaddingRight = "30px";
            firststeptitle.CSSUpdate();

            l.Add(CreateIconAddressbook());

            l.Add(CreateIconMessages());

            l.Add(CreateIconConnections());

            l.Add(CreateIconDialerJobs());

            OzGPC advancedtaskstitle = l.Add<OzGPC_SectionSubTitle>(new OzGPC_SectionSubTitle("Advanced tasks"));
            advancedtaskstitle.CSS.Box.PaddingTop = "30px";
            advancedtaskstitle.CSS.Box.PaddingRight = "30px";
            advancedtaskstitle.CSSUpdate();

            // The action name here is passed through UrlEncode before GetIcon adds the app prefix.
            OzGPC_DashboardIcon systemsettingsdashboardicon = GetIcon("?a=" + OzHttpUtility.UrlEncode("System settings"), "img_config_system.png",
                "Configure your system",
                    "You may configure delivery times, logging or the built in webserver");
            l.Add<OzGPC_DashboardIcon>(systemsettingsdashboardicon);

            return l;
        }

        /// <summary>
        /// Overload that wraps a plain title string in a new label; the creators that update their
        /// title later use the label overload and keep the label.
        /// </summary>
        private OzGPC_DashboardIcon GetIcon(string href, string icon, string title, string text)
        {
            return this.GetIcon(href, icon, new OzGPC_Label(title), text);
        }

        /// <summary>
        /// Prefixes href with a slash, the URL-encoded app name and another slash, so
        /// '?a=Addressbook' under an app named MyApp becomes '/MyApp/?a=Addressbook'; the icon's
        /// inner list is then fixed at 500px wide.
        /// </summary>
        private OzGPC_DashboardIcon GetIcon(string href, string icon, OzGPC_Label title, string text)
        {
            href = "/" + OzHttpUtility.UrlEncode(FenreRaBulkMessenger.Instance.AppName) + "/" + href;

            OzGPC_DashboardIcon icon_obj = new OzGPC_DashboardIcon(href, icon, title, text, false);
            icon_obj.List.CSS.Box.Width = "500px";
            icon_obj.List.CSSUpdate();

            return icon_obj;
        }

        /// <summary>
        /// Subscribes to address book count changes, then picks title and description from the
        /// current count: 0 gives 'Step 1 - Make an address book', 3 gives 'Step 1 - Address books
        /// (3)' with the plural description.
        /// </summary>
        OzGPC CreateIconAddressbook()
        {
            OzAddressbookManager.Instance.OnItemCountChanged += AddressBook_OnItemModified;

            int count = OzAddressbookManager.Instance.Count;

            AddressbookTitle = new OzGPC_Label();
            AddressbookTitle.Text = "Make an address book";

            string text = "Add phone numbers and e-mail addresses to your address book";

            if (count >= 1)
            {
                AddressbookTitle.Text = "Address books (" + count.ToString() + ")";
                text = "Add phone numbers and e-mail addresses to your address books";
            }

            // The step prefix is added last so both branches share it; the handler below builds
            // the same full strings directly.
            AddressbookTitle.Text = "Step 1 - " + AddressbookTitle.Text;

            return this.GetIcon("?a=Addressbook", "OzAddressBook_Standard.svg", AddressbookTitle,
                            text);
        }

        /// <summary>
        /// Recomputes the whole title from the manager's count; only the title changes, and the
        /// description set at creation stays as it was.
        /// </summary>
        private void AddressBook_OnItemModified(object sender, EventArgs e)
        {
            int count = OzAddressbookManager.Instance.Count;

            string newcounttitle = null;

            if (count == 0)
            {
                newcounttitle = "Step 1 - Make an address book";
            }
            else
            {
                newcounttitle = "Step 1 - Address books (" + count.ToString() + ")";
            }

            // The label is refreshed only when the text actually differs, so count events that
            // leave the title unchanged skip the refresh.
            if (this.AddressbookTitle.Text != newcounttitle)
            {
                this.AddressbookTitle.Text = newcounttitle;
                this.AddressbookTitle.Refresh();
            }
        }

        /// <summary>
        /// Same pattern as the address book icon, for message templates: the count comes from
        /// OzContentManager, so 5 items give 'Step 2 - Messages (5)'.
        /// </summary>
        OzGPC CreateIconMessages()
        {
            int count = OzContentManager.Instance.Count;

            OzContentManager.Instance.OnItemCountChanged += ContentManager_OnItemModified;

            contentLinkTitle = new OzGPC_Label();
            contentLinkTitle.Text = "Compose a message";

            string text = "Record an audio message, write an e-mail or compose an SMS";

            if (count > 0)
            {
                contentLinkTitle.Text = "Messages (" + count.ToString() + ")";
                text = "Record an audio message, write an e-mail or compose an SMS";
            }

            contentLinkTitle.Text = "Step 2 - " + contentLinkTitle.Text;

            return this.GetIcon("?a=Message templates", "Envelope_TypeIcon.svg", contentLinkTitle,
                            text);
        }

        /// <summary>
        /// Rebuilds the step 2 title from the content count and refreshes the label only when it
        /// changed.
        /// </summary>
        private void ContentManager_OnItemModified(object sender, EventArgs e)
        {
            int count = OzContentManager.Instance.Count;
            string newcounttitle = null;
            if (count == 0)
            {
                newcounttitle = "Step 2 - Compose a message";
            }
            else
            {
                newcounttitle = "Step 2 - Messages (" + count.ToString() + ")";
            }

            if (contentLinkTitle.Text != newcounttitle)
            {
                contentLinkTitle.Text = newcounttitle;
                contentLinkTitle.Refresh();
            }
        }

        /// <summary>
        /// Connections count only when they implement IOzHumanMessaging_Send: a manager holding 4
        /// connections of which 2 can send shows 'Step 3 - Connections (2)' and the 'View the
        /// settings' description.
        /// </summary>
        OzGPC CreateIconConnections()
        {
            OzConnectionManager.Instance.OnItemCountChanged += ConnectionManager_OnItemModified;

            connectionLinkTitle = new OzGPC_Label();
            connectionLinkTitle.Text = "Setup a connection";

            string text = "Create a communication channel to make Voice calls, to send E-mail or SMS messages";

            int count = OzConnectionManager.Instance.Select().Count(x => x is IOzHumanMessaging_Send);

            if (count > 0)
            {
                connectionLinkTitle.Text = "Connections (" + count.ToString() + ")";
                text = "View the settings for voice calls, E-mail and SMS connections";
            }

            connectionLinkTitle.Text = "Step 3 - " + connectionLinkTitle.Text;

            return this.GetIcon("?a=Connections", "img_plug.png", connectionLinkTitle,
                            text);
        }

        private void ConnectionManager_OnItemModified(object sender, EventArgs e)
        {
            // Uses the same IOzHumanMessaging_Send filter as CreateIconConnections, so the title
            // from the event and the one shown at creation come from the same count.
            int count = OzConnectionManager.Instance.Select().Count(x => x is IOzHumanMessaging_Send);
            string newcounttitle = null;
            if (count == 0)
            {
                newcounttitle = "Step 3 - Setup a connection";
            }
            else
            {
                newcounttitle = "Step 3 - Connections (" + count.ToString() + ")";
            }

            if (newcounttitle != connectionLinkTitle.Text)
            {
                connectionLinkTitle.Text = newcounttitle;
                connectionLinkTitle.Refresh();
            }
        }

        /// <summary>
        /// Counts every job in the bulk messenger's DialerJobManager; unlike the other steps, the
        /// description text stays the same whatever the count.
        /// </summary>
        OzGPC CreateIconDialerJobs()
        {
            FenreRaBulkMessenger.Instance.DialerJobManager.OnItemCountChanged += DialerJobManager_OnItemModified;

            dialerJobsLinkTitle = new OzGPC_Label();
            dialerJobsLinkTitle.Text = "Send the messages";

            string text = "Send the messages to the contact list in the addressbook";

            int count = FenreRaBulkMessenger.Instance.DialerJobManager.Count;
            if (count > 0)
            {
                dialerJobsLinkTitle.Text = "Send (" + count.ToString() + ")";
            }
            dialerJobsLinkTitle.Text = "Step 4 - " + dialerJobsLinkTitle.Text;

            return this.GetIcon("?a=Send", "img_notification_content.png", dialerJobsLinkTitle,
                            text);
        }

        /// <summary>
        /// A zero count sets 'Step 4 - Send a message' and a positive count n gives 'Step 4 - Send
        /// (n)'; the label is refreshed only on change.
        /// </summary>
        private void DialerJobManager_OnItemModified(object sender, EventArgs e)
        {
            int count = FenreRaBulkMessenger.Instance.DialerJobManager.Count;
            string newcounttitle = null;

            if (count == 0)
            {
                newcounttitle = "Step 4 - Send a message";
            }
            else
            {
                newcounttitle = "Step 4 - Send (" + count.ToString() + ")";
            }
            if (newcounttitle != dialerJobsLinkTitle.Text)
            {
                dialerJobsLinkTitle.Text = newcounttitle;
                dialerJobsLinkTitle.Refresh();
            }
        }

        /// <summary>
        /// Right column: an 'Address book' subtitle, the circle counter and the import-source table
        /// below it, in that order.
        /// </summary>
        private OzGPC CreateAddressBook()
        {
            OzGPC_List l_dash = new OzGPC_List();
            l_dash.ItemDistance = "0";

            l_dash.CSS.Box.AlignContent = BoxAlignContent.Center;
            l_dash.CSSUpdate();

            OzGPC subtitle = l_dash.Add_SubTitle("Address book", "100%", "auto");
            subtitle.CSS.Box.MarginRight = "30px";
            subtitle.CSSUpdate();

            l_dash.Add(CreateCircleCounter());
            l_dash.Add(CreateAddressBookTable());

            return l_dash;
        }

        private OzGPC CreateCircleCounter()
        {
            // Styled as a grey ring with border width 16, with top and left padding to position it
            // within the column.
            OzGPC_CircleCounter counter = new OzGPC_CircleCounter("img_addressbook.svg", "?a=Addressbook", "Address book");
            counter.Class = "circlecounter";
            counter.CircleBorderColorStr = "#909090";
            counter.CircleBorderWidth = 16;

            counter.CSS.Box.PaddingTop = "20px";
            counter.CSS.Box.PaddingLeft = "83px";
            counter.CSSUpdate();

            return counter;
        }

        /// <summary>
        /// Stacks three rows whose cells line up by column, arrow over source icon over label, for
        /// Excel, SQL database and Active Directory; AddRow is then called once more with no
        /// arguments.
        /// </summary>
        private OzGPC CreateAddressBookTable()
        {
            List<OzGPC_TableRow> list = new List<OzGPC_TableRow>();

            OzGPC_Table table = new OzGPC_Table();

            OzGPC_TableRow arrows = createArrows();
            OzGPC_TableRow icons = createIcons();
            OzGPC_TableRow labels = createLabels();

            list.Add(arrows);
            list.Add(icons);
            list.Add(labels);

            table.AddRows(list);
            table.AddRow();

            return table;
        }

        /// <summary>
        /// Three copies of one arrow image, rotated 35, 0 and -35 degrees and aligned left, centre
        /// and right, so they fan out above the three source icons in the next row.
        /// </summary>
        private OzGPC_TableRow createArrows()
        {
            OzGPC_TableRow row = new OzGPC_TableRow();

            string imageName = "addressbook_up.svg";
            string imageWidth = "30px";
            string imagePadding = "23px";
            
            OzGPC image1 = new OzGPC_Image(imageName);
            image1.CSS.Transform.Rotate(35);
            image1.CSS.Box.Width = imageWidth;
            image1.CSS.Box.Padding = imagePadding;
            image1.CSSUpdate();
            OzGPC_TableData td1 = new OzGPC_TableData(image1);
            td1.CSS.Text.TextAlign = TextAlign.Left;
            td1.CSSUpdate();
            row.AddTableData(td1);

            OzGPC image2 = new OzGPC_Image(imageName);
            image2.CSS.Box.Width = imageWidth;
            image2.CSS.Box.Padding = imagePadding;
            image2.CSSUpdate();
            OzGPC_TableData td2 = new OzGPC_TableData(image2);
            td2.CSS.Text.TextAlign = TextAlign.Center;
            td2.CSSUpdate();
            row.AddTableData(td2);

            OzGPC image3 = new OzGPC_Image(imageName);
            image3.CSS.Transform.Rotate(-35);
            image3.CSS.Box.Width = imageWidth;
            image3.CSS.Box.Padding = imagePadding;
            image3.CSSUpdate();
            OzGPC_TableData td3 = new OzGPC_TableData(image3);
            td3.CSS.Text.TextAlign = TextAlign.Right;
            td3.CSSUpdate();
            row.AddTableData(td3);

            return row;
        }

        /// <summary>
        /// The three source icons share class, a 75px width and 13px padding so the columns stay
        /// even under the arrows.
        /// </summary>
        private OzGPC_TableRow createIcons()
        {
            OzGPC_TableRow row = new OzGPC_TableRow();

            OzGPC_Image icon1 = new OzGPC_Image("addressbook_excel.svg");
            icon1.Class = "ozdashboard-icon-and-content";
            icon1.CSS.Box.Width = "75px";
            icon1.CSS.Box.Padding = "13px";
            icon1.CSSUpdate();
            row.AddTableData(new OzGPC_TableData(icon1));

            OzGPC_Image icon2 = new OzGPC_Image("addressbook_database.svg");
            icon2.Class = "ozdashboard-icon-and-content";
            icon2.CSS.Box.Width = "75px";
            icon2.CSS.Box.Padding = "13px";
            icon2.CSSUpdate();
            row.AddTableData(new OzGPC_TableData(icon2));

            OzGPC_Image icon3 = new OzGPC_Image("addressbook_LDAP.svg");
            icon3.Class = "ozdashboard-icon-and-content";
            icon3.CSS.Box.Width = "75px";
            icon3.CSS.Box.Padding = "13px";
            icon3.CSSUpdate();
            row.AddTableData(new OzGPC_TableData(icon3));

            return row;
        }

        /// <summary>
        /// All three labels link to the same address book page in the current tab (_self); the
        /// target is built once from the URL-encoded app name.
        /// </summary>
        private OzGPC_TableRow createLabels()
        {
            OzGPC_TableRow row = new OzGPC_TableRow();

            string safeApp = OzHttpUtility.UrlEncode(FenreRaBulkMessenger.Instance.AppName);
            string target = "/" + safeApp + "/?a=Addressbook";

            OzGPC_Label label1 = new OzGPC_Label("Microsoft<BR>Excel");
            label1.CSS.Text.TextAlign = TextAlign.Center;
            label1.CSSUpdate();

            OzGPC_Hyperlink hyper1 = new OzGPC_Hyperlink(target, label1, OzTargetPage._self);
            row.AddTableData(new OzGPC_TableData(hyper1));

            OzGPC_Label label2 = new OzGPC_Label("Database<BR>(SQL)");
            label2.CSS.Text.TextAlign = TextAlign.Center;
            label2.CSSUpdate();

            OzGPC_Hyperlink hyper2 = new OzGPC_Hyperlink(target, label2, OzTargetPage._self);
            row.AddTableData(new OzGPC_TableData(hyper2));
 
            OzGPC_Label label3 = new OzGPC_Label("Active<BR>Directory");
            label3.CSS.Text.TextAlign = TextAlign.Center;
            label3.CSSUpdate();

            OzGPC_Hyperlink hyper3 = new OzGPC_Hyperlink(target, label3, OzTargetPage._self);
            row.AddTableData(new OzGPC_TableData(hyper3));

            // Row-level centring on top of each label's own TextAlign.
            row.CSS.Text.TextAlign = TextAlign.Center;
            row.CSSUpdate();

            return row;
        }
    }
}
