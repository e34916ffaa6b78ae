/*
 * Extends the group editor with a Create button for forming a new group. A click disables the
 * button, shows a progress line and gives the selected participants, the account itself and the
 * typed group name to a background job calling the account's CreateGroup. The outcome appears as
 * one status label appended to this list after the button bar, and the button is re-enabled only
 * when creation fails.
 */
using System.Collections.Generic;

namespace Ozeki
{
    internal class OzGPC_ChatClientGroupCreate : OzGPC_ChatClientGroupEditor
    {
        /// <summary>
        /// Set on the first Create click and cleared only after a failure, so repeated clicks
        /// during a pending create are ignored.
        /// </summary>
        private bool _createBtnPressed;
        private OzGPC_Button _createBtn;

        private OzGPC_Label _errorLbl;
        
        /// <summary>
        /// Wraps the button in a full-width horizontal row with a top margin; the button's auto
        /// left and right margins centre it.
        /// </summary>
        private OzGPC createBottomBar(OzGPC createBtn) {
            
            OzGPC_List list = new OzGPC_List() {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px",
                CSS = {
                    Box = {
                        Width = "100%",
                        MarginTop = "15px"
                    }
                }
            };
            list.CSSUpdate();
            
            list.Add(createBtn);
            
            return list;
            
        }
        
        private OzGPC_Button createCreateBtn() {
            
            OzGPC_Button btn = new OzGPC_Button("Create") {
                CSS = {
                    Box = {
                        MarginLeft = "auto",
                        MarginRight = "auto"
                    }
                }
            };
            btn.AddClass("OzBlueControlButton OzControlButton");
            btn.CSSUpdate();
            btn.JS.OnClick += createBtn_OnClick;
            
            return btn;
            
        }
        
        private void createBtn_OnClick(object sender, OzAjaxUpdateArgs e) {
            
            if (!disableCreateBtn()) return;

            addErrorLbl("Creating group...", OzColor.Black);
            
            List<OzFriend> participants = GetParticipants();
            // The creating account is appended after the chosen friends, so ticking A then B sends
            // [A, B, self]; with nothing ticked only the account itself is sent.
            participants.Add(Account.ToFriend());
            // Name and participants are captured before queueing, so the job uses the values as
            // they were at click time.
            string displayName = GetGroupName();
            
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzGPC_ChatClientGroupCreate/createNow", delegate {
                createNow(participants, displayName);
            });
        }

        /// <summary>
        /// Runs on a background thread; on failure the error text from CreateGroup is appended to
        /// the red message.
        /// </summary>
        private void createNow(List<OzFriend> participants, string displayName) {
            if (!Account.CreateGroup(participants, displayName, out string error)) {
                addErrorLbl("Could not create group. " + error, OzColor.Red);
                enableCreateBtn();
                return;
            }
            addErrorLbl("Group created.", OzColor.Green);
        }
        
        private bool disableCreateBtn() {
            if (_createBtnPressed) {
                return false;
            }
            _createBtnPressed = true;
            _createBtn.Enabled = false;
            _createBtn.Refresh();
            return true;
        }
        private void enableCreateBtn() {
            // Local copy, because Dispose can clear _createBtn while the job is still running.
            OzGPC_Button btn = _createBtn;
            if (btn == null || btn.IsDisposed) {
                return;
            }
            _createBtnPressed = false;
            btn.Enabled = true;
            btn.Refresh();
        }
        
        public override void Dispose() {
            
            if (IsDisposed) return;
            
            lock (SYNC) {
                
                if (IsDisposed) return;
                
                disposeErrorLbl();
                disposeCreateBtn();
                
                base.Dispose();
                
            }
            
        }
        
        private void disposeErrorLbl() {
            if (_errorLbl == null) return;
            _errorLbl.Dispose();
            _errorLbl = null;
        }
        private void disposeCreateBtn() {
            if (_createBtn == null) return;
            if (_createBtn.JS != null) {
                _createBtn.JS.OnClick -= createBtn_OnClick;
            }
            _createBtn.Dispose();
            _createBtn = null;
        }
        
        public OzGPC_ChatClientGroupCreate(OzChatAccount account) : base(account) {
            
            _createBtn = createCreateBtn();
            OzGPC bottomBar = createBottomBar(_createBtn);

            // Added after the base sections, so the button bar sits below the friend list.
            Add(bottomBar);
            
        }
        
        private void addErrorLbl(string text, OzColor color) {
            
            // Add error label
            
            if (IsDisposed) return;
            
            // Status labels go at the end of this list, after the button bar; the previous one is
            // removed and disposed first.
            Remove(_errorLbl, true);
            disposeErrorLbl();
            
            OzGPC_Label lbl = new OzGPC_Label(text, color) {
                CSS = { Box = { MarginLeft = "auto", MarginRight = "auto" } }
            };
            Add(lbl);
            
            Refresh();
            
            _errorLbl = lbl;
            
        }
        
    }
    
}
