namespace Ozeki
{
    public partial class OzP_OZX
    {
        /// <summary>
        /// A submit report message (tag "SubmitReport", made by the OZX user) goes to the client as
        /// a send success or send failed packet about the message it submitted (OriginalMessageID).
        /// It stays under submit until the client acknowledges it.
        /// </summary>
        private bool sendSubmitReport(OzMessageDeliveryTask task, out string transferReferenceIDorErrorMessage, out OzProcResult procResult)
        {
            transferReferenceIDorErrorMessage = null;
            procResult = OzProcResult.Done;
            if (!task.Message.Tags.ContainsTag("SubmitReport"))
                return false;

            OzSubmitReport report = new OzSubmitReport();
            report.FromTags(task.Message.Tags.GetTagsCopy());
            string messageID = task.Message.Tags.GetTag("OriginalMessageID");

            OzPDU_OZX pdu;
            if (report.SubmitStatus == OzSubmitReport.SubmitStatusType.Submitted)
                pdu = new OzPDU_OZX_Send_Success() { MessageID = messageID, SendDate = report.SubmitResultDate };
            else
                pdu = new OzPDU_OZX_Send_Failed() { MessageID = messageID, Reason = report.StatusMessage, SendFailedDate = report.SubmitResultDate };

            sendReport(messageID + "_SubmitReport", task, pdu, out transferReferenceIDorErrorMessage);
            return true;
        }

        /// <summary>
        /// A delivery report message (tag "DeliveryReport") goes to the client as a delivery
        /// success or delivery failed packet about the message it submitted.
        /// </summary>
        private bool sendDeliveryReport(OzMessageDeliveryTask task, out string transferReferenceIDorErrorMessage, out OzProcResult procResult)
        {
            transferReferenceIDorErrorMessage = null;
            procResult = OzProcResult.Done;
            if (!task.Message.Tags.ContainsTag("DeliveryReport"))
                return false;

            OzDeliveryReport report = new OzDeliveryReport();
            report.FromTags(task.Message.Tags.GetTagsCopy());
            string messageID = task.Message.Tags.GetTag("OriginalMessageID");

            OzPDU_OZX pdu;
            if (report.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.Delivered)
                pdu = new OzPDU_OZX_Send_DeliverySuccess() { MessageID = messageID, DeliveryDate = report.DeliveryDate };
            else
                pdu = new OzPDU_OZX_Send_DeliveryFailed() { MessageID = messageID, DeliveryFailedDate = report.DeliveryDate };

            sendReport(messageID + "_DeliveryReport", task, pdu, out transferReferenceIDorErrorMessage);
            return true;
        }

        private void sendReport(string underSubmitID, OzMessageDeliveryTask task, OzPDU_OZX pdu, out string transferReferenceIDorErrorMessage)
        {
            task.Message.SubmittedDate = OzDateTime.Now;
            registerMessageForNetworkDeliveryInProgress(underSubmitID, task);
            if (send(pdu.Encode(), out transferReferenceIDorErrorMessage) == OzProcResult.Failed)
                rejectSubmittedMessage(underSubmitID, "Could not submit");
        }

        /// <summary>
        /// Any other message is sent to the other side; the send response (accepted or not)
        /// reports the submit.
        /// </summary>
        private void sendMessage(OzMessageDeliveryTask task, out string transferReferenceIDorErrorMessage, out OzProcResult procResult)
        {
            task.Message.SubmittedDate = OzDateTime.Now;
            registerMessageForNetworkDeliveryInProgress(task.Message.ID, task);
            if (send(createPDUFromMessage(task.Message), out transferReferenceIDorErrorMessage) == OzProcResult.Failed)
                rejectSubmittedMessage(task.Message.ID, "Could not submit");
            procResult = OzProcResult.Done;
        }
    }
}
