using System;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;


namespace Ozeki.PBX
{
    /// <summary>
    /// Location of a phone; equality prefers the MAC address and falls back to IP address plus port
    /// only when either side has no MAC.
    /// </summary>
    [DataContract(Name = "PhoneLocationInfo", Namespace = "Ozeki.PBX")]
    public class OzPhoneLocationInfo
    {
        [DataMember]
        public string IPAddress { get; private set; }
        [DataMember]
        public string MacAddress { get; private set; }
        [DataMember]
        public int Port { get; private set; }

        public OzPhoneLocationInfo(string ipAddress, string macAddress, int port)
        {
            MacAddress = macAddress;
            IPAddress = ipAddress;
            Port = port;
        }

        /// <summary>
        /// Parameterless constructor lets the data contract serializer create the object before
        /// filling the members.
        /// </summary>
        public OzPhoneLocationInfo() { }


        public override string ToString()
        {
            return $"{IPAddress}:{Port}";
        }

        public override bool Equals(object obj)
        {
            var otherObj = obj as OzPhoneLocationInfo;
            if (otherObj == null)
            {
                return false;
            }
            if (MacAddress != null && otherObj.MacAddress != null)
            {
                return MacAddress.Equals(otherObj.MacAddress);
            }
            return otherObj.IPAddress.Equals(IPAddress) && otherObj.Port == Port;
        }

        public override int GetHashCode()
        {
            // Equals may match on the MAC alone or on IP address plus port alone, so no field is
            // shared by every equal pair; a constant hash keeps hash codes consistent with Equals.
            return 0;
        }
    }
}
