/*
 * Validity period format field mapping the two-bit format code in the first octet to FormatType
 * and back. The enum numbers differ from the codes: relative is code 2 and enhanced is code 1,
 * which IntValue, Parse and Encode translate.
 */
using System;
using Ozeki;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzSMSA_TP_VPF", Namespace = "Ozeki")]
	public class OzSMSA_TP_VPF : OzSMSA_1Bit {
		public enum FormatType { [OzA_NiceTypeName("NotPresent")] NotPresent = 0, [OzA_NiceTypeName("Relative")] RelativeFormat_1octet = 1, [OzA_NiceTypeName("Enhanced")] EnhancedFormat_7octets = 2, [OzA_NiceTypeName("Absolute")] AbsoluteFormat_7octets = 3 };
		[DataMember]
		public FormatType Value;
		public int IntValue {
			get {
				switch(Value) {
					case FormatType.NotPresent: return 0;
					case FormatType.RelativeFormat_1octet: return 2;
					case FormatType.EnhancedFormat_7octets: return 1;
					default: return 3; //FormatType.AbsoluteFormat_7octets
				}
			}
		}
		/// <summary>
		/// Values other than 0-3 leave Value unchanged.
		/// </summary>
		public override void Parse(int i) {
			if(i == 0) Value = FormatType.NotPresent;
			else if(i == 2) Value = FormatType.RelativeFormat_1octet;
			else if(i == 1) Value = FormatType.EnhancedFormat_7octets;
			else if(i == 3) Value = FormatType.AbsoluteFormat_7octets;
		}
		public override int Encode() {
			if(Value == FormatType.NotPresent) return 0;
			else if(Value == FormatType.RelativeFormat_1octet) return 2;
			else if(Value == FormatType.EnhancedFormat_7octets) return 1;
			return 3; //FormatType.AbsoluteFormat_7octets
		}
		/// <summary>
		/// Reads bits 3 and 4 of the first char without consuming pdu, which must not be empty.
		/// Example: 0x11 &amp; 0x18 = 0x10, the relative format.
		/// </summary>
		public override bool Decode(ref string pdu, ref string errorMessage) {
			switch(pdu[0] & 0x18) {
				case 0x00: Value = FormatType.NotPresent; return true;
				case 0x08: Value = FormatType.EnhancedFormat_7octets; return true;
				case 0x10: Value = FormatType.RelativeFormat_1octet; return true;
				case 0x18: Value = FormatType.AbsoluteFormat_7octets; return true;
				default: return false;
			}
		}
		public override string GetDescription() {
			return "Validity Period Format";
		}
	}
}
