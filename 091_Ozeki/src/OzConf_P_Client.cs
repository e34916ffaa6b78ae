using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Configuration of a protocol layer that connects out to a remote host and port. The
    /// name given to a constructor is the configuration's name and its nice (display) name.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_P_Client", Namespace = "Ozeki")]
    public class OzConf_P_Client : OzConf_P
    {
        public OzConf_P_Client()
            : this("Client")
        {
        }

        public OzConf_P_Client(string name)
            : base(name)
        {
            NiceName = name;
        }

        public OzConf_P_Client(string name, string remotehost, int remoteport)
            : this(name)
        {
            RemoteHost = remotehost;
            RemotePort = remoteport;
        }

        [DataMember]
        public string Protocol { get; set; }

        [DataMember]
        public string NiceName { get; set; }

        [DataMember]
        public virtual string RemoteHost { get; set; }

        [DataMember]
        public virtual int RemotePort { get; set; }

        /// <summary>
        /// True disables Nagle's algorithm, so small packets are sent at once.
        /// </summary>
        [DataMember]
        public bool NoDelay { get; set; }

        public override string RemoteEndPointName
        {
            get { return RemoteHost + ":" + RemotePort; }
        }
    }
}
