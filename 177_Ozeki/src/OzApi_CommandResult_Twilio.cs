/*
 * Builds JSON bodies and HTTP status codes shaped like the Twilio messaging REST API, as one
 * variant of OzApi_CommandResult_Provider. Four known error codes map to 400 or 401 and are echoed
 * back in the body. Any other code is reported as ERR_CODE_UNKNOWN_ERROR_CODE with status 500. A
 * successful send is written by hand from the first message result, with the message id turned
 * into an SM-prefixed sid and dates in RFC 2822 form.
 */
namespace Ozeki
{
    /// <summary>
    /// Creates response like Twilio's REST APIs: https://www.twilio.com/docs/usage/api
    /// </summary>
    class OzApi_CommandResult_Twilio : OzApi_CommandResult_Provider
    {
        /// <summary>
        /// Codes written into error bodies. Any code outside this set is replaced by
        /// ERR_CODE_UNKNOWN_ERROR_CODE when the body is built.
        /// </summary>
        public const int ERR_CODE_UNKNOWN_ERROR_CODE = 410;

        public const int ERR_CODE_PERMISSION_DENIED = 20003;

        public const int ERR_CODE_PARAM_REQUIRED_BODY = 21602;

        public const int ERR_CODE_PARAM_REQUIRED_FROM = 21603;

        public const int ERR_CODE_PARAM_REQUIRED_TO = 21604;


        public OzApi_CommandResult_Twilio()
            : base()
        {
        }

        public OzApi_CommandResult_Twilio(OzHttpSendMessageResult[] messages)
            : base(messages)
        {
        }

        public OzApi_CommandResult_Twilio(int errorCode, string errorDetail)
            : base(errorCode, errorDetail)
        {
        }


        protected override int GetHttpStatusCode_Success()
        {
            return 201;
        }

        /// <summary>
        /// ERR_CODE_UNKNOWN_ERROR_CODE has no case of its own, so it returns 500 through default.
        /// CreateErrorResponse also writes that value into the body's status field.
        /// </summary>
        protected override int GetHttpStatusCode_Error(int errorCode)
        {
            switch (errorCode)
            {
                case ERR_CODE_PERMISSION_DENIED:
                    return 401;

                case ERR_CODE_PARAM_REQUIRED_BODY:
                case ERR_CODE_PARAM_REQUIRED_FROM:
                case ERR_CODE_PARAM_REQUIRED_TO:
                    return 400;

                default:
                    return 500;
            }
        }

        protected override string CreateResponse_Error(int errorCode, string errorDetail)
        {
            // Only these four codes keep their value: 21604 stays 21604, while 12345 becomes 410.
            // errorDetail goes into the message field.
            if (errorCode == ERR_CODE_PERMISSION_DENIED
                || errorCode == ERR_CODE_PARAM_REQUIRED_BODY
                || errorCode == ERR_CODE_PARAM_REQUIRED_FROM
                || errorCode == ERR_CODE_PARAM_REQUIRED_TO)
            {
                return CreateErrorResponse(errorCode, "", errorDetail);
            }

            return CreateErrorResponse(ERR_CODE_UNKNOWN_ERROR_CODE, "", errorDetail);
        }

        private string CreateErrorResponse(int code, string detail, string message)
        {
            // The status field is computed from the code actually written, not the caller's
            // original code, so a rewritten unknown code always shows 500. The code is written
            // unquoted, as a JSON number.
            return
                "{\r\n" +
                "  \"code\": " + code + ",\r\n" +
                "  \"message\": " + JsonEncode(message, true) + ",\r\n" +
                "  \"more_info\": \"https://www.twilio.com/docs/errors/" + code + "\",\r\n" +
                "  \"status\": " + GetHttpStatusCode_Error(code) + "\r\n" +
                "}";
        }

        protected override string CreateResponse_SmsSent(OzHttpSendMessageResult[] messages, out int httpStatusCode)
        {
            // Only the first result is used, and an empty array throws here. A nonzero StatusCode
            // produces a 410 error body whose message is the status message with the status code
            // appended.
            OzHttpSendMessageResult message = messages[0];

            if (message.StatusCode != 0)
            {
                string errorDetail = (message.StatusMessage ?? "No status message.")
                    + " Status code: " + message.StatusCode;

                return CreateResponse_Error(ERR_CODE_UNKNOWN_ERROR_CODE, errorDetail, out httpStatusCode);
            }

            httpStatusCode = GetHttpStatusCode_Success();
            return CreateResponse_SmsSent(message);
        }

        private static string CreateResponse_SmsSent(OzHttpSendMessageResult message)
        {
            System.Text.StringBuilder output = new System.Text.StringBuilder();

            using (var writer = new System.IO.StringWriter(output))
            {
                // Each WriteLine ends with a newline plus two tabs, which indents every following
                // field inside the data object.
                writer.NewLine = "\n\t\t";
                writer.WriteLine("{\n\t\"data\": {");
                // sid is derived from MessageID, and date_created and date_updated both use
                // CreateDate.
                writer.WriteLine(@"""sid"": " + JsonEncode(ConvertIdToMessageSid(message.MessageID), true) + ",");
                writer.WriteLine(@"""date_created"": " + JsonEncode(ToRfc2822Date(message.CreateDate), true) + ",");
                writer.WriteLine(@"""date_updated"": " + JsonEncode(ToRfc2822Date(message.CreateDate), true) + ",");
                writer.WriteLine(@"""date_sent"": null,");
                writer.WriteLine(@"""account_sid"": ""ACOZEKI10XXXXXXXXXXXXXXXXXXXXXXXXX"",");
                writer.WriteLine(@"""to"": " + JsonEncode(message.To, true) + ",");
                writer.WriteLine(@"""from"": " + JsonEncode(message.From, true) + ",");
                writer.WriteLine(@"""messaging_service_sid"": null,");
                writer.WriteLine(@"""body"": " + JsonEncode(message.MessageData, true) + ",");
                writer.WriteLine(@"""status"": ""queued"",");
                writer.WriteLine(@"""num_segments"": ""1"",");
                writer.WriteLine(@"""num_media"": ""0"",");
                writer.WriteLine(@"""direction"": ""outbound-api"",");
                writer.WriteLine(@"""api_version"": ""2010-04-01"",");
                writer.WriteLine(@"""price"": null,");
                writer.WriteLine(@"""price_unit"": ""USD"",");
                writer.WriteLine(@"""error_code"": null,");
                writer.WriteLine(@"""error_message"": null,");
                writer.WriteLine(@"""uri"": null,");
                // The last field uses Write, so no trailing comma or indent comes before the
                // closing braces.
                writer.Write(@"""subresource_uris"": null");

                writer.Write("\n\t}\n}");

                writer.Flush();
            }

            // Tabs become two spaces, giving two-space indentation.
            return output.ToString().Replace("\t", "  ");
        }


        private static string ConvertIdToMessageSid(string id)
        {
            // Removes every hyphen and prefixes SM, so "1a2b-3c" becomes "SM1a2b3c". A null id
            // throws NullReferenceException.
            return "SM" + id.Replace("-", "");
        }

        /// <summary>
        /// See: https://stackoverflow.com/a/14436606
        /// </summary>
        private static string ToRfc2822Date(System.DateTime date)
        {
            // Converts to UTC and formats with the invariant culture, so day and month
            // abbreviations stay in English. Because the time is already UTC, a fixed +0000 offset
            // is appended.
            return date.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " +0000";
        }
    }
}
