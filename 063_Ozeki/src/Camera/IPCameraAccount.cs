/*
 * Connection settings for an IP camera, marked as a data contract so each property serializes
 * under the contract name IPCameraAccount in namespace Ozeki.Camera.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract (Name = "IPCameraAccount", Namespace = "Ozeki.Camera")]
    public class IPCameraAccount
    {
        [DataMember]
        public string Host { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public CameraTransportType PreferredTransportType { get; set; }
        [DataMember]
        public bool GetCameraInfo { get; set; }

        /// <summary>
        /// Initializes a new instance of the IPCameraAccount.
        /// </summary>
        public IPCameraAccount()
        {
            // Strings start empty rather than null; transport defaults to TCP and camera info
            // retrieval to on.
            Host = String.Empty;
            Username = String.Empty;
            Password = String.Empty;
            PreferredTransportType = CameraTransportType.TCP;
            GetCameraInfo = true;
        }
    }
}
