/*
 * Turns a received MM4 text into a message object. SearchMessageType picks the class by finding a
 * known message type name anywhere in the text. Parse then splits the text on CRLF and feeds each
 * "key: value" line to that object's ParseParameter. An unrecognized text is reported and yields
 * null.
 */
using System;

namespace dorlaNex
{
    public static class ElreZo_ResponseParser
    {
        public static ElreZo_Message Parse(String response)
        {
            ElreZo_Message message = SearchMessageType(response);
            if (message != null)
            {
                String[] rows = response.Split("\r\n");
                foreach (String row in rows)
                {
                    // Splitting at the first colon only keeps any further colons in the value, so
                    // "X: a:b" gives key "X" and value "a:b"; lines without a colon are skipped.
                    String[] keyValue = row.Split(new Char[] { ':' }, 2);
                    if (keyValue.Length > 1)
                    {
                        String key = keyValue[0].Trim();
                        String value = keyValue[1].Trim();

                        message.ParseParameter(key, value);
                    }
                }
            }
            return message;
        }

        private static ElreZo_Message SearchMessageType(String response)
        {
            if (response.ContainsIgnoreCase("MM4_forward.RES"))
            {
                //Delivery confirm
                return new ElreZo_ForwardRes();
            }
            else if (response.ContainsIgnoreCase("MM4_delivery_report.REQ"))
            {
                //Delivery report
                return new ElreZo_DeliveryReportReq();
            }
            else if (response.ContainsIgnoreCase(ElreZo_ReadReplyReportReq.MessageType))
            {
                //Read reply report
                return new ElreZo_ReadReplyReportReq();
            }
            else
            {
                Main.Error.Report(4884);
            }
            return null;
        }
    }
}
