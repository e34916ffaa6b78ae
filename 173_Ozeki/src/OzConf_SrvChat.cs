using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Settings of a chat domain service: which of the two P2P server roles this station plays for
    /// the domain (domain controller: user directory and login; relay: connection setup and
    /// store-and-forward), how its users are authenticated and the key its Chat DNS record is
    /// registered with.
    /// </summary>
    [DataContract(Name = "OzConf_SrvChat", Namespace = "Ozeki")]
    public class OzConf_SrvChat : OzConf_AuthProvider
    {
        [DataMember]
        [OzA_Form("ProvidesDomainService", Label = "", After = "Domain controller", TabPage = "General", GroupBox = "Services", Order = 10,
            Popup = "The domain controller keeps the list of the users of this domain and serves their logins.")]
        public bool ProvidesDomainService { get; set; } = true;

        [DataMember]
        [OzA_Form("ProvidesRelayService", Label = "", After = "Relay", TabPage = "General", GroupBox = "Services", Order = 20,
            Popup = "The relay sets up connections between the stations of this domain and stores messages for stations that are offline.")]
        public bool ProvidesRelayService { get; set; } = true;

        [DataMember]
        [OzA_Form("DomainRegKey", Label = "Domain registration key", TabPage = "General", GroupBox = "Chat DNS", Order = 30,
            Description = "The key the Chat DNS record of this domain is updated with.")]
        public string DomainRegKey { get; set; }

        /// <summary>
        /// The provider that checks the logins of the domain's users.
        /// </summary>
        public OzAuthenticationProvider DomainAuthProvider
        {
            get { return AuthProvider.Item; }
        }
    }
}
