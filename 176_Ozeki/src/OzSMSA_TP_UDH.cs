/*
 * Represents the user data header as a list of elements: Bytes serializes them behind a leading
 * length byte, while DecodeUDHBytes (raw bytes) and Decode (a string of byte-valued chars) parse
 * elements back in. Presence starts unknown and becomes present whenever myadd adds an element,
 * and the user data class reads it to decide how to split incoming bytes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzSMSA_TP_UDH", Namespace = "Ozeki")]
	[OzA_Description("User data header")]
	public class OzSMSA_TP_UDH : OzMsgAList {
		public int BitsNeededToGetToSeptetBoundary { get; set; }
		[DataMember]
		public OzSMSA_TP_UDHI Presence;
		protected override OzMsgA myadd(OzMsgA A) {
			Presence.Value = OzSMSA_TP_UDHI.UDHIType.UDH_Present;
			return base.myadd(A);
		}

		/// <summary>
		/// Empty with no elements; otherwise the first byte is the summed element length, excluding
		/// itself and wrapping past 255. Example: one 8-bit concatenation element gives {5, 0, 3,
		/// ref, total, seq}.
		/// </summary>
		public override byte[] Bytes {
			get {
				List<OzMsgA> _attrs = Attrs;
				if(_attrs.Count == 0) return new byte[0];
				byte[][] attrsbytes = new byte[_attrs.Count + 1][];
				int bytesize = 0;
				for(int i = 0; i < _attrs.Count; i++) {
					byte[] attrbytes = _attrs[i].Bytes;
					attrsbytes[i + 1] = attrbytes;
					bytesize += attrbytes.Length;
				}
				attrsbytes[0] = new byte[] { (byte)bytesize };
				return CyneTraStrings.ConcatByteArrays(attrsbytes);
			}
		}
		public OzSMSA_TP_UDH() {
			Presence = new OzSMSA_TP_UDHI();
			Presence.Value=OzSMSA_TP_UDHI.UDHIType.UDH_PresenceUnknown;
		}
		/// <summary>
		/// Drops the leading length byte unchecked; b must hold at least one byte.
		/// </summary>
		public void DecodeUDHBytesWithUDHL(byte[] b) {
			byte[] udhBytes = new byte[b.Length - 1];
			Buffer.BlockCopy(b, 1, udhBytes, 0, b.Length - 1);
			DecodeUDHBytes(udhBytes);
		}
		/// <summary>
		/// Headers under 3 bytes are ignored. Each element is read as IEI, length, data and passed
		/// whole, those two bytes included, to CreateUDHE; parsing stops at the first element whose
		/// data runs past the end.
		/// </summary>
		public void DecodeUDHBytes(byte[] b) {
			int blength = b.Length;
			if(blength < 3) return;
			int ptr = 0;
			while(ptr + 1 < blength) {
				byte iei = b[ptr++];
				byte iedl = b[ptr++];
				if(ptr + iedl > blength) break;
				byte[] ied = CyneTraStrings.GetByteArraySubstring(b, ptr, iedl);
				OzUDHE a = CreateUDHE(iei, CyneTraStrings.GetByteArraySubstring(b, ptr - 2, iedl + 2));
				AddAttr(a);
				ptr += iedl;
			}
		}
		private OzUDHE CreateUDHE(byte iei, byte[] value) {
			switch(iei) {
				case 0:
					return new OzUDHE_Concatenated_8_bit(value);
				case 8:
					return new OzUDHE_Concatenated_16_bit(value);
			}
			return new OzUDHE(value);
		}
		/// <summary>
		/// The first char is the header length and must not exceed the pdu; elements are then read
		/// until the string is used up or ChopTLV fails. A valid 8-bit concatenation element
		/// returns true at once, so later elements are not read; otherwise success means
		/// errorMessage is empty.
		/// </summary>
		public bool Decode(ref string pdu, ref string errorMessage) {
			if(pdu.Length>1) {
				int udh_size = pdu[0];
				if(pdu.Length<udh_size) {
					errorMessage = "Invalid UDH size in PDU.";
					return false;
				}
				CyneTraStrings.ChopChar(ref pdu);
				int iei;
				int iedl;
				string ied;
				while(pdu.Length>0 && ChopTLV(ref pdu, out iei, out iedl, out ied, out errorMessage)) {
					byte[] value = CyneTraStrings.StringToByteArray(ied);
					switch(iei) {
						case 0:
							if(value.Length<3) {
								errorMessage = "Invalid TLV in PDU.";
								return false;
							}
							OzUDHE_Concatenated_8_bit tpe0 = new OzUDHE_Concatenated_8_bit(value[0]);
							tpe0.TotalNumberOfParts = value[1];
							tpe0.SequenceNumber = value[2];
							AddAttr(tpe0);
							return true;
						case 8:
							if(value.Length<4) {
								errorMessage = "Invalid TLV in PDU.";
								return false;
							}
							// Rebuilds the whole element from IEI, length and value so its
							// constructor can parse it.
							OzUDHE_Concatenated_16_bit tpe8 = new OzUDHE_Concatenated_16_bit(CyneTraStrings.ConcatByteArrays(new byte[][] { new byte[] { (byte)iei, (byte)iedl }, value }));
							// value[0..1] are the reference number and are taken from the element bytes.
							tpe8.TotalNumberOfParts = value[2];
							tpe8.SequenceNumber = value[3];
							AddAttr(tpe8);
							break;
						default:
							OzUDHE tpe=new OzUDHE();
							tpe.IEI=(byte)iei;
							tpe.IEIValue=value;
							AddAttr(tpe);
							break;
					}
				}
				return string.IsNullOrEmpty(errorMessage);
			}
			// Reached when the PDU is too short to hold a header.
			return false;
		}
		/// <summary>
		/// Needs at least two chars and a declared length that fits in what remains; each call
		/// consumes one element from udh.
		/// </summary>
		private static bool ChopTLV(ref string udh, out int iei, out int iedl, out string ied, out string errorMessage) {
			errorMessage = string.Empty;
			iei = 0;
			iedl = 0;
			ied = string.Empty;

			if(udh.Length>1) {
				iei = CyneTraStrings.ChopChar(ref udh);
				iedl = CyneTraStrings.ChopChar(ref udh);
				if(iedl<=udh.Length) ied = CyneTraStrings.ChopFront(ref udh, iedl); //chop the number of how long the iei is
				else {
					errorMessage = "Invalid TLV in PDU.";
					return false;
				}
			}
			else {
				errorMessage = "Invalid TLV in PDU.";
				return false;
			}
			return true;
		}
		public override string ToString() {
			return "User Data Header";
		}
		/// <summary>
		/// Returns the first element derived from OzUDHE_Concatenated, or null.
		/// </summary>
		public OzUDHE_Concatenated GetMultipartUDHE() {
			foreach(OzMsgA item in GetAttrs(typeof(OzUDHE))) if(item is OzUDHE_Concatenated) return item as OzUDHE_Concatenated;
			return null;
		}
	}
}
