/*
 * Holds an optional DCS override for submitted messages. When UseDCSOverride is set, the raw DCS
 * byte replaces the message class and charset otherwise taken from the SMS. Both default to off
 * and 0x00.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.Smpp
{
    [Serializable]
    [DataContract(Name = "OzConf_DCS", Namespace = "Ozeki.Smpp")]
    public class OzConf_DCS
    {
        [DataMember]
        [OzA_Form("UseDCSOverride", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, After = "Override DCS.", LabelPosition = OzA.LabelPosition.After, Description = "DCS determines the charset, the message class and binary message encoding")]
        public bool UseDCSOverride { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_Byte))]
        [OzA_Form("DCS", Order = 1002, Label = "DCS", After = "Hex char: 00-FF")]
        public byte DCS { get; set; }

        public OzConf_DCS()
        {
            UseDCSOverride = false;
            DCS = 0x00;
        }
    }
}
