/*
 * Shows a dialog for adding friends to an existing group conversation: an embedded editor form
 * lists the account's friends who are not yet participants, and Close and Invite buttons sit in
 * the button row. Invite disables itself, shows a progress line, collects the selected friends
 * from the form and gives them with the conversation ID to a background job that calls
 * AddParticipantsToGroup. The job reports the outcome through a single replaceable status label
 * and re-enables Invite only on failure. Dispose detaches the click handlers before disposing the
 * buttons and the label.
 */
using System.Collections.Generic;

namespace Ozeki
{
    internal class OzGPC_ChatClientDialog_GroupInviteFriends : OzGPC_DialogSimpleWindow {
        private readonly OzChatAccount _account;
        private readonly OzConversation _conversation;
        
        /// <summary>
        /// Set by the first Invite click and cleared only after a failed invite, so clicks made
        /// while the job runs are ignored.
        /// </summary>
        private bool _inviteBtnPressed;

        private OzGPC_ChatClientGroupInviteFriends _form;
        private OzGPC_Button _inviteBtn;
        private OzGPC_Button _closeBtn;
        private OzGPC_Label _errorLbl;
        
        protected override List<OzHtmlHead> HeadElements() {
            
            List<OzHtmlHead> html = base.HeadElements();
            html.Add(new OzHtmlHead_CSS("ChatClientDialogWindow.css"));
            // Adds a dialog-specific stylesheet after the shared chat dialog one.
            html.Add(new OzHtmlHead_CSS("ChatClientDialogGroupInviteFriendsWindow.css"));
            
            return html;
            
        }
        
        /// <summary>
        /// Constructor for OzGPC_ChatClientDialog_GroupInviteFriends class.
        /// </summary>
        /// <param name="account">The OzChatAccount instance.</param>
        public OzGPC_ChatClientDialog_GroupInviteFriends(OzChatAccount account, OzConversation conversation) {
            
            _account = account;
            _conversation = conversation;

            // The form gets the same account and conversation, and uses the conversation to leave
            // out friends who already take part.
            _form = createForm(account, conversation);
            _inviteBtn = createInviteBtn();
            _closeBtn = createCloseBtn();

            OzGPC_List content = new OzGPC_List() {
                CSS = { Box = { Width = "100%" } }
            };
            content.CSSUpdate();
            content.Add(_form);

            Title = new OzGPC_Label("Invite friends");
            TitleIconSrc = "users3.svg";
            Content = content;
            // Drops the base window's default buttons; Close goes first, Invite second.
            ButtonList.Clear(false);
            ButtonList.Orientation = OzListItemType.Horizontal;
            ButtonList.ItemDistance = "5px";
            ButtonList.AddClass("DialogWindowButtonList");
            ButtonList.Add(_closeBtn);
            ButtonList.Add(_inviteBtn);
            
        }
        
        private OzGPC_ChatClientGroupInviteFriends createForm(OzChatAccount account, OzConversation conversation) {
            OzGPC_ChatClientGroupInviteFriends control = new OzGPC_ChatClientGroupInviteFriends(account, conversation) {
                CSS = {
                    Box = {
                        Height = "100%"
                    }
                }
            };
            control.CSSUpdate();
            return control;
        }
        
        /// <summary>
        /// Replaces any previous status line with a new centred label in the given colour, so only
        /// the latest message stays in the content list; if Content is not a live list nothing is
        /// shown.
        /// </summary>
        private void addErrorLbl(string text, OzColor color) {
            
            // Add error label
            
            OzGPC_List content = Content as OzGPC_List;
            if (content == null) return;
            if (content.IsDisposed) return;
            
            content.Remove(_errorLbl, true);
            disposeErrorLbl();
            
            OzGPC_Label lbl = new OzGPC_Label(text, color) {
                CSS = { Box = { MarginLeft = "auto", MarginRight = "auto" } }
            };
            content.Add(lbl);
            content.Refresh();
            
            _errorLbl = lbl;
        }

        private OzGPC_Button createInviteBtn() {
            OzGPC_Button btn = new OzGPC_Button("Invite");
            btn.AddClass("OzBlueControlButton OzControlButton");
            btn.JS.OnClick += inviteBtn_OnClick;
            return btn;
        }
        private OzGPC_Button createCloseBtn() {
            OzGPC_Button btn = new OzGPC_Button("Close") {
                CSS = { Box = { MarginLeft = "auto" } }
            };
            btn.AddClass("OzButton");
            btn.JS.OnClick += closeBtn_OnClick;
            btn.CSSUpdate();
            return btn;
        }
        private void inviteBtn_OnClick(object sender, OzAjaxUpdateArgs e) {
            
            // Only the first click made while no invite is pending gets past this check.
            if (!disableInviteBtn()) return;
            
            if (!(Content is OzGPC_List)) return;
            
            addErrorLbl("Inviting friends...", OzColor.Black);
            
            string convId = _conversation.ID;
            // GetParticipants builds a new list from the selected rows, so changing the selection
            // after this point does not alter what the job sends; no selection is sent as an empty
            // list.
            List<OzFriend> participants = _form.GetParticipants();
            
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzGPC_ChatClientDialog_GroupInviteFriends/inviteNow", delegate {
                inviteNow(convId, participants);
            });
        }
        /// <summary>
        /// Runs on a background thread; on failure the error text from AddParticipantsToGroup is
        /// appended to the red message and Invite is enabled for another try, while on success it
        /// stays disabled.
        /// </summary>
        private void inviteNow(string convId, List<OzFriend> participants) {
            if (!_account.AddParticipantsToGroup(convId, participants, out string error)) {
                addErrorLbl("Could not invite friends to the group. " + error, OzColor.Red);
                enableInviteBtn();
                return;
            }
            addErrorLbl("Friends invited to the group.", OzColor.Green);
        }
        private void closeBtn_OnClick(object sender, OzAjaxUpdateArgs e) {
            Hide();
        }
        private bool disableInviteBtn() {
            if (_inviteBtnPressed) {
                return false;
            }
            _inviteBtnPressed = true;
            _inviteBtn.Enabled = false;
            _inviteBtn.Refresh();
            return true;
        }
        private void enableInviteBtn() {
            // Reads the field once, because Dispose can null it while the background job is still
            // running.
            OzGPC_Button btn = _inviteBtn;
            if (btn == null || btn.IsDisposed) {
                return;
            }
            _inviteBtnPressed = false;
            btn.Enabled = true;
            btn.Refresh();
        }
        
        public override void Dispose() {
            
            // Checked before and inside the SYNC lock so that concurrent Dispose calls release the
            // children once.
            if (IsDisposed) return;
            
            lock (SYNC) {
                
                if (IsDisposed) return;
                
                disposeErrorLbl();
                disposeInviteBtn();
                disposeCloseBtn();
                
                base.Dispose();
                
            }
            
        }
        
        private void disposeErrorLbl() {
            if (_errorLbl == null) return;
            _errorLbl.Dispose();
            _errorLbl = null;
        }
        private void disposeInviteBtn() {
            if (_inviteBtn == null) return;
            if (_inviteBtn.JS != null) {
                // Detached before disposal so the dialog no longer handles this button's click
                // event.
                _inviteBtn.JS.OnClick -= inviteBtn_OnClick;
            }
            _inviteBtn.Dispose();
            _inviteBtn = null;
        }
        private void disposeCloseBtn() {
            if (_closeBtn == null) return;
            if (_closeBtn.JS != null) {
                _closeBtn.JS.OnClick -= closeBtn_OnClick;
            }
            _closeBtn.Dispose();
            _closeBtn = null;
        }
    }
}
