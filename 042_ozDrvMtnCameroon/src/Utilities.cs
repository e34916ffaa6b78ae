/*
 * Helpers shared by Main and the proxies: ParseWebResponse turns an HTTP 500 reply into an
 * exception carrying the SOAP faultstring, and ProcessDeliveryInformation turns one status entry
 * into a gateway delivery report, mapping service statuses onto three gateway states.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;
using System.Web.Services.Protocols;
using ozConnectionAPI;
using CyneTra;

namespace ozDrvMtnCameroon
{
    public static class Utilities
    {
        /// <summary>
        /// Does nothing for a null (non-HTTP) response or any status but 500. For a 500 it reads
        /// the whole body, logs it when communication logging is on, and always throws; e.g. a body
        /// holding &lt;faultstring&gt;Invalid spId&lt;/faultstring&gt; gives "SMSC returned the
        /// following error: Invalid spId".
        /// </summary>
        public static void ParseWebResponse(HttpWebResponse webresp, Main mainInstance)
        {
            if (webresp != null && webresp.StatusCode == HttpStatusCode.InternalServerError)
            {
                StreamReader stream = new StreamReader(webresp.GetResponseStream());
                String responseString = stream.ReadToEnd();

                if (mainInstance.SmsServer.CanLogComm)
                {
                    // Rebuilds a request-style first line, then headers and body, so the log shows
                    // the raw exchange.
                    String logContent = webresp.Method + " " + webresp.ResponseUri?.ToString() + " HTTP/" + webresp.ProtocolVersion?.ToString() + "\r\n";
                    logContent += webresp.Headers.ToString();
                    logContent += responseString;
                    mainInstance.SmsServer.Logwriter.Log("->", logContent);
                }

                stream.Close();
                // Without the Singleline option a faultstring spanning lines does not match and
                // the generic message is thrown; the greedy .* also runs to the last closing tag
                // on that line.
                Match match = Regex.Match(responseString, "<faultstring>(.*)</faultstring>");
                if (match.Success)
                {
					String faultString = match.Groups[1].ToString();
					throw new Exception("SMSC returned the following error: "+ faultString);
                }
                throw new Exception("Internal Server Error returned by SMSC");
            }
        }

        /// <summary>
        /// Strips the first four characters of the address, builds a text description, sets the
        /// status, logs it as info and hands the report to the server; example description:
        /// "Address: 12345, Correlator: 41538270, DeliveryStatus: DeliveredToTerminal". In the
        /// polling path messageId is the request identifier OnSubmit stored.
        /// </summary>
        public static void ProcessDeliveryInformation(Main mainInstance, DeliveryInformation info, string messageId)
        {
            string address = info.address.Substring(4);

            var description = string.Format("Address: {0}, Correlator: {1}, DeliveryStatus: {2}", address, messageId, info.deliveryStatus);
            var report = new OzConnectionDeliveryReport
            {
                ReferenceMessageId = messageId,
                Receiver = address,
                Sender = "",
                StatusMessage = description
            };

            // Statuses not listed leave StatusCode at its default value.
            switch (info.deliveryStatus)
            {
                case DeliveryStatus.DeliveryImpossible:
                case DeliveryStatus.DeliveryNotificationNotSupported:
                    report.StatusCode = ozConnectionAPI.DeliveryStatus.Failed;
                    break;
                case DeliveryStatus.DeliveryUncertain:
                case DeliveryStatus.MessageWaiting:
                    report.StatusCode = ozConnectionAPI.DeliveryStatus.Pending;
                    break;
                case DeliveryStatus.DeliveredToNetwork:
                case DeliveryStatus.DeliveredToTerminal:
                    report.StatusCode = ozConnectionAPI.DeliveryStatus.Delivered;
                    break;
            }

            mainInstance.Logger.Report(OzMtnError.OZDRVMTN_INFO_DELIVERYREPORTRECEIVED, "MSG", description);
            mainInstance.SmsServer.DeliveryReportReceived(report);
        }
    }
}
