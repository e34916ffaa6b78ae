/*
 * Instance info for a client user agent, created with only an identity. Setting the transport or
 * the contact rebuilds ClientID to match both.
 */
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class SIPUACInstanceInfo : SIPUAInstanceInfo
    {
        public SIPUACInstanceInfo(SIPAddress identity)
            : base(identity, null)
        {
        }

        public void SetTransport(TransportInfo transportInfo)
        {
            Transport = transportInfo;
            UpdateClientID();
        }

        public void SetContact(SIPAddress contact)
        {
            Contact = contact;
            UpdateClientID();
        }

        /// <summary>
        /// Builds a new ID without an auth name each time; references to the previous ID keep its
        /// old values.
        /// </summary>
        void UpdateClientID()
        {
            ClientID = new SIPClientID(Transport, Contact);
        }
    }
}
