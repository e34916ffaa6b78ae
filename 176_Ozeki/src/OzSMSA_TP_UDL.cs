/*
 * Reads the user data length as one char consumed from pdu, failing with an error message when pdu
 * is empty.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzSMSA_TP_UDL", Namespace = "Ozeki")]
	public class OzSMSA_TP_UDL : OzSMSA_Int {
		public override bool Decode(ref string pdu, ref string errorMessage) {
			if(pdu.Length >= 1) {
				Value = CyneTraStrings.ChopChar(ref pdu);
				return true;
			}
			errorMessage = "Cannot find user data length in PDU.";
			return false;
		}
		public override string GetDescription() {
			return "User Data Length";
		}
	}
}
