/*
 * Supports the Rest template. Two request shapes, GSM and Unicode, share IRestSendRequest, and
 * RestUtilities.Serialize turns either one into a URL-encoded query string. Replies and status
 * reports arrive as query strings and are read into RestSmsReply and RestSmsStatus, whose
 * GetSentTime combines the date and time fields. RestUtilities also interprets the leading status
 * code of a send response and tests whether a body is a reply.
 */
namespace garviNia.TemplateDir
{
    using System;
    using System.Reflection;
    using System.Text;
    using System.Web;
    using CyneTra;

    interface IRestSendRequest
    {
        string Username { get; set; }
        string Password { get; set; }
        string From { get; set; }
        string To { get; set; }
        string Text { get; set; }
        string Priority { get; set; }
        string Account { get; set; }
    }

    class RestSendGsmRequest : IRestSendRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Text { get; set; }
        public string Priority { get; set; }
        public string Account { get; set; }
    }

    /// <summary>
    /// Adds Coding and CharSet. Serialize emits them as coding and charset because it reads the
    /// properties of the runtime type, not those of the interface.
    /// </summary>
    class RestSendUnicodeRequest : IRestSendRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Coding { get; set; }
        public string CharSet { get; set; }
        public string Text { get; set; }
        public string Priority { get; set; }
        public string Account { get; set; }
    }

    class RestSmsReply
    {
        public string SmsId { get; private set; }
        public string Number { get; private set; }
        public string Date { get; private set; }
        public string Time { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// Parses the query, which decodes each value once, so an encoded '&amp;' or '=' stays
        /// in the text.
        /// </summary>
        public RestSmsReply(String message)
        {
            var parsedMessage = HttpUtility.ParseQueryString(message);
            this.SmsId = parsedMessage["smsid"];
            this.Number = parsedMessage["number"];
            this.Date = parsedMessage["date"];
            this.Time = parsedMessage["time"];
            this.Message = parsedMessage["message"];
        }

        /// <summary>
        /// Joins Date and Time with a space and parses the exact pattern using the current culture.
        /// Missing fields produce the text " ", which fails to parse and gives DateTime.MinValue,
        /// as does any other parse failure.
        /// </summary>
        public DateTime GetSentTime()
        {
            try
            {
                return DateTime.ParseExact(Date + " " + Time, "yyyy-MM-dd HH:mm:ss", null);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
    }

    class RestSmsStatus
    {
        public string SmsId { get; set; }
        public string Number { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string Status { get; set; }
        public string PartCount { get; set; }

        /// <summary>
        /// Follows the same rule as RestSmsReply.GetSentTime: DateTime.MinValue whenever the fields
        /// do not fit the pattern.
        /// </summary>
        public DateTime GetSentTime()
        {
            try
            {
                return DateTime.ParseExact(Date + " " + Time, "yyyy-MM-dd HH:mm:ss", null);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
    }

    static class RestUtilities
    {
        public static String ConvertToUcs2(String message)
        {
            return CyneTraStrings.String2Ucs2(message);
        }

        /// <summary>
        /// Writes every public property as a lower-case name=URL-encoded value pair, joined by
        /// '&amp;' in reflection order. Account is left out only when it is empty; other empty
        /// values still appear with nothing after '='. Example: Username "a b" gives username=a+b.
        /// The trailing '&amp;' is removed by shortening the builder, which is never empty at that
        /// point because Username is never skipped.
        /// </summary>
        public static String Serialize(IRestSendRequest requestInstance)
        {
            var type = requestInstance.GetType();
            var properties = type.GetProperties();
            var sb = new StringBuilder();
            foreach (var propertyInfo in properties)
            {
                var propertyValue = HttpUtility.UrlEncode(propertyInfo.GetValue(requestInstance, null) as string);
                if (propertyInfo.Name != "Account" || !String.IsNullOrEmpty(propertyValue))
                    sb.Append(propertyInfo.Name.ToLower()).Append("=").Append(propertyValue).Append("&");
            }
            sb.Length--;
            return sb.ToString();
        }

        /// <summary>
        /// Parses the text before the first ':' as an int and returns it through statusCode, or -1
        /// if parsing fails. Example: "3:queued" gives 3 and the stored-for-later text, "0" gives
        /// the accepted text, and "x" gives -1 and the generic failure text.
        /// </summary>
        public static String ParseStatusCode(String response, out int statusCode)
        {
            if (!int.TryParse(response.Split(':')[0], out statusCode))
                statusCode = -1;

            switch (statusCode)
            {
                case 0:
                    return "The message has been accepted and is delivered.";
                case 3:
                    return "The Server accepted and stored the message to deliver it later.";
            }
            return "There was something wrong in the request. Try again later.";
        }

        /// <summary>
        /// ParseQueryString decodes the values, and any absent key leaves its property null. The
        /// wire key part_count maps to PartCount.
        /// </summary>
        public static RestSmsStatus ParseSmsStatus(String smsStatus)
        {
            var parsedSmsStatus = HttpUtility.ParseQueryString(smsStatus);

            return new RestSmsStatus
            {
                SmsId = parsedSmsStatus["smsid"],
                Number = parsedSmsStatus["number"],
                Date = parsedSmsStatus["date"],
                Time = parsedSmsStatus["time"],
                Status = parsedSmsStatus["status"],
                PartCount = parsedSmsStatus["part_count"]
            };
        }

        /// <summary>
        /// A case-sensitive substring test, so any body that contains "message", whether as a key
        /// or inside a value, counts as a reply.
        /// </summary>
        public static Boolean IsRestSmsReply(String message)
        {
            return message.Contains("message");
        }

        /// <summary>
        /// Passes 10 to CyneTraStrings.RandomString to get a new identifier.
        /// </summary>
        public static String CreateId()
        {
            return CyneTraStrings.RandomString(10);
        }
    }
}
