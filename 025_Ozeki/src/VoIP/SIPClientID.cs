/*
 * Identifies a SIP client by transport, SIP address and an optional authentication name, and
 * serves as an equality key. Factory methods build it from a request. The client side takes the
 * address from the request URI. The server side takes it from From, or from To for REGISTER, and
 * can also take the user name from the authorization header.
 */
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class SIPClientID
    {
        public TransportInfo TransportInfo { get; private set; }
        public SIPAddress Identity { get; private set; }
        public string AuthName { get; private set; }

        public SIPClientID(TransportInfo transportInfo, SIPAddress identity, string authname = null)
        {
            TransportInfo = transportInfo;
            Identity = identity;
            AuthName = authname;
        }

        public static SIPClientID FromRequestUAC(Request request)
        {
            SIPAddress identity = request.RequestLine.Uri.ToSIPAddress();
            return new SIPClientID(request.TransportInfo, identity);
        }

        /// <summary>
        /// With withAuthName false, AuthName stays null, so the ID is unequal to an otherwise
        /// matching ID that carries a non-null name.
        /// </summary>
        public static SIPClientID FromRequestUAS(Request req, bool withAuthName = true)
        {
            SIPAddress identity = req.From.ToSIPAddress();
            //UA (User Agent) servers (UAS) uses request's TO header for REGISTER processing
            if (req.CSeq.Method.Type == MethodType.Register)
            {
                identity = req.To.ToSIPAddress();
            }
            string authName = null;
            if (withAuthName)
            {
                authName = req.GetUserNameFromAuthHeader();
            }
            return new SIPClientID(req.TransportInfo, identity, authName);
        }

        public override bool Equals(object obj)
        {
            SIPClientID other = obj as SIPClientID;
            if (other == null)
                return false;

            if (!this.TransportInfo.Equals(other.TransportInfo))
                return false;

            if (!this.Identity.ContactCompare(other.Identity))
                return false;

            // String value comparison: two null names match, but null and empty do not.
            if (this.AuthName != other.AuthName)
                return false;

            return true;
        }

        /// <summary>
        /// Identity is not hashed, because Equals matches it with ContactCompare rather than plain
        /// equality; only TransportInfo and AuthName feed the hash.
        /// </summary>
        public override int GetHashCode()
        {
            int authNameHash = 0;
            if (this.AuthName != null)
                authNameHash = this.AuthName.GetHashCode();

            return this.TransportInfo.GetHashCode() + authNameHash;
        }
    }
}
