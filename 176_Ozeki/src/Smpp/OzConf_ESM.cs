/*
 * Settings for how the esm_class byte of a submitted message is built. With OverrideESM set, the
 * raw ESM byte replaces the whole field. Otherwise IncludeRP and IncludeSRR decide whether the
 * SMS's reply path and delivery report request bits are copied into esm_class or cleared. Each
 * property is serialised through its data contract member and shown on the settings form as a
 * checkbox or a hex byte box.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.Smpp
{
    [Serializable]
    [DataContract(Name = "OzConf_ESM", Namespace = "Ozeki.Smpp")]
    public class OzConf_ESM
    {
        [DataMember]
        [OzA_Form("IncludeSRR", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, After = "Put Delivery Report Req. into ESM class.", LabelPosition = OzA.LabelPosition.After, Description = "Your service provider might ask you to set ESM class field to 00 for all messages. In this case make sure the following options are NOT checked.")]
        public bool IncludeSRR { get; set; }

        [DataMember]
        [OzA_Form("IncludeRP", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, After = "Put Reply Path indication into ESM class.", LabelPosition = OzA.LabelPosition.After)]
        public bool IncludeRP { get; set; }

        [DataMember]
        [OzA_Form("IncludeUDHIForText", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, After = "Put UDHI into ESM class for text SMS", LabelPosition = OzA.LabelPosition.After)]
        public bool IncludeUDHIForText { get; set; }

        [DataMember]
        [OzA_Form("IncludeUDHIForBin", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, After = "Put UDHI into ESM class for binary SMS", LabelPosition = OzA.LabelPosition.After)]
        public bool IncludeUDHIForBin { get; set; }

        [DataMember]
        [OzA_Form("OverrideESM", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, After = "Override ESM class.", LabelPosition = OzA.LabelPosition.After)]
        public bool OverrideESM { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_Byte))]
        [OzA_Form("Interval", Order = 1002, Label = "ESM", After = "Hex char: 00-FF")]
        public byte ESM { get; set; }

        /// <summary>
        /// By default the reply path and UDHI options are on and SRR is off. The ESM value of 0x00
        /// only takes effect once OverrideESM is set.
        /// </summary>
        public OzConf_ESM()
        {
            IncludeRP = true;
            IncludeUDHIForBin = true;
            IncludeUDHIForText = true;
            IncludeSRR = false;
            OverrideESM = false;
            ESM = 0x00;
        }
    }
}
