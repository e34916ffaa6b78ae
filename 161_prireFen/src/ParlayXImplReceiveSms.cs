/*
 * Handles inbound notifySmsReception calls. Each request is logged and routed to an instance
 * chosen by the digits of its registration identifier. It then becomes a delivery report when the
 * text starts with "ID:… STAT:…", and an ordinary received SMS otherwise. Any exception is
 * reported and swallowed, so the caller always gets an empty response.
 */
using System;
using System.Linq;
using System.Text;
using ozConnectionAPI;
using System.ServiceModel;
using System.Web.Services;
using System.Text.RegularExpressions;

namespace prireFen
{
    public class ParlayXImplReceiveSms : SmsNotificationBinding
    {

        /// <summary>
        /// Joins whichever fields are non-null into one log line, and a null request yields an
        /// empty string. Only the Regid part has no leading space.
        /// </summary>
        private static string RequestToString(notifySmsReceptionRequest request)
        {
            StringBuilder rec = new StringBuilder("");
            if (request != null)
            {
                if (request.registrationIdentifier != null)
                {
                    rec.Append("Regid: " + request.registrationIdentifier);
                }
                if (request.senderAddress != null)
                {
                    rec.Append(" Sender: " + request.senderAddress.value);
                }
                if (request.smsServiceActivationNumber != null)
                {
                    rec.Append(" Service number: " + request.smsServiceActivationNumber);
                }
                if (request.message != null)
                {
                    rec.Append(" Message: " + request.message);
                }
            }
            return rec.ToString();
        }

        public notifySmsReceptionResponse notifySmsReception(notifySmsReceptionRequest request)
        {
            // Starts on the default connection so the catch block has a host to report to even if
            // parsing fails first. Errors raised after the switch below go to the selected
            // instance.
            Main host = Main.DefaultConnection;

            try
            {
                host.MyError.Report(4907, "MSG", RequestToString(request));

                string smsc_msg = request.message;
                // E.g. "tel:123" becomes "+123". The receiver below only loses "tel:" and gets no
                // "+". It stays empty without an activation number. A null senderAddress throws
                // here and ends in the catch.
                string smsc_sender = "+" + request.senderAddress.value.Replace("tel:", ""); ;
                string smsc_receiver = "";
                if(request.smsServiceActivationNumber != null)
                {
                    smsc_receiver = request.smsServiceActivationNumber.Replace("tel:", ""); ;
                }

                //Instance selection by regid (contains number)
                string instance_number = System.Text.RegularExpressions.Regex.Replace(request.registrationIdentifier, "[^0-9]", "");
                // Non-digits are dropped, e.g. "reg42x" gives "42". With no digits, or no instance
                // under that key, the default connection stays in use.
                if (!String.IsNullOrEmpty(instance_number) && Main.Instances.ContainsKey(instance_number))
                {
                    host = Main.Instances[instance_number];
                }


                // Group 1 runs up to the next space and group 2 takes all the rest. E.g. "ID:ab12
                // STAT:Delivered" gives "ab12" and "Delivered".
                Match match = Regex.Match(smsc_msg, @"^ID:([^ ][^ ]*) STAT:(.*)");
                if (match.Success)
                {
                    GroupCollection gc = match.Groups;
                    string messageReference = gc[1].ToString();
                    string stat_message = gc[2].ToString();

                    OzConnectionDeliveryReport dr = new OzConnectionDeliveryReport();
                    dr.Receiver = smsc_sender;
                    dr.Sender = host.SmsServer.PhoneNum;
                    dr.ReferenceMessageId = messageReference;
                    // Pending is the default, so an unlisted status text, including one with
                    // trailing words, is handled like DeliveryUncertain.
                    ozConnectionAPI.DeliveryStatus status_code = ozConnectionAPI.DeliveryStatus.MessageIsPending;
                    switch (stat_message)
                    {
                        case "Delivered":
                            status_code = ozConnectionAPI.DeliveryStatus.MessageWasSent;
                            break;
                        case "DeliveryImpossible":
                            status_code = ozConnectionAPI.DeliveryStatus.TemporaryError;
                            break;
                        case "DeliveryUncertain":
                            status_code = ozConnectionAPI.DeliveryStatus.MessageIsPending;
                            break;
                        case "MessageWaiting":
                            status_code = ozConnectionAPI.DeliveryStatus.MessageIsPending;
                            break;
                    }
                    dr.StatusCode = status_code;
                    dr.StatusMessage = smsc_msg;
                    dr.ReceivedTime = DateTime.Now;
                    dr.SentTime = DateTime.Now;

                    // Only final states (sent or TemporaryError) are forwarded, and pending
                    // reports are dropped.
                    if (status_code != ozConnectionAPI.DeliveryStatus.MessageIsPending)
                    {
                        host.SmsServer.DeliveryReportReceived(dr);
                    }
                }
                else
                {
                    OzConnectionSMS sms = new OzConnectionSMS();
                    sms.Sender = smsc_sender;
                    sms.Receiver = smsc_receiver;
                    sms.MessageData = smsc_msg;
                    host.SmsServer.MessageReceived(sms);
                }

            }
            catch (Exception e)
            {
                host.MyError.Report(4901, "MSG", e.Message);
            }

            return new notifySmsReceptionResponse();
        }
    }
}
