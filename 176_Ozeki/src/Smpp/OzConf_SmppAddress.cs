/*
 * Describes an SMPP address as entered on a form: the address text plus its Type of Number and
 * Numbering Plan Indicator, each chosen from an enum combo box. The data contract attributes let
 * the object be serialised with the rest of the configuration, and the form attributes decide how
 * and where each property is shown.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.Smpp
{
    [Serializable]
    [DataContract(Name = "OzConf_SmppAddress", Namespace = "Ozeki.Smpp")]
    public class OzConf_SmppAddress
    {
        [DataMember]
        [OzA_Form("Address", Label = "Address", Description = "The following parameters are used during connection setup, to introduce our system to the SMS service provider")]
        public string Address { get; set; }

        [DataMember]
        [OzA_Form("Ton", Type = typeof(OzGPC_ComboBox_Enum<OzSMSA_TON.TonName>), Label = "TON",
        Popup = "The Type of Number (TON) setting is used to tell both your EMSE the format of the addressing (bind addressing) that will be processed for inbound messages as well as tell the Aerialink network (source and destination addressing) how it should be processed for submits. There are three separate pairs of TON and NPI values; receiving addressing, source addressing, and destination addressing. These definitions are derived from the ETSI GSM 03.40 specification, which defines the SMS protocol.")]
        public OzSMSA_TON.TonName Ton { get; set; }

        [DataMember]
        [OzA_Form("Npi", Type = typeof(OzGPC_ComboBox_Enum<OzSMSA_NPI.NpiName>), Label = "NPI",
        Popup = "The Numbering Plan Identification setting is used to tell both your EMSE the numbering plan associated with your messaging.")]
        public OzSMSA_NPI.NpiName Npi { get; set; }

        /// <summary>
        /// Starts with an empty address and the international TON with ISDN NPI pair, the usual
        /// combination for numbers written in full international form.
        /// </summary>
        public OzConf_SmppAddress()
        {
            Address = "";
            Ton = OzSMSA_TON.TonName.International;
            Npi = OzSMSA_NPI.NpiName.ISDN;
        }
    }
}
