/*
 * Renders a conversation's messages as chat balloons, with date headers between days, and keeps
 * that rendering in step with the conversation. Consecutive messages from the same sender in the
 * same minute share one balloon. The constructor loads the newest page of up to 50 messages and
 * then subscribes to the message collection. Added, deleted and updated messages change both the
 * server-side item list and, once IndexB has stored the session, the opened page through
 * JavaScript sent over the socket. Scrolling to the top loads older pages in front. _lastMessage
 * is the shared state that drives grouping and date headers, and paging swaps it out while it
 * builds older pages.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Base;

namespace Ozeki {
	public partial class OzGPC_BalloonList : OzGPC_List {
		OzConversation Conversation;
		/// <summary>
		/// The most recently placed message. canAppendToLastBalloon and IsDateHeaderRequired
		/// compare each new message against it, so it must match the bottom of the list being
		/// built.
		/// </summary>
		protected OzMessage _lastMessage;
        /// <summary>
        /// When true, no view reports are created and no MessageViewed calls are emitted.
        /// </summary>
        bool _isReadOnly;
        OzFriend MySelf;
		/// <summary>
		/// Index in Conversation.Messages of the oldest loaded message. A value of -1 tells
		/// LoadChatMessages to compute it from the end of the conversation.
		/// </summary>
		public int MessageDisplay_Start;
		/// <summary>
		/// Number of messages the next page query takes, starting at MessageDisplay_Start.
		/// </summary>
		public int MessageDisplay_Count;
		const int PageLength = 50;
		/// <summary>
		/// Latched true once no older messages remain; ScrollTop then returns at once without
		/// querying.
		/// </summary>
		bool _isAtTop;
        readonly object _removeMessagesFromGuiSync = new object();
		/// <summary>
		/// Used only to number the debug log lines, starting from 1.
		/// </summary>
		int messageCount = 1;
        /// <summary>
        /// Stays false until IndexB runs. Until then, new balloons only update the item list and no
        /// JavaScript is pushed.
        /// </summary>
        bool conversationDisplayed;
        OzHttpSession _session;

        /// <summary>
        /// The fields are set before LoadChatMessages reads them. The existing messages load with
        /// isExecute false, so no JavaScript is sent, and only afterwards is the control subscribed
        /// to new-message events.
        /// </summary>
        public OzGPC_BalloonList(OzConversation conversation, OzFriend mySelf, bool isReadonly) {
			ItemDistance = "5px";
			AddClass("ChatWindow");
            // The bool is lowercased so it becomes a JavaScript true or false literal in the
            // client call.
            OnLoad = "BalloonListOnLoad('" + ID + "', " + isReadonly.ToString().ToLower() + "); ";
            _isReadOnly = isReadonly;
			Conversation = conversation;
            MySelf = mySelf;
            // A start of -1 makes LoadChatMessages place the window at the newest messages.
            MessageDisplay_Start = -1;
			MessageDisplay_Count = PageLength;
			LoadChatMessages();
			subscribeConversation();
            SocketLinkEnabled = true;
		}

		/// <summary>
		/// Extends the base head elements with the scripts and stylesheets this chat view loads in
		/// the page.
		/// </summary>
		protected override List<OzHtmlHead> HeadElements() {
			List<OzHtmlHead> headList = base.HeadElements();
			headList.Add(new OzHtmlHead_Script("EncryptWorker.js"));
			headList.Add(new OzHtmlHead_Script("DecryptWorker.js"));
			headList.Add(new OzHtmlHead_Script("MsgDecryptWorker.js"));
			headList.Add(new OzHtmlHead_Script("Conversation.js"));
			headList.Add(new OzHtmlHead_Script("sjcl.js"));
			headList.Add(new OzHtmlHead_Script("ContextMenu.js"));
			headList.Add(new OzHtmlHead_CSS("Conversation.css"));
			headList.Add(new OzHtmlHead_CSS("ChatMessage.css"));
			headList.Add(new OzHtmlHead_CSS("ChatBalloon.css"));
			headList.Add(new OzHtmlHead_CSS("ChatDateHeader.css"));
			headList.Add(new OzHtmlHead_CSS("ContextMenu.css"));
			headList.Add(new OzHtmlHead_CSS("DeliveryProgressIndicator.css"));
			return headList;
		}

		public void Clear(bool dispose = false, bool refresh = true) {
			Clear(dispose);
			if (refresh) Refresh();
		}
		/// <summary>
		/// Hides the base Clear so that clearing this list also refreshes the control.
		/// </summary>
		public new void Clear(bool dispose = false) {
			base.Clear(dispose);
			Refresh();
		}

		/// <summary>
		/// Handles a scroll to the top. It moves the window one page back, builds those balloons in
		/// a detached list, inserts them in front and sends their HTML to PrependToConversation. A
		/// true result means there is nothing older.
		/// </summary>
		public bool ScrollTop(OzHttpRequestParams request) {
			if (_isAtTop)
				return true;
			int conversationMessageCount = Conversation.Messages.Count;
			int displayedMessageCount = getDisplayedMessageCount();

			if (isAtScrollTop(conversationMessageCount, displayedMessageCount))
				return true;

			calculateNextStartAndCount(conversationMessageCount);
			OzGPC_List li = createMessageListToInsert();
			string serializedJSON = OzSerialize.SerializeJsonToString(InsertMessageList_ReturnHtml(li));
			request.Response.ExecuteInCurrentResponse("PrependToConversation('" + ID + "', " + serializedJSON + ");");
			// This can still be false after the last page loads; for example, if Start goes from
			// 30 to 0, the next call then sees Start 0 and reports the top.
			return _isAtTop;
		}

		/// <summary>
		/// Latches _isAtTop when the conversation holds fewer than one page, when every message is
		/// already shown, or when the oldest loaded index is 0. For example, with 40 messages this
		/// is true at once.
		/// </summary>
		bool isAtScrollTop(int totalMessageCount, int displayedMessageCount) {
			if (_isAtTop)
				return true;
			if (totalMessageCount < PageLength) {
				_isAtTop = true;
				return true;
			}
			if (totalMessageCount == displayedMessageCount) {
				_isAtTop = true;
				return true;
			}
			if (MessageDisplay_Start == 0) {
				_isAtTop = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sums the messages of every balloon in a snapshot of the items; date headers are skipped
		/// by the type filter.
		/// </summary>
		int getDisplayedMessageCount() {
			int displayedMessageCount = 0;
			foreach (OzGPC_ChatBalloonOfMessages item in ItemsCopy.OfType<OzGPC_ChatBalloonOfMessages>()) {
				if (item.Messages != null) {
					displayedMessageCount += item.Messages.Count;
				}
			}
			return displayedMessageCount;
		}

		/// <summary>
		/// Moves the window one page back, clamped at 0. For example, Start 120 becomes Start 70
		/// with Count 50, and Start 30 becomes Start 0 with Count 30.
		/// </summary>
		void calculateNextStartAndCount(int totalMessageCount) {
			int nextStart = MessageDisplay_Start;
			int nextCount = PageLength;
			if (nextStart < nextCount) {
				nextCount = nextStart;
			}
			MessageDisplay_Start = nextStart - nextCount;
			MessageDisplay_Count = nextCount;
		}

		/// <summary>
		/// _lastMessage is cleared so grouping and date headers start fresh for the older page. It
		/// is then restored so that live messages keep comparing against the newest message shown.
		/// </summary>
		OzGPC_List createMessageListToInsert() {
			OzMessage temp_lastMessage = _lastMessage;
			_lastMessage = null;
			OzGPC_List li = new OzGPC_List();
			List<OzMessage> messageList = Conversation.Messages.Select().Limit(MessageDisplay_Start, MessageDisplay_Count).Query();

			// An empty page means nothing older exists, so ScrollTop will report the top.
			if (messageList.Count() == 0) {
				_isAtTop = true;
			}
			foreach (OzMessage message in messageList) {
				// Balloons go into the detached list with no JavaScript sent; ScrollTop sends
				// their HTML in one prepend call.
				AddMessageBalloon(message, false, li);
			}
			_lastMessage = temp_lastMessage;
			return li;
		}

		/// <summary>
		/// Walks the detached list backwards and inserts each item at index 0, which keeps the
		/// original order at the front. For example, items [header, b1, b2] are inserted as b2, b1,
		/// header, and the returned HTML list is [b2, b1, header]. Items with empty HTML are
		/// neither inserted nor returned.
		/// </summary>
		List<string> InsertMessageList_ReturnHtml(OzGPC_List items) {
			List<string> htmlElementList = new List<string>();
			for (int i = items.Count - 1; i >= 0; i--) {
				var item = items[i];
				string html = item.GetHTML(null);
				if (!string.IsNullOrEmpty(html)) {
					Insert(0, item, "auto", "auto");
					htmlElementList.Add(html);
				}
			}
			return htmlElementList;
		}

		/// <summary>
		/// Raised for every new balloon, including those built during the initial load and during
		/// paging.
		/// </summary>
		public event EventHandler<OzEventArgs<OzGPC_ChatBalloonOfMessages>> OnChatBalloonCreated;
		void CallOnChatBalloonCreated(OzGPC_ChatBalloonOfMessages balloon) {
			OnChatBalloonCreated.Raise(this, new OzEventArgs<OzGPC_ChatBalloonOfMessages>(balloon));
		}
		/// <summary>
		/// Raised with true or false from the OnFocused and OnBlured client actions.
		/// </summary>
		public event EventHandler<OzEventArgs<bool>> OnFocusChanged;
		public void CallOnFocusChanged(bool focused) {
			OnFocusChanged.Raise(this, new OzEventArgs<bool>(focused));
		}
		/// <summary>
		/// Unsubscribes first so that conversation events no longer reach a disposed control.
		/// </summary>
		public override void Dispose() {
			unsubscribeFromConveration();
			base.Dispose();
		}
        /// <summary>
        /// Stores the session used for socket pushes. From now on, added messages also send
        /// JavaScript to the browser.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r) {
            _session = r.Session;
            conversationDisplayed = true;
        }

		void sendToOpenedBrowser(string html) {
			if (!Socket.Execute(html, _session)) {
                // if execution of the JS is not successful e.g. websocket connection cannot reach the client browser
                // refresh the gui to see the latest updates
				Refresh();

			}
		}

		/// <summary>
		/// Dispatches on the ca request parameter; a missing parameter or an unknown value is
		/// ignored.
		/// </summary>
		public override void OnClientActionReceived(OzHttpRequestParams request) {
			string caValue;
			if (request.RequestParamList.TryGetValue("ca", out caValue)) {
				switch (caValue) {
					case "ScrollTop": {
						// An empty text is passed when older messages may still exist.
						string message = ScrollTop(request) ? "No more messages" : string.Empty;
						request.Response.ExecuteInCurrentResponse("RemoveMessagesLoadingHeader('" + message + "');");
						break;
					}
					case "MessageViewed": {
						CreateViewReport();
						break;
					}
                    case "OnFocused":
                        CallOnFocusChanged(true);
                        break;
                    case "OnBlured":
                        CallOnFocusChanged(false);
                        break;
                    default:
						break;
				}
			}
		}
		/// <summary>
		/// Reports the conversation as viewed by MySelf. This is skipped in read-only mode or when
		/// there is no conversation.
		/// </summary>
		protected void CreateViewReport() {
			if (_isReadOnly)
				return;
			if (Conversation == null)
				return;
			Conversation.CreateViewReport_ViewedOnGUI(MySelf);
		}

		/// <summary>
		/// Must stay paired with unsubscribeFromConveration, which Dispose calls.
		/// </summary>
		void subscribeConversation() {
			Conversation.Messages.OnItemAdded += Messages_OnItemAdded;
			Conversation.Messages.OnItemDeleted += Messages_OnItemDeleted;
			Conversation.Messages.OnItemUpdateWithReason += Messages_OnItemUpdateWithReason;
			Conversation.Messages.OnItemCountChanged += Messages_OnItemCountChanged;
		}

		void unsubscribeFromConveration() {
			if (Conversation == null)
				return;
			if (Conversation.Messages == null)
				return;
			Conversation.Messages.OnItemAdded -= Messages_OnItemAdded;
			Conversation.Messages.OnItemDeleted -= Messages_OnItemDeleted;
			Conversation.Messages.OnItemUpdateWithReason -= Messages_OnItemUpdateWithReason;
			Conversation.Messages.OnItemCountChanged -= Messages_OnItemCountChanged;
		}

		/// <summary>
		/// Live additions use the default isExecute of true, so they reach the opened page.
		/// </summary>
		protected virtual void Messages_OnItemAdded(object sender, OzEventArgs<OzMessage> e) {
			AddMessage(e.Item);
		}

		/// <summary>
		/// Tags the message with the conversation ID before building its balloon. Any exception is
		/// logged here and does not propagate to the event raiser.
		/// </summary>
		void AddMessage(OzMessage message, bool isExecute = true) {
			try {
				OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Debug, messageCount++ + ". message added to conversation hosted by " + MySelf.ToString());
				message.Tags.AddTag("Conversation", Conversation.ID);

				AddMessageBalloon(message, isExecute);
			} catch (Exception ex) {
				OzLoggerAdvanced.LogException(OzLogger.DefaultLogSource, ex, "An error occured ");
			}
		}

		/// <summary>
		/// list defaults to this control, and paging passes a detached list. In both cases
		/// _lastMessage moves to this message so that the next one groups against it.
		/// </summary>
		void AddMessageBalloon(OzMessage message, bool isExecute, OzGPC_List list = null) {
			if (list == null)
				list = this;

			if (canAppendToLastBalloon(message, list)) {
				appendToLastMessageBalloon(message, isExecute, list);

			} else {
				createNewChatBalloon(message, isExecute, list);
			}
			_lastMessage = message;
		}

		/// <summary>
		/// Groups only when the list ends with a message balloon and the previous message has the
		/// same connection, address, station and from-label in the same calendar minute. For
		/// example, 10:15:00 and 10:15:59 share a balloon, but 10:15:59 and 10:16:00 do not.
		/// </summary>
		private bool canAppendToLastBalloon(OzMessage message, OzGPC_List list) {
			if (list.Count == 0)
				return false;
			if (!(list.Last() is OzGPC_ChatBalloonOfMessages))
				return false;
			if (_lastMessage == null)
				return false;
			if (_lastMessage.FromConnection != message.FromConnection)
				return false;
			if (_lastMessage.FromAddress != message.FromAddress)
				return false;
			if (_lastMessage.FromStation != message.FromStation)
				return false;
			if (_lastMessage.CreateDate.Minute != message.CreateDate.Minute)
				return false;
			if (_lastMessage.CreateDate.Hour != message.CreateDate.Hour)
				return false;
			if (_lastMessage.CreateDate.Day != message.CreateDate.Day)
				return false;
			if (_lastMessage.CreateDate.Month != message.CreateDate.Month)
				return false;
			if (_lastMessage.CreateDate.Year != message.CreateDate.Year)
				return false;
			if (OzGPC_ChatBalloonOfMessages.GetFromLabel(_lastMessage) != OzGPC_ChatBalloonOfMessages.GetFromLabel(message))
				return false;
			if (list.Count == 0)
				return false;
			return true;
		}

		/// <summary>
		/// Reacts only when the conversation has become empty, and then clears every item.
		/// </summary>
		void Messages_OnItemCountChanged(object sender, EventArgs e) {
			if (Conversation.Messages.Count > 0)
				return;
			Clear(false, true);
		}

		/// <summary>
		/// Clearing _lastMessage after removing that message forces the next message into a new
		/// balloon, and its date header check then compares with today.
		/// </summary>
		protected void Messages_OnItemDeleted(object sender, OzEventArgs<OzMessage> e) {
			if (IsDisposed || Count == 0) return;
			removeMessageFromGui(e.Item);
			if (_lastMessage == e.Item)
				_lastMessage = null;
		}

		/// <summary>
		/// The lock serializes removals. Any failure falls back to a full rebuild: all items are
		/// cleared and disposed, the window is reset to the newest page, messages are reloaded and
		/// the control is refreshed.
		/// </summary>
		void removeMessageFromGui(OzMessage message) {
			lock (_removeMessagesFromGuiSync) {
				try {
					doRemoveMessageFromGui(message);
				} catch (Exception) {
					Clear(true, false);
					MessageDisplay_Start = -1;
					MessageDisplay_Count = PageLength;
					LoadChatMessages();
					Refresh();
				}
			}
		}

		void doRemoveMessageFromGui(OzMessage message) {
			// The balloons are copied to a list first because Remove changes this list during the
			// loop. Only the first balloon that holds the message is handled.
			foreach (OzGPC_ChatBalloonOfMessages balloon in this.Where(x => x is OzGPC_ChatBalloonOfMessages).Cast<OzGPC_ChatBalloonOfMessages>().ToList()) {
				int index = balloon.Messages.IndexOf(message);
				//safely remove message GUI of the chat balloon.
				if (index != -1) {
					//if it was the last item of the balloon, then we remove the whole balloon
					if (balloon.Messages.Count == 1) {
						Remove(balloon);
						ExecuteInAllBrowsers("RemoveUnnecessaryDateHeaders();");
						Refresh();
						return;
					}

					balloon.Messages.RemoveAt(index);
					OzGPC_List messageItemsGPC = balloon.ChatBalloon.Content as OzGPC_List;
					if (messageItemsGPC == null)
						return;
					// The same index is used for the content list, which relies on it holding one
					// item per message in the same order.
					messageItemsGPC.RemoveAt(index);
					messageItemsGPC.Refresh();
					return;
				}
			}
		}

		/// <summary>
		/// Adds a date header item to the list ahead of the balloon that follows. It returns the
		/// JavaScript that appends the header's HTML-encoded markup in the page; the JavaScript is
		/// empty when no header is needed.
		/// </summary>
		bool appendDateHeader(OzMessage message, OzGPC_List list, out string JS_ToAppend) {
			JS_ToAppend = "";
			bool isDateHeaderRequired = IsDateHeaderRequired(message);

			if (!isDateHeaderRequired)
				return false;

			OzGPC_ChatDateHeader dateHeader = new OzGPC_ChatDateHeader(message.CreateDate);
			string dateHeader_html = dateHeader.GetHTML(null);
			JS_ToAppend = " AppendToList('" + ID + "', '" + OzHttpUtility.HtmlEncode(dateHeader_html) + "'); ";
			list.Add(dateHeader);
			return true;
		}

		/// <summary>
		/// If there is a previous message, a header is needed when the calendar day differs. For
		/// example, 23:59 on the 3rd followed by 00:01 on the 4th gets a header. Without a previous
		/// message, as at the start of a load or page, a header is needed unless the message is
		/// from today.
		/// </summary>
		bool IsDateHeaderRequired(OzMessage message) {
			int localYear = message.CreateDate.Year;
			int localMonth = message.CreateDate.Month;
			int localDay = message.CreateDate.Day;
			if (_lastMessage != null) {
				if (_lastMessage.CreateDate.Year != localYear || _lastMessage.CreateDate.Month != localMonth || _lastMessage.CreateDate.Day != localDay) {
					return true;
				}
			}
			DateTime CurrentDateTime = OzDateTime.Now;
			if (_lastMessage == null) {
				if (CurrentDateTime.Year != localYear || CurrentDateTime.Month != localMonth || CurrentDateTime.Day != localDay) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Puts a date header before the new balloon when the day changed (its JS for the opened
		/// page comes back in dateHeaderJSCommand) and tells the side of the balloon: right for
		/// the messages of MySelf, left for the others'.
		/// </summary>
		bool isHeaderNeeded(OzMessage message, OzGPC_List list, out string dateHeaderJSCommand, out OzGPC_ChatBalloon.ArrowDirection arrow) {
			// The side depends on the connection alone, so the station and address play no part.
			arrow = message.FromConnection == MySelf.ConnectionID ? OzGPC_ChatBalloon.ArrowDirection.Right : OzGPC_ChatBalloon.ArrowDirection.Left;
			return appendDateHeader(message, list, out dateHeaderJSCommand);
		}

		/// <summary>
		/// The date header enters the list before the balloon, keeping the header-then-balloon
		/// order. The balloon is always added. JavaScript is sent only for live messages after
		/// IndexB has run, in this order: date header, append, viewed report, stop typing.
		/// </summary>
		private void createNewChatBalloon(OzMessage message, bool isExecute, OzGPC_List list) {
			bool headerNeeded;
			string dateHeaderJSCommand;
			OzGPC_ChatBalloon.ArrowDirection arrow;

			headerNeeded = isHeaderNeeded(message, list, out dateHeaderJSCommand, out arrow);
		

			OzGPC_ChatBalloonOfMessages chatBalloon_gpc = createBalloon(message, arrow, headerNeeded);
			chatBalloon_gpc.AppendMessage(message);

			string JS_ToAppend_Html = chatBalloon_gpc.GetHTML(null); ;
			// Called before the send check because it also updates the balloon's OnLoad.
			string JS_MessageViewedCommand = createMessageViewedJS(chatBalloon_gpc);
			list.Add(chatBalloon_gpc);
			if (!isExecute || !conversationDisplayed) {
				return;
			}
			string JS_Command_AppendToConversation = createJS_AppendToConversation(JS_ToAppend_Html);
			string JS_Command_ClearTypeing = createJS_ClearTypeingIndication(chatBalloon_gpc);

			sendToOpenedBrowser(dateHeaderJSCommand + JS_Command_AppendToConversation + JS_MessageViewedCommand + JS_Command_ClearTypeing);
		}

		/// <summary>
		/// AppendMessage returns the HTML of the new message alone, and only that HTML is appended
		/// inside the existing balloon in the page.
		/// </summary>
		private void appendToLastMessageBalloon(OzMessage message, bool isExecute, OzGPC_List list) {
			OzGPC_ChatBalloonOfMessages chatBalloon_gpc = list.Last() as OzGPC_ChatBalloonOfMessages;
			if (chatBalloon_gpc == null)
				return;
			string JS_ToAppend_Html = chatBalloon_gpc.AppendMessage(message);
			if (!isExecute || !conversationDisplayed) {
				return;
			}

			string JS_Command_AppendToBalloon = createJS_AppendToBalloon(JS_ToAppend_Html, chatBalloon_gpc);
			string JS_MessageViewedCommand = createMessageViewedJS(chatBalloon_gpc);
			string JS_Command_ClearTypeing = createJS_ClearTypeingIndication(chatBalloon_gpc);

			sendToOpenedBrowser(JS_Command_AppendToBalloon + JS_MessageViewedCommand + JS_Command_ClearTypeing);
		}

		OzGPC_ChatBalloonOfMessages createBalloon(OzMessage message, OzGPC_ChatBalloon.ArrowDirection arrow, bool addheader) {
			var balloon = CreateChatBalloon(message, arrow, addheader);
			CallOnChatBalloonCreated(balloon);
			return balloon;
		}

		private OzGPC_ChatBalloonOfMessages CreateChatBalloon(OzMessage message, OzGPC_ChatBalloon.ArrowDirection arrow, bool addHeader) {
			// Also passes whether the conversation has more than two participants, along with the
			// read-only mode.
			return new OzGPC_ChatBalloonOfMessages(message, arrow, addHeader, Conversation.Participants.Count > 2, _isReadOnly);
		}
		string createJS_AppendToConversation(string html) {
			// The HTML is JSON-serialized so that it becomes a quoted JavaScript string argument.
			string serializedJSON = OzSerialize.SerializeJsonToString(html);
			return " AppendToConversation('" + ID + "', " + serializedJSON + "); ";
		}

		string createJS_AppendToBalloon(string html, OzGPC_ChatBalloonOfMessages chatMessageGPC) {
			// Targets the balloon's content element and then re-runs the balloon's OnLoad script.
			return " AppendToChatBalloon('" + chatMessageGPC.ChatBalloon.Content.ID + "', " +
					OzSerialize.SerializeJsonToString(html) + "); " +
					chatMessageGPC.OnLoad + " ";
		}

		/// <summary>
		/// Own messages, on the right side, need no view report. For other messages, when not
		/// read-only, the MessageViewed call is returned. It is kept in the balloon's OnLoad while
		/// any of its messages is unviewed and stripped from it otherwise.
		/// </summary>
		string createMessageViewedJS(OzGPC_ChatBalloonOfMessages chatMessageGPC) {
			if (chatMessageGPC.ArrowDirection == OzGPC_ChatBalloon.ArrowDirection.Right)
				return string.Empty;
			string viewMessageCommand = " MessageViewed('" + ID + "'); ";

			string result = "";
			if (!_isReadOnly)
				result = viewMessageCommand;
			if (!_isReadOnly && chatMessageGPC.Messages.Any(x => !x.IsViewed)) {
				chatMessageGPC.ChatBalloon.OnLoad += viewMessageCommand;

			} else {
				if (!string.IsNullOrEmpty(chatMessageGPC.ChatBalloon.OnLoad)) {
					chatMessageGPC.ChatBalloon.OnLoad = chatMessageGPC.ChatBalloon.OnLoad.Replace(viewMessageCommand, string.Empty);
				}
			}
			return result;
		}

		/// <summary>
		/// The stop-typing call is emitted only for incoming balloons on the left side.
		/// </summary>
		string createJS_ClearTypeingIndication(OzGPC_ChatBalloonOfMessages chatMessageGPC) {
			if (chatMessageGPC.ArrowDirection != OzGPC_ChatBalloon.ArrowDirection.Left)
				return string.Empty;
			return " StopTyping(); ";
		}

		/// <summary>
		/// Finds each message's balloon and forwards the change to the matching Update_ method.
		/// Messages that are not displayed are skipped, and reasons not listed do nothing.
		/// </summary>
		protected void Messages_OnItemUpdateWithReason(object sender, OzArgsMessageUpdate<OzMessage> e) {
			OzMessageUpdateReason reason = e.Object;
			foreach (OzMessage message in e.Items) {
				OzGPC_ChatBalloonOfMessages balloon = GetBalloon(message);
				if (balloon == null)
					continue;
				switch (reason) {
					case OzMessageUpdateReason.Modified: {
							balloon.Update_Modified(message);
							break;
						}
					case OzMessageUpdateReason.Deleted: {
							balloon.Update_Deleted(message);
							break;
						}
					case OzMessageUpdateReason.Highlighted: {
							balloon.Update_Highlighted(message);
							break;
						}
					case OzMessageUpdateReason.Submitted: {
							balloon.Update_Submitted(message);
							break;
						}
					case OzMessageUpdateReason.Delivered: {
							balloon.Update_Delivered(message);
							break;
						}
					case OzMessageUpdateReason.Viewed: {
							balloon.Update_Viewed(message);
							break;
						}
					case OzMessageUpdateReason.SubmitFailed: {
							balloon.Update_SubmitFailed(message);
							break;
						}
					case OzMessageUpdateReason.Expired: {
							OzGPC _gpc;
							string _id;
							// Expired is handled here: Update yields a replacement item and a DOM
							// id, and the page swaps that element with jQuery's replaceWith.
							if (balloon.Update(message, out _gpc, out _id)) {
								string serializedHtml = OzSerialize.SerializeJsonToString(_gpc.GetHTML(null));
								string JS_Command = "$('#" + _id + "').replaceWith(" + serializedHtml + ");";
								sendToOpenedBrowser(JS_Command);
							}
							break;
						}
				}
			}
		}
		/// <summary>
		/// Returns the first balloon in a snapshot whose messages contain this one. It returns null
		/// for a null message, an empty list or no match, and also after logging an exception.
		/// </summary>
		protected OzGPC_ChatBalloonOfMessages GetBalloon(OzMessage message) {
			try {
				var gpcList = ItemsCopy;
				if (message == null || gpcList.Count() == 0) return null;
				var li = gpcList.Where(x => x is OzGPC_ChatBalloonOfMessages && ((OzGPC_ChatBalloonOfMessages)x).Messages.Contains(message)).ToList();

				if (li.Count == 0)
					return null;
				return li[0] as OzGPC_ChatBalloonOfMessages;
			} catch (Exception e) {
				OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "Cannot find chat balloon. Message ID: " + message.ID + " Reason: " + e.Message);
				return null;
			}
		}


		/// <summary>
		/// With a negative start, places the window at the end: Count is clamped to the total and
		/// Start becomes the total minus Count. For example, 120 messages give Start 70 and Count
		/// 50, and 30 messages give Count 30 and Start 0.
		/// </summary>
		void LoadChatMessages() {
			int totalMessageCount = Conversation.Messages.Count;
			if (totalMessageCount == 0) return;
			if (MessageDisplay_Start < 0) {
				if (MessageDisplay_Count > totalMessageCount) {
					// Skips loading only when Count exceeds the total by more than a page. With
					// the default Count of 50 and a non-empty conversation, this cannot happen.
					if (totalMessageCount + PageLength < MessageDisplay_Count)
						return;
					MessageDisplay_Count = totalMessageCount;
				}
				MessageDisplay_Start = totalMessageCount - MessageDisplay_Count;
			}

			foreach (OzMessage message in Conversation.Messages.Select().Limit(MessageDisplay_Start, MessageDisplay_Count).Query()) {
				AddMessageBalloon(message, false);
			}
			// The top counts as reached when all messages fit in one page.
			_isAtTop = totalMessageCount <= PageLength;
		}
	}

}
