/*
 * Checks Clickatell send responses using the JSON body alone; the HTTP status is never consulted.
 * A non-empty messages array passes unless one entry is explicitly rejected. Otherwise the error
 * fields are read from the rejected entry, or from the root when the array is missing or empty,
 * and an exception is always thrown.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using Ozeki.Ext.Api.Http;

namespace Ozeki
{
    [DataContract(Name = "OzP_Clickatell", Namespace = nameof(Ozeki))]
    internal class OzP_Clickatell : OzP_HttpRestSMS
    {
        public OzP_Clickatell() { }


        public OzP_Clickatell(OzConf_P_Clickatell conf) : base(conf) { }


        /// <summary>
        /// The reqParams argument is unused, so a response is judged only by its JSON.
        /// </summary>
        protected override void ValidateResponse_ThrowIfFailed(JToken jsonRoot, OzHttpDownloadParams reqParams)
        {
            validateResponse_ThrowIfFailed(jsonRoot);
        }

        private void validateResponse_ThrowIfFailed(JToken jsonRoot)
        {
            JToken messagesToken = jsonRoot["messages"];
            // A non-empty messages array counts as success unless an entry is marked as not accepted,
            // in which case that entry's error fields are reported.
            if (messagesToken != null && messagesToken.Type == JTokenType.Array && messagesToken.Count() > 0)
            {
                // Only entries whose accepted field is a real boolean false count; a missing or
                // non-boolean accepted counts as accepted.
                JToken rejected = messagesToken.FirstOrDefault(m => m.Type == JTokenType.Object
                    && m["accepted"]?.Type == JTokenType.Boolean && !(bool)m["accepted"]);
                if (rejected == null)
                    return;
                jsonRoot = rejected;
            }
            // Example: an entry with errorCode 105, error "Invalid destination." and
            // errorDescription "Bad number." throws "Invalid destination. Bad number. Error code:
            // 105."
            string errorCode = jsonRoot["errorCode"]?.ToString() ?? "no error code";
            string errorTitle = jsonRoot["error"]?.ToString() ?? "Failed to read error.";
            string errorMessage = jsonRoot["errorDescription"]?.ToString() ?? "Failed to read error description.";
            throw new Exception($"{errorTitle} {errorMessage} Error code: {errorCode}.");
        }
    }
}
