using Ozeki.Common;
using Ozeki.VoIP;
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
    /// <summary>
    /// Endpoint data stored as a DataContract so it can be kept in a backup config.
    /// </summary>
    [DataContract(Name = "OzSipEndpointBackupConfig", Namespace = "Ozeki.PBX")]
    public class OzSipEndpointBackupConfig : EndpointBackupInfo
    {
        public OzSipEndpointBackupConfig() : base()
        {
        }

        public OzSipEndpointBackupConfig(string address, int port) : base()
        {
            base.Address = address;
            base.Port = port;
        }
    }
}
