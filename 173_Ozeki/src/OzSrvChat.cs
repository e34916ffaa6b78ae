using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A chat domain served by this station. The service's name is the domain name. Started, it
    /// starts the domain's domain controller and/or registers the domain in the relay controller
    /// as its configuration says; stopped, it stops them.
    /// </summary>
    [OzA_NiceTypeName("Chat service", ShortName = "Chat")]
    [OzA_Description("The chat service serves a chat domain: it authenticates the users of the domain and sets up the connections between them.")]
    [OzA_Icon(OzDomainController.DirectoryServer_icon)]
    [OzA_FormHeader(DescriptionLabel = "Please configure your chat domain")]
    [DataContract(Name = "OzSrvChat", Namespace = "Ozeki")]
    public class OzSrvChat : OzSrv
    {
        [DataMember]
        private OzConf_SrvChat _config;

        public OzSrvChat()
        {
        }

        [OzA_Form("Config")]
        public OzConf_SrvChat Config
        {
            get
            {
                if (_config == null)
                {
                    _config = new OzConf_SrvChat();
                    _config.SetAuthProviderToNetworkUser();
                }
                return _config;
            }
            set { _config = value; }
        }

        /// <summary>
        /// The chat domain of the service: its name.
        /// </summary>
        [OzA_Details_ControlTable("Domain", Section = "Identification")]
        public string Domain
        {
            get { return string.IsNullOrEmpty(Name) ? "localhost" : Name; }
        }

        [OzA_Details_ControlTable("Station ID", Section = "Identification")]
        public string StationID
        {
            get { return OzFeatureMyComputer.StationID; }
        }

        public bool ProvidesUserAuthentication
        {
            get { return Config.ProvidesDomainService; }
        }

        public bool ProvidesConnectionSetup
        {
            get { return Config.ProvidesRelayService; }
        }

        public OzDomainController DomainController
        {
            get { return OzDomainController.GetInstance(this); }
        }

        protected override string GetDescription()
        {
            var roles = new List<string>();
            if (Config.ProvidesDomainService) roles.Add("Domain controller");
            if (Config.ProvidesRelayService) roles.Add("Relay");
            return string.Join(", ", roles);
        }

        /// <summary>
        /// The Chat DNS record lines (with CR LF) that tell the stations where this station serves
        /// the domain: "directory: station,public key" and "relay: station,endpoint,public key".
        /// </summary>
        public List<string> createDNSRecordEntries()
        {
            var entries = new List<string>();
            string publicKey = OzFeatureEncryption.RSAKey.PublicKey;
            if (Config.ProvidesDomainService)
            {
                entries.Add(OzChatDNSRecord.DN_DomainController + ": " + StationID + "," + publicKey + "\r\n");
            }
            if (Config.ProvidesRelayService)
            {
                entries.Add(OzChatDNSRecord.DN_Relay + ": " + StationID + ",tcp://" + OzRelayController.Instance.GetServiceEndPoint() + "," + publicKey + "\r\n");
            }
            return entries;
        }

        /// <summary>
        /// True when the record names this station, its endpoint and key as the domain's relay.
        /// </summary>
        public bool isDNSRecordUpToDate(OzChatDNSRecord record)
        {
            if (record == null) return false;
            return record.RelayStationID == StationID
                && record.RelayEndpoint == "tcp://" + OzRelayController.Instance.GetServiceEndPoint()
                && record.RelayPublicKey == OzFeatureEncryption.RSAKey.PublicKey;
        }

        protected override void PerformConnect()
        {
            if (Domain == "localhost")
            {
                registerLocalDNSRecords();
            }
            if (Config.ProvidesDomainService)
            {
                DomainController.Connect();
            }
            if (Config.ProvidesRelayService)
            {
                OzRelayController.Instance.AddPrimaryDomain(Domain);
                OzRelayController.Instance.Connect();
                OzRelayController.Instance.UpdateDNS(this);
            }
            CallOnConnected();
        }

        /// <summary>
        /// The local domain is this station's own and is published to no Chat DNS server: its
        /// record goes into the Chat DNS cache, where the domain controller and the relay look the
        /// domain up, and also as "localhost@station", the record of this station's home relay.
        /// </summary>
        private void registerLocalDNSRecords()
        {
            foreach (string name in new[] { Domain, Domain + "@" + StationID })
            {
                OzChatDNSRecord.createDNSRecord(name, createDNSRecordEntries(), out OzChatDNSRecord record);
                OzChatDNSRecordManager.Instance.AddOrUpdate(record);
            }
        }

        protected override void PerformDisconnect()
        {
            if (OzConnectionManager.Instance.ContainsKey(OzDomainController.GetLocalUserID(Domain)))
            {
                DomainController.Disconnect();
            }
            // The relay serves every domain of the station: it stops with the last running one.
            if (Config.ProvidesRelayService && !OzSrvManager.Instance.Select().Contains(x => x != this && x is OzSrvChat
                && ((OzSrvChat)x).Config.ProvidesRelayService && x.ConnectionState == OzConnectionState.Connected))
            {
                OzRelayController.Instance.Disconnect();
            }
        }
    }
}
