using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;


namespace Ozeki
{
    /// <summary>
    ///     This class is responsible for further kernel configurations.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_Kernel", Namespace = "Ozeki")]
    public class OzConf_Kernel : OzConf_KernelBase {}

    /// <summary>
    ///     The class sotres/holds kernel configurations, like whether the user wants to save his/her password (that will be
    ///     persistent), whether he/she wants to use diagnostics and so on.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Kernel config")]
    [OzA_FormHeader(DescriptionLabel = "Kernel settings related to the environment, and system startup.")]
    [DataContract(Name = "OzConf_KernelBase", Namespace = "Ozeki")]
    public class OzConf_KernelBase : OzConf
    {
        /// <summary>
        ///     Get the name of the actualized kernel config
        /// </summary>
        /// <returns>The name of the kernel config</returns>
        protected override string GetCaption() { return "Kernel"; }

        /// <summary>
        ///     The installation date of the system. Read-only.
        /// </summary>
        [DataMember]
        [OzA_Form("Date", TabPage = "General", GroupBox = "System",
            Description = "This system does not require any system specific configuration",
            Type = typeof (OzGPC_Label))]
        public DateTime installDate { get; set; }

        /// <summary>
        /// This value is computed each time and is not serialized.
        /// </summary>
        [OzA_Form("OS", TabPage = "General", GroupBox = "System", Type = typeof (OzGPC_Label))]
        public string OS { get { return OzDeviceDescriptionHelper.Instance.OzGetOsVersion(false); } }

        [DataMember]
        [OzA_Form("Diagnostics", TabPage = "Advanced", GroupBox = "Diagnostics", Label = "",
        LabelPosition = OzA.LabelPosition.Before, After = "Enable diagnostic data collection",
        Description = "If you enable diagnostics, information will be gathered during runtime about the system performance. Please note that this will lead to increased memory usage and CPU utilization.",
        Popup = "Uncheck if unsure", Type = typeof(OzGPC_CheckBox))]
        public bool EnableDiagnostics { get; set; }

        [DataMember]
        [OzA_Form("Hardware", TabPage = "Advanced", GroupBox = "Hardware", Label = "",
            LabelPosition = OzA.LabelPosition.Before, After = "Disable MAC verification",
            Description = "If your system doesn't have an Ethernet card, or the hardware address of this card is changing " +
                          "frequently, you can disable MAC verification", Popup = "Uncheck if unsure", Type = typeof(OzGPC_CheckBox))]
        public bool DisableMACCheck { get; set; }

        [DataMember]
        [OzA_Form("DisablePublicIpDiscovery", TabPage = "Advanced", GroupBox = "Public IP discovery", Label = "",
            LabelPosition = OzA.LabelPosition.Before, After = "Disable public IP discovery",
            Description = "The system sends an HTTP request to " +
                          "<a href=\"http://checkip.dyndns.org/\" target=\"_blank\">http://checkip.dyndns.org/</a> " +
                          "to detect the public IP address. " +
                          "If you disable this feature, certain functionalities may not work properly.",
            Popup = "Uncheck if unsure")]
        public bool DisablePublicIpDiscovery { get; set; }

        /// <summary>
        ///     The owner sets Password to save, because we want to encrypt the config file. The Password is "DefaultPassword" by
        ///     default.
        /// </summary>
        [DataMember]
        public string AppPassword;

        /// <summary>
        ///     The contruction of the class, which sets the Password to "DefaultPassword",
        ///     the statement of the installation date, and whether enabling diagnostics.
        /// </summary>
        public OzConf_KernelBase()
        {
            // Fields set here are replaced by the stored values when the config is deserialized.
            AppPassword = "DefaultPassword";
            installDate = OzDateTime.Now;
            // The diagnostics setting starts from the feature's current value when the config is
            // first created.
            EnableDiagnostics = OzFeatureMyComputer.EnableDiagnostics;
            initVariables();
        }

        /// <summary>
        ///     This method provides for inits after deserialization is done.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            // Deserialization may not run the constructor, so the dictionary and the date are
            // initialized again here.
            initVariables();
        }

        /// <summary>
        ///     It sets back the installation date from memory.
        /// </summary>
        private void initVariables()
        {
            if (KernelVariables == null)
                KernelVariables = new ConcurrentDictionary<string, string>();

            // A missing or empty install date is replaced by the current time.
            if (installDate == DateTime.MinValue)
                installDate = OzDateTime.Now;
        }

        /// <summary>
        ///     All external variables that are stored into the main config file.
        /// </summary>
        [DataMember]
        public ConcurrentDictionary<string, string> KernelVariables;

        /// <summary>
        ///     ConfigID to use when storing variables in this config
        /// </summary>
        public static string ConfigID = "General";

    }
}
