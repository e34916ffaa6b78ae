/*
 * A two-pane chat window in a vertical splitter: the left pane holds a status header and the
 * conversation list, the right pane a participant header and the conversation view. A footer of
 * buttons serves narrow screens. Choosing a conversation does nothing in the mobile embedded
 * browser. In the CefSharp browser it opens the conversation in a browser window, and otherwise it
 * fills the right pane. The client script reports the screen width through client actions.
 * Crossing MinScreenWidth toggles _mobile, which switches between a 50/50 split and a single pane
 * chosen by _currentPage.
 */
using System;
using System.Collections.Generic;

namespace Ozeki {
	/// <summary>
	/// Carries a user and a conversation; both can only be set through the constructor.
	/// </summary>
	public class OzChatConversationSelectedArgs : EventArgs {
		public OzFriend User { get; private set; }
		public OzConversation Conversation { get; private set; }
		public OzChatConversationSelectedArgs(OzFriend user, OzConversation conversation) {
			User = user;
			Conversation = conversation;
		}
	}

	public class OzGPC_ChatWindow : OzGPC_List {
		private enum ActualPage : byte{
			Friend_List,
			Conversation_Window
		}

		// Members
		private OzFriend _myself;
		private OzGPC_ChatClientConversationList _conversationList;
		private OzGPC_SplitContainer _splitter;
		private OzGPC_List _leftPanel;
		private OzGPC_List _rightPanel;
		private OzGPC_List _rightHeader;
		private OzGPC_List _conversationParticipantsHeader;
		private OzGPC_Container _conversationWindow;
		private OzGPC_List _footer;
		private OzGPC_Button _friendListButton;
		private OzGPC_Button _conversationButton;

		/// <summary>
		/// Decides which single pane is shown when the window turns narrow; the footer buttons and
		/// conversation selection on narrow screens update it.
		/// </summary>
		private ActualPage _currentPage = ActualPage.Friend_List;

		/// <summary>
		/// A reported width below this value counts as mobile. The same value is passed to the
		/// client script in OnLoad.
		/// </summary>
		private const int MinScreenWidth = 767;
		private bool _mobile = false;

		// Get methods

		protected override List<OzHtmlHead> HeadElements() {
			List<OzHtmlHead> lst = base.HeadElements();
			lst.Add(new OzHtmlHead_Script("ChatWindow.js"));
			return lst;
		}

		// Methods

		// For Mobile versions
		private void FriendListButton_OnClick(object sender, OzAjaxUpdateArgs e) {
			showFriendList();
		}

		private void ConversationButton_OnClick(object sender, OzAjaxUpdateArgs e) {
			showConversation();
		}

		/// <summary>
		/// A separator size of 0 and ranges {0, 100} give the whole width to the second pane;
		/// showFriendList does the reverse.
		/// </summary>
		private void showConversation() {
			_currentPage = ActualPage.Conversation_Window;
			_splitter.SetSeparatorSize(1, 0);
			_splitter.SetRanges(new int[] { 0, 100 }, true);
		}

		private void showFriendList() {
			_currentPage = ActualPage.Friend_List;
			_splitter.SetSeparatorSize(1, 0);
			_splitter.SetRanges(new int[] { 100, 0 }, true);
		}

		/// <summary>
		/// Restores the 5px separator that createSplitter sets and splits the width evenly.
		/// </summary>
		private void showAll() {
			_splitter.SetSeparatorSize(1, 5);
			_splitter.SetRanges(new int[] { 50, 50 }, true);
		}

		/// <summary>
		/// For the embedded browser every Contents entry after the first is removed. This is
		/// permanent for this instance, since nothing adds them back.
		/// </summary>
		public override void IndexB(OzHttpRequestParams r) {
			if (r.Session.IsOurEmbeddedBrowser()) {
				if (_splitter.Contents.Count > 1)
                    _splitter.Contents.RemoveRange(1, _splitter.Contents.Count - 1);
			}
			base.IndexB(r);
		}

		private void HideContent(OzGPC ozgpc) {
			ozgpc.CSS.Box.Display = BoxDisplay.None;
			ozgpc.CSSUpdate();
		}

		// Constructor
		public OzGPC_ChatWindow(OzFriend user) {
			Initalize(user);
		}

		/// <summary>
		/// The order is needed: the panels must exist before createSplitter places them. The footer
		/// must exist before OnLoad reads _footer.ID.
		/// </summary>
		private void Initalize(OzFriend user) {
			_myself = user;

			// Creating
			createFooter();
			createLeftPanel();
			createRightPanel();
			createSplitter();

			// Filling
			Add(_splitter);
			Add(_footer);

			// Setup
			setCSSStyles();
			// The script receives this window's ID, the footer ID and the threshold, e.g.
			// "ChatGetScreenWidth('<id>', '<footerId>', '767'); ".
			OnLoad = "ChatGetScreenWidth('" + ID + "', '" + _footer.ID + "', '" + MinScreenWidth.ToString() + "'); ";
			_currentPage = ActualPage.Friend_List;
		}

		private void setCSSStyles() {
			CSS.Box.Flex = "1";
			CSS.Box.Width = "100%";
			CSS.Box.Height = "100%";
			CSSUpdate();
		}

		private void createLeftPanel() {
			// Creating current user list
			createFriendList();

			// Creating top header
			OzGPC_ChatUserStatusHeader ourUser = new OzGPC_ChatUserStatusHeader(_myself);

			// Creating left panel
			_leftPanel = new OzGPC_List {
				ItemDistance = "0"
			};
			_leftPanel.Add(ourUser);
			_leftPanel.Add(_conversationList);
			_leftPanel.CSS.Box.Width = "100%";
			_leftPanel.CSSUpdate();
		}

		private void createFriendList() {
			_conversationList = new OzGPC_ChatClientConversationList(_myself);
			_conversationList.OnConversationSelected += conversationList_OnConversationSelected;
		}

		private void createRightPanel() {
			createConversationParticipantsHeader();
			createConversationWindow();

			// Create conversation process header
			_rightHeader = new OzGPC_List {
				Orientation = OzListItemType.Horizontal
			};
			_rightHeader.Add(_conversationParticipantsHeader);
			_rightHeader.CSS.Box.Width = "100%";
			_rightHeader.Class = "full-header";
			_rightHeader.CSSUpdate();

			// Create right panel
			_rightPanel = new OzGPC_List();
			_rightPanel.Add(_rightHeader);
			_rightPanel.Add(_conversationWindow);
			_rightPanel.CSS.Box.Width = "100%";
			_rightPanel.CSSUpdate();
		}

		private void createConversationParticipantsHeader() {
			_conversationParticipantsHeader = new OzGPC_List {
				Orientation = OzListItemType.Horizontal
			};
			_conversationParticipantsHeader.CSS.Box.Width = "100%";
			_conversationParticipantsHeader.CSSUpdate();
		}

		private void createConversationWindow() {
			_conversationWindow = new OzGPC_Container();
			_conversationWindow.CSS.Box.Display = BoxDisplay.Block;
			_conversationWindow.CSS.Box.Flex = "1";
			_conversationWindow.CSS.Box.Width = "100%";
			_conversationWindow.CSSUpdate();
		}

		private void createSplitter() {
			// The left panel goes into slot 1 and the right into slot 2. The right one is kept at
			// least 330 wide in the split view.
			_splitter = new OzGPC_SplitContainer(1, OzOrientation.Vertical);
			_splitter.SetSeparatorSize(index: 1, size: 5);
			_splitter.SetContent(1, _leftPanel);
			_splitter.SetContent(2, _rightPanel);
			_splitter.SetMinRange(2, 330);
			_splitter.CSS.Box.Width = "100%";
			_splitter.CSSUpdate();
		}

		private void createFooter() {
			// Create elements
			_friendListButton = new OzGPC_Button("Friends");
			_friendListButton.Class = "OzBlueControlButton OzControlButton";
			_friendListButton.JS.OnClick += FriendListButton_OnClick;

			_conversationButton = new OzGPC_Button("Conversation");
			_conversationButton.Class = "OzBlueControlButton OzControlButton";
			_conversationButton.JS.OnClick += ConversationButton_OnClick;

			// Put them to footer
			_footer = new OzGPC_List {
				Orientation = OzListItemType.Horizontal
			};
			_footer.AddItems(_friendListButton, _conversationButton);
		}

		/// <summary>
		/// Detaches the handlers attached in createFriendList and createFooter before the base
		/// disposal.
		/// </summary>
		public override void Dispose() {
			if (IsDisposed)
				return;
			lock (SYNC) {
				if (IsDisposed)
					return;

				if (_conversationList != null) {
					_conversationList.OnConversationSelected -= conversationList_OnConversationSelected;
				}
				if (_friendListButton != null) {
					_friendListButton.JS.OnClick -= FriendListButton_OnClick;
				}
				if (_conversationButton != null) {
					_conversationButton.JS.OnClick -= ConversationButton_OnClick;
				}
				base.Dispose();
			}
		}

		/// <summary>
		/// In the CefSharp browser the script that opens the conversation URL is sent with the
		/// current response and this window stays unchanged. Otherwise the header, button caption
		/// and right-pane view are rebuilt. On narrow screens the window also switches to the
		/// conversation pane before Refresh.
		/// </summary>
		private void conversationList_OnConversationSelected(object sender, OzEventArgs<OzAjaxUpdateArgs, OzConversation> e) {
			OzAjaxUpdateArgs r = e.Item1;
			OzConversation conv = e.Item2;
			if (r.Session.IsOurMobileEmbeddedBrowser())
				return;
			else if (r.Session.IsOurCefSharpBrowser()) {
				string hostURL = OzDesktopBrowser.GetConversationURL(conv);
				r.Response.ExecuteInCurrentResponse(new OzBCM_OpenBrowser(hostURL).EncodeToJS());
				return;
			}

			updateConversationHeader(conv);
			updateConversationButtonCaption(conv);
			_conversationWindow.Content = OzGPC_Conversation.CreateView(_myself, conv, "", false);
			if (_mobile)
				showConversation();
			Refresh();
		}

		/// <summary>
		/// Replaces any earlier participant label with one for the newly selected conversation.
		/// </summary>
		private void updateConversationHeader(OzConversation conv) {
			if (_conversationParticipantsHeader != null) {
				_conversationParticipantsHeader.Clear(false);
			}
			// Create chat with user header
			_conversationParticipantsHeader.Add(new OzGPC_ConversationLabel(_myself, conv));
		}

		/// <summary>
		/// Removing the Display property undoes the None set in OnClientActionReceived, so the
		/// button appears once a conversation is open.
		/// </summary>
		private void updateConversationButtonCaption(OzConversation conv) {
			_conversationButton.Label = conv.GetDisplayName(_myself);
			_conversationButton.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
			_conversationButton.CSSUpdate();
		}

		public override void OnClientActionReceived(OzHttpRequestParams request) {

			if (_conversationWindow.Content == null) {
				_conversationButton.CSS.Box.Display = BoxDisplay.None;
				_conversationButton.RefreshStyle();
			}

			string width;
			if (request.RequestParamList.TryGetValue("width", out width)) {
				double res = Convert.ToDouble(width);
				// Only a crossing acts. Reporting 500 while wide sets mobile, shows the pane named
				// by _currentPage and shows the footer. Reporting 1024 while mobile restores the
				// split and hides the footer. Repeated widths on the same side change nothing.
				if (res < MinScreenWidth && !_mobile) {
					_mobile = true;

					// To resolve Conversation header flex problem
					if (_splitter.Contents.Count > 2) {
						_splitter.SetMinRange(1, 120);
						_splitter.SetMinRange(2, 0);
					}

					switch (_currentPage) {
						case ActualPage.Friend_List:
							showFriendList();
							break;

						case ActualPage.Conversation_Window:
							showConversation();
							break;
					}
					_footer.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
					_footer.RefreshStyle();
				} else if (res >= MinScreenWidth && _mobile) {

					_mobile = false;

					// To resolve Conversation header flex problem
					if (_splitter.Contents.Count > 2) {
						_splitter.SetMinRange(1, 356);
						_splitter.SetMinRange(2, 330);
					}

					_footer.CSS.Box.Display = BoxDisplay.None;
					_footer.RefreshStyle();
					showAll();
				}
			}
		}
	}
}
