/*
 * Groups the data about one RTSP client: an ID, the stream URI, credentials, the transport
 * protocol, the SDP text and the RTSP methods it supports, all serialized through DataContract.
 */
using System.Collections.Generic;
using Ozeki.Common;
using System.Runtime.Serialization;
using Ozeki.Network;

namespace Ozeki.Camera
{
    [DataContract(Name = "RtspClientInfo", Namespace = "Ozeki.Camera")]
    public class RtspClientInfo
    {
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string OriginalRtspUri { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public TransportType Protocol { get; set; }
        [DataMember]
        public string SDP { get; set; }
        [DataMember]
        public List<RtspMethod> SupportedMethods { get; set; }

        public RtspClientInfo()
        {
            // DataContract deserialization does not run constructors, so a deserialized instance
            // keeps its stored ID instead of getting a new one here.
            ID = CyneTraStrings.RandomString(5);
        }
    }
}
