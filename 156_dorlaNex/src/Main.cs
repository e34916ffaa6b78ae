/*
 * Submits outgoing MMS over MM4. OnSubmit opens an outgoing client and builds the SMTP text from
 * the message's attachment folder. It sends that text asynchronously and, when acknowledgements
 * are on, records the transaction id as pending. The send result comes back through
 * ReportSubmitError, which rejects on error and otherwise accepts at once only when no forward
 * response is awaited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ozConnectionAPI;
using quareZo;

namespace dorlaNex
{
    partial class Main : OzConnectionEventsImpl
    {
        public override Int32 OnSubmit(OzConnectionSMS sms, ref Int32 errorCode, ref String errorMessage)
        {
            try
            {
                OzMm4Client client = CreateSocket();
                client.Connect();

                // Attachments are read from MMS/<message id> under the server's executable folder.
                String attachmentPath = Path.Combine(SmsServer.ExeDir, "MMS", sms.MessageId);
                MMSMessage message = new MMSMessage(attachmentPath, sms.Sender, sms.Receiver, sms.MessageData);
                ElreZo_ForwardReq request = new ElreZo_ForwardReq(message, sms.MessageId);

                OzMm4MMSMessage formattedMessage = new OzMm4MMSMessage(GetSmtpContent(sms, message, request, attachmentPath), sms, ReportSubmitError);
                client.SendAsync(formattedMessage);

                if (NeedAck())
                {
                    m_pendingMessages.Add(request.TransactionId, Tuple.Create(CyneTra.OzDateTimeLazy.Now, sms));
                }

                // Returns 2 once the send has been started and 1 after an exception, with
                // errorCode 4881; acceptance or rejection follows later.
                return 2;
            }
            catch (Exception ex)
            {
                Error.Report(4881, "ERROR", ex.Message);
                errorCode = 4881;
                errorMessage = ex.Message;
                return 1;
            }
        }

        private String GetSmtpContent(OzConnectionSMS sms, MMSMessage mms, ElreZo_ForwardReq request, String attachmentPath)
        {
            String[] files = System.IO.Directory.GetFiles(attachmentPath);
            foreach (String file in files)
            {
                // The test is on the whole lowercased path, so any file whose path contains
                // msgdata.txt or msgtext.txt is left out.
                if (!file.ToLowerInvariant().Contains("msgdata.txt") && !file.ToLowerInvariant().Contains("msgtext.txt"))
                {
                    mms.addAttachment(file);
                }
            }
            HandleBarcodeType(sms, mms, attachmentPath);

            //SMIL maybe is present. If not, build it.
            AddSmil(mms);

            String startRequest = request.GetRequest();
            String attachments = ConvertAttachments(mms.attachments, request.Boundary);

            // The forward request's header text is followed by the multipart body, which uses the
            // request's own boundary.
            return startRequest + attachments;
        }

        private void ReportSubmitError(OzMm4SubmitResult result)
        {
            if (!String.IsNullOrWhiteSpace(result.ErrorMessage))
            {
                Error.Report(4898, "ERROR", result.ErrorMessage);
                SmsServer.OnSubmitRejected(result.Sms);
                // A failed send also drops its pending entry, so a later forward response for it
                // is ignored.
                RemoveFromPendingMessages(result.Sms);
                return;
            }

            if (!NeedAck())
            {
                // With acknowledgements on, acceptance waits for the forward response in
                // ProcessForwardRes.
                SmsServer.OnSubmitAccepted(result.Sms);
            }
        }

        private void RemoveFromPendingMessages(OzConnectionSMS sms)
        {
            // Matches by reference to the same sms object; FirstOrDefault yields a null key when
            // no entry matches.
            String key = m_pendingMessages.FirstOrDefault(x => x.Value.Item2 == sms).Key;
            if (key != null)
            {
                m_pendingMessages.Remove(key);
            }
        }
    }
}
