using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using ozSupportedHttp;

namespace CyneTra
{
    /// <summary>
    /// Hashtable of settings and parameters (keys are strings) with the helpers the modules use to
    /// read and fill it, e.g. from url-encoded "a=1&amp;b=2" text.
    /// </summary>
    [Serializable]
    public class ozHashtable : Hashtable
    {
        public ozHashtable()
        {
        }

        public ozHashtable(IDictionary d) : base(d)
        {
        }

        protected ozHashtable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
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

        public string GetStringVal(object key)
        {
            return GetString(key);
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

        /// <summary>
        /// The string entries as a url-encoded query string.
        /// </summary>
        public string ToUnparsedParams()
        {
            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry e in this)
            {
                if (!(e.Value is string))
                    continue;
                if (sb.Length > 0)
                    sb.Append('&');
                sb.Append(Uri.EscapeDataString(e.Key.ToString())).Append('=').Append(Uri.EscapeDataString((string)e.Value));
            }
            return sb.ToString();
        }
            /// <summary>
        /// Fills the table from an HTTP request: the query string parameters, then (when
        /// parseBody is set and the body is form data) the posted parameters; the raw body text is
        /// stored under "POSTQUERYSTRING". Names are kept as sent unless upperCaseKeys is set.
        /// </summary>
        public void FromHttpRequest(ozSupportedHttpListenerContext context, Encoding encoding, bool parseBody, bool upperCaseKeys)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;
            ozSupportedHttpListenerRequest request = context.Request;
            string query = request.Url == null ? "" : request.Url.Query;
            AddParams(HttpUtility.ParseQueryString(query.TrimStart('?'), encoding), upperCaseKeys);

            string body = "";
            if (request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(request.InputStream, encoding))
                    body = reader.ReadToEnd();
            }
            this["POSTQUERYSTRING"] = body;
            string contentType = request.ContentType ?? "";
            if (parseBody && body.Length > 0 && (contentType.Length == 0 || contentType.IndexOf("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) >= 0))
                AddParams(HttpUtility.ParseQueryString(body, encoding), upperCaseKeys);
        }

        public void FromHttpRequest(ozSupportedHttpListenerContext context)
        {
            FromHttpRequest(context, Encoding.UTF8, true, false);
        }

        private void AddParams(System.Collections.Specialized.NameValueCollection values, bool upperCaseKeys)
        {
            foreach (string key in values.AllKeys)
            {
                if (key == null)
                    continue;
                this[upperCaseKeys ? key.ToUpper(CultureInfo.InvariantCulture) : key] = values[key];
            }
        }

        /// <summary>
        /// Saves the string values to a file, one "name value" line each (line breaks in values
        /// kept as _OZ_CR_ / _OZ_LF_).
        /// </summary>
        public bool Save(string fileName, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (DictionaryEntry e in this)
                {
                    if (e.Value is string || e.Value is ValueType)
                    {
                        string value = Convert.ToString(e.Value, CultureInfo.InvariantCulture).Replace("\r", "_OZ_CR_").Replace("\n", "_OZ_LF_");
                        sb.Append(e.Key).Append(' ').Append(value).Append("\r\n");
                    }
                }
                File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds the "name value" lines of a file written by Save.
        /// </summary>
        public bool Load(string fileName, ref string errorMessage)
        {
            try
            {
                foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8))
                {
                    if (line.Length == 0)
                        continue;
                    int sp = line.IndexOf(' ');
                    string key = sp < 0 ? line : line.Substring(0, sp);
                    string value = sp < 0 ? "" : line.Substring(sp + 1);
                    this[key] = value.Replace("_OZ_CR_", "\r").Replace("_OZ_LF_", "\n");
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }
    }
}
