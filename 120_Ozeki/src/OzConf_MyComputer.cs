using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    ///     The class stores the configuration related to "My Computer" which will be merged into the config file.
    /// </summary>
    [Serializable]
    [DataContract(Name="OzConf_MyComputer", Namespace="Ozeki")]
    [OzA_NiceTypeName("My computer settings")]
	[OzA_Icon("Signature_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setting related to your device, such as the device name.")]
    public class OzConf_MyComputer : OzConf, IOzUpdateNotification
    {
	    /// <summary>
        ///     The host name (Device Name) of the computer which will appear as the sender host name in the communication
        ///     network.
        /// </summary>
        [DataMember]
        [OzA_Form("Device name", GroupBox = "Device name", TabPage = "General",
            Description = "This is the host name used to identify your computer in the messaging network")]
        public string DeviceName { get; set; }

        /// <summary>
        ///     The constructor of the class which sets a Random Host Name.
        /// </summary>
        public OzConf_MyComputer() : base("My computer") { DeviceName = "Host_" + CyneTraStrings.RandomString(); }
    }
}
