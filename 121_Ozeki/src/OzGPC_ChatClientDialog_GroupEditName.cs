/*
 * Shows a dialog for renaming an existing group conversation: a text box seeded with the
 * conversation's current display name, with Close and Edit buttons below it. Pressing Edit
 * disables the button, shows a progress line and hands the rename to a background job that calls
 * the account's EditGroupName with the conversation ID and the typed name. The job reports the
 * outcome through the same replaceable status label and re-enables Edit only when the rename
 * fails. Dispose detaches both click handlers before disposing the buttons and the label.
 */
using System.Collections.Generic;

namespace Ozeki
{
    internal class OzGPC_ChatClientDialog_GroupEditName : OzGPC_DialogSimpleWindow {
        private readonly OzChatAccount _account;
        private readonly OzConversation _conversation;
        
        /// <summary>
        /// Set by the first Edit click and cleared only after a failed rename, so clicks made while
        /// a rename is pending are ignored.
        /// </summary>
        private bool _editBtnPressed;

        private OzGPC_TextBox _groupNameInput;
        private OzGPC_Button _editBtn;
        private OzGPC_Button _closeBtn;
        /// <summary>
        /// Holds the single status line currently shown in the content list; addErrorLbl replaces
        /// it for progress, error and success text alike.
        /// </summary>
        private OzGPC_Label _errorLbl;
        
        private OzGPC_Button createEditBtn() {
            
            OzGPC_Button btn = new OzGPC_Button("Edit");
            btn.AddClass("OzBlueControlButton OzControlButton");
            btn.JS.OnClick += editBtn_OnClick;
            
            return btn;
            
        }
        private OzGPC_Button createCloseBtn() {
            
            OzGPC_Button btn = new OzGPC_Button("Close") {
                CSS ={ Box ={ MarginLeft = "auto" } }
            };
            btn.AddClass("OzButton");
            btn.JS.OnClick += closeBtn_OnClick;
            btn.CSSUpdate();
            
            return btn;
            
        }
        
        private void editBtn_OnClick(object sender, OzAjaxUpdateArgs e) {
            
            // Returns false while a submit is already pending, so only the first click of a series
            // gets past this point.
            if (!disableEditBtn()) return;
            
            // The status label can only be shown inside a list Content; with any other Content no
            // rename is started.
            if (!(Content is OzGPC_List)) return;
            
            addErrorLbl("Updating group name...", OzColor.Black);
            
            // The ID and the typed name are read here, before the job is queued, so the job uses
            // the values as they were at click time even if the text box changes meanwhile.
            string convId = _conversation.ID;
            string groupName = _groupNameInput.Value;
            
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzGPC_ChatClientDialog_GroupEditName/editNow", delegate {
                editNow(convId, groupName);
            });
        }

        /// <summary>
        /// Runs on a background thread. EditGroupName signals failure by returning false with a
        /// message in error, which is appended to the red status text; after success the Edit
        /// button stays disabled.
        /// </summary>
        private void editNow(string convId, string groupName) {
            if (!_account.EditGroupName(convId, groupName, out string error)) {
                addErrorLbl("Could not edit the name of the conversation. " + error, OzColor.Red);
                enableEditBtn();
                return;
            }
            addErrorLbl("Group name updated.", OzColor.Green);
        }
        
        private void closeBtn_OnClick(object sender, OzAjaxUpdateArgs e) {
            Hide();
        }
        
        private bool disableEditBtn() {
            if (_editBtnPressed) {
                return false;
            }
            _editBtnPressed = true;
            _editBtn.Enabled = false;
            _editBtn.Refresh();
            return true;
        }
        private void enableEditBtn() {
            // Reads the field into a local once, because Dispose can set _editBtn to null while
            // the background job is still running; a cleared or disposed button is left alone.
            OzGPC_Button btn = _editBtn;
            if (btn == null || btn.IsDisposed) {
                return;
            }
            _editBtnPressed = false;
            btn.Enabled = true;
            btn.Refresh();
        }
        
        public override void Dispose() {
            
            // Checked once without the lock for a quick exit and again inside it, so two
            // concurrent Dispose calls release the children only once.
            if (IsDisposed) return;
            
            lock (SYNC) {
                
                if (IsDisposed) return;
                
                // Children are released before base.Dispose, and each helper nulls its field so a
                // later call finds nothing left to release.
                disposeErrorLbl();
                disposeEditBtn();
                disposeCloseBtn();
                
                base.Dispose();
                
            }
            
        }
        
        private void disposeErrorLbl() {
            if (_errorLbl == null) return;
            _errorLbl.Dispose();
            _errorLbl = null;
        }
        private void disposeEditBtn() {
            if (_editBtn == null) return;
            if (_editBtn.JS != null) {
                _editBtn.JS.OnClick -= editBtn_OnClick;
            }
            _editBtn.Dispose();
            _editBtn = null;
        }
        private void disposeCloseBtn() {
            if (_closeBtn == null) return;
            if (_closeBtn.JS != null) {
                _closeBtn.JS.OnClick -= closeBtn_OnClick;
            }
            _closeBtn.Dispose();
            _closeBtn = null;
        }
        
        protected override List<OzHtmlHead> HeadElements() {
            
            // Extends the stylesheet list from the base window with the shared chat dialog
            // stylesheet.
            List<OzHtmlHead> html = base.HeadElements();
            html.Add(new OzHtmlHead_CSS("ChatClientDialogWindow.css"));
            
            return html;
            
        }
        
        /// <summary>
        /// Constructor for OzGPC_ChatClientDialog_GroupEditName class.
        /// </summary>
        /// <param name="account">The OzChatAccount instance.</param>
        public OzGPC_ChatClientDialog_GroupEditName(OzChatAccount account, OzConversation conversation) {
            
            _account = account;
            _conversation = conversation;

            OzGPC_Label groupNameLbl = createGroupNameLbl();
            _groupNameInput = createGroupNameInput(conversation.DisplayName);
            _editBtn = createEditBtn();
            _closeBtn = createCloseBtn();

            OzGPC_List content = new OzGPC_List() {
                ItemDistance = "2px",
                CSS = { Box = { Width = "100%", Margin = "8px" } }
            };
            content.CSSUpdate();
            content.Add(groupNameLbl);
            content.Add(_groupNameInput);

            Title = new OzGPC_Label("Edit group name");
            TitleIconSrc = "users3.svg";
            Content = content;
            // Drops the base window's default buttons; Close is added before Edit, so it comes
            // first in the horizontal row.
            ButtonList.Clear(false);
            ButtonList.Orientation = OzListItemType.Horizontal;
            ButtonList.ItemDistance = "5px";
            ButtonList.AddClass("DialogWindowButtonList");
            ButtonList.Add(_closeBtn);
            ButtonList.Add(_editBtn);
        }
        
        private OzGPC_Label createGroupNameLbl() {
            OzGPC_Label label = new OzGPC_Label("Group name", true) {
                CSS = { Text = { FontSize = "14px" } }
            };
            label.CSSUpdate();
            return label;
        }
        private OzGPC_TextBox createGroupNameInput(string value) {
            OzGPC_TextBox input = new OzGPC_TextBox("", value) {
                CSS = { Box = { Width = "100%" } }
            };
            input.CSSUpdate();
            return input;
        }
        
        private void addErrorLbl(string text, OzColor color) {
            
            // Add error label
            
            OzGPC_List content = Content as OzGPC_List;
            if (content == null) return;
            if (content.IsDisposed) return;
            
            // The previous status line is removed and disposed before the new one is added, so at
            // most one message is shown below the input.
            content.Remove(_errorLbl, true);
            disposeErrorLbl();
            
            OzGPC_Label lbl = new OzGPC_Label(text, color) {
                CSS = { Box = { MarginLeft = "auto", MarginRight = "auto" } }
            };
            content.Add(lbl);
            content.Refresh();
            
            _errorLbl = lbl;
        }
    }
}
