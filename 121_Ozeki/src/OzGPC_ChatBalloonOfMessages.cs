/*
 * Renders one chat balloon for one side of a conversation, with an optional sender header above it
 * and a time label beside it, and keeps the balloon and each message's control in step with later
 * status changes. The constructor builds the layout and the ChatBalloon, whose Content list holds
 * one OzGPC_ChatMessageWithContextMenu per message. The constructor's message supplies only the
 * header and the time; messages enter the balloon through AppendMessage, which also records them
 * in Messages. The Update_* methods find a message's control by ID in that list and change it,
 * while the balloon's highlight background is computed from Messages and sent to browsers as
 * script. Context-menu requests from child controls become OnMessage*Requested events carrying the
 * message ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_ChatBalloonOfMessages : OzGPC_Container
    {
        protected string ConvID;
        protected string Domain;
        /// <summary>
        /// Passed to every message control created by createChatMessageGPC.
        /// </summary>
        private bool _readOnly;

        /// <summary>
        /// Swapped by SetBalloonBackgroundStyle: nobubble is removed and chatbubble added each time
        /// the style is set.
        /// </summary>
        private const string Class_NoBubble = "nobubble";
        private const string Class_ChatBubble = "chatbubble";

        /// <summary>
        /// Backgrounds for incoming (Left) and own (Right) balloons while no message is
        /// highlighted.
        /// </summary>
        private const string Background_Left = "#ececec";
        private const string Background_Right = "#c1e1ec";

        /// <summary>
        /// Used instead of the side colour while any non-deleted message in Messages is
        /// highlighted; the class is mirrored to browsers by refreshSingleClass.
        /// </summary>
        private const string Background_Highlighted = "#f44336";
        private const string Class_Highlighted = "HighlightedMessage";

        /// <summary>
        /// Builds Content as a vertical list of an optional header and the body. ChatBalloon is
        /// assigned inside createBody, so it exists once the constructor returns, and every other
        /// method relies on that. Messages starts empty even though a message is passed in.
        /// </summary>
        public OzGPC_ChatBalloonOfMessages(OzMessage message, OzGPC_ChatBalloon.ArrowDirection arrowDirection, bool addheader, bool isgroup, bool readOnly = false)
        {
            _readOnly = readOnly;
            OzGPC_List allMessages;
            allMessages = new OzGPC_List();
            allMessages.ItemDistance = "0";

            Messages = new List<OzMessage>();
            ArrowDirection = arrowDirection;

            allMessages.Class = null;
    
            // createHeader returns null for right-side balloons or when there is no sender label;
            // in that case the body is the only item.
            OzGPC headerGPC = createHeader(message, ArrowDirection);
            if (headerGPC != null)
            {
                allMessages.Add(headerGPC);
            }

            OzGPC body = createBody(message);
            allMessages.Add(body);

            Content = allMessages;

            Class = "ChatMessage";
        }

        /// <summary>
        /// Messages appended to this balloon, in append order; Update replaces entries in place and
        /// Dispose sets the list to null.
        /// </summary>
        public List<OzMessage> Messages { get; private set; }

        public OzGPC_ChatBalloon.ArrowDirection ArrowDirection { get; private set; }

        /// <summary>
        /// Set by CreateChatBalloon during construction and set to null by Dispose; its Content is
        /// the OzGPC_List holding one control per appended message.
        /// </summary>
        public OzGPC_ChatBalloon ChatBalloon { get; private set; }

        /// <summary>
        /// Only left-side balloons get a header: for Right the method returns null even when a
        /// label exists. The label text is the one GetFromLabel picks.
        /// </summary>
        OzGPC createHeader(OzMessage message, OzGPC_ChatBalloon.ArrowDirection arrowDirection)
        {
            var title = GetFromLabel(message);

            if(string.IsNullOrEmpty(title))
            {
                return null;
            }

            var header = new OzGPC_List();

            if (arrowDirection == OzGPC_ChatBalloon.ArrowDirection.Left)
            {
                header.CSS.Box.MarginLeft = "15px";
                header.CSS.Text.FontSize = "10px";
            }
            else
            {
                return null;
            }

            header.CSSUpdate();

            header.Add(createFromNameLabel(title));

            return header;
        }

        /// <summary>
        /// Prefers a non-empty FromName tag and falls back to a name derived from FromConnection;
        /// the result is null or empty when neither yields text.
        /// </summary>
        public static string GetFromLabel(OzMessage message)
        {
            var tag = getFromNameTag(message);
            if (string.IsNullOrEmpty(tag))
            {
                tag = getFromConectionTag(message);
            }
            return tag;
        }

        OzGPC createFromNameLabel(string fromConnectionTag)
        {
            OzGPC label = new OzGPC_Label(fromConnectionTag);
            label.CSS.Text.FontWeight = OzFontWeight.Normal;
            label.CSSUpdate();
            return label;
        }


        /// <summary>
        /// Returns null both when the tag is absent and when it is present but empty, so the caller
        /// needs only one check.
        /// </summary>
        static string getFromNameTag(OzMessage message)
        {
            if (!message.Tags.ContainsTag("FromName"))
            {
                return null;
            }
            var tag = message.Tags.GetTag("FromName");
            if (string.IsNullOrEmpty(tag))
            {
                return null;
            }
            return tag;
        }

        /// <summary>
        /// Splits the FromConnection value into user name, domain and station and formats a short
        /// display name from them.
        /// </summary>
        static string getFromConectionTag(OzMessage message)
        {
            if (!message.Tags.ContainsTag("FromConnection"))
            {
                return null;
            }
            var tag = message.Tags.GetTag("FromConnection");
            if (string.IsNullOrEmpty(tag))
            {
                return null;
            }

            string usernameAsFriend;
            string domain;
            string stationId;
            CyneTraStrings.GetUsernameAndDomainAndStation(tag, out usernameAsFriend, out domain, out stationId);

            if (domain == "localhost")
            {
                if (string.IsNullOrEmpty(stationId))
                {
                    return usernameAsFriend;
                }
                if (stationId == OzFeatureMyComputer.StationID)
                {
                    return usernameAsFriend;
                }
                var stationShort = CyneTraStrings.GetStationShort(stationId);
                return usernameAsFriend + "@" + stationShort;
            }
            else
            {
                return usernameAsFriend + "@" + domain;
            }
        }

        /// <summary>
        /// Applies the submitted look only while the message is submitted but not yet delivered or
        /// viewed, so a late submitted notice does not move a control back from a later state.
        /// Messages whose control is not in this balloon are ignored.
        /// </summary>
        public void Update_Submitted(OzMessage message)
        {
            if (!message.IsSubmitted)
            {
                return;
            }

            if (message.IsDelivered)
            {
                return;
            }

            if (message.IsViewed)
            {
                return;
            }

            OzGPC_ChatMessageWithContextMenu messageGPC = GetMessageGPCWithContextMenu(message.ID);
            if (messageGPC == null)
            {
                return;
            }

            messageGPC.Update_Submitted();
        }

        /// <summary>
        /// Ignored once the message counts as submitted; like the other status updates, it does
        /// nothing when no control in this balloon has the message ID.
        /// </summary>
        public void Update_SubmitFailed(OzMessage message)
        {
            if (message.IsSubmitted)
            {
                return;
            }

            OzGPC_ChatMessageWithContextMenu messageGPC = GetMessageGPCWithContextMenu(message.ID);
            if (messageGPC == null)
            {
                return;
            }

            messageGPC.Update_SubmitFailed();
        }

        /// <summary>
        /// Skipped when the message is already viewed, so the viewed state is not replaced by
        /// delivered.
        /// </summary>
        public void Update_Delivered(OzMessage message)
        {
            if (!message.IsDelivered)
            {
                return;
            }

            if (message.IsViewed)
            {
                return;
            }

            OzGPC_ChatMessageWithContextMenu messageGPC = GetMessageGPCWithContextMenu(message.ID);
            if (messageGPC == null)
            {
                return;
            }
            messageGPC.Update_Delivered();
        }

        /// <summary>
        /// Viewed is the last state, so only the message's own IsViewed flag gates it.
        /// </summary>
        public void Update_Viewed(OzMessage message)
        {
            if (!message.IsViewed)
            {
                return;
            }

            OzGPC_ChatMessageWithContextMenu messageGPC = GetMessageGPCWithContextMenu(message.ID);
            if (messageGPC == null)
            {
                return;
            }
 
            messageGPC.Update_Viewed();
        }

        /// <summary>
        /// A horizontal row holding the balloon and then the time label, at full width with
        /// horizontal overflow hidden. The ChatBalloonLeft or ChatBalloonRight class records the
        /// side for styling.
        /// </summary>
        OzGPC createBody(OzMessage message)
        {
            var body = new OzGPC_List();
            body.Orientation = OzListItemType.Horizontal;
            body.ItemDistance = "0";
            body.CSS.Box.Width = "100%";
            body.CSS.Box.OverflowX = BoxOverflow.Hidden;
            body.CSSUpdate();

            OzGPC chatBalloon = CreateChatBalloon(message);
            if (ArrowDirection == OzGPC_ChatBalloon.ArrowDirection.Left)
            {
                chatBalloon.AddClass("ChatBalloonLeft");
            }
            else
            {
                chatBalloon.AddClass("ChatBalloonRight");
            }

            body.Add(chatBalloon);

            // The time shown is the CreateDate of the constructor's message in the current
            // culture's short time pattern; later appended messages do not change it.
            OzGPC dateLabel = CreateDateLabel(message);
            body.Add(dateLabel);

            return body;
        }

        /// <summary>
        /// Also assigns the ChatBalloon property that the rest of the class reads. The balloon
        /// starts with an empty OzGPC_List as Content, which AppendMessage fills.
        /// </summary>
        private OzGPC CreateChatBalloon(OzMessage message)
        {
            ChatBalloon = new OzGPC_ChatBalloon(ArrowDirection, "");
            ChatBalloon.CSS.IsImportant = false;
            ChatBalloon.Arrow.CSS.IsImportant = false;
            ChatBalloon.Content = new OzGPC_List();
            ChatBalloon.ItemDistance = "0";
            ChatBalloon.Content.AddClass("ChatMessageDistance");
            return ChatBalloon;
        }

        /// <summary>
        /// Records the message first, so that SetBalloonBackgroundStyle already counts it when it
        /// decides the highlight. Returns the new control's HTML, or an empty string when Content
        /// is not a list; in that case the message stays in Messages without a control.
        /// </summary>
        public string AppendMessage(OzMessage message)
        {
            Messages.Add(message);

            var messageList = ChatBalloon.Content as OzGPC_List;

            if(messageList == null)
            {
                return string.Empty;
            }

            var chatMessage = createChatMessageGPC(message);

            SetBalloonBackgroundStyle();

            messageList.Add(chatMessage);
            return chatMessage.GetHTML();
        }

        /// <summary>
        /// Right-side balloons hold the owner's own messages, so isSender is true only for Right.
        /// The three handlers subscribed here are removed by
        /// wireDownEvents_ChatMessageWithContextMenu when Update replaces the control or when the
        /// balloon is disposed.
        /// </summary>
        OzGPC createChatMessageGPC(OzMessage message)
        {
           var isSender = ArrowDirection == OzGPC_ChatBalloon.ArrowDirection.Right;
            var chatMessageGPC = createChatMessageGPC_WithContextMenu(isSender,
                message, _readOnly);
            chatMessageGPC.OnMessageDeleteRequested += chatMessageGPC_WithContextMenu_OnMessageDeleteRequested;
            chatMessageGPC.OnMessageHighlightRequested += ChatMessageGPC_WithContextMenu_OnMessageHighlightRequested;
            chatMessageGPC.OnMessageResendRequested += ChatMessageGPC_WithContextMenu_OnMessageResendRequested;
            return chatMessageGPC;
        }

        protected OzGPC_ChatMessageWithContextMenu createChatMessageGPC_WithContextMenu(bool isWrittenByConversationOwner, OzMessage message, bool readOnly)
        {
            return new OzGPC_ChatMessageWithContextMenu(message, isWrittenByConversationOwner, readOnly);
        }

        /// <summary>
        /// Chooses the look from Messages: the highlight colour and class when
        /// hasHighlightedMessage is true, otherwise the side colour with the highlight class
        /// removed. It sets balloon properties; Update_Highlighted and refreshHighlight then send
        /// the background and class to browsers.
        /// </summary>
        private void SetBalloonBackgroundStyle()
        {
            if (hasHighlightedMessage())
            {
                ChatBalloon.Background = Background_Highlighted;
                ChatBalloon.AddClass(Class_Highlighted);
            }
            else
            {
                if (ArrowDirection == OzGPC_ChatBalloon.ArrowDirection.Left)
                {
                    ChatBalloon.Background = Background_Left;

                }
                else
                {
                    ChatBalloon.Background = Background_Right;

                }
                ChatBalloon.RemoveClass(Class_Highlighted);
            }

            ChatBalloon.RemoveClass(Class_NoBubble);
            ChatBalloon.AddClass(Class_ChatBubble);

        }

        private OzGPC CreateDateLabel(OzMessage message)
        {
            return new OzGPC_ChatMessageDate(message.CreateDate.ToShortTimeString());
        }

        public event EventHandler<OzEventArgs<string>> OnMessageResendRequested;
        /// <summary>
        /// Only Right balloons act on a resend request, since only those hold the owner's messages.
        /// The control is put back into the sending state before OnMessageResendRequested is raised
        /// with its message ID.
        /// </summary>
        private void ChatMessageGPC_WithContextMenu_OnMessageResendRequested(object sender, EventArgs e)
        {
            var chatMessageGPCWithContextMenu = sender as OzGPC_ChatMessageWithContextMenu;

            if (chatMessageGPCWithContextMenu == null)
            {
                return;
            }

            if (ArrowDirection != OzGPC_ChatBalloon.ArrowDirection.Right)
            {
                return;
            }

            chatMessageGPCWithContextMenu.Update_Sending();
            callOnMessageResendRequested(chatMessageGPCWithContextMenu.Message.ID);
        }

        private void callOnMessageResendRequested(string messageId)
        {
            OnMessageResendRequested.Raise(this, new OzEventArgs<string>(messageId));
        }

        public event EventHandler<OzEventArgs<string>> OnMessageDeleteRequested;
        /// <summary>
        /// Raises OnMessageDeleteRequested with the message ID for Right balloons only; nothing is
        /// changed locally here, and the control changes when Update_Deleted is called.
        /// </summary>
        void chatMessageGPC_WithContextMenu_OnMessageDeleteRequested(object sender, EventArgs e)
        {
            var chatMessageGPCWithContextMenu = sender as OzGPC_ChatMessageWithContextMenu;

            if(chatMessageGPCWithContextMenu == null)
            {
                return;
            }

            if (ArrowDirection != OzGPC_ChatBalloon.ArrowDirection.Right)
            {
                return;
            }

            callOnMessageDeleteRequested(chatMessageGPCWithContextMenu.Message.ID);
        }

        private void callOnMessageDeleteRequested(string messageId)
        {
            OnMessageDeleteRequested.Raise(this, new OzEventArgs<string>(messageId));
        }

        public event EventHandler<OzChatMessageHighlightArgs> OnMessageHighlightRequested;
        /// <summary>
        /// Allowed on both sides. The toggle reads the flag from the entry in Messages, not from
        /// the control's own message: a highlighted entry asks for reset and any other asks for
        /// highlight. An ID missing from Messages raises nothing.
        /// </summary>
        private void ChatMessageGPC_WithContextMenu_OnMessageHighlightRequested(object sender, EventArgs e)
        {
            var chatMessageGPCWithContextMenu = sender as OzGPC_ChatMessageWithContextMenu;

            if (chatMessageGPCWithContextMenu == null)
            {
                return;
            }

            string messageId = chatMessageGPCWithContextMenu.Message.ID;

            var message = Messages.FirstOrDefault(m => m.ID == messageId);

            if(message == null)
            {
                return;
            }

            if(message.IsHighlighted)
            {
                callOnMessageHighlightRequested(messageId, OzChatMessageHighlightType.reset);
            }
            else
            {
                callOnMessageHighlightRequested(messageId, OzChatMessageHighlightType.hightlight);
            }
        }

        /// <summary>
        /// The null check covers calls after Dispose. A message that is highlighted but also
        /// deleted does not count toward the highlight.
        /// </summary>
        private bool hasHighlightedMessage()
        {
            if (Messages == null)
            {
                return false;
            }

            foreach(OzMessage message in Messages)
            {
                if(message.IsHighlighted && !message.IsDeleted)
                {
                    return true;
                }
            }

            return false;
        }

        private void callOnMessageHighlightRequested(string messageId, OzChatMessageHighlightType type)
        {
            OnMessageHighlightRequested.Raise(this, new OzChatMessageHighlightArgs(messageId, type));
        }

        /// <summary>
        /// Copies the deleted flag onto the control's message and refreshes the control, then runs
        /// Update_Highlighted so the balloon background is recomputed.
        /// </summary>
        public void Update_Deleted(OzMessage message)
        {
            OzGPC_ChatMessageWithContextMenu chatMessageGPCWithContextMenu = GetMessageGPCWithContextMenu(message.ID);
            if (chatMessageGPCWithContextMenu == null)
            {
                return;
            }
            chatMessageGPCWithContextMenu.Message.IsDeleted = message.IsDeleted;
            chatMessageGPCWithContextMenu.Update_Sending();
            chatMessageGPCWithContextMenu.Update_ModifiedOrDeleted();

            Update_Highlighted(message);
        }

        /// <summary>
        /// The flag is stored in Messages first because hasHighlightedMessage reads only that list.
        /// The balloon is then restyled and its background and highlight class are sent to
        /// browsers, even when the ID is not in this balloon.
        /// </summary>
        public void Update_Highlighted(OzMessage message)
        {
            var storedMessage = Messages.FirstOrDefault(m => m.ID == message.ID);
            if (storedMessage != null)
            {
                storedMessage.IsHighlighted = message.IsHighlighted;
            }
            SetBalloonBackgroundStyle();
            ChatBalloon.RefreshBackground();
            refreshSingleClass(Class_Highlighted);

            // Deleted messages keep their control as Update_Deleted left it; only the balloon
            // above is refreshed for them.
            if (message.IsDeleted)
            {
                return;
            }

            OzGPC_ChatMessageWithContextMenu chatMessageGPCWithContextMenu = GetMessageGPCWithContextMenu(message.ID);
            if (chatMessageGPCWithContextMenu == null)
            {
                return;
            }
            chatMessageGPCWithContextMenu.Message.IsHighlighted = message.IsHighlighted;
            chatMessageGPCWithContextMenu.Update_Sending();
            chatMessageGPCWithContextMenu.Update_Highlighted();
        }

        /// <summary>
        /// Copies the text, the modified flag and, when non-empty, the HtmlBody tag onto the
        /// control's message; an empty or missing HtmlBody in the update adds nothing. The control
        /// is refreshed in place rather than rebuilt as in Update.
        /// </summary>
        public void Update_Modified(OzMessage message)
        {
            OzGPC_ChatMessageWithContextMenu chatMessageGPCWithContextMenu = GetMessageGPCWithContextMenu(message.ID);
            if (chatMessageGPCWithContextMenu == null)
            {
                return;
            }
            chatMessageGPCWithContextMenu.Message.Text = message.Text;

            var htmlBodyTag = message.Tags.GetTag("HtmlBody");
            if (!string.IsNullOrEmpty(htmlBodyTag))
            {
                chatMessageGPCWithContextMenu.Message.Tags.AddTag("HtmlBody", htmlBodyTag);
            }
            chatMessageGPCWithContextMenu.Message.IsModified = message.IsModified;
            chatMessageGPCWithContextMenu.Update_Sending();
            chatMessageGPCWithContextMenu.Update_ModifiedOrDeleted();
        }

        /// <summary>
        /// Replaces the stored message and rebuilds its control. Returns false when the ID is not
        /// in Messages, when Content is not a list, or when no control has the ID; in the last two
        /// cases the entry in Messages has already been replaced. On success the out values give
        /// the new control and the replaced control's ID.
        /// </summary>
        public bool Update(OzMessage message, out OzGPC newMessageGpc, out string oldMessageGpcId)
        {
            newMessageGpc = null;
            oldMessageGpcId = null;

            // save message to container
            int index = Messages.FindIndex(m => m.ID == message.ID);
            if(index < 0)
            {
                return false;
            }
            Messages[index] = message;

            // recreate gpc
            var messageList = ChatBalloon.Content as OzGPC_List;

            if (messageList == null)
            {
                return false;
            }

            var oldChatMessageGPC = GetMessageGPCWithContextMenu(message.ID);
            if(oldChatMessageGPC == null)
            {
                return false;
            }
            oldMessageGpcId = oldChatMessageGPC.ID;

            newMessageGpc = createChatMessageGPC(message);
            messageList.Replace(oldChatMessageGPC, newMessageGpc);
            // The old control is detached from this balloon's handlers after the replace, so its
            // later context-menu events no longer reach this balloon.
            wireDownEvents_ChatMessageWithContextMenu(oldChatMessageGPC);

            refreshHighlight(message.IsHighlighted);

            return true;
        }

        /// <summary>
        /// Skips the browser refresh when the balloon's highlight class already matches the flag.
        /// The flag belongs to one message, while the class reflects all of them: with another
        /// message still highlighted and this one not, the class is present, so the refresh runs
        /// and SetBalloonBackgroundStyle keeps the highlight because hasHighlightedMessage is still
        /// true.
        /// </summary>
        private void refreshHighlight(bool isHighlighted)
        {
            if(isHighlighted && ChatBalloon.HasClass(Class_Highlighted))
            {
                // no change
                return;
            }

            if (!isHighlighted && !ChatBalloon.HasClass(Class_Highlighted))
            {
                // no change
                return;
            }

            // refresh needed
            SetBalloonBackgroundStyle();
            ChatBalloon.RefreshBackground();
            refreshSingleClass(Class_Highlighted);
        }

        /// <summary>
        /// Finds the first item whose CustomData contains the ID and returns it as
        /// OzGPC_ChatMessageWithContextMenu. Returns null when Content is not a list, when no item
        /// matches, or when the match is another type.
        /// </summary>
        public OzGPC_ChatMessageWithContextMenu GetMessageGPCWithContextMenu(string messageID)
        {
            var messageList = ChatBalloon.Content as OzGPC_List;

            if (messageList == null)
            {
                return null;
            }

            int index = messageList.ItemsCopy.FindIndex(i => i.CustomData.Contains(messageID));

            if(index < 0)
            {
                return null;
            }

            return messageList[index] as OzGPC_ChatMessageWithContextMenu;
        }

        /// <summary>
        /// Sends a jQuery addClass or removeClass for the balloon's element ID to every browser,
        /// matching whether the server-side balloon has the class.
        /// </summary>
        private void refreshSingleClass(string className)
        {
            if (ChatBalloon.HasClass(className))
            {
                ChatBalloon.ExecuteInAllBrowsers("$('#" + ChatBalloon.ID + "').addClass('" + className + "')");
            }
            else
            {
                ChatBalloon.ExecuteInAllBrowsers("$('#" + ChatBalloon.ID + "').removeClass('" + className + "')");
        }
        }

        /// <summary>
        /// IsDisposed is checked before and again inside the SYNC lock, so concurrent callers
        /// dispose only once. Child handlers are detached before the balloon is disposed;
        /// afterwards ChatBalloon and Messages are null.
        /// </summary>
        public override void Dispose()
        {
            if(IsDisposed)
            {
                return;
            }
            lock(SYNC)
            {
                if(IsDisposed)
                {
                    return;
                }

                if (ChatBalloon != null)
                {
                    var messageList = ChatBalloon.Content as OzGPC_List;
                    if (messageList != null)
                    {
                        foreach (var item in messageList)
                        {
                            var chatMessageGPCWithContextMenu = item as OzGPC_ChatMessageWithContextMenu;
                            if (chatMessageGPCWithContextMenu != null)
                            {
                                wireDownEvents_ChatMessageWithContextMenu(chatMessageGPCWithContextMenu);
                            }
                        }
                    }
                    ChatBalloon.Dispose();
                    ChatBalloon = null;
                }

                if (Messages != null)
                {
                    Messages.Clear();
                    Messages = null;
                }

                base.Dispose();
            }

        }

        /// <summary>
        /// Removes the three handlers added in createChatMessageGPC.
        /// </summary>
        void wireDownEvents_ChatMessageWithContextMenu(OzGPC_ChatMessageWithContextMenu chatMessageGPC)
        {
            chatMessageGPC.OnMessageDeleteRequested -= chatMessageGPC_WithContextMenu_OnMessageDeleteRequested;
            chatMessageGPC.OnMessageHighlightRequested -= ChatMessageGPC_WithContextMenu_OnMessageHighlightRequested;
            chatMessageGPC.OnMessageResendRequested -= ChatMessageGPC_WithContextMenu_OnMessageResendRequested;
        }
    }
}
