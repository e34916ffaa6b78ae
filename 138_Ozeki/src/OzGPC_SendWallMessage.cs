/*
 * Builds the post-to-display form: a title, a text area, a hidden feedback label and a row with
 * Send and Cancel buttons. Send turns non-blank text into a wall message whose sender is the
 * request's host name, hands it to the message manager, clears the box and shows a timestamped
 * confirmation. Cancel only clears the box. On the PostToWall page, the moderation switch can stop
 * Send. Send and Cancel are public fields, so a hosting dialog can attach its own click handlers
 * and dispose the buttons itself.
 */
using System;

namespace Ozeki
{
    public class OzGPC_SendWallMessage : OzGPC_List
    {
        public OzGPC_TextArea Message { get; private set; }
        public OzGPC_Button SendButton;
        public OzGPC_Button CancelButton;

        private OzGPC_Label _feedback;
        /// <summary>
        /// Read once at construction; PostMessageEnabled is still read from it on every Send click.
        /// </summary>
        private OzConf_SMSWallGeneral _config;

        /// <summary>
        /// Set by Page_SendWallMessage: only the form of the PostToWall page is stopped by the
        /// PostMessageEnabled switch; the staff Post dialogs are not.
        /// </summary>
        public bool IsPostToWallPage { get; set; }

        public OzGPC_SendWallMessage()
        {
            _config = OzAppSMSWall.SMSWallConfig;

            CSS.Box.Padding = "4px";
            CSSUpdate();

            OzGPC_Label label = new OzGPC_Label("Post message to Display");
            label.CSS.Text.FontSize = "30px";
            label.CSS.Text.FontWeight = OzFontWeight.Bold;
            label.CSSUpdate();

            Message = new OzGPC_TextArea();
            Message.CSS.Box.MaxWidth = "100%";
            Message.CSSUpdate();

            _feedback = new OzGPC_Label();
            _feedback.CSS.Text.FontWeight = OzFontWeight.Bold;
            _feedback.CSSUpdate();
            // Stays hidden until the first successful post, and this class never hides it again.
            _feedback.Visibility = OzVisibility.Hidden;

            SendButton = new OzGPC_Button("Post Message");
            SendButton.Class = "OzBlueControlButton OzControlButton";
            SendButton.JS.OnClick += SendButton_OnClick;

            CancelButton = new OzGPC_Button("Cancel");
            CancelButton.Class = "OzBlueControlButton OzControlButton";
            CancelButton.JS.OnClick += CancelButton_OnClick;

            OzGPC_List list = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px"
            };
            list.AddItems(SendButton, CancelButton);

            AddItems(label, Message, _feedback, list);
        }

        private void CancelButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            Message.SetValue(string.Empty);
            Message.Refresh();
        }

        private void SendButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The PostToWall page's form is stopped whatever the request's "a" holds.
            if (IsPostToWallPage && !_config.ModerationConfig.PostMessageEnabled)
            {
                return;
            }

            string message = Message.Value;
            // Null, empty or whitespace-only text posts nothing and leaves the feedback label as
            // it was.
            if (!String.IsNullOrWhiteSpace(message))
            {
                OzWallSmsMessage messageInfo = new OzWallSmsMessage();
                messageInfo.MessageText = message;
                // The sender is the client's host name, not a phone number. The manager checks it
                // against the ignore list and leaves it out of the address book when it contains a
                // dot or "localhost", or parses as an IP address.
                messageInfo.From = e.Context.Request.UserHostName;

                OzWallSmsMessageManager.Instance.AddMessage(messageInfo);

                // The box is cleared only after AddMessage returns, so an exception there keeps
                // the typed text.
                Message.SetValue(String.Empty);
                Message.Refresh();

                _feedback.Text = "Message posted successfully at: " + DateTime.Now.ToString();
                _feedback.Visibility = OzVisibility.Visible;
                _feedback.Refresh();
            }
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                // SendButton and CancelButton may already be null when a hosting dialog disposed
                // them first; these null checks cover that case.
                if (SendButton != null)
                {
                    if (SendButton.JS != null)
                    {
                        SendButton.JS.OnClick -= SendButton_OnClick;
                    }
                    SendButton.Dispose();
                    SendButton = null;
                }

                if (CancelButton != null)
                {
                    if (CancelButton.JS != null)
                    {
                        CancelButton.JS.OnClick -= CancelButton_OnClick;
                    }
                    CancelButton.Dispose();
                    CancelButton = null;
                }

                if (Message != null)
                {
                    Message.Dispose();
                    Message = null;
                }

                if (_feedback != null)
                {
                    _feedback.Dispose();
                    _feedback = null;
                }

                base.Dispose();
            }
        }
    }
}
