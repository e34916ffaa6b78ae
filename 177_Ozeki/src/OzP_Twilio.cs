/*
 * Extends the generic REST SMS protocol for Twilio in two ways: it adds the optional MaxPrice and
 * Attempt form fields to each request, and it validates responses in two stages. A status other
 * than Created throws with the error body's message, more_info, code and status. A Created
 * response must still carry an "error_message" field that is JSON null.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzP_Twilio", Namespace = "Ozeki")]
    class OzP_Twilio
        : OzP_HttpRestSMS
    {
        public OzP_Twilio()
        {
        }
        public OzP_Twilio(OzConf_P_Twilio conf)
            : base(conf)
        {
        }

        protected override Dictionary<string, string> GetDataFields()
        {
            // Works on a copy so the added optional fields do not land in the dictionary that
            // OzConf_P_Twilio caches and reuses for every request.
            Dictionary<string, string> fields = base.CreateCopy(ConfigOfImpl.DataFields);

            if (ConfigOfImpl.MaxPriceEnabeld)
                fields.Add("MaxPrice", ConfigOfImpl.MaxPrice.ToString(CultureInfo.InvariantCulture));

            if (ConfigOfImpl.AttemptEnabled)
                fields.Add("Attempt", ConfigOfImpl.Attempt.ToString());

            return fields;
        }

        /// <summary>
        /// Uses "as", so this is null when Config is not an OzConf_P_Twilio.
        /// </summary>
        public OzConf_P_Twilio ConfigOfImpl => Config as OzConf_P_Twilio;

        protected override void ValidateResponse_ThrowIfFailed(JToken jsonRoot, OzHttpDownloadParams reqParams)
        {
            // Only Created counts as success; any other status, including 200, goes to the error
            // reader. That reader always throws, so the next line runs only for Created.
            if (reqParams.ResponseStatusCode != HttpStatusCode.Created)
            {
                readErrorAndThrowException(jsonRoot);
            }

            throwIfSuccessfulResponseValidationFailed(jsonRoot);           
        }

        private void readErrorAndThrowException(JToken jsonRoot)
        {
            string errorCode = jsonRoot["code"]?.ToString() ?? "no error code";
            string info = jsonRoot["message"]?.ToString() ?? "Failed to read error message";
            string moreInfo = jsonRoot["more_info"]?.ToString() ?? "no more info";
            string errorStatus = jsonRoot["status"]?.ToString() ?? "no status code";

            // Example: message "Bad To.", more_info m, code c, status s gives "Bad To. More info:
            // m, Code: c, Status: s." Trimming the trailing period stops it from being doubled.
            throw new Exception(info.TrimEnd(new[] { '.' }) + ". More info: " + moreInfo + ", Code: " + errorCode + ", Status: " + errorStatus + ".");
        }

        private void throwIfSuccessfulResponseValidationFailed(JToken jsonRoot)
        {
            JToken field = jsonRoot["error_message"];

            if (field == null)
            {
                // field not found
                throw new Exception("Response should contain an 'error_message' field with a null value.");
            }

            // Only an explicit JSON null passes; an empty string or any other value is treated as
            // an error.
            if (field.Type == JTokenType.Null)
            {
                // provider says everything is fine
                return;
            }

            string error = field.ToString();

            string errorCode = jsonRoot["error_code"]?.ToString() ?? "no error code";

            // Example: error_message "Queue full." and error_code e1 give "Queue full (e1).".
            throw new Exception(error.TrimEnd(new[] { '.' }) + " (" + errorCode + ").");
        }
    }
}
