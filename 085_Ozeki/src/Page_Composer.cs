/*
 * Builds a compose form with a recipient box, a message box, a Send button and a result label. A
 * click looks up the connection for the signed-in user's ID and hands the message to that
 * connection's Msg.Out. It then reports either the returned ID or why nothing was sent.
 */
namespace Ozeki
{
    /// <summary>
    /// Composes a new message and sends it from the connection of the signed-in user: the
    /// routing takes it to the connection that serves the recipient's address.
    /// </summary>
    [OzA_NiceTypeName("Compose")]
    [OzA_Icon("MessageBubble_top_menu.svg")]
    [OzA_Description("Compose and send a new message.")]
    public class Page_Composer : OzGPC_List
    {
        private readonly OzGPC_TextBox _to;
        private readonly OzGPC_TextArea _text;
        private readonly OzGPC_Label _result;

        public Page_Composer()
        {
            AddPadding("10px");
            Add(new OzGPC_SectionTitle("Send new message"));

            _to = new OzGPC_TextBox();
            _text = new OzGPC_TextArea();
            _result = new OzGPC_Label("");

            Add(new OzGPC_Label("To:"));
            Add(_to);
            Add(new OzGPC_Label("Message:"));
            Add(_text);

            var send = new OzGPC_Button("Send");
            send.Class = "OzBlueControlButton OzControlButton";
            send.JS.OnClick += Send_OnClick;
            Add(send);
            Add(_result);
        }

        private void Send_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The connection is looked up by the session's user ID; the null check below covers
            // the case where no connection is found.
            OzC from = OzConnectionManager.Instance[e.Request.Session.UserID];
            // Only the recipient is trimmed; the message text is passed as typed, and an empty
            // message is not rejected.
            string to = (_to.Value ?? "").Trim();
            string text = _text.Value ?? "";

            // The checks run in order: no connection or no Msg first, then an empty recipient.
            // Only when both pass is Out called, with the connection's ID, the recipient and the
            // text. Its return value is shown as the message ID.
            if (from == null || from.Msg == null)
                _result.Text = "You have no connection to send messages from.";
            else if (to.Length == 0)
                _result.Text = "Please enter the recipient.";
            else
                _result.Text = "Message sent. ID: " + from.Msg.Out(from.ID, to, text);

            _result.Refresh();
        }
    }
}
