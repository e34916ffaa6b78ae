using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Hashtable of settings and parameters (keys are strings) with the helpers that read and fill
    /// it, e.g. from url-encoded "a=1&amp;b=2" text.
    /// </summary>
    [Serializable]
    public class OzHashtable : Hashtable
    {
        public OzHashtable()
        {
        }

        public OzHashtable(IDictionary d) : base(d)
        {
        }

        protected OzHashtable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Adds or replaces the value of a key.
        /// </summary>
        public void SetVal(object key, object value)
        {
            this[key] = value;
        }

        /// <summary>
        /// The value as a string; "" when the key is missing or null.
        /// </summary>
        public string GetString(object key)
        {
            object v = this[key];
            return v == null ? "" : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds the parameters of an HTTP request: those of the query string, then those of a
        /// url-encoded (or untyped) body. The raw body text is kept under "POSTQUERYSTRING".
        /// </summary>
        public void FromHttpRequest(IOzHttpListenerContext context)
        {
            IOzHttpListenerRequest request = context.Request;
            FromUnparsedParams(request.Url == null ? "" : request.Url.Query);
            string body = "";
            if (request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(request.InputStreamCopy, request.ContentEncoding ?? Encoding.UTF8))
                    body = reader.ReadToEnd();
            }
            this["POSTQUERYSTRING"] = body;
            string contentType = request.ContentType ?? "";
            if (body.Length > 0 && (contentType.Length == 0 || contentType.IndexOf("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) >= 0))
                FromUnparsedParams(body);
        }

        /// <summary>
        /// Adds the url-encoded name=value pairs of a query string; a name without '=' gets "".
        /// </summary>
        public void FromUnparsedParams(string unparsed)
        {
            if (string.IsNullOrEmpty(unparsed))
                return;
            foreach (string pair in unparsed.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                this[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
        }
    }
}
