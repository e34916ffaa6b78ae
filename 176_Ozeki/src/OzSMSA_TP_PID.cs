/*
 * Holds the one-byte TP protocol identifier and classifies it two ways: Get turns the raw byte
 * into a PidName, folding ranges of unnamed codes into a shared member, while ToString picks
 * readable text for any byte from a table of range predicates. Set writes an enum member's number
 * straight back as the byte.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    
    [Serializable()]
    [DataContract(Name="OzSMSA_TP_PID", Namespace="Ozeki")]
    public class OzSMSA_TP_PID : OzSMSA_1Byte
    {
        /// <summary>
        /// Member numbers are the wire bytes themselves; in Get, Reserved, SCSpecific and
        /// No_telematic_interworking_but_SME_to_SME_protocol also stand for whole ranges, and
        /// Unknokwn (0x80) is returned when nothing else matches.
        /// </summary>
        public enum PidName 
	    {
		    Default_store_and_forward_short_message = 0,
		    No_telematic_interworking_but_SME_to_SME_protocol = 0x01,
		    Implicit_telemetic_device = 0x20,
		    Telex_or_teletex_reduced_to_telex_format = 0x21,
		    Group_3_telefax = 0x22,
		    Group_4_telefax = 0x23,
		    Voice_telephone = 0x24,
		    European_Radio_Messaging_System = 0x25,
		    National_Paging_system = 0x26,
		    Videotex_T_100 = 0x27,
		    Teletex_carrier_unspecified = 0x28,
		    Teletex_in_PSPDN = 0x29,
		    Teletex_in_CSPDN = 0x2A,
		    Teletex_in_analog_PSTN = 0x2B,
		    Teletex_in_digital_ISDN = 0x2C,
		    UCI_Universal_Computer_Interface = 0x2D,
		    A_message_handling_facility = 0x30,
		    Any_public_X_400_based_message_handling_system = 0x31,
		    Internet_Electronic_Mail = 0x32,
		    Reserved = 0x33,
		    SCSpecific = 0x38,
		    GSM_UMTS_mobile_station = 0x3F,
		    Short_Message_Type_0 = 0x40,
		    Replace_Short_Message_Type_1 = 0x41,
		    Replace_Short_Message_Type_2 = 0x42,
		    Replace_Short_Message_Type_3 = 0x43,
		    Replace_Short_Message_Type_4 = 0x44,
		    Replace_Short_Message_Type_5 = 0x45,
		    Replace_Short_Message_Type_6 = 0x46,
		    Replace_Short_Message_Type_7 = 0x47,
		    Device_Triggering_Short_Message = 0x48,
		    Enhanced_Message_Service = 0x5E,
            Return_Call_Message = 0x5F,
            ANSI_136_R_DATA = 0x7C,
            ME_Data_download = 0x7D,
            ME_De_personalization_Short_Message = 0x7E,
            SIM_Data_download = 0x7F,
            Unknokwn = 0x80
	    }
        
        public PidName Get()
        {
            // Exact member values are taken first, so 0x01, 0x33 and 0x38 resolve here rather than
            // in the ranges below; 0x80 also matches here and yields Unknokwn, not the Reserved of
            // the 0x80..0xBF band.
            if (Enum.IsDefined(typeof(PidName), (int)Value))
                return (PidName)Value;
            // Example: Value 0x05 is no member, falls in 0x01..0x1F and returns
            // No_telematic_interworking_but_SME_to_SME_protocol.
            if (Value >= 0x01 && Value <= 0x1F)
                return PidName.No_telematic_interworking_but_SME_to_SME_protocol;
            if (Value >= 0x33 && Value <= 0x37)
                return PidName.Reserved;
            if (Value >= 0x38 && Value <= 0x3E)
                return PidName.SCSpecific;
            // 0x49..0x5D and 0x60..0x7B are gaps between named members, both reported as Reserved;
            // e.g. 0x50 returns Reserved.
            if (Value >= 0x49 && Value <= 0x5D)
                return PidName.Reserved;
            if (Value >= 0x60 && Value <= 0x7b)
                return PidName.Reserved;
            if (Value >= 0x80 && Value <= 0xBF)
                return PidName.Reserved;
            if (Value >= 0xC0 && Value <= 0xFF)
                return PidName.SCSpecific;
            // Reached only by 0x2E and 0x2F, the bytes that are neither a member nor inside any
            // band above.
            return PidName.Unknokwn;
        }

        public void Set(PidName pidName)
        {
            // The member number is stored unchanged, so Set(Reserved) writes 0x33 and
            // Set(Unknokwn) writes 0x80, and Get reads each back as the same member.
            this.Value = (byte)pidName;
        }

        public override string ToString()
        {
			// A new dictionary of predicate-to-text pairs is built on every call; the predicates
			// are disjoint and together cover 0x00 to 0xFF, so First finds exactly one match for
			// any byte whatever order the pairs are enumerated in, and only that match's delegate
			// is invoked. Example: 0x2E gives "Reserved" here while Get gives Unknokwn.
			return new Dictionary<Func<byte, bool>, ActionString>
            {
                { x => x == 0x00, () => "default store and forward short message" },
                { x => x >= 0x01 && x <= 0x1F, () => "no telematic interworking, but SME to SME protocol" },
                { x => x == 0x20, () => "implicit telemetic device" },
    		    { x => x == 0x21, () => "Telex or teletex reduced to telex format" },
    		    { x => x == 0x22, () => "Group 3 telefax" },
    		    { x => x == 0x23, () => "Group 4 telefax" },
    		    { x => x == 0x24, () => "Voice telephone" },
    		    { x => x == 0x25, () => "ERMES(European Radio Messaging System)" },
    		    { x => x == 0x26, () => "National Paging system(known to the SC)" },
    		    { x => x == 0x27, () => "Videotex(T.100[20] / T.101[21])" },
    		    { x => x == 0x28, () => "Teletex, carrier unspecified" },
    		    { x => x == 0x29, () => "Teletex, in PSPDN" },
    		    { x => x == 0x2A, () => "Teletex, in CSPDN" },
    		    { x => x == 0x2B, () => "Teletex, in analog PSTN" },
    		    { x => x == 0x2C, () => "Teletex, in digital ISDN" },
    		    { x => x == 0x2D, () => "UCI(Universal Computer Interface, ETSI DE / PS 3 01 3)" },
    		    { x => x == 0x2E, () => "Reserved" },
    		    { x => x == 0x2F, () => "Reserved" },
    		    { x => x == 0x30, () => "A message handling facility(known to the SC)" },
    		    { x => x == 0x31, () => "Any public X.400 based message handling system" },
    		    { x => x == 0x32, () => "Internet Electronic Mail" },
    		    { x => x >= 0x33 && x <= 0x37, () => "Reserved" },
    		    { x => x >= 0x38 && x <= 0x3E, () => "SC-specific; usage based on mutual agreement between the SME and the SC" },
    		    { x => x == 0x3F, () => "A GSM/UMTS mobile station." },
    		    { x => x == 0x40, () => "Short Message Type 0" },
    		    { x => x == 0x41, () => "Replace Short Message Type 1" },
    		    { x => x == 0x42, () => "Replace Short Message Type 2" },
    		    { x => x == 0x43, () => "Replace Short Message Type 3" },
    		    { x => x == 0x44, () => "Replace Short Message Type 4" },
    		    { x => x == 0x45, () => "Replace Short Message Type 5" },
    		    { x => x == 0x46, () => "Replace Short Message Type 6" },
    		    { x => x == 0x47, () => "Replace Short Message Type 7" },
    		    { x => x == 0x48, () => "Device Triggering Short Message" },
    		    { x => x >= 0x49 && x <= 0x5D, () => "Reserved" },
    		    { x => x == 0x5E, () => "Enhanced Message Service(Obsolete)" },
                { x => x == 0x5F, () => "Return Call Message" },
                { x => x >= 0x60 && x <= 0x7b, () => "Reserved" },
    		    { x => x == 0x7C, () => "\tANSI-136 R-DATA" },
                { x => x == 0x7D, () => "ME Data download" },
                { x => x == 0x7E, () => "ME De personalization Short Message" },
    		    { x => x == 0x7F, () => "(U)SIM Data download" },
    		    { x => x >= 0x80 && x <= 0xBF, () => "reserved" },
    		    { x => x >= 0xC0 && x <= 0xFF, () => "Assigns bits 0 5 for SC specific use" },
            }.First(kvp => kvp.Key(this.Value)).Value();	
        }
        
        public override string GetDescription()
        {
            return "Protocol Identifier";
        }
    } 
}
