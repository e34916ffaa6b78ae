/*
 * Validates Telnyx responses by the body alone, ignoring the status code. The top-level "errors"
 * field must exist and be an array. An empty array means success. Otherwise every entry's title,
 * code and detail are joined into a single exception message.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    [DataContract(Name = "OzP_Telnyx", Namespace = "Ozeki")]
    class OzP_Telnyx
        : OzP_HttpRestSMS
    {
        public OzP_Telnyx()
        {
        }
        public OzP_Telnyx(OzConf_P_Telnyx conf)
            : base(conf)
        {
        }

        protected override void ValidateResponse_ThrowIfFailed(JToken jsonRoot, OzHttpDownloadParams reqParams)
        {
            JToken field = jsonRoot["errors"];

            // A missing field is treated as a failure, not as success.
            if (field == null)
            {
                throw new Exception("Response should contain an 'errors' field with an empty array.");
            }

            if (field.Type != JTokenType.Array)
            {
                throw new Exception("Response field 'errors' type is not Array type.");
            }

            // An empty array means success.
            if (!field.HasValues)
            {
                return;
            }

            StringBuilder result = new();

            foreach (var error in field.ToArray())
            {
                string code = error["code"]?.ToString() ?? "no error code";
                string title = error["title"]?.ToString() ?? "Failed to read error title";
                string detail = error["detail"]?.ToString() ?? "No error detail";

                // Example: title "Bad.", code c1, detail "Oops." gives "Bad (c1). Oops. ". The
                // trailing periods are trimmed before one is re-added, so none are doubled, and
                // missing parts get fallback text.
                result.Append(title.TrimEnd('.') + " (" + code + "). " + detail.TrimEnd('.') + ". ");
            }

            // TrimEnd removes the trailing space left after the last entry.
            throw new Exception(result.ToString().TrimEnd());
        }
    }
}
