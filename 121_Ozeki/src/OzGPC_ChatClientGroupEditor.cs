/*
 * Base control for choosing group members: a vertical list holding a group name input, a
 * participant list and a checkbox list of the account's friends. Ticking a friend adds a
 * participant row with a Remove button; unticking removes that row, and Remove both drops the row
 * and unticks the matching friend, keeping the two lists in step. Subclasses read the selection
 * through GetParticipants and GetGroupName, can fix the name with SetGroupName, and filter which
 * friends appear by overriding IsFriendAllowedToList. Dispose detaches every row's handlers before
 * disposing the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    internal abstract class OzGPC_ChatClientGroupEditor : OzGPC_List
    {
        protected readonly OzChatAccount Account;
        /// <summary>
        /// Null when the single-argument constructor is used.
        /// </summary>
        protected readonly OzConversation Conversation;

        private OzGPC_TextBox _groupNameInput;
        private OzGPC_List _friendList;
        private OzGPC_List _participantList;
        
        /// <summary>
        /// Constructor for OzGPC_ChatClientGroupEditor class.
        /// </summary>
        /// <param name="account">The OzChatAccount instance.</param>
        public OzGPC_ChatClientGroupEditor(OzChatAccount account) : this(account, null) {}
        public OzGPC_ChatClientGroupEditor(OzChatAccount account, OzConversation conversation) {

            // Both fields must be set before createFriendList runs, since it queries the friends
            // of Account and calls IsFriendAllowedToList, which an override can base on
            // Conversation.
            Account = account;
            Conversation = conversation;
            
            this.ItemDistance = "10px";
            this.CSS.Box.Width = "100%";
            this.CSS.Box.MinHeight = "280px";
            this.CSSUpdate();
            
            _groupNameInput = createGroupNameInput();
            // The participant list is built before the friend list, whose rows' selection handlers
            // add to it.
            _participantList = createParticipantList();
            _friendList = createFriendList();
            
            OzGPC groupNameSection = createGroupNameSection(_groupNameInput);
            OzGPC participantsSection = createParticipantsSection(_participantList);
            OzGPC friendsSection = createFriendsSection(_friendList);
            
            Add(groupNameSection);
            Add(participantsSection);
            Add(friendsSection);
            
        }
        
        private OzGPC createGroupNameSection(OzGPC input) {
            
            OzGPC_Label label = new OzGPC_Label("Group name", true) {
                CSS = { Text = { FontSize = "16px" } }
            };
            label.CSSUpdate();
            
            OzGPC_List section = new OzGPC_List() {
                ItemDistance = "2px",
                CSS = { Box = { Width = "100%" } }
            };
            section.CSSUpdate();
            
            section.Add(label);
            section.Add(input);
            
            return section;
            
        }
        private OzGPC_TextBox createGroupNameInput() {
            OzGPC_TextBox input = new OzGPC_TextBox("", "") {
                CSS = { Box = { Width = "100%" }, Text = { FontSize = "20px" } }
            };
            input.CSSUpdate();
            return input;
        }
        /// <summary>
        /// Fills in the name and disables the input, so the name is shown but cannot be edited.
        /// </summary>
        protected void SetGroupName(string name) {
            _groupNameInput.Value = name;
            _groupNameInput.Enabled = false;
            _groupNameInput.Refresh();
        }
        protected string GetGroupName() {
            return _groupNameInput.Value;
        }
        
        private OzGPC createParticipantsSection(OzGPC participantList) {
            
            OzGPC_Label label = new OzGPC_Label("Participants", true) {
                CSS = { Text = { FontSize = "16px" } }
            };
            label.CSSUpdate();
            
            OzGPC_List section = new OzGPC_List() {
                ItemDistance = "2px",
                CSS = { 
                    Box = { 
                        Width = "100%",
                        MaxHeight = "30%"
                    } 
                }
            };
            section.CSSUpdate();
            
            section.Add(label);
            section.Add(participantList);
            
            return section;
            
        }
        
        private OzGPC_List createParticipantList() {
            OzGPC_List list = new OzGPC_List() {
                ItemDistance="4px",
                CSS = {
                    Box = {
                        Width = "100%",
                        AlignItems = BoxAlignItems.Flex_Start,
                        Flex = "1",
                        OverflowY = BoxOverflow.Auto
                    }
                }
            };
            list.CSSUpdate();
            return list;
        }
        /// <summary>
        /// Removes the first participant row whose Friend equals the given one by ==; the loop
        /// stops right after Remove, so the changed list is not enumerated further. With no
        /// matching row nothing changes.
        /// </summary>
        private void removeParticipantListItem(OzFriend friend) {
            foreach (OzGPC item in _participantList) {
                OzGPC_ParticipantListItem li = item as OzGPC_ParticipantListItem;
                if (li == null) continue;
                if (li.Friend == friend) {
                    _participantList.Remove(li, true);
                    _participantList.Refresh();
                    break;
                }
            }
        }
        
        /// <summary>
        /// Returns a new list in row order, which is the order friends were ticked, since new rows
        /// are always added at the end: ticking B then A gives [B, A]. After Dispose the
        /// participant list is null and an empty list is returned.
        /// </summary>
        public List<OzFriend> GetParticipants() {
            
            if (_participantList == null) {
                return new List<OzFriend>(0);
            }
            
            // Children that are not participant rows only count toward the capacity and are
            // skipped below.
            List<OzFriend> friendList = new List<OzFriend>(_participantList.Count);
            
            foreach (OzGPC item in _participantList) {
                OzGPC_ParticipantListItem li = item as OzGPC_ParticipantListItem;
                if (li == null) continue;
                friendList.Add(li.Friend);
            }
            
            return friendList;
            
        }

        private OzGPC createFriendsSection(OzGPC friendList) {
            
            OzGPC_Label label = new OzGPC_Label("Friends", true) {
                CSS = { Text = { FontSize = "16px" } }
            };
            label.CSSUpdate();
            
            OzGPC_List section = new OzGPC_List() {
                ItemDistance = "2px",
                CSS = {
                    Box = {
                        Width = "100%",
                        Flex = "1"
                    }
                }
            };
            section.CSSUpdate();

            section.Add(label);
            section.Add(friendList);

            return section;
            
        }

        private OzGPC_List createFriendList() {
            
            OzGPC_List list = new OzGPC_List() {
                ItemDistance="4px",
                CSS = {
                    Box = {
                        Width = "100%",
                        AlignItems = BoxAlignItems.Flex_Start,
                        Flex = "1",
                        OverflowY = BoxOverflow.Auto
                    }
                }
            };
            list.CSSUpdate();
            
            // Friends of the account as known to the client friendship manager, read once at
            // construction; the list is not rebuilt later.
            IEnumerable<OzFriend> friendsList = OzFriendshipManagerOfClient.Instance.GetFriendsOf(Account.ToFriend());
            
            // Sorts by Name, falling back to ConnectionID when Name is null or empty: a friend
            // named Bob and an unnamed one with ID c1 get the keys Bob and c1.
            List<OzFriend> orderedFriendsList = friendsList.OrderBy((f) => {
                return !string.IsNullOrEmpty(f.Name) ? f.Name : f.ConnectionID;
            }).ToList();
            
            foreach (OzFriend friend in orderedFriendsList) {
                
                // Virtual call made during base construction: an override runs before the subclass
                // constructor body, so it can rely only on state set here, such as Account and
                // Conversation.
                if (!IsFriendAllowedToList(friend)) {
                    continue;
                }
                
                OzGPC_FriendListItem li = new OzGPC_FriendListItem(friend);
                li.OnSelected += friendListItem_OnSelected;
                li.OnUnselected += friendListItem_OnUnselected;
                list.Add(li);
            }
            
            return list;
            
        }
        
        /// <summary>
        /// By default every friend is listed.
        /// </summary>
        protected virtual bool IsFriendAllowedToList(OzFriend friend) {
            return true;
        }
        
        /// <summary>
        /// Each tick adds a new participant row; the row goes away again through an untick or its
        /// own Remove button.
        /// </summary>
        private void friendListItem_OnSelected(object sender, OzFriend e) {
            OzGPC_ParticipantListItem li = new OzGPC_ParticipantListItem(e);
            li.OnRemoved += participantListItem_OnRemoved;
            _participantList.Add(li);
            _participantList.Refresh();
        }
        private void friendListItem_OnUnselected(object sender, OzFriend e) {
            removeParticipantListItem(e);
        }
        /// <summary>
        /// Raised by a row's Remove button: the row is removed and disposed, then the friend's
        /// checkbox is unticked so that ticking it again adds a fresh row.
        /// </summary>
        private void participantListItem_OnRemoved(object sender, OzFriend e) {
            OzGPC_ParticipantListItem li = sender as OzGPC_ParticipantListItem;
            if (li == null) return;
            _participantList.Remove(li, true);
            _participantList.Refresh();
            unselectFriendListItem(e);
        }
        /// <summary>
        /// Unticks the first friend row holding the same Friend and stops there.
        /// </summary>
        private void unselectFriendListItem(OzFriend friend) {
            foreach (OzGPC item in _friendList) {
                OzGPC_FriendListItem li = item as OzGPC_FriendListItem;
                if (li == null) continue;
                if (li.Friend == friend) {
                    li.Unselect();
                    break;
                }
            }
        }
        
        public override void Dispose() {
            
            // Checked before and inside the SYNC lock so that concurrent Dispose calls release the
            // children once.
            if (IsDisposed) return;
            
            lock (SYNC) {
                
                if (IsDisposed) return;
                
                disposeGroupNameInput();
                disposeParticipantList();
                disposeFriendList();
                
                base.Dispose();
                
            }
        }
        
        private void disposeGroupNameInput() {
            if (_groupNameInput == null) return;
            _groupNameInput.Dispose();
            _groupNameInput = null;
        }
        private void disposeParticipantList() {
            if (_participantList == null) return;
            // Handlers are detached from every row before the list itself is disposed.
            foreach (OzGPC item in _participantList) {
                OzGPC_ParticipantListItem li = item as OzGPC_ParticipantListItem;
                if (li == null) continue;
                li.OnRemoved -= participantListItem_OnRemoved;
            }
            _participantList.Dispose();
            _participantList = null;
        }
        private void disposeFriendList() {
            if (_friendList == null) return;
            foreach (OzGPC item in _friendList) {
                OzGPC_FriendListItem li = item as OzGPC_FriendListItem;
                if (li == null) continue;
                li.OnSelected -= friendListItem_OnSelected;
                li.OnUnselected -= friendListItem_OnUnselected;
            }
            _friendList.Dispose();
            _friendList = null;
        }
        
        /// <summary>
        /// Participant row: the friend's label and a Remove button whose click raises OnRemoved
        /// with this row as sender and its Friend as data.
        /// </summary>
        private class OzGPC_ParticipantListItem : OzGPC_List
        {
            public readonly OzFriend Friend;
            
            private OzGPC_Button _removeBtn;

            public event EventHandler<OzFriend> OnRemoved;
            
            public OzGPC_ParticipantListItem(OzFriend friend) {
                
                Friend = friend;
                
                Orientation = OzListItemType.Horizontal;
                CSS.Box.Width = "100%";
                CSSUpdate();

                OzGPC_FriendLabel label = new OzGPC_FriendLabel(friend) {
                    CSS = {
                        Box = {
                            Width = "100%"
                        }
                    }
                };
                label.CSSUpdate();
                
                _removeBtn = new OzGPC_Button("Remove");
                _removeBtn.JS.OnClick += removeBtn_OnClick;
                
                Add(label);
                Add(_removeBtn);
                
            }
            
            private void removeBtn_OnClick(object sender, OzAjaxUpdateArgs e) {
                // The editor uses the sender to find the row to remove and the Friend to untick.
                OnRemoved.Raise(this, Friend);
            }
            
            public override void Dispose() {
                if (IsDisposed) return;
                lock (SYNC) {
                    if (IsDisposed) return;
                    if (_removeBtn != null) {
                        if (_removeBtn.JS != null) {
                            _removeBtn.JS.OnClick -= removeBtn_OnClick;
                        }
                        _removeBtn.Dispose();
                        _removeBtn = null;
                    }
                    base.Dispose();
                }
            }
        }
        /// <summary>
        /// Friend row: the friend's label and a checkbox whose value changes are turned into
        /// OnSelected or OnUnselected.
        /// </summary>
        private class OzGPC_FriendListItem : OzGPC_List
        {
            public readonly OzFriend Friend;
            
            private OzGPC_CheckBox _selectedCb;
            
            public event EventHandler<OzFriend> OnSelected;
            public event EventHandler<OzFriend> OnUnselected;
            
            public OzGPC_FriendListItem(OzFriend friend) {

                this.Friend = friend;

                this.Orientation = OzListItemType.Horizontal;
                this.CSS.Box.Width = "100%";
                this.CSSUpdate();

                OzGPC_FriendLabel label = new OzGPC_FriendLabel(friend) {
                    CSS = {
                        Box = {
                            Width = "100%"
                        }
                    }
                };
                label.CSSUpdate();

                _selectedCb = new OzGPC_CheckBox();
                _selectedCb.OnInputValueChanged += selectedCb_OnInputValueChanged;

                this.Add(label);
                this.Add(_selectedCb);
            }
            
            /// <summary>
            /// Unticks the checkbox and refreshes it so the page shows the change.
            /// </summary>
            public void Unselect() {
                _selectedCb.UnCheck(false, null);
                _selectedCb.Refresh();
            }
            
            private void selectedCb_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<bool> e) {
                // e.Item holds the checkbox's new value: true raises OnSelected, false raises
                // OnUnselected, each with this row's Friend.
                if (e.Item) {
                    OnSelected.Raise(this, Friend);
                } else {
                    OnUnselected.Raise(this, Friend);
                }
            }
            
            public override void Dispose() {
                if (IsDisposed) return;
                lock (SYNC) {
                    if (IsDisposed) return;
                    if (_selectedCb != null) {
                        _selectedCb.OnInputValueChanged -= selectedCb_OnInputValueChanged;
                        _selectedCb.Dispose();
                        _selectedCb = null;
                    }
                    base.Dispose();
                }
            }
        }
    }
}
