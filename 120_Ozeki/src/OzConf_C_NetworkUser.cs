/*
 * Declares a serializable chat configuration subtype for network users that adds no settings of
 * its own.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConf_C_NetworkUser", Namespace = "Ozeki")]
    public class OzConf_C_NetworkUser : OzConf_C_Chat
    {
        public OzConf_C_NetworkUser()
        {
            Init();
        }

        private void Init()
        {
        }
    }
}
