/*
 * Builds the five name-value parameters for one outbound Tropo text message; Main passes
 * Parameters to CreateSession, and the properties keep the raw inputs.
 */
using System.Collections.Generic;

namespace ozDrvTropo
{
    internal class TrOutboundMessage
    {
        private IDictionary<string, string> _parameters;

        public IDictionary<string, string> Parameters { get { return _parameters; } }

        public string FromNumber { get; private set; }

        public string ToNumber { get; private set; }

        public string Message { get; private set; }

        public TrOutboundMessage(string from, string to, string message)
        {
            _parameters = new Dictionary<string, string>();
            FromNumber = from;
            ToNumber = to;
            Message = message;
            _parameters.Add("sendToNumber", to);
            _parameters.Add("sendFromNumber", from);
            _parameters.Add("channel", "TEXT");
            _parameters.Add("network", "SMS");
            // Only the body is URL-encoded, so "Hi there" becomes "Hi+there"; the numbers go in
            // unchanged.
            _parameters.Add("msg", System.Web.HttpUtility.UrlEncode(message));
        }
    }
}
