/*
 * Holds the parameters sent in an SMPP bind request: bind mode, system type, interface version,
 * and the TON, NPI and address range describing which addresses the session serves. Each property
 * is a data contract member for serialisation and carries form attributes that place it on the
 * settings page. Enum-typed values are offered through combo boxes. The constructor fills in
 * defaults that work without further editing.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.Smpp
{
    [Serializable]
    [DataContract(Name = "OzConf_SmppBind", Namespace = "Ozeki.Smpp")]
    public class OzConf_SmppBind
    {
        /// <summary>
        /// Transceiver sends and receives on one session, Receiver only receives, and Transmitter
        /// only submits. These match the bind_transceiver, bind_receiver and bind_transmitter
        /// operations of SMPP.
        /// </summary>
        public enum BindType
        {
            [OzA_NiceTypeName("Transceiver")]
            Transceiver = 0,
            [OzA_NiceTypeName("Receiver")]
            Receiver = 1,
            [OzA_NiceTypeName("Transmitter")]
            Transmitter = 2,
        }

        [DataMember]
        [OzA_Form("BindType", Type = typeof(OzGPC_ComboBox_Enum<BindType>), Label = "Bind mode", Description = "The following parameters are used during connection setup, to introduce our system to the SMS service provider")]
        public BindType Bind { get; set; }

        [DataMember]
        [OzA_Form("SystemType", Label = "System type",
            Type = typeof(OzGPC_TextBox),
            TabPage = "SMS", GroupBox = "System type",
            Description = "Please specify the system type you wish to use.", Popup = "The system type setting is used in the BIND request to identify your system")]
        [OzA_Details_ControlTable(Section = "Connection", Label = "System type")]
        public string SystemType { get; set; }

        [DataMember]
        [OzA_Form("InterfaceVersion", Type = typeof(OzGPC_ComboBox_Enum<OzSmpp_InterfaceVersion.VersionName>), Label = "Interface ver.")]
        public OzSmpp_InterfaceVersion.VersionName InterfaceVersion { get; set; }

        [DataMember]
        [OzA_Form("Ton", Type = typeof(OzGPC_ComboBox_Enum<OzSMSA_TON.TonName>), Label = "TON",
        Popup = "The Type of Number (TON) setting is used to tell both your EMSE the format of the addressing (bind addressing) that will be processed for inbound messages as well as tell the Aerialink network (source and destination addressing) how it should be processed for submits. There are three separate pairs of TON and NPI values; receiving addressing, source addressing, and destination addressing. These definitions are derived from the ETSI GSM 03.40 specification, which defines the SMS protocol.")]
        public OzSMSA_TON.TonName Ton { get; set; }

        [DataMember]
        [OzA_Form("Npi", Type = typeof(OzGPC_ComboBox_Enum<OzSMSA_NPI.NpiName>), Label = "NPI",
        Popup = "The Numbering Plan Identification setting is used to tell both your EMSE the numbering plan associated with your messaging.")]
        public OzSMSA_NPI.NpiName Npi { get; set; }

        [DataMember]
        [OzA_Form("AddressRange", Label = "AddressRange",
            Type = typeof(OzGPC_TextBox),
            TabPage = "SMS", GroupBox = "Address range",
            Description = "Thad address range to provide in the SMPP bind PDU.", Popup = "Leave blank if unsure")]
        [OzA_Details_ControlTable(Section = "Connection", Label = "System type")]
        public string AddressRange { get; set; }

        /// <summary>
        /// Defaults to a transceiver bind with the Smpp3X4 interface version, international TON
        /// with ISDN NPI, a fixed system type and an empty address range.
        /// </summary>
        public OzConf_SmppBind()
        {
            Bind = BindType.Transceiver;
            SystemType = "OZEKI10";
            InterfaceVersion = OzSmpp_InterfaceVersion.VersionName.Smpp3X4;
            Ton = OzSMSA_TON.TonName.International;
            Npi = OzSMSA_NPI.NpiName.ISDN;
            AddressRange = "";
        }
    }
}
