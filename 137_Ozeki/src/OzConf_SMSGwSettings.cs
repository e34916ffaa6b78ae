/*
 * Defines a serializable settings entry with a single FirstLaunch flag, which is shown on the
 * General tab of the settings form and starts as true.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Serialized under the contract name given here rather than the class name.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_ModbusGwSettings", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "The configure of Modubs Gateway startup and other general options.")]
    public class OzConf_SMSGwSettings : OzConf
    {
        [DataMember]
        [OzA_Form("FirstLaunch", TabPage = "General", GroupBox = "First launch", Label = "Home page",
            Description = "Perform initialization, usually done on the first launch.", Order = -1)]
        public bool FirstLaunch { get; set; }

        /// <summary>
        /// Static and not a DataMember, so it is not saved with the entry.
        /// </summary>
        public static string ConfigurationName = "Home settings";

        public OzConf_SMSGwSettings()
        {
            FirstLaunch = true;
        }
    }
}
