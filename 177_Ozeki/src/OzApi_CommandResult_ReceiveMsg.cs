/*
 * Builds the success JSON body for a receive-message query: an envelope with http_code 200, then a
 * data object holding the folder, the limit and an array of messages, each with its fields and tag
 * list. Indentation is carried by the writer's NewLine string. Each nested level extends it with
 * tabs and restores it afterwards, so a line needs only one leading tab of its own. At the end
 * every tab becomes two spaces.
 */
using System.IO;
using System.Text;

namespace Ozeki {
    internal class OzApi_CommandResult_ReceiveMsg : OzApi_CommandResult_Ozeki {
        /// <summary>
        /// Set only by the success constructor; the error constructor leaves it null.
        /// </summary>
        private readonly OzHttpReceiveMessageResult Result;

        public OzApi_CommandResult_ReceiveMsg(OzHttpReceiveMessageResult result) {
            Result = result;
        }
        public OzApi_CommandResult_ReceiveMsg(int errorCode, string errorDetail) : base(errorCode, errorDetail) { }

        protected override string CreateResponse_Success() {
            return CreateResponse_Success(Result);
        }
        private static string CreateResponse_Success(OzHttpReceiveMessageResult result) {
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb)) { 
                sw.NewLine = "\n";
                sw.WriteLine("{");
                sw.WriteLine("	\"http_code\": 200,");
                sw.WriteLine("	\"response_code\": \"SUCCESS\",");
                sw.WriteLine("	\"response_msg\": \"\",");
                sw.Write("	\"data\": ");
                // From here every WriteLine emits a newline plus one tab, so the data object's
                // lines land one level inside the envelope.
                sw.NewLine = "\n" + "	";
                AppendData(sw, result);
                // The closing brace uses a bare newline because NewLine still carries the one-tab
                // indent.
                sw.Write("\n" + "}");
                sw.Flush();
            }
            return sb.ToString().Replace("	", "  ");
        }

        private static void AppendData(StringWriter sw, OzHttpReceiveMessageResult result) {
            OzMessage[] messages = result.Messages;
            // Saved so the indent added for array items can be undone before the closing bracket.
            string current_l = sw.NewLine;
            sw.WriteLine("{");
            sw.WriteLine("	\"folder\": " + JsonEncode(result.Folder) + ",");
            sw.WriteLine("	\"limit\": " + JsonEncode(result.GetSqlLimit()) + ",");
            sw.Write("	\"data\": [");
            // Two extra tabs are needed because the array's own lines start one tab past the saved
            // indent, and the items sit one level deeper than that.
            sw.NewLine += "		";
            sw.WriteLine();
            for (int i = 0; i < messages.Length; i++) {
                AppendMessage(sw, messages[i]);
                // Breaking on the last item leaves commas only between items, so two messages give
                // item, comma, item.
                if (i == messages.Length - 1) break;
                sw.WriteLine(",");
            }
            sw.NewLine = current_l;
            // With no messages this writes a whitespace-only line between the brackets, which is
            // still valid JSON.
            sw.WriteLine();
            sw.WriteLine("	]");
            sw.Write("}");
        }
        private static void AppendMessage(StringWriter sw, OzMessage message) {
            sw.WriteLine("{");
            sw.WriteLine("	\"message_id\": " + JsonEncode(message.ID) + ",");
            sw.WriteLine("	\"from_connection\": " + JsonEncode(message.FromConnection) + ",");
            sw.WriteLine("	\"from_address\": " + JsonEncode(message.FromAddress) + ",");
            sw.WriteLine("	\"from_station\": " + JsonEncode(message.FromStation) + ",");
            sw.WriteLine("	\"to_connection\": " + JsonEncode(message.ToConnection) + ",");
            sw.WriteLine("	\"to_address\": " + JsonEncode(message.ToAddress) + ",");
            sw.WriteLine("	\"to_station\": " + JsonEncode(message.ToStation) + ",");
            // Surrounding whitespace is trimmed; a null text stays null when it reaches
            // JsonEncode.
            sw.WriteLine("	\"text\": " + JsonEncode(message.Text?.Trim()) + ",");
            // The format gives a 24-hour date and time with no time zone part.
            sw.WriteLine("	\"create_date\": " + JsonEncode(message.CreateDate.ToString("yyyy-MM-dd HH:mm:ss")) + ",");
            sw.WriteLine("	\"valid_until\": " + JsonEncode(message.ValidUntil.ToString("yyyy-MM-dd HH:mm:ss")) + ",");
            sw.WriteLine("	\"time_to_send\": " + JsonEncode(message.TimeToSend.ToString("yyyy-MM-dd HH:mm:ss")) + ",");
            sw.WriteLine("	\"submit_report_requested\": " + JsonEncode(message.IsSubmitReportRequested) + ",");
            sw.WriteLine("	\"delivery_report_requested\": " + JsonEncode(message.IsDeliveryReportRequested) + ",");
            sw.WriteLine("	\"view_report_requested\": " + JsonEncode(message.IsViewReportRequested) + ",");
            sw.Write("	\"tags\": ");
            // The tag list is written inline after the key and ends without a newline, so the
            // WriteLine here finishes that line before the closing brace.
            AppendMessageTags(sw, message);
            sw.WriteLine();
            sw.Write("}");
        }
        private static void AppendMessageTags(StringWriter sw, OzMessage message) {
            System.Collections.Generic.Dictionary<string, string> dict = message.GetTags();
            int count = dict.Count;
            // An empty tag dictionary becomes a compact [] on the same line as the key.
            if (count == 0) {
                sw.Write("[]");
                return;
            }
            string current_l = sw.NewLine;
            // At message level NewLine is a newline plus three tabs; two more put the tag objects
            // one level inside the bracket.
            sw.NewLine += "		";
            sw.WriteLine("[");
            int index = 0;
            foreach (System.Collections.Generic.KeyValuePair<string, string> pair in dict) {
                AppendMessageTag(sw, pair.Key, pair.Value);
                // Dictionary enumeration order decides the tag order; the index check keeps commas
                // only between tags.
                if (index == count - 1) break;
                sw.WriteLine(",");
                ++index;
            }
            sw.NewLine = current_l;
            sw.WriteLine();
            // The extra tab lines the bracket up with the tags key, since the restored NewLine is
            // one level shallower than the tag objects.
            sw.Write("	" + "]");
        }
        private static void AppendMessageTag(StringWriter sw, string tagName, string tagValue) {
            sw.WriteLine("{");
            sw.WriteLine("	\"name\": " + JsonEncode(tagName) + ",");
            sw.WriteLine("	\"value\": " + JsonEncode(tagValue));
            sw.Write("}");
        }
    }
}
