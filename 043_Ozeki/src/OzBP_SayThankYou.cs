/*
 * Sends the plain text "Thank you." back to the connection and address that sent the context's
 * message, then reports the task Completed at once; without a message context nothing is sent, yet
 * it still completes.
 */
namespace Ozeki
{
    public class OzBP_SayThankYou : OzTask
    {

        protected override OzTaskExecutionMode DoExecute()
        {
            SendThankYou();
            return OzTaskExecutionMode.Completed;
        }
        private void SendThankYou()
        {
            OzContext_Message c = Context as OzContext_Message;
            if (c == null)
            {
                return;
            }

            OzMessage omtd = new OzMessage();
            omtd.FromConnection = OzBusinessHub.Instance.ID;
            omtd.FromAddress = ID;
            omtd.ToConnection = c.Message.FromConnection;
            omtd.ToAddress = c.Message.FromAddress;
            omtd.Text = "Thank you.";

            OzBusinessHub.Instance.Msg.Out(omtd);
        }
    }
}
