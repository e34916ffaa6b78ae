/*
 * Describes a camera's network settings in two sets: public DataMember properties that are
 * serialized, and internal Device-prefixed ones that are not. Only UseDHCP raises PropertyChanged
 * when set; the other setters change their values silently. CameraNetworkHost pairs a host's DNS
 * name, IP address and type, all fixed at construction.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Ozeki.Camera
{
    [DataContract(Name = "CameraNetworkConfig", Namespace = "Ozeki.Camera")]
    public class CameraNetworkConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// The internal Device values are not DataMembers, so they are lost when this object goes
        /// through DataContract serialization.
        /// </summary>
        internal bool DeviceUseDHCP { get; set; }
        internal string DeviceIPAddress { get; set; }
        internal string DeviceNetmask { get; set; }
        internal string DeviceDefaultGateway { get; set; }
        internal string DeviceHostName { get; set; }
        internal string DeviceDNS { get; set; }
        internal CameraNetworkHost DeviceNTP { get; set; }

        bool _useDHCP;
        [DataMember]
        public bool UseDHCP
        {
            get { return _useDHCP; }
            set
            {
                // The event fires after the field is stored, so handlers read the new value.
                _useDHCP = value;
                OnPropertyChanged("UseDHCP");
            }
        }
        [DataMember]
        public string IPAddress { get; set; }
        [DataMember]
        public string Netmask { get; set; }
        [DataMember]
        public string DefaultGateway { get; set; }
        [DataMember]
        public string HostName { get; set; }
        [DataMember]
        public string DNS { get; set; }
        [DataMember]
        public CameraNetworkHost NTP { get; set; }   

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public CameraNetworkConfig()
        {
        }
    }

    /// <summary>
    /// Read-only from outside; all three values are set only by the constructor.
    /// </summary>
    public class CameraNetworkHost
    {
        public string DNSName { get; private set; }
        public string IPAddress { get; private set; }
        public CameraNetworkHostType Type { get; private set; }

        public CameraNetworkHost(string dnsName, string ipAddress, CameraNetworkHostType type)
        {
            DNSName = dnsName;
            IPAddress = ipAddress;
            Type = type;
        }
    }
}
