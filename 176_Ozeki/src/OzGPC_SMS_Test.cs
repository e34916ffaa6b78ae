/*
 * Provides the "send test SMS" panel for an SMS client. For each recipient the base form passes
 * in, sendMessageToRecipient checks the number and builds a message addressed to this client,
 * requesting a delivery report. It then routes the message out through the connection of the
 * logged-in session user. The panel listens to the client's submit success and failure events to
 * show the outcome, and Dispose detaches those handlers.
 */
using System;

namespace Ozeki
{
    public class OzGPC_SMS_Test : OzGPC_SMS_TestBase
    {
        OzC_SMSClient _client;

        /// <summary>
        /// Subscribes to the client's submit events; Dispose removes these subscriptions so the
        /// client does not keep the panel alive.
        /// </summary>
        public OzGPC_SMS_Test(OzC_SMSClient client)
            : base(client)
        {
            _client = client;

            _client.OnSubmitSuccessful += ProtocolStack_OnSubmitSuccessful;
            _client.OnSubmitFailed += ProtocolStack_OnSubmitFailed;
        }

        /// <summary>
        /// The number is checked in trimmed form, but ToAddress receives the original string. The
        /// sender address falls back to the session user when the form's From field is empty. The
        /// log line is written before the connection check, so it also appears when the test is
        /// then refused.
        /// </summary>
        protected override void sendMessageToRecipient(string to, OzAjaxUpdateArgs_WithItem e)
        {
            string toNumber = to.Trim().ToPhoneNumber();
            if (string.IsNullOrEmpty(toNumber))
            {
                OzGPC_ListDialog.ShowMessage(this, OzDialogType.Warning, "Please specify a valid recipient address for this SMS! '" + to + "' is not valid");
                return;
            }

            OzMessage message = new OzMessage();
            message.ToAddress = to;
            if (!string.IsNullOrEmpty(TestData.From))
            {
                message.FromAddress = TestData.From;
            }
            else
            {
                message.FromAddress = e.Session.UserID;
            }

            message.FromConnection = e.Session.UserID;
            message.ToConnection = _client.ID;
            message.Text = TestData.MessageText;
            message.Tags.AddTag("DeliveryReportRequest", "True");

            OzMessageDeliveryTask t = new OzMessageDeliveryTask(message);

            if (_client.Config.CanLogMessagingEvents)
            {
                OzLogger.Log(_client.LogSource, LogLevel.Info, "Test started... Sending SMS:" + message.ToString());
            }

            if (_client.ConnectionState != OzConnectionState.Connected)
            {
                string errorMessage = "The SMS client is not connected. The send test cannot be performed. Please connect your protocol first.";
                ShowError(errorMessage);
                return;
            }

            // The message enters through the session user's own connection, not directly through
            // the client. If that connection cannot be found, the test ends without any message on
            // screen.
            OzC connection = OzConnectionManager.Instance.FindItem(e.Session.UserID);
            if (connection == null)
            {
                return;
            }

            connection.Msg.Out(t);
        }

        /// <summary>
        /// The handler does not filter by message, so any successful submit on this client while
        /// the panel is open shows success.
        /// </summary>
        void ProtocolStack_OnSubmitSuccessful(object sender, OzPDUTransferEventArgs e)
        {
            ShowSuccess();
        }

        void ProtocolStack_OnSubmitFailed(object sender, OzPDUTransferEventArgs e)
        {
            ShowError(e.TransferMessage);
        }

        /// <summary>
        /// Double-checked under SYNC, so concurrent Dispose calls detach the handlers and run base
        /// disposal only once.
        /// </summary>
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

                if (_client != null)
                {

                    _client.OnSubmitSuccessful -= ProtocolStack_OnSubmitSuccessful;
                    _client.OnSubmitFailed -= ProtocolStack_OnSubmitFailed;
                }

                base.Dispose();
            }
        }
    }
}
