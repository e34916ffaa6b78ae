/*
 * Holds the request, response, delivery report and incoming message shapes for the GalrotroHu
 * template, all of which travel as ampersand-separated key=value text. Each of the three parsing
 * constructors splits on '&' and then on '=', sets the property whose name matches the key and
 * ignores unknown keys. IsDeliveryreport and IsGalrotroHuSMS classify a raw body by a substring,
 * and ParseResponseCode and ParseReportCode turn the parsed codes into readable text.
 */
namespace garviNia.TemplateDir
{
    using System;
    using System.Web;

    public class GalrotroHu_SendRequest
    {
        public string username;
        public string password;
        public string dst;
        public string text;
        public string srr;
    }

    public class GalrotroHu_SendResponse
    {
        public string type { get; set; }
        public string id { get; set; }
        public string errorcode { get; set; }
        public string errormsg { get; set; }

        /// <summary>
        /// Values are stored as sent, with no URL decoding. Because each item is split on every
        /// '=', only the text before a second '=' is kept. A null response throws
        /// NullReferenceException from Split, and a key seen twice keeps its last value.
        /// </summary>
        public GalrotroHu_SendResponse(string response)
        {
            // Example: "type=a&id=7&errorcode=0" sets type to "a", id to "7" and errorcode to "0",
            // so ParseResponseCode then returns "Success, ID=7".
            string[] parsedResponse = response.Split('&');
            foreach (string item in parsedResponse)
            {
                var pair = item.Split('=');
                switch (pair[0])
                {
                    case "type":
                        {
                            type = pair[1];
                            break;
                        }
                    case "id":
                        {
                            id = pair[1];
                            break;
                        }
                    case "errorcode":
                        {
                            errorcode = pair[1];
                            break;
                        }
                    case "errormsg":
                        {
                            errormsg = pair[1];
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Compares the code as text, so "00" or " 0" does not count as success. If the body had no
        /// errorcode key, errorcode is null; that falls to the default branch and yields an empty
        /// code inside the message.
        /// </summary>
        public string ParseResponseCode()
        {
            switch (errorcode)
            {
                case "0":
                    return "Success, ID=" + id;
                case "10":
                    return "Incorrect source phone number message";
                case "8":
                    return "Service Provider system error";
                case "20":
                    return "Temporary congestion error";
                case "1073741825":
                    return "Unexpected operation";
                case "1073741828":
                    return "Connection to MC lost";
                case "1073741829":
                    return "No response from MC";
                case "1073741833":
                    return "Requested operation failed";
                case "1073741925":
                    return "Incorrect access type";
                case "1073741927":
                    return "Login refused by MC";
                case "1073741930":
                    return "Virtual SMS Center-based barring";
                case "1073741932":
                    return "Alias account, login refused";
                case "11":
                    return "Incorrect destination phone number";
                case "1073741926":
                    return "Too many users with this user ID";
                default:
                    return "Unknown Error code: " + errorcode + ". See the Galrotro http sms gateway interface documentation.";
            }
        }
    }

    public class GalrotroHu_DeliveryReport
    {
        public string username { get; set; }
        public string password { get; set; }
        public string type { get; set; }
        public string id { get; set; }
        public string state { get; set; }
        public string statuserrorcode { get; set; }
        public string finaldate { get; set; }
        public string errormsg { get; set; }

        /// <summary>
        /// Uses the same split as the response constructor: no URL decoding, and each value is cut
        /// at a second '='. Keys other than the six handled in the switch are ignored.
        /// </summary>
        public GalrotroHu_DeliveryReport(string report)
        {
            var parsedreport = report.Split('&');
            foreach (var item in parsedreport)
            {
                var pair = item.Split('=');
                switch (pair[0])
                {
                    case "type":
                        {
                            type = pair[1];
                            break;
                        }
                    case "id":
                        {
                            id = pair[1];
                            break;
                        }
                    case "finaldate":
                        {
                            finaldate = pair[1];
                            break;
                        }
                    case "state":
                        {
                            state = pair[1];
                            break;
                        }
                    case "statuserrorcode":
                        {
                            statuserrorcode = pair[1];
                            break;
                        }
                    case "errormsg":
                        {
                            errormsg = pair[1];
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Appends finaldate after the state text. A missing finaldate is null and concatenates as
        /// empty, so state "2" gives "Expired ". States "5" and "6" share one text.
        /// </summary>
        public string ParseReportCode()
        {
            switch (state)
            {
                case "0":
                    return "Not reachable " + finaldate;
                case "1":
                    return "Enroute " + finaldate;
                case "2":
                    return "Expired " + finaldate;
                case "3":
                    return "Delivery Failed " + finaldate;
                case "4":
                    return "Successfull delivery, ID=" + id + " " + finaldate;
                case "5":
                case "6":
                    return "No response " + finaldate;
                case "7":
                    return "Canceled " + finaldate;
                case "8":
                    return "Deleted " + finaldate;
                case "9":
                    return "Deleted due to cancellation " + finaldate;
                default:
                    return "Unknown error code" + finaldate;
            }
        }

        /// <summary>
        /// A case-sensitive substring test over the whole raw body, so the marker counts wherever
        /// it appears, whether in a key or in a value.
        /// </summary>
        public static bool IsDeliveryreport(string report)
        {
            return report.Contains("SMSDeliveryReport");
        }
    }

    /// <summary>
    /// Unlike the other two parsers, this one URL-decodes each item before splitting it, as its
    /// constructor shows.
    /// </summary>
    public class GalrotroHu_IncomingSMS
    {
        public string username { get; set; }
        public string password { get; set; }
        public string type { get; set; }
        public string id { get; set; }
        public string timestamp { get; set; }
        public string src { get; set; }
        public string dst { get; set; }
        public string text { get; set; }
        public string mss { get; set; }
        public string mts { get; set; }
        public string mrn { get; set; }

        /// <summary>
        /// Each pair is URL-decoded and then split at its first '=', so a decoded '=' stays in the value,
        /// and a decoded '&amp;' is not re-split.
        /// </summary>
        public GalrotroHu_IncomingSMS(string sms)
        {
            var parsedsms = sms.Split('&');
            foreach (var item in parsedsms)
            {
                // An item that contains no '=' gives a one-element array. A known key written that
                // way throws IndexOutOfRangeException at pair[1], while an unknown key is simply
                // skipped.
                var pair = HttpUtility.UrlDecode(item).Split(new[] { '=' }, 2);
                switch (pair[0])
                {
                    case "username":
                        {
                            username = pair[1];
                            break;
                        }
                    case "password":
                        {
                            password = pair[1];
                            break;
                        }
                    case "type":
                        {
                            type = pair[1];
                            break;
                        }
                    case "id":
                        {
                            id = pair[1];
                            break;
                        }
                    case "timestamp":
                        {
                            timestamp = pair[1];
                            break;
                        }
                    case "src":
                        {
                            src = pair[1];
                            break;
                        }
                    case "dst":
                        {
                            dst = pair[1];
                            break;
                        }
                    case "text":
                        {
                            text = pair[1];
                            break;
                        }
                    case "mss":
                        {
                            mss = pair[1];
                            break;
                        }
                    case "mts":
                        {
                            mts = pair[1];
                            break;
                        }
                    case "mrn":
                        {
                            mrn = pair[1];
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// A case-sensitive substring test that does not look at any particular key, so the marker
        /// may appear anywhere in the body. This marker is different from the delivery-report
        /// marker, so a body can be tested with both checks.
        /// </summary>
        public static bool IsGalrotroHuSMS(string sms)
        {
            return sms.Contains("SMSMessage");
        }
    }
}
