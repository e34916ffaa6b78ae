/*
 * Builds JSON response bodies and HTTP status codes shaped like the Telnyx messaging REST API, as
 * one variant of OzApi_CommandResult_Provider. The overrides supply a success status, a status for
 * each error code, an error body and a body for a sent message. Error bodies all go through
 * CreateError_RequestLevel, which picks a title for each known code and turns every other code
 * into the unexpected-error code. The sent-message body is written by hand with a StringWriter and
 * describes only the first message result.
 */
namespace Ozeki
{
    /// <summary>
    /// Creates response like Telnyx's REST APIs: https://api.telnyx.com
    /// </summary>
    class OzApi_CommandResult_Telnyx : OzApi_CommandResult_Provider
    {
        /// <summary>
        /// Error codes written into error bodies; GetHttpStatusCode_Error maps them to HTTP
        /// statuses and CreateError_RequestLevel gives each one a title.
        /// </summary>
        public const int ERR_CODE_MISSING_REQUIRED_PARAM = 10004;

        public const int ERR_CODE_UNEXPECTED_ERROR = 10007;

        public const int ERR_CODE_AUTH_FAILED = 10009;

        public const int ERR_CODE_BAD_REQUEST = 10015;

        public const int ERR_CODE_INVALID_JSON = 10023;

        public const int ERR_CODE_EXPECTED_JSON_CONTENT_TYPE = 10029;


        public OzApi_CommandResult_Telnyx()
            : base()
        {
        }

        public OzApi_CommandResult_Telnyx(OzHttpSendMessageResult[] messages)
            : base(messages)
        {
        }

        public OzApi_CommandResult_Telnyx(int errorCode, string errorDetail)
            : base(errorCode, errorDetail)
        {
        }


        protected override int GetHttpStatusCode_Success()
        {
            // A sent message answers 201 Created, not 200.
            return 201;
        }

        protected override int GetHttpStatusCode_Error(int errorCode)
        {
            // Parameter, bad-request and JSON errors give 400, failed authentication gives 401 and
            // a wrong content type gives 415; ERR_CODE_UNEXPECTED_ERROR and any unlisted code fall
            // to 500, so 10007 gives 500.
            switch (errorCode)
            {
                case ERR_CODE_MISSING_REQUIRED_PARAM:
                case ERR_CODE_BAD_REQUEST:
                case ERR_CODE_INVALID_JSON:
                    return 400;

                case ERR_CODE_AUTH_FAILED:
                    return 401;

                case ERR_CODE_EXPECTED_JSON_CONTENT_TYPE:
                    return 415;

                default:
                    return 500;
            }
        }

        protected override string CreateResponse_Error(int errorCode, string errorDetail)
        {
            return CreateError_RequestLevel(errorCode, errorDetail);
        }

        protected static string CreateError_RequestLevel(int errorCode, string errorDetail)
        {
            // The invalid-JSON and content-type cases ignore errorDetail and write fixed text. An
            // unlisted code such as 12345 is rewritten to 10007, so the body never carries a code
            // without a title; its HTTP status is 500 either way.
            switch (errorCode)
            {
                case ERR_CODE_MISSING_REQUIRED_PARAM:
                    return CreateError_RequestLevel(
                        errorCode, "Missing required parameter", errorDetail);

                case ERR_CODE_AUTH_FAILED:
                    return CreateError_RequestLevel(
                        errorCode, "Authentication failed", errorDetail);


                case ERR_CODE_BAD_REQUEST:
                    return CreateError_RequestLevel(
                        errorCode, "Bad Request", errorDetail);

                case ERR_CODE_INVALID_JSON:
                    return CreateError_RequestLevel(
                        errorCode, "Invalid JSON", "The supplied JSON is invalid.");

                case ERR_CODE_EXPECTED_JSON_CONTENT_TYPE:
                    return CreateError_RequestLevel(
                        errorCode,
                        "Expected JSON Content-Type",
                        "Must encode request as 'application/json'.");


                case ERR_CODE_UNEXPECTED_ERROR:
                default:
                    return CreateError_RequestLevel(ERR_CODE_UNEXPECTED_ERROR, "Unexpected error", errorDetail);
            }
        }

        /// <summary>
        /// The body is built by concatenation. Only detail goes through JsonEncode, and no quotes
        /// are written around it, so that call supplies them. Title is inserted raw, so it must not
        /// contain a quote or a backslash. The code appears once as a JSON string and again at the
        /// end of the meta docs link.
        /// </summary>
        public static string CreateError_RequestLevel(int code, string title, string detail)
        {
            return
                "{\r\n" +
                "  \"errors\": [\r\n" +
                "    {\r\n" +
                "      \"code\": \"" + code + "\",\r\n" +
                "      \"title\": \"" + title + "\",\r\n" +
                "      \"detail\": " + JsonEncode(detail, true) + ",\r\n" +
                "      \"meta\": {\r\n" +
                "        \"url\": \"https://developers.telnyx.com/docs/overview/errors/" + code + "\"\r\n" +
                "      }\r\n" +
                "    }\r\n" +
                "  ]\r\n" +
                "}";
        }


        protected override string CreateResponse_SmsSent(OzHttpSendMessageResult[] messages, out int httpStatusCode)
        {
            // Only the first result is reported; an empty array throws IndexOutOfRangeException
            // here.
            OzHttpSendMessageResult message = messages[0];

            // A nonzero StatusCode means the send failed and becomes an unexpected-error response.
            // A null StatusMessage with StatusCode 3 gives the detail "No status message. Status
            // code: 3".
            if (message.StatusCode != 0)
            {
                string errorDetail = (message.StatusMessage ?? "No status message.")
                    + " Status code: " + message.StatusCode;

                return CreateResponse_Error(ERR_CODE_UNEXPECTED_ERROR, errorDetail, out httpStatusCode);
            }

            httpStatusCode = GetHttpStatusCode_Success();
            return CreateResponse_SmsSent(message);
        }

        private static string CreateResponse_SmsSent(OzHttpSendMessageResult message)
        {
            System.Text.StringBuilder output = new System.Text.StringBuilder();

            using (var writer = new System.IO.StringWriter(output))
            {
                // Each WriteLine ends with a newline plus two tabs, so the next field starts at
                // the depth of the data object's members. Nested lines add their own tabs on top
                // of that.
                writer.NewLine = "\n\t\t";
                writer.WriteLine("{\n\t\"data\": {");

                writer.WriteLine(@"""completed_at"": null,");
                writer.WriteLine(@"""cost"": null,");
                writer.WriteLine(@"""direction"": ""outbound"",");
                writer.WriteLine(@"""encoding"": ""GSM-7"",");
                writer.WriteLine(@"""errors"": [],");
                writer.WriteLine(@"""from"": {");
                writer.WriteLine("\t\"carrier\": \"Ozeki\",");
                writer.WriteLine("\t\"line_type\": \"VoIP\",");
                writer.WriteLine("\t\"phone_number\": " + JsonEncode(message.From, true));
                writer.WriteLine(@"},");
                writer.WriteLine(@"""id"": " + JsonEncode(message.MessageID, true) + @",");
                writer.WriteLine(@"""media"": [],");
                writer.WriteLine(@"""messaging_profile_id"": null,");
                writer.WriteLine(@"""parts"": 1,");
                // received_at comes from CreateDate and valid_until from ValidUntil, both written
                // as UTC ISO 8601 strings.
                writer.WriteLine(@"""received_at"": " + JsonEncode(DateTimeToISO8601(message.CreateDate), true) + @",");
                writer.WriteLine(@"""record_type"": ""message"",");
                writer.WriteLine(@"""sent_at"": null,");
                writer.WriteLine(@"""tags"": [],");
                writer.WriteLine(@"""text"": " + JsonEncode(message.MessageData, true) + @",");
                writer.WriteLine(@"""to"": [");
                writer.WriteLine("\t{");
                writer.WriteLine("\t\t\"carrier\": \"SOME CARRIER\",");
                writer.WriteLine("\t\t\"line_type\": \"VoIP\",");
                writer.WriteLine("\t\t\"phone_number\": " + JsonEncode(message.To, true) + ",");
                writer.WriteLine("\t\t\"status\": \"queued\"");
                writer.WriteLine("\t}");
                writer.WriteLine(@"],");
                writer.WriteLine(@"""type"": ""SMS"",");
                writer.WriteLine(@"""valid_until"": " + JsonEncode(DateTimeToISO8601(message.ValidUntil), true) + @",");
                writer.WriteLine(@"""webhook_failover_url"": null,");
                // The last field uses Write instead of WriteLine, so no comma or indent comes
                // before the closing braces.
                writer.Write(@"""webhook_url"": null");

                writer.Write("\n\t}\n}");

                writer.Flush();
            }

            // Tabs become two spaces at the end, giving two-space indentation throughout.
            return output.ToString().Replace("\t", "  ");
        }


        /// <summary>
        /// Converts to UTC and formats with the invariant culture. FFF drops trailing zeros in the
        /// fraction, so 16:26:39.500 gives 16:26:39.5Z. A whole second gives 16:26:39Z, with the
        /// dot removed as well.
        /// </summary>
        private static string DateTimeToISO8601(System.DateTime dateTime)
        {
            // Example: 2022-02-04T16:26:39.025Z
            return dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.FFFZ", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
