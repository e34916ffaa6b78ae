using System;
using System.Runtime.Serialization;
using Ozeki;
using Ozeki.GUI;

namespace Ozeki
{
    /// <summary>
    /// Message limit configuration. Limit the gateway from sending more messages then what is specified here.
    /// </summary>
    [OzA_NiceTypeName("Limits")]
    [OzA_Icon("OzLimitConfig_icon.svg")]
    [OzA_Description("Message limit configuration.")]
    [OzA_FormHeader(DescriptionLabel = "Limit the number of messages that can be sent by the delivery engine per day.")]
    [DataContract(Name = "OzConf_MessageLimit", Namespace = "Ozeki")]
    public class OzConf_MessageLimit : OzConf
    {
        /// <summary>
        /// Passed to the base constructor as the configuration name for this settings section.
        /// </summary>
        private const string ConfigName = "Limits";

        /// <summary>
        /// Enable the limitation for the destination address.
        /// </summary>
        [DataMember]
        [OzA_Form("EnableAddressLimit", Label = "", LabelPosition = OzA.LabelPosition.Before_middle_right, After = "Apply this limitation", TabPage = "General", GroupBox = "Address limit", Description= "Limit the number of messages sent to the same address.")]
        public bool EnableAddressLimit { get; set; }
        /// <summary>
        /// Maximum messages per day
        /// </summary>
        [DataMember]
        [OzA_Form("AddressLimit", Label = "Maximum messages", InitParameters = new object[] { "AddressLimit", 1, 1, Int32.MaxValue }, TabPage = "General", GroupBox = "Address limit", After = "per day")]
        public int AddressLimit { get; set; }

        /// <summary>
        /// Enable the limitation for the same content sent to the destination address.
        /// </summary>
        [DataMember]
        [OzA_Form("EnableContentLimit", Label = "", LabelPosition = OzA.LabelPosition.Before_middle_right, After = "Apply this limitation", TabPage = "General", GroupBox = "Content limit", Description = "Limit the number of messages with the same content sent to the same address.")]
        public bool EnableContentLimit { get; set; }
        /// <summary>
        /// Maximum messages with the same content for the destination address.
        /// </summary>
        [DataMember]
        [OzA_Form("ContentLimit", Label = "Maximum messages", InitParameters = new object[] { "ContentLimit", 1, 1, Int32.MaxValue }, TabPage = "General", GroupBox = "Content limit", After = "per day")]
        public int ContentLimit { get; set; }

        /// <summary>
        /// Enable the limitation for the total number of messages.
        /// </summary>
        [DataMember]
        [OzA_Form("EnableTotalLimit", Label = "", LabelPosition = OzA.LabelPosition.Before_middle_right, After = "Apply this limitation", TabPage = "General", GroupBox = "Total limit", Description = "Limit the maximum number of messages sent through the system daily.")]
        public bool EnableTotalLimit { get; set; }
        /// <summary>
        /// Maximum messages 
        /// </summary>
        [DataMember]
        [OzA_Form("TotalLimit", Label = "Maximum messages", InitParameters = new object[] { "TotalLimit", 1, 1, Int32.MaxValue }, TabPage = "General", GroupBox = "Total limit", After = "per day")]
        public int TotalLimit { get; set; }

        /// <summary>
        /// Creates a new instance of a OzConf_MessageLimit class
        /// </summary>
        public OzConf_MessageLimit() : base(ConfigName)
        {
            // Out of the box only the address limit is on, at 100 messages per address per day.
            // The content limit of 10 and the total limit of 10000 apply only once their own
            // switch is turned on.
            EnableAddressLimit = true;
            AddressLimit = 100;
            ContentLimit = 10;
            TotalLimit = 10000;
        }
    }
}
