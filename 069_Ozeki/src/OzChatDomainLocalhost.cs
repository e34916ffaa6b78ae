namespace Ozeki {
    /// <summary>
    /// A fallback domain that always points to localhost.
    /// </summary>
    public class OzChatDomainLocalhost : OzChatDomain {
        private OzChatDNSRecord _dnsRecord;

        public OzChatDomainLocalhost() {
            Name = "localhost";
        }

        public override string LocalStationPassword {
            get { return ZaltaVel.PasswordFromHardwareID; }
        }

        /// <summary>
        /// The record is built on first use and kept. Its relay endpoint uses the P2P listener port
        /// configured at that moment, so a later port change is not picked up until disposal.
        /// </summary>
        public override OzChatDNSRecord DNSRecord {
            get {
                if (_dnsRecord == null)
                    _dnsRecord = createDnsRecordForLocalhost();
                return _dnsRecord;
            }
        }

        private OzChatDNSRecord createDnsRecordForLocalhost() {
            // We create an absolutely valid DNS record, by design, because we want
            // all existing domain-resolution mechanisms to work the same way.
            OzChatDNSRecord dnsRecord = new OzChatDNSRecord();
            dnsRecord.DomainControllerStationID = OzFeatureMyComputer.StationID;
            dnsRecord.DomainControllerPublicKey = OzFeatureEncryption.RSAKey.PublicKey;
            // Both the relay and the domain controller are this computer under its own station ID
            // and key, so the standard routing paths reach the local station over loopback.
            OzChatDNSRecordRelay relay = new OzChatDNSRecordRelay();
            relay.RelayStationID = OzFeatureMyComputer.StationID;
            relay.RelayPublicKey = OzFeatureEncryption.RSAKey.PublicKey;
            relay.RelayEndpoint = "tcp://127.0.0.1:" + OzFeatureP2PTransport.GetConfiguredP2PListenerPort();
            dnsRecord.AddOrUpdateRelay(relay);
            return dnsRecord;
        }

        protected override void SafeDispose() {
            // Disposal may run before DNSRecord was ever read, and clearing the field lets a later
            // read build a fresh record.
            if (_dnsRecord == null)
                return;

            _dnsRecord.Dispose();
            _dnsRecord = null;
        }
    }
}
