/*
 * Wraps a registered SIP extension as a managed list item. Its ID and its text both come from the
 * extension identity's request URI, and it offers display columns for user agent, registration
 * time, expiry and remote endpoint. Extension must be set before any member is read.
 */
using System;
using Ozeki.Common;
using Ozeki.VoIP;
using Ozeki.Network;

namespace Ozeki.PBX
{
    /// <summary>
    /// Registration of a SIP Extension. 
    /// </summary>
    [OzA_NiceTypeName("SIP registration")]
    public class OzSipRegistration : OzManagedItem
    {
        public ISIPExtension Extension;

        protected override string GetID()
        {
            // Two registrations of the same identity get the same ID, which is how the register
            // container detects a replacement.
            return Extension.ClientID.Identity.AsRequestUri();
        }

        [OzA_List("URI")]
        public string AsRequestUri
        {
            get { return this.ToString(); }
        }

        [OzA_List("User agent")]
        public string UserAgent
        {
            get { return Extension.InstanceInfo.UserAgent; }
        }
     
        [OzA_List("Registration")]
        public string RegistrationDate
        {
            get {
                DateTime? regTime = Extension.InstanceInfo.RegInfo.LastRegisterDate;
                if (regTime.HasValue == false)
                {
                    // An unset registration time shows as an empty string instead of throwing.
                    return "";
                }
                return regTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        [OzA_List("Expires")]
        public string RegistrationTimeot
        {
            // Expiry is shown in seconds, so for example 3600 becomes "3600 sec".
            get { return Extension.InstanceInfo.RegInfo.Expires.ToString() + " sec"; }
        }

        [OzA_List("Transport")]
        public string Transport
        {
            get { return this.Extension.ClientID.TransportInfo.RemoteEndPoint.ToString(); }
        }


        public override string ToString()
        {
            return Extension.ClientID.Identity.AsRequestUri();
        }
    }
}
