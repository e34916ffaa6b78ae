/*
 * Declares four settings records, each a subclass of OzConf marked as a data contract, so only the
 * [DataMember] properties are written and read back. Each also carries a ConfigID string constant;
 * constants are not instance data, so they never appear in the stored form. The app record holds
 * workspace and service base URLs with an expiry time. The notification record holds endpoint
 * URLs, the server record holds UDP and HTTP polling switches and settings, and the user record
 * holds two key strings.
 */
using System;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The explicit Name and Namespace fix the contract names, so renaming the C# class leaves
    /// stored data readable.
    /// </summary>
    [DataContract(Name = "OzConf_MyOzekiAppConfig", Namespace = "Ozeki")]
    class OzConf_MyOzekiAppConfig : OzConf
    {
        public const string ConfigID = "MyOzeki App config";

        [DataMember]
        public string WorkspaceUrl { get; set; }

        [DataMember]
        public string? BrowserBaseUrl { get; set; }
        [DataMember]
        public string? NotificationServiceBaseUrl { get; set; }
        [DataMember]
        public DateTime BaseURLValidUntil { get; set; }
    }

    [DataContract(Name = "OzConf_MyOzekiNotificationConfig", Namespace = "Ozeki")]
    class OzConf_MyOzekiNotificationConfig : OzConf
    {
        public const string ConfigID = "MyOzeki Notification config";
        [DataMember]
        public string? Id { get; set; }
        [DataMember]
        public string? ListUrl { get; set; }
        [DataMember]
        public string? ChannelListUrl { get; set; }
        [DataMember]
        public string? ViewedUrl { get; set; }
    }
    [DataContract(Name = "OzConf_MyOzekiServerConfig", Namespace = "Ozeki")]
    class OzConf_MyOzekiServerConfig : OzConf
    {
        public const string ConfigID = "MyOzeki Server config";
        [DataMember]
        public bool UdpClientEnabled { get; set; }
        [DataMember]
        public string UdpServerAddress { get; set; }
        [DataMember]
        public int UdpServerPort { get; set; }
        [DataMember]
        public int UdpPingInterval { get; set; }
        [DataMember]
        public bool HttpPollingEnabled { get; set; }
        [DataMember]
        public int HttpPollingInterval { get; set; }
        /// <summary>
        /// Marked not required so stored data lacking these two members still loads; they then keep
        /// their defaults, null and false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string AiShortcutUrl { get; set; }

        [DataMember(IsRequired = false)]
        public bool AiShortcutEnabled { get; set; }
    }

    [DataContract(Name = "OzConf_MyOzekiUserConfig", Namespace = "Ozeki")]
    class OzConf_MyOzekiUserConfig : OzConf
    {
        public const string ConfigID = "MyOzeki User config";
        [DataMember]
        public string ApiKeyEncrypted { get; set; }
        [DataMember]
        public string PrivateKeyPemEncrypted { get; set; }
    }
}
