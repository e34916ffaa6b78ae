/*
 * Renders one chat message as a horizontal list holding the message content, a delivery progress
 * indicator for the conversation owner's own messages, and a right-click menu unless the message
 * is deleted or the view is read-only. The constructor builds the content, content list, indicator
 * and menu in a fixed order, then places the content at position 1 when a menu was built and at 0
 * otherwise. Submit, delivery and view reports are built lazily, the first time the indicator
 * sends the DisplayDeliveryReport client action, and are then rebuilt by the Update_* methods as
 * the message changes state. Those methods also swap the menu items to suit the new state, and
 * clicks on Delete, Highlight and Resend raise events for the owner of this control.
 */
using Ozeki.Ext.P2P.ShareConnection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_ChatMessageWithContextMenu : OzGPC_ContextMenuList
    {
        #region Constants
        /// <summary>
        /// Client action value that the indicator's click script sends and that
        /// clientActionReceived matches, so both sides must use this string.
        /// </summary>
        private const string CA_DISPLAY_DELIVERY_REPORT = "DisplayDeliveryReport";
        public const string ICON_DELETED = "filled_trash.png";
        public const string ICON_MODIFIED = "OzChatMessage_Modify.svg";
        /// <summary>
        /// Cap on entries per report section; e.g. with 12 non-null delivery reports only the first
        /// 10 are listed.
        /// </summary>
        public const int REPORT_COUNT_MAX = 10;
        #endregion

        #region Fields
        /// <summary>
        /// Read again on every update, so its flags (IsDeleted, IsModified, IsHighlighted) decide
        /// what each Update_* call shows.
        /// </summary>
        public OzMessage Message;
        /// <summary>
        /// With _readOnly this decides whether reports are offered, the indicator is added and the
        /// content is wrapped in _contentList.
        /// </summary>
        private bool _isWrittenByConversationOwner;
        private bool _readOnly;
        private OzGPC _messageContent;
        /// <summary>
        /// Null until the first DisplayDeliveryReport action, and updateReports does nothing while
        /// it is null.
        /// </summary>
        private OzGPC_List _messageReports;
        /// <summary>
        /// Vertical wrapper for the content and, later, the report list; it is only placed in the
        /// control for owner-written messages in an editable view.
        /// </summary>
        private OzGPC_List _contentList;
        /// <summary>
        /// Stays null when the message was deleted or the view was read-only at construction.
        /// </summary>
        private OzGPC_ContextMenu _contextMenu;
        private OzGPC_ContextMenuItem _menuItemModify;
        public OzGPC_ContextMenuItem _menuItemDelete;
        private OzGPC_ContextMenuItem _menuItemHighLight;
        /// <summary>
        /// Label inside the highlight item whose text switches between Highlight and Unhighlight;
        /// null until that item is first created.
        /// </summary>
        private OzGPC_Label _highlightLabel;
        private OzGPC_ContextMenuItem _menuItemResend;
        private OzGPC_ContextMenuItem _menuItemCopy;
        private OzGPC_DeliveryProgressIndicator _indicator;
        #endregion

        #region Client Action Methods

        /// <summary>
        /// Handles this control's own action first, then lets the base class process the same
        /// request.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            clientActionReceived(request);
            base.OnClientActionReceived(request);
        }

        /// <summary>
        /// Acts only on ca=DisplayDeliveryReport for an owner-written message in an editable view.
        /// It builds the report list on first use, replaces the indicator's click handler with a
        /// client-side toggle, and runs that toggle once in the current response to show the list.
        /// </summary>
        private void clientActionReceived(OzHttpRequestParams request)
        {
            string ca;

            if (!request.RequestParamList.TryGetValue("ca", out ca))
                return;

            if (ca != CA_DISPLAY_DELIVERY_REPORT)
                return;

            if (!reportsRequired())
                return;

            loadReports();

            // jQuery toggle of the report list; once it is the indicator's click function, later
            // clicks show or hide the list without a server round trip.
            string js = "$('#" + _messageReports.ID + "').toggle();";
            _indicator.JS.Script.OnClick.Function = new OzJSFunction(js);

            request.Response.ExecuteInCurrentResponse(js);

            // Re-renders the control so the indicator carries its new click script.
            this.Refresh();
        }

        #endregion

        #region Construction Methods

        public OzGPC_ChatMessageWithContextMenu(OzMessage message, bool isWrittenByConversationOwner, bool readOnly)
        {
            Message = message;
            _isWrittenByConversationOwner = isWrittenByConversationOwner;
            _readOnly = readOnly;

            base.Orientation = OzListItemType.Horizontal;
            base.ItemDistance = "0";
            // Stores the message ID as a data-msgid attribute on the rendered element.
            base.CustomData = "data-msgid='" + Message.ID + "'";
            base.CSS.Box.Width = "100%";
            base.CSSUpdate();

            // Must run before OnLoad is set, because that script uses _messageContent's ID.
            init();

            // On load the browser runs MessageReplace on the current content element;
            // Update_ModifiedOrDeleted resets this after rebuilding the content.
            OnLoad = "MessageReplace('" + _messageContent.ID + "');";
        }

        /// <summary>
        /// Order matters: the content must exist before the list wraps it and before menu scripts
        /// embed its ID, and the indicator must exist before it is appended.
        /// </summary>
        private void init()
        {
            initMessageContent();
            initContentList();
            initDeliveryProgressIndicator();
            initContextMenu();
            setupContent();

            // Appended after the content, so it renders after it in this horizontal list.
            if (_isWrittenByConversationOwner)
                addDeliveryProgressIndicator();

            if (!reportsRequired())
                return;

            // Class only for messages whose indicator can open the report list.
            base.AddClass("DeliveryStatusContainer");
        }

        private void initMessageContent()
        {
            _messageContent = createMessageContent();
        }

        private OzGPC createMessageContent()
        {
            // Called again on every modify or delete, so a fresh element replaces the old one.
            OzGPC content = OzChatClient_Reg_MessageToGPC.Instance.ToGPC(Message);
            content.CSS.Box.Width = "100%";
            content.CSSUpdate();
            return content;
        }

        private void initContentList()
        {
            _contentList = new OzGPC_List()
            {
                ItemDistance = "5px"
            };
            _contentList.CSS.Box.Width = "100%";
            _contentList.CSSUpdate();

            _contentList.Add(_messageContent);
        }

        /// <summary>
        /// Four cases: an owner's message in an editable view goes into _contentList so reports can
        /// be appended under it; other messages show the bare content. Index 1 is used only when
        /// not deleted and not read-only, the same test under which initContextMenu builds the
        /// menu.
        /// </summary>
        private void setupContent()
        {
            if (!Message.IsDeleted && !_readOnly)
            {
                if (_isWrittenByConversationOwner)
                {
                    base.Insert(1, _contentList, "auto", "auto");
                    return;
                }

                base.Insert(1, _messageContent, "auto", "auto");
                return;
            }

            if (_isWrittenByConversationOwner && !_readOnly)
            {
                base.Insert(0, _contentList, "auto", "auto");
                return;
            }

            base.Insert(0, _messageContent, "auto", "auto");
        }

        /// <summary>
        /// Builds the report list once and appends it below the content; later calls return at once
        /// and leave refreshing to updateReports.
        /// </summary>
        private void loadReports()
        {
            if (_messageReports != null)
                return;

            _messageReports = createReportList(Message);
            _contentList.Add(_messageReports);
            _contentList.Refresh();
        }

        /// <summary>
        /// Rebuilds the entries in place from the message's current reports; before the list is
        /// first opened it does nothing.
        /// </summary>
        private void updateReports()
        {
            if (_messageReports == null)
                return;

            _messageReports.Clear(false);
            appendReports(_messageReports, Message);
            _messageReports.Refresh();
        }

        private OzGPC_List createReportList(OzMessage message)
        {
            OzGPC_List reportsContainer = new OzGPC_List()
            {
                ItemDistance = "5px"
            };
            reportsContainer.AddClass("ChatMessageDetails");
            reportsContainer.CSS.Box.Display = BoxDisplay.Inline_Block;
            reportsContainer.CSSUpdate();

            appendReports(reportsContainer, message);

            return reportsContainer;
        }

        /// <summary>
        /// Section order is fixed: submit results, then deliveries, then views; a section with no
        /// reports adds no heading.
        /// </summary>
        private void appendReports(OzGPC_List container, OzMessage message)
        {
            appendSubmitReports(container, message);
            appendDeliveryReports(container, message);
            appendViewReports(container, message);            
        }

        #endregion

        #region Create Submit Report
        private void appendSubmitReports(OzGPC_List container, OzMessage message)
        {
            List<OzSubmitReport> submitReports = message.GetSubmitReportListCopy();

            // Rejected submissions are listed before successful ones; reports in any other status
            // appear in neither group.
            OzSubmitReport[] rejectedReports = submitReports.Where(r => r.SubmitStatus == OzSubmitReport.SubmitStatusType.Rejected).ToArray();
            appendSubmitReports(container, rejectedReports, "Rejected:");

            OzSubmitReport[] successReports = submitReports.Where(r => r.SubmitStatus == OzSubmitReport.SubmitStatusType.Submitted).ToArray();
            appendSubmitReports(container, successReports, "Send to:");
        }

        /// <summary>
        /// The title is added only for a non-empty array; null entries are skipped and do not count
        /// toward REPORT_COUNT_MAX.
        /// </summary>
        private void appendSubmitReports(OzGPC_List container, OzSubmitReport[] reports, string title)
        {
            if (reports.Length == 0)
                return;

            int c = 0;
            container.Add(new OzGPC_Label(title));
            foreach (OzSubmitReport report in reports)
            {
                if (report == null)
                    continue;

                // Pre-increment: the 11th non-null report makes c 11 and ends the loop, so at most
                // 10 entries are shown.
                if (++c > REPORT_COUNT_MAX)
                    break;

                appendSubmitReport(container, report);
            }
        }

        private void appendSubmitReport(OzGPC_List container, OzSubmitReport report)
        {
            OzGPC_List reportEntry = new OzGPC_List()
            {
                ItemDistance = "2px",
            };

            reportEntry.Add_Label(report.SubmitResultDate.ToString());
            reportEntry.Add(new OzGPC_StationID(report.SubmittedToConnection));
            appendReport(container, reportEntry);
        }
        #endregion

        #region Create Delivery Report

        private void appendDeliveryReports(OzGPC_List container, OzMessage message)
        {
            List<OzDeliveryReport> reports = message.GetDeliveryReportListCopy();

            if (reports.Count == 0)
                return;

            container.Add(new OzGPC_Label("Received by:"));
            int c = 0;
            foreach (OzDeliveryReport report in reports)
            {
                if (report == null)
                    continue;

                if (++c > REPORT_COUNT_MAX)
                    break;

                addDeliveryReport(container, report);
            }
        }

        /// <summary>
        /// Reports whose address or station cannot be resolved are left out, yet the caller has
        /// already counted them toward the limit.
        /// </summary>
        private void addDeliveryReport(OzGPC_List container, OzDeliveryReport report) 
        {
            string deliveredToAddress;
            string deliveredToStation;
            if (!getAddressAndStation(report, out deliveredToAddress, out deliveredToStation))
                return;

            OzGPC_List reportEntry = new OzGPC_List()
            {
                ItemDistance = "2px",
            };

            reportEntry.Add_Label(report.DeliveryDate.ToString());
            reportEntry.Add_Label(deliveredToAddress);
            reportEntry.Add(new OzGPC_StationID(deliveredToStation));
            appendReport(container,  reportEntry);
        }

        /// <summary>
        /// Resolves a display address and station. A three-part address of the form a@b@c returns
        /// at once; otherwise the raw address, or the connection when the address is empty, is
        /// used, with the station from DeliveredToStation. Returns false when either part is still
        /// empty.
        /// </summary>
        private bool getAddressAndStation(OzDeliveryReport report, out string address, out string station)
        {
            address = null;
            station = "";

            if (!string.IsNullOrEmpty(report.DeliveredToAddress))
            {
                // E.g. "x@y@z" gives three words, address "xy" and station "z"; "x@y" gives two
                // words and keeps the whole string as the address.
                string[] words = report.DeliveredToAddress.Split(new char[] { '@' });
                if(words.Length == 3)
                {
                    address = words[0] + words[1];
                    station = words[2];
                    return true;
                }

                address = report.DeliveredToAddress;
            }


            // The connection is only a fallback when no address was found.
            if (string.IsNullOrEmpty(address) && !string.IsNullOrEmpty(report.DeliveredToConnection))
                address = report.DeliveredToConnection;

            if (!string.IsNullOrEmpty(report.DeliveredToStation))
                station = report.DeliveredToStation;

            // Both parts are needed for a row; e.g. an address with no station returns false.
            if (string.IsNullOrEmpty(address) || string.IsNullOrEmpty(station))
                return false;            

            return true;
        }
        #endregion

        #region Create View Report
        private void appendViewReports(OzGPC_List container, OzMessage message)
        {
            List<OzViewReport> reports = message.GetViewedReportsCopy();

            if (reports.Count == 0)
                return;

            container.Add(new OzGPC_Label("Viewed by:"));
            int c = 0;
            foreach (OzViewReport report in reports)
            {
                if (report == null)
                    continue;

                // Same limit as the other sections: nulls are skipped uncounted and the 11th
                // report ends the loop.
                if (++c > REPORT_COUNT_MAX)
                    break;

                appendViewReport(container, report);
            }
        }       

        private void appendViewReport(OzGPC_List container, OzViewReport report)
        {
            OzGPC_List reportEntry = new OzGPC_List()
            {
                ItemDistance = "2px",
            };

            reportEntry.Add_Label(report.DateTimeOfView.ToString());
            reportEntry.Add_Label(report.ViewedByConnection);
            reportEntry.Add(new OzGPC_StationID(report.ViewedByStation));
            appendReport(container, reportEntry);
        }
        #endregion

        #region Create Report
        /// <summary>
        /// Shared by all three report kinds: each entry becomes an indented horizontal row with a
        /// small dot marker in front.
        /// </summary>
        private void appendReport(OzGPC_List container, OzGPC_List reportEntry)
        {
            OzGPC_Span marker = CreateMarker();
            OzGPC_List subContainer = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px",
            };
            subContainer.CSS.Box.MarginLeft = "10px";
            subContainer.CSSUpdate();

            subContainer.Add(marker);
            subContainer.Add(reportEntry);
            container.Add(subContainer);
        }

        /// <summary>
        /// A 2px box with a 1px border and a large radius, drawn as a round black dot.
        /// </summary>
        private static OzGPC_Span CreateMarker()
        {
            OzGPC_Span marker = new OzGPC_Span();
            marker.CSS.Box.Width = "2px";
            marker.CSS.Box.Height = "2px";
            marker.CSS.Border.Border = "1px solid black";
            marker.CSS.Border.Radius = "20px";
            marker.CSS.Background.Background = "black";
            marker.CSS.Box.MarginTop = "3px";
            marker.CSSUpdate();
            return marker;
        }
        #endregion

        #region Update Methods

        /// <summary>
        /// Only relabels the highlight item; does nothing if that item was never created.
        /// </summary>
        public void Update_Highlighted()
        {
            if (_highlightLabel == null)
                return;

            updateHighlightMenuItemLabel();
            _highlightLabel.Refresh();
        }

        /// <summary>
        /// Each state method removes every menu item and re-adds the set for the new state, reusing
        /// items created earlier; while sending only Copy is offered.
        /// </summary>
        public void Update_Sending()
        {
            _indicator.Update_Sending();            
            updateReports();
            removeMenuItems();
            addMenuItem_Copy();
            _contextMenu.Refresh();
        }

        /// <summary>
        /// After submission the owner can modify, delete, highlight or copy.
        /// </summary>
        public void Update_Submitted()
        {
            _indicator.Update_Submitted();
            updateReports();            
            removeMenuItems();
            addMenuItems_ModifyOptions();
            _contextMenu.Refresh();
        }

        /// <summary>
        /// A failed submit offers Resend and Copy.
        /// </summary>
        public void Update_SubmitFailed()
        {
            _indicator.Update_SubmitFailed();
            updateReports();
            removeMenuItems();
            addMenuItems_ResendOptions();
            _contextMenu.Refresh();
        }

        /// <summary>
        /// Delivery and view changes update only the indicator and the reports, leaving the menu as
        /// it is.
        /// </summary>
        public void Update_Delivered()
        {
            _indicator.Update_Delivered();
            updateReports();
        }

        public void Update_Viewed()
        {
            _indicator.Update_Viewed();
            updateReports();
        }
        #endregion

        #region Menu Items
        /// <summary>
        /// Owners get the modify options once the message is submitted and Resend once delivery
        /// failed; every editable message gets Copy, and its Contains check keeps it from being
        /// added twice after an option set already added it.
        /// </summary>
        private void initContextMenu()
        {
            if (Message.IsDeleted || _readOnly)
                return;

            _contextMenu = new OzGPC_ContextMenu(ID);

            if (_isWrittenByConversationOwner)
            {
                if (Message.IsSubmitted)
                    addMenuItems_ModifyOptions();

                if (Message.DeliveryStatus == OzMessageDeliveryStatus.DeliveryFailed)
                    addMenuItems_ResendOptions();
            }

            addMenuItem_Copy();

            AddRightMenu(this, _contextMenu);

            initContextMenuFunction();
        }

        /// <summary>
        /// For file messages a LoadContentOpenWith call is put in front of the existing
        /// context-menu script; the old script is read first, before the handler is removed and set
        /// up again, and is chained after the new call.
        /// </summary>
        private void initContextMenuFunction()
        {
            if(isFileMessage())
            {
                string currentContextMenuFunction = JS.Script.OnContextMenu.Function.Default;
                JS.Script.RemoveScript(OzScriptType.OnContextMenu);
                JS.Script.InitScript(OzScriptType.OnContextMenu);
                JS.Script.OnContextMenu.Function = new OzJSFunction(" LoadContentOpenWith('" + _messageContent.ID + "');" + currentContextMenuFunction);
            }
        }

        private void addMenuItems_ModifyOptions()
        {
            addMenuItem_Modify();
            addMenuItem_Delete();
            addMenuItem_Highlight();
            addMenuItem_Copy();
        }

        private void addMenuItems_ResendOptions()
        {
            addMenuItem_Resend();
            addMenuItem_Copy();
        }

        /// <summary>
        /// The add methods afterwards re-add whichever items the new state needs.
        /// </summary>
        private void removeMenuItems()
        {
            _contextMenu.Remove(_menuItemModify);
            _contextMenu.Remove(_menuItemDelete);
            _contextMenu.Remove(_menuItemHighLight);
            _contextMenu.Remove(_menuItemCopy);
            _contextMenu.Remove(_menuItemResend);
        }

        /// <summary>
        /// File messages get no Modify item. Otherwise the item is created once, its script is
        /// refreshed with the current content ID, and it is added only if missing.
        /// </summary>
        private void addMenuItem_Modify()
        {
            if (isFileMessage())
                return;

            if (_menuItemModify == null)
                _menuItemModify = createMenuItem_Modify();

            updateMenuItemModifyFunction();

            if (_contextMenu.Contains(_menuItemModify))
                return;

            _contextMenu.Add(_menuItemModify);
        }

        private OzGPC_ContextMenuItem createMenuItem_Modify()
        {
            return _contextMenu.AddMenuItem("Modify message");
        }

        private void updateMenuItemModifyFunction()
        {
            if (_menuItemModify == null || _menuItemModify.JS == null)
                return;

            // The client script gets the message ID, the content element ID and 'ChatTextarea'.
            _menuItemModify.JS.Script.OnClick.Function.Custom = "ModifyMessage('" + Message.ID + "', '" + _messageContent.ID + "', 'ChatTextarea');";
        }

        /// <summary>
        /// Raised from the Delete item's server-side click handler.
        /// </summary>
        public event EventHandler OnMessageDeleteRequested;
        private void addMenuItem_Delete()
        {
            if (_menuItemDelete == null)
                _menuItemDelete = createMenuItem_Delete();

            if (_contextMenu.Contains(_menuItemDelete))
                return;

            _menuItemDelete = createMenuItem_Delete();
        }        

        /// <summary>
        /// Sets a client-side DeleteMessage call with the item's and message's IDs plus a
        /// server-side OnClick subscription, which Dispose removes.
        /// </summary>
        private OzGPC_ContextMenuItem createMenuItem_Delete()
        {
            OzGPC_ContextMenuItem menuItem = _contextMenu.AddMenuItem("Delete message");
            menuItem.JS.Script.OnClick.Function.Custom = "DeleteMessage('" + menuItem.ID + "', '" + Message.ID + "');";
            menuItem.JS.OnClick += menuItemDelete_OnClick;
            return menuItem;
        }

        private void menuItemDelete_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OnMessageDeleteRequested.Raise(this);
        }

        public event EventHandler OnMessageHighlightRequested;
        /// <summary>
        /// The label and the item are created together on first use, so _highlightLabel is set
        /// whenever the item exists.
        /// </summary>
        private void addMenuItem_Highlight()
        {

            if (_menuItemHighLight == null)
            {
                _highlightLabel = new OzGPC_Label();
                _menuItemHighLight = createMenuItem_Highlight(_highlightLabel);
            }

            updateHighlightMenuItemLabel();           

            if (_contextMenu.Contains(_menuItemHighLight))
                return;

            _contextMenu.Add(_menuItemHighLight);
        }

        private OzGPC_ContextMenuItem createMenuItem_Highlight(OzGPC menuItem)
        {
            OzGPC_ContextMenuItem menuItemHighLight = _contextMenu.AddMenuItem(menuItem);
            menuItemHighLight.JS.Script.OnClick.Function.Custom = "HighlightMessage('" + menuItemHighLight.ID + "', '" + Message.ID + "');";
            menuItemHighLight.JS.OnClick += menuItemHighLight_OnClick;
            return menuItemHighLight;
        }

        private void updateHighlightMenuItemLabel()
        {            
            if (_highlightLabel == null)
                return;

            // Text follows the message's current state, e.g. a highlighted message offers
            // "Unhighlight message".
            _highlightLabel.Text = Message.IsHighlighted ? "Unhighlight message" : "Highlight message";
        }

        /// <summary>
        /// Raised from the Highlight item's server-side click handler.
        /// </summary>
        private void menuItemHighLight_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OnMessageHighlightRequested.Raise(this);
        }

        public event EventHandler OnMessageResendRequested;
        private void addMenuItem_Resend()
        {
            if (_menuItemResend == null)
                _menuItemResend = createMenuItem_Resend();

            if (_contextMenu.Contains(_menuItemResend))
                return;

            _contextMenu.Add(_menuItemResend);
        }

        /// <summary>
        /// Same pattern as Delete: a client-side ResendMessage call plus a server-side click
        /// subscription that Dispose removes.
        /// </summary>
        private OzGPC_ContextMenuItem createMenuItem_Resend()
        {
            OzGPC_ContextMenuItem menuItemResend = _contextMenu.AddMenuItem("Resend");
            menuItemResend.JS.Script.OnClick.Function.Custom = "ResendMessage('" + menuItemResend.ID + "', '" + Message.ID + "');";
            menuItemResend.JS.OnClick += menuItemResend_OnClick;
            return menuItemResend;
        }

        private void menuItemResend_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OnMessageResendRequested.Raise(this);
        }

        private void addMenuItem_Copy()
        {
            if (_menuItemCopy == null)
                _menuItemCopy = createMenuItem_Copy();

            updateMenuItemCopyFunction();

            if (_contextMenu.Contains(_menuItemCopy))
                return;

            _contextMenu.Add(_menuItemCopy);
        }

        /// <summary>
        /// Copy acts on mouse down: that function is built from the item's close script, the
        /// mouse-up handler is removed, and updateMenuItemCopyFunction then sets the custom
        /// CopyMessage call.
        /// </summary>
        private OzGPC_ContextMenuItem createMenuItem_Copy()
        {
            OzGPC_ContextMenuItem menuItem = _contextMenu.AddMenuItem("Copy");            
            menuItem.JS.Script.InitScript(OzScriptType.OnMouseDown);
            menuItem.JS.Script.OnMouseDown.Function = new OzJSFunction(menuItem.GetCloseJS());
            menuItem.JS.Script.RemoveScript(OzScriptType.OnMouseUp);
            return menuItem;
        }

        private void updateMenuItemCopyFunction()
        {
            if (_menuItemCopy == null || _menuItemCopy.JS == null)
                return;

            // Rewritten after every content rebuild, because it embeds the content element's ID.
            _menuItemCopy.JS.Script.OnMouseDown.Function.Custom = "CopyMessage('" + _messageContent.ID + "');";
        }
       
        /// <summary>
        /// Only the FILE_MESSAGE command counts; a message that does not decode as a system message
        /// yields false.
        /// </summary>
        private bool isFileMessage()
        {
            OzMessageSystem sysMessage = OzMessageSystem.Decode(Message);
            if (sysMessage == null)
                return false;

            if (sysMessage.Command == "FILE_MESSAGE")
                return true;

            return false;
        }

        
        #endregion

        #region Possible child objects

        #region Delivery Progress Indicator
        /// <summary>
        /// The indicator is clickable only when reports are offered: its click sends
        /// DisplayDeliveryReport to this control, and clientActionReceived later replaces it with a
        /// local toggle.
        /// </summary>
        private void initDeliveryProgressIndicator()
        {
            bool rr = reportsRequired();

            _indicator = new OzGPC_DeliveryProgressIndicator(Message, rr);

            if (!rr)
                return;

            _indicator.JS.Script.InitScript(OzScriptType.OnMouseUp);
            _indicator.JS.Script.OnClick.Function = new OzJSFunction("clientAction('" + this.ID + "', 'ca=" + CA_DISPLAY_DELIVERY_REPORT + "');");
        }

        /// <summary>
        /// The single rule for owner-written messages in editable views, used by init, the
        /// indicator and the client action so they stay consistent.
        /// </summary>
        private bool reportsRequired()
        {
            return _isWrittenByConversationOwner && !_readOnly;
        }

        private void addDeliveryProgressIndicator()
        {
            Add(_indicator);
        }
        #endregion

        #endregion


        /// <summary>
        /// Rebuilds the content after a modify or delete and swaps it in wherever the old one was,
        /// directly in this list or inside _contentList. It then updates the indicator and menu and
        /// pushes the re-rendered HTML to every browser.
        /// </summary>
        public void Update_ModifiedOrDeleted()
        {
            OzGPC oldMessageContent = _messageContent;

            _messageContent = createMessageContent();

            // OnLoad must point at the new content element.
            OnLoad = "MessageReplace('" + _messageContent.ID + "');";

            if (Contains(oldMessageContent))
                Replace(oldMessageContent, _messageContent);
            else if (_contentList.Contains(oldMessageContent))
                _contentList.Replace(oldMessageContent, _messageContent);

            if(Message.IsDeleted)
            {
                _indicator.Update_Deleted();
                // A deleted message loses its context menu entirely.
                Remove(_contextMenu, true);
            }
            else if (Message.IsModified)
            {
                _indicator.Update_Modified();

                // Menu scripts embed the content ID, so they are rewritten for the new element.
                updateMenuItemModifyFunction();
                updateMenuItemCopyFunction();
            }
            
            // JSON serialisation turns the HTML into a quoted, escaped string that can be passed
            // straight into the MessageUpdate call.
            string newMessageHTML =  OzSerialize.SerializeJsonToString(GetHTML());
            ExecuteInAllBrowsers("MessageUpdate('" + ID + "', " + newMessageHTML + ");");
        }

        /// <summary>
        /// The IsDisposed test is repeated inside SYNC so only one caller disposes. Click handlers
        /// are detached before each item is disposed, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_menuItemModify != null)
                {
                    _menuItemModify.Dispose();
                    _menuItemModify = null;
                }

                if (_menuItemDelete != null)
                {
                    if(_menuItemDelete.JS != null)
                        _menuItemDelete.JS.OnClick -= menuItemDelete_OnClick;

                    _menuItemDelete.Dispose();
                    _menuItemDelete = null;
                }

                if (_menuItemHighLight != null)
                {
                    if (_menuItemHighLight.JS != null)
                        _menuItemHighLight.JS.OnClick -= menuItemHighLight_OnClick;

                    _menuItemHighLight.Dispose();
                    _menuItemHighLight = null;
                }

                if (_menuItemResend != null)
                {
                    if (_menuItemResend.JS != null)
                        _menuItemResend.JS.OnClick -= menuItemResend_OnClick;

                    _menuItemResend.Dispose();
                    _menuItemResend = null;
                }

                if (_menuItemCopy != null)
                {
                    _menuItemCopy.Dispose();
                    _menuItemCopy = null;
                }

                if(_messageContent != null)
                {
                    _messageContent.Dispose();
                    _messageContent = null;
                }

                if(_messageReports != null)
                {
                    _messageReports.Dispose();
                    _messageReports = null;
                }

                base.Dispose();
            }
        }
    }
}
