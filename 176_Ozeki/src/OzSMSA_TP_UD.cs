/*
 * Holds the user data of an SMS message: an optional header in Udh plus a payload kept as raw
 * bytes, as decoded text and as the text first assigned. Decoding runs from raw bytes, or a string
 * of byte-valued chars, through DecodePayLoad, which picks a text decoder from Charset; encoding
 * runs the other way through EncodePayloadAsString. The static encode7Bit and decode7Bit pack and
 * unpack 7-bit septets least significant bit first, from a given bit offset. PayLoadLength should
 * be set, directly or by assigning Payload, before the Bytes setter or 7-bit decoding reads it;
 * otherwise only a debug message is logged.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzSMSA_TP_UD", Namespace = "Ozeki")]
	[OzA_Description("User Data")]
	public class OzSMSA_TP_UD : OzSMSA_Bytes {
		[DataMember]
		[OzA_Fork(default(OzA_Fork.ForkMode), Mode = default(OzA_Fork.ForkMode))]
		public OzSMSA_TP_UDH Udh { get; set; }
		[DataMember]
		public OzSMSA_Charset Charset;
		private string _payload;
		public string _payloadOriginalUnencoded;
		[DataMember]
		private bool _payLoadLengthSet;
		[DataMember]
		private int _payLoadLength;
		[DataMember]
		public string Payload {
			get { return _payload; }
			// A non-null value also sets PayLoadLength to its char count and marks the length as
			// set; the first non-empty text is copied into the original text too, and later
			// assignments leave that copy alone.
			set {
				if(value != null) PayLoadLength = value.Length;
				_payload = value;
				if(string.IsNullOrEmpty(_payloadOriginalUnencoded)) _payloadOriginalUnencoded = Payload;
			}
		}
		[DataMember]
		public string PayloadOriginalUnencoded {
			get { return _payloadOriginalUnencoded; }
			// Mirrors the Payload setter: while no payload text exists it is filled from this
			// value, which in turn sets PayLoadLength.
			set {
				_payloadOriginalUnencoded = value;
				if(string.IsNullOrEmpty(_payload)) Payload = value;
			}
		}
		[DataMember]
		private byte[] _payloadBytes = new byte[0];

		public OzSMSA_TP_UD():base() {
			Charset = new OzSMSA_Charset();
			Udh = new OzSMSA_TP_UDH();
			_payLoadLengthSet = false;
			_payLoadLength = 0;
		}
		public byte[] PayloadBytes {
			get { return _payloadBytes; }
			set { _payloadBytes=value; }
		}
		public override byte[] Bytes {
			// The header bytes carry their own length byte and are empty when the header has no
			// elements, so a header-less message yields just the payload bytes.
			get {
				return CyneTraStrings.ConcatByteArrays(Udh.Bytes,PayloadBytes);
			}
			// Splits user data into header and payload bytes without decoding text. With a header,
			// value[0] is its length L: e.g. {5, h1..h5, p1, p2} gives five header bytes, payload
			// {p1, p2}, and PayLoadLength drops by 6.
			set {
				if(!_payLoadLengthSet) OzLogger.Log(M.LogSource, LogLevel.Debug, "The message payload length needs to be set before encoding takses place");
				switch(Udh.Presence.Value) {
					case OzSMSA_TP_UDHI.UDHIType.UDH_PresenceUnknown:
						OzLogger.Log(M.LogSource, LogLevel.Debug, "The message user data header indication needs to be set before encoding takes place");
						return;
					case OzSMSA_TP_UDHI.UDHIType.UDH_Present:
						int userdataheaderlength = value[0];
						Udh.Bytes = CyneTraStrings.GetByteArraySubstring(value, 1, userdataheaderlength);
						PayLoadLength-=userdataheaderlength+1;
						PayloadBytes = CyneTraStrings.GetByteArraySubstring(value, 1 + userdataheaderlength);
						break;
					case OzSMSA_TP_UDHI.UDHIType.UDH_NotPresent:
						PayloadBytes = value;
						break;
				}
			}
		}
		public override string ToString() {
			if(!string.IsNullOrEmpty(PayloadOriginalUnencoded)) return PayloadOriginalUnencoded;
			return Payload;
		}
		/// <summary>
		/// Stores the raw bytes, then decodes by Charset. For GSM 7-bit each byte becomes one char,
		/// septets are unpacked from bit offset Udh.BitsNeededToGetToSeptetBoundary, capped at
		/// PayLoadLength, and mapped through the GSM 7-bit charset. Setting Payload resets
		/// PayLoadLength to the decoded text length.
		/// </summary>
		private void DecodePayLoad(byte[] value) {
			PayloadBytes = value;
			if(Charset.Value == OzSMSA_Charset.CharsetType.GSM_7bit) {
				string encodedText = CyneTraStrings.ByteArrayToString(value);
				if(!_payLoadLengthSet)OzLogger.Log(M.LogSource, LogLevel.Debug, "The message payload length needs to be set before decoding takses place");
				string septets=OzSMSA_TP_UD.decode7Bit(encodedText, Udh.BitsNeededToGetToSeptetBoundary, PayLoadLength);
				OzSMSCharset.EncodingResultType res;
				Payload = OzSMSCharset_GSM7bit.Instance.Decode(septets, out res);
			} else if(Charset.Value == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit) Payload = CyneTraStrings.GetStringFromUcs2Bytes(value);
			  else if(Charset.Value == OzSMSA_Charset.CharsetType.ISO_8859_1) {
				  Payload = Encoding.GetEncoding("ISO-8859-1").GetString(value);
				  // Reverses EncodePayloadAsString, which writes the euro sign as an escape char
				  // followed by 'e'.
				  Payload = Payload.Replace("\u001be", "€");
			  }
			  else Payload = CyneTraStrings.ByteArrayToString(value);
			}

		/// <summary>
		/// Always reports success and leaves errorMessage untouched.
		/// </summary>
		public override bool Decode(byte[] bytes, ref string errorMessage) {
			DecodePayLoad(bytes);
			return true;
		}
		/// <summary>
		/// Unpacks septets from message, whose chars hold one byte each and start right after the
		/// header, using the offset and count from GetSeptetAndLength; it always maps them through
		/// the GSM 7-bit charset whatever Charset holds.
		/// </summary>
		public void Decode(OzPDU_SMS env, string message) {
			int usedseptets, length;
			GetSeptetAndLength(out usedseptets, out length);
			Payload= OzSMSA_TP_UD.decode7Bit(message, usedseptets , length);
			PayloadBytes = CyneTraStrings.StringToByteArray(message);
			OzSMSCharset.EncodingResultType cds;
			Payload=OzSMSCharset_GSM7bit.Instance.Decode(Payload, out cds);
		}
		/// <summary>
		/// Copies each char's low 8 bits into a byte; pdu itself is not consumed.
		/// </summary>
		public override bool Decode(ref string pdu, ref string errorMessage) {
			byte[] _bytes = new byte[pdu.Length];
			for(int i=0;i<pdu.Length;i++) _bytes[i]=(byte)pdu[i];
			return Decode(_bytes,ref errorMessage);
		}

		/// <summary>
		/// Works from the serialized header, length byte included. Example: a 6-byte header is 48
		/// bits; 48 % 7 = 6, so remaining is 1 fill bit and the header takes ceil(48/7) = 7
		/// septets, leaving PayLoadLength - 7. An empty header gives 0 and the full PayLoadLength.
		/// </summary>
		private void GetSeptetAndLength(out int remaining, out int length) {
			int udhSizeInBytes = (Udh.Bytes).Length;
			remaining = 7 - (udhSizeInBytes * 8) % 7;
			if(remaining == 7) remaining = 0;
			int numberOfSeptets = Udh.Bytes.Length * 8 / 7;
			if((Udh.Bytes.Length * 8 % 7) > 0) numberOfSeptets++;
			length = PayLoadLength - numberOfSeptets;
		}
		//encode
		public byte[] EncodePayLoad() {
			return EncodePayLoad(Payload, Charset.Value);
		}
		public byte[] EncodePayLoad(string message) {
			return EncodePayLoad(message, Charset.Value);
		}
		public byte[] EncodePayLoad(OzSMSA_Charset.CharsetType cs) {
			return EncodePayLoad(Payload, cs);
		}
		/// <summary>
		/// Every charset branch converts the encoded string to bytes the same way.
		/// </summary>
		public byte[] EncodePayLoad(string message, OzSMSA_Charset.CharsetType cs) {
			string encoded = EncodePayloadAsString(message, cs);
			if(cs == OzSMSA_Charset.CharsetType.GSM_7bit) return CyneTraStrings.StringToByteArray(encoded);
			else if(cs == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit) return CyneTraStrings.StringToByteArray(encoded);
			else if(cs == OzSMSA_Charset.CharsetType.IA5_A0) return CyneTraStrings.StringToByteArray(encoded);
			else if(cs == OzSMSA_Charset.CharsetType.ISO_8859_1) return CyneTraStrings.StringToByteArray(encoded);
			else return CyneTraStrings.StringToByteArray(encoded);
		}
		public string EncodePayloadAsString() {
			return EncodePayloadAsString(Payload, Charset.Value);
		}
		public string EncodePayloadAsString(string message) {
			return EncodePayloadAsString(message, Charset.Value);
		}
		/// <summary>
		/// GSM 7-bit and IA5 both use the GSM 7-bit encoder, discarding its result status; the
		/// output is unpacked septet text, not packed bytes. Charsets not listed return the message
		/// unchanged.
		/// </summary>
		public string EncodePayloadAsString(string message, OzSMSA_Charset.CharsetType cs) {
			if(cs == OzSMSA_Charset.CharsetType.GSM_7bit) {
				OzSMSCharset.EncodingResultType eresult;
				return OzSMSCharset_GSM7bit.Instance.Encode(message, out eresult);
			} else if(cs == OzSMSA_Charset.CharsetType.IA5_A0) {
				OzSMSCharset.EncodingResultType eresult;
				return OzSMSCharset_GSM7bit.Instance.Encode(message, out eresult);
			} else if(cs == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit) return CyneTraStrings.String2Ucs2(message);
			else if(cs == OzSMSA_Charset.CharsetType.ISO_8859_1) {
				string text = message.Replace( "€", "\u001be");//currency. euro
				text = text.Replace( "\0" , "@");//commercial at symbol
				// The code page 28591 round trip turns any char outside Latin-1 into the encoder's
				// replacement char.
				return Encoding.GetEncoding(28591).GetString(Encoding.GetEncoding(28591).GetBytes(text));
			}
			return message;
		}
		public static string encode7Bit(string smsText) {
			return encode7Bit(smsText, 0);
		}
		/*encode7Bit
		 * IN smsText string - in your local codepage (beware of accents!)
		 * IN usedzsakhely int
		 * OUT string */
		public static string encode7Bit(string smsText, int usedzsakhely) {
			string ret = "";
			byte zsak = 0;
			int zsakhely = 8 - usedzsakhely;
			int stringsize = smsText.Length;
			int i;
			byte bit;
			bool full = false;
			for(i = 0; i < stringsize; i++) {
				//for all chars
				byte c = (byte)smsText[i];
				for(int biti = 0; biti < 7; biti++) {
					bit = getBit(c, biti);
					full = putInZsak(ref zsak, bit, ref zsakhely);
					if(full) {
						//ezt kitesszuk
						ret = ret + ((char)zsak).ToString();
						zsak = 0;
						zsakhely = 8;
					}
				}
			}
			// A partly filled last byte is flushed here; a byte filled exactly adds nothing more,
			// and empty input still yields one zero char.
			if(!full)
				ret = ret + ((char)zsak).ToString();
			return ret;
		}

		/*decode7Bit
		 * IN encodedText string
		 * IN usedzsakhely int - usedbits/7 frac part
		 * IN charcount int
		 * OUT string */
		public static string decode7Bit(string encodedText, int usedzsakhely, int charcount) {
			string ret = "";
			byte zsak = 0;
			int zsakhely = usedzsakhely;
			int len = encodedText.Length * 8 / 7;
			if(len > charcount) len = charcount;
			int current = 0;
			byte bit;
			if(len > 0 && encodedText.Length > 0)
				zsak = (byte)encodedText[current++];
			for(int i = 0; i < len; i++) {
				byte c = 0;
				for(int biti = 0; biti < 7; biti++) {
					bit = getBit(zsak, zsakhely++);
					c |= (byte)(bit << biti);
					if(zsakhely > 7) {
						zsakhely = 0;
						int tmpcurrent = current++;
						if(encodedText.Length > tmpcurrent)
							zsak = (byte)encodedText[tmpcurrent];
						else
							zsak = 0;
					}
				}
				ret = ret + ((char)c).ToString();
			}
			return ret;
		}

		/*getBit
		 * IN b byte
		 * IN pos int
		 * OUT byte - 1 or 0 */
		private static byte getBit(byte b, int pos) {
			return (byte)((b >> pos) & 1);
		}

		/*putInZsak
		 * IN zsak byte
		 * IN bit byte
		 * IN zsakhely int
		 * OUT bool */
		private static bool putInZsak(ref byte zsak, byte bit, ref int zsakhely) {
			// With 8 free bits the bit lands at bit 0; true means the byte has no free bits left.
			bit <<= (8 - zsakhely);
			zsak |= bit;
			zsakhely--;
			if(zsakhely == 0) return true;
			return false;
		}

		public int PayLoadLength {
			get { return _payLoadLength; }
			set { _payLoadLengthSet = true; _payLoadLength = value; }
		}
		public int PayLoadLengthInBits {
			get {
				// Counts from the decoded Payload, which must not be null: 7 bits per char plus
				// header fill bits for GSM 7-bit, 16 for UCS-2, otherwise 8.
				if(Charset.Value == OzSMSA_Charset.CharsetType.GSM_7bit) return (Payload.Length *7) + Udh.BitsNeededToGetToSeptetBoundary;
				else if(Charset.Value == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit) return Payload.Length * 2 * 8;
				return Payload.Length*8;
			}
		}
		public int PayLoadLengthInBytes {
			// Rounds up, e.g. 153 GSM chars with 1 fill bit are 1072 bits, 134 bytes.
			get { return (int)Math.Ceiling(PayLoadLengthInBits / 8D); }
		}
		public int PayLoadLengthInChars {
			get {
				// For GSM 7-bit this is the length of the encoder's output rather than of Payload.
				if(Charset.Value == OzSMSA_Charset.CharsetType.GSM_7bit) {
					OzSMSCharset.EncodingResultType eresult;
					return OzSMSCharset_GSM7bit.Instance.Encode(Payload, out eresult).Length;
				} else return Payload.Length;
			}
		}
	}
}
