/*
 * Builds the success JSON body for a send-message request: an envelope with http_code 200 and a
 * queued-for-delivery message, then a data object with total, success and failed counts and one
 * entry per send result. A result counts as succeeded when its StatusCode is zero. The same test
 * decides whether its entry carries the three dates. Null or empty address, station and text
 * fields are left out of an entry. Indentation works like the receive response: NewLine carries
 * the current indent, nested levels extend and restore it, and tabs become two spaces at the end.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace Ozeki {
    internal class OzApi_CommandResult_SendMsg : OzApi_CommandResult_Ozeki {
        /// <summary>
        /// Null when the error constructor is used, since only the success constructor sets it.
        /// </summary>
        public readonly OzHttpSendMessageResult[] Results;

        public const string APP_STAT_CODE_SUCCESS = "SUCCESS";
        public const string APP_STAT_CODE_INVALID_RECIPIENT = "INVALID_RECIPIENT";
        public const string APP_STAT_CODE_INVALID_SENDER_ID = "INVALID_SENDER_ID";
        public const string APP_STAT_CODE_EMPTY_MESSAGE = "EMPTY_MESSAGE";
        public const string APP_STAT_CODE_INTERNAL_ERROR = "INTERNAL_ERROR";
        public const string APP_STAT_CODE_SOMETHING_IS_WRONG = "SOMETHING_IS_WRONG";

        public OzApi_CommandResult_SendMsg(OzHttpSendMessageResult[] results) {
            Results = results;
        }
        public OzApi_CommandResult_SendMsg(int errorCode, string errorDetail) : base(errorCode, errorDetail) { }

        protected override string CreateResponse_Success() {
            return CreateResponse_SmsSent(Results);
        }
        private static string CreateResponse_SmsSent(OzHttpSendMessageResult[] results) {
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb)) {
                sw.NewLine = "\n";
                sw.WriteLine("{");
                sw.WriteLine("	\"http_code\": 200,");
                sw.WriteLine("	\"response_code\": \"SUCCESS\",");
                sw.WriteLine("	\"response_msg\": \"Messages queued for delivery.\",");
                sw.Write("	\"data\": ");
                // Every WriteLine now adds a newline plus one tab, putting the data object's
                // fields one level inside the envelope.
                sw.NewLine = "\n" + "	";
                AppendData(sw, results);
                // A bare newline is written here because NewLine still carries the tab indent.
                sw.Write("\n" + "}");
                sw.Flush();
            }
            // Every tab, including those carried in NewLine, is turned into two spaces here.
            return sb.ToString().Replace("	", "  ");
        }
        private static void AppendData(StringWriter sw, OzHttpSendMessageResult[] results) {
            string current_l = sw.NewLine;
            sw.WriteLine("{");
            sw.WriteLine("	\"total_count\": " + results.Length + ",");
            // The two counts split the results on StatusCode, so they add up to total_count; codes
            // 0, 0 and 5 give total 3, success 2, failed 1.
            sw.WriteLine("	\"success_count\": " + results.Where(res => res.StatusCode == 0).Count() + ",");
            sw.WriteLine("	\"failed_count\": " + results.Where(res => res.StatusCode != 0).Count() + ",");
            sw.Write("	\"messages\": [");
            // Items go two tabs deeper than the saved indent, one level inside the messages array.
            sw.NewLine += "		";
            sw.WriteLine();
            for (int i = 0; i < results.Length; i++) {
                AppendMessage(sw, results[i]);
                // Breaking on the last result leaves commas only between entries. An empty array
                // leaves a whitespace-only line between its brackets.
                if (i == results.Length - 1) break;
                sw.WriteLine(",");
            }
            sw.NewLine = current_l;
            sw.WriteLine();
            sw.WriteLine("	]");
            sw.Write("}");
        }
        private static void AppendMessage(StringWriter sw, OzHttpSendMessageResult result) {
            sw.WriteLine("{");
            sw.WriteLine("	\"message_id\": " + JsonEncode(result.Message.ID) + ",");
            // Each optional line ends with a comma. That stays valid JSON because the report flags
            // are always written after these fields.
            if (!string.IsNullOrEmpty(result.Message.FromConnection))
                sw.WriteLine("	\"from_connection\": " + JsonEncode(result.Message.FromConnection) + ",");
            if (!string.IsNullOrEmpty(result.Message.FromAddress))
                sw.WriteLine("	\"from_address\": " + JsonEncode(result.Message.FromAddress) + ",");
            if (!string.IsNullOrEmpty(result.Message.FromStation))
                sw.WriteLine("	\"from_station\": " + JsonEncode(result.Message.FromStation) + ",");
            if (!string.IsNullOrEmpty(result.Message.ToConnection))
                sw.WriteLine("	\"to_connection\": " + JsonEncode(result.Message.ToConnection) + ",");
            if (!string.IsNullOrEmpty(result.Message.ToAddress))
                sw.WriteLine("	\"to_address\": " + JsonEncode(result.Message.ToAddress) + ",");
            if (!string.IsNullOrEmpty(result.Message.ToStation))
                sw.WriteLine("	\"to_station\": " + JsonEncode(result.Message.ToStation) + ",");
            if (!string.IsNullOrEmpty(result.Message.Text))
                sw.WriteLine("	\"text\": " + JsonEncode(result.Message.Text) + ",");
            // Dates appear only for a zero status; a failed entry goes straight from its text or
            // addresses to the report flags.
            if (result.StatusCode == 0) {
                sw.WriteLine("	\"create_date\": " + JsonEncode(result.Message.CreateDate.ToString("yyyy-MM-dd HH:mm:ss")) + ",");
                sw.WriteLine("	\"valid_until\": " + JsonEncode(result.Message.ValidUntil.ToString("yyyy-MM-dd HH:mm:ss")) + ",");
                sw.WriteLine("	\"time_to_send\": " + JsonEncode(result.Message.TimeToSend.ToString("yyyy-MM-dd HH:mm:ss")) + ",");
            }
            sw.WriteLine("	\"submit_report_requested\": " + JsonEncode(result.Message.IsSubmitReportRequested) + ",");
            sw.WriteLine("	\"delivery_report_requested\": " + JsonEncode(result.Message.IsDeliveryReportRequested) + ",");
            sw.WriteLine("	\"view_report_requested\": " + JsonEncode(result.Message.IsViewReportRequested) + ",");
            sw.Write("	\"tags\": ");
            // Tags are written inline and followed by a comma because status is always the last
            // field.
            AppendMessageTags(sw, result.Message);
            sw.WriteLine(",");
            // No trailing comma, as this line closes the entry.
            sw.WriteLine("	\"status\": " + JsonEncode(result.StatusMessage));
            sw.Write("}");
        }
        private static void AppendMessageTags(StringWriter sw, OzMessage message) {
            System.Collections.Generic.Dictionary<string, string> dict = message.GetTags();
            int count = dict.Count;
            // No tags gives [] on the tags line itself.
            if (count == 0) {
                sw.Write("[]");
                return;
            }
            string current_l = sw.NewLine;
            // Message fields sit under a NewLine of newline plus three tabs; two more put the tag
            // objects one level inside the bracket.
            sw.NewLine += "		";
            sw.WriteLine("[");
            int index = 0;
            foreach (System.Collections.Generic.KeyValuePair<string, string> pair in dict) {
                AppendMessageTag(sw, pair.Key, pair.Value);
                // Tag order follows dictionary enumeration; the index check keeps commas only
                // between tags.
                if (index == count - 1) break;
                sw.WriteLine(",");
                ++index;
            }
            sw.NewLine = current_l;
            sw.WriteLine();
            // The extra tab aligns the bracket with the tags key, because the restored NewLine is
            // one level shallower than the tag objects.
            sw.Write("	" + "]");
        }
        private static void AppendMessageTag(StringWriter sw, string tagName, string tagValue) {
            // Each tag becomes a name and value object; value is last, so it carries no comma.
            sw.WriteLine("{");
            sw.WriteLine("	\"name\": " + JsonEncode(tagName) + ",");
            sw.WriteLine("	\"value\": " + JsonEncode(tagValue));
            sw.Write("}");
        }
    }
}
