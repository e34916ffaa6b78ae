/*
 * Holds the saved cluster IP settings: the stack mode, one address configuration per protocol and
 * a boot delay, all serialized as data contract members. The form binds to the two view-model
 * properties rather than to the address objects. Each view model wraps the stored address, and
 * reading one creates an empty address if none is stored, so the form is never handed null. The ID
 * is fixed, so lookups by that key find this item.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_Cluster", Namespace = "Ozeki")]
    [OzA_Icon("ClusterIP_top_menu.png")]
    [OzA_NiceTypeName("Cluster IP address")]
    [OzA_FormHeader(ButtonType = OzButtonSet.OkCancel, DisplayStyle = OzFormStyle.FullForm,
                    DescriptionLabel = "Please enter a cluster IP address. This should be different from the physical IP address of your computer. Ozeki Cluster will move this IP address along with the services in case of hardware failure.")]
    public class OzConf_Cluster : OzConf
    {
        public const string ConfigID = "ClusterConfig";

        [DataMember]
        [OzA_Form("Mode", Description = "Select the IP protocol mode for the cluster.", TabPage = "General", GroupBox = "Mode")]
        public OzClusterIPStackMode Mode { get; set; } = OzClusterIPStackMode.IPv4;

        [DataMember]
        public OzIpAddress IPv4Config { get; set; }

        [DataMember]
        public OzIpAddress IPv6Config { get; set; }

        [DataMember]
        public OzClusterBootDelay BootDelay { get; set; }

        [OzA_Form("IPv4ConfigViewModel")]
        public OzIPv4ConfigurationViewModel IPv4ConfigViewModel
        {
            get
            {
                // Reading this property has a side effect: when IPv4Config is null, an empty
                // address is stored first and then wrapped.
                return new OzIPv4ConfigurationViewModel(this.IPv4Config ?? (this.IPv4Config = new OzIpAddress()));
            }
            set
            {
                // The view model's configuration replaces the stored address, and value must not
                // be null because it is dereferenced here.
                this.IPv4Config = value.Configuration;
            }
        }

        [OzA_Form("IPv6ConfigViewModel")]
        public OzIPv6ConfigurationViewModel IPv6ConfigViewModel
        {
            get
            {
                return new OzIPv6ConfigurationViewModel(this.IPv6Config ?? (this.IPv6Config = new OzIpAddress()));
            }
            set
            {
                this.IPv6Config = value.Configuration;
            }
        }

        public override string ID
        {
            // This returns the shared constant, which is what the cluster manager's lookup by
            // "ClusterConfig" relies on.
            get { return ConfigID; }
        }

        public OzConf_Cluster()
            : base("Cluster config")
        {
        }
    }
}
