/*
 * Batches outgoing message fragments from Main.OnSubmit on its own thread and posts them to the
 * provider as a single signed aggregation request. OnSubmit posts WM_SEND_AGGREGATED with the XML
 * fragment and the message object. The first queued item schedules a WM_SEND_NOW to itself, and
 * reaching 50 items flushes at once. SendNow wraps the fragments, sends them through
 * Owner.SendRequest, and marks every message in the batch accepted or rejected together. The two
 * lists are touched only from OnMessage handlers, so they stay aligned index by index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyneTra;
using ozConnectionAPI;

namespace ozDrvO2M2M
{
    public class OzAggregated : OzThreadModule
    {
        /// <summary>
        /// The thread have to read messages and send them out to the destination.
        /// </summary>
        private const int WM_SEND_NOW = 1;
        /// <summary>
        /// Queues a message for aggregated sending.
        /// The first parameter is the message XML, the second the OzConnectionSMS object.
        /// </summary>
        public const int WM_SEND_AGGREGATED = 2;
        /// <summary>
        /// Owning connection.
        /// </summary>
        public Main Owner;

        /// <summary>
        /// Fragments in arrival order. messageobjects holds the matching message at the same index.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        private readonly List<OzConnectionSMS> messageobjects = new List<OzConnectionSMS>();

        public OzAggregated(string name)
            : base(name)
        {
        }


        /// <summary>
        /// An empty batch returns at once. This is the normal outcome of the WM_SEND_NOW that each
        /// flush posts to itself.
        /// </summary>
        private void SendNow()
        {
            if (messages.Count <= 0)
                return;

            // The batch from-id combines the tick count, a random string and the first message's
            // id, so each batch is signed under its own id.
            string aggregationid = Environment.TickCount + "_aggregation_" + CyneTraStrings.RandomString() + "_" + messageobjects[0].MessageId;
            string signedstring = Owner.PartnerName + ":" + aggregationid;
            // The batch is signed in the same "<username>:<from-id>" form that OnSubmit uses for
            // single messages.
            string authentication = Owner.MakePasswordHash(Owner.PartnerPass, signedstring);

            StringBuilder messageSource = new StringBuilder();
            messageSource.Append(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
                    "<m2m:request "
            );
            messageSource.Append(
                    "xmlns:m2m=\"http://www2.eurotel.cz/public/m2m-framework-3.2/\""
            );
            messageSource.Append(
                    " from-client=\"");
            messageSource.Append(CyneTraXml.XmlEncode(Owner.PartnerName));
            messageSource.Append("\" from-id=\"");
            messageSource.Append(aggregationid);
            messageSource.Append("\" timestamp=\"");
            messageSource.Append(DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"));
            messageSource.Append("\">\r\n<m2m:auth type=\"hash\">");
            messageSource.Append(authentication);
            messageSource.Append("</m2m:auth>\r\n"
            );
            // The aggregation action holds the fragments, which OnSubmit built without their own
            // declaration or m2m namespace.
            messageSource.Append(
                    "<agg:action xmlns:agg=\"http://www2.eurotel.cz/public/m2m-aggregation-1.5/\">\r\n");
            foreach (string message in messages)
            {
                messageSource.Append(message);
            }
            messageSource.Append(
                    "</agg:action>\r\n" +
                    "</m2m:request>\r\n"
            );

            int errorCode = 0;
            string errorMessage = "";
            string response;
            // One request decides the fate of the whole batch: a 200 response accepts every
            // message.
            if (Owner.SendRequest(Main.RequestMethod.Post, Owner.UrlReceiver, messageSource.ToString(), out response, ref errorCode, ref errorMessage))
            {
                foreach (OzConnectionSMS sms in messageobjects)
                {
                    Owner.SmsServer.OnSubmitAccepted(sms);
                }
            }
            else
            {
                // On failure, every message in the batch gets the same error code and text before
                // it is rejected.
                foreach (OzConnectionSMS sms in messageobjects)
                {
                    sms.ErrorCode = errorCode;
                    sms.ErrorMessage = errorMessage;
                    Owner.SmsServer.OnSubmitRejected(sms);
                }
            }
            messages.Clear();
            messageobjects.Clear();

            // Schedules another flush, so fragments queued while this batch was being sent go out
            // without waiting for a new first item.
            PostMessage(this, WM_SEND_NOW, null, null, false);
        }

        private void SendAggregated(string data, OzConnectionSMS sms)
        {
            messages.Add(data);
            messageobjects.Add(sms);

            // The first item of an empty batch schedules a flush, so a batch never waits for 50
            // messages. It goes out when that WM_SEND_NOW is handled.
            if (messages.Count == 1)
                PostMessage(this, WM_SEND_NOW, null, null, false);

            // A batch is capped at 50 fragments and sent directly when it fills.
            if (messages.Count == 50)
                SendNow();
        }


        protected override void OnMessage(OzThreadMessage threadMessage)
        {
            switch (threadMessage.MessageId)
            {
                case WM_SEND_NOW:
                    SendNow();
                    break;
                case WM_SEND_AGGREGATED:
                    SendAggregated((string)threadMessage.MessageParam1, (OzConnectionSMS)threadMessage.MessageParam2);
                    break;
            }
            base.OnMessage(threadMessage);
        }
    }
}
