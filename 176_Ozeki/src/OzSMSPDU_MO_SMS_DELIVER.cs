/*
 * Decodes a received SMS body in fixed order: originator address, protocol identifier, data coding
 * scheme, a timestamp added as an attribute and kept as SentTime, user data length, then user
 * data. Each step writes to errorMessage but decoding carries on regardless.
 */
using System;
using Ozeki;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzSMSPDU_MO_SMS_DELIVER", Namespace = "Ozeki")]
	public class OzSMSPDU_MO_SMS_DELIVER:OzPDU_SMS {
		public override string GetDescription() {
			return "";
		}

		public override void Decode(ref string pdu, ref string errorMessage) {
			TP_OA.Decode(ref pdu, ref errorMessage);
			TP_PID.Decode(ref pdu, ref errorMessage);
			TP_DCS.Decode(ref pdu, ref errorMessage);
			OzSMSA_TP_SCTS sms_scts = AddAttr<OzSMSA_TP_SCTS>();
			sms_scts.Decode(ref pdu, ref errorMessage);
			SentTime = sms_scts;
			TP_UDL.Decode(ref pdu, ref errorMessage);
			if(!FirstOctet.TP_UDHI.BoolValue) {
				if(pdu.Length<=0) return;
				TP_UD.PayLoadLength = TP_UDL.Value;
				TP_UD.Decode(this, pdu);
				return;
			}
			if(pdu.Length<=1) { errorMessage = "Invalid UD size in PDU."; return; }
			decodeUDH(ref pdu, ref errorMessage);
			TP_UD.PayLoadLength = TP_UDL.Value;
			TP_UD.Decode(this,pdu);
			AddAttr<OzSMSA_TP_UDH>(TP_UD.Udh);
		}

		/// <summary>
		/// The header spans its length char plus that many chars. Presence is replaced by the first
		/// octet's own indicator object, so both share it.
		/// </summary>
		private void decodeUDH(ref string pdu, ref string errorMessage) {
			int udhpresentBytesize = pdu[0] + 1;
			if(udhpresentBytesize>pdu.Length) { errorMessage = "Invalid UD size in PDU."; return; }
			string udh = CyneTraStrings.ChopFront(ref pdu, udhpresentBytesize);
			TP_UD.Udh.Decode(ref udh, ref errorMessage);
			TP_UD.Udh.Presence=this.FirstOctet.TP_UDHI;
		}
	}
}
