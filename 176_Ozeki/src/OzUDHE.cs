/*
 * Generic user data header element: IEI, a length derived from the value, and the value bytes. The
 * Bytes setter takes value[0] as IEI and value[1] as length, then sets IEIValue from index 2;
 * subclasses override IEIValue, so building from bytes reaches their field parsing.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzUDHE", Namespace = "Ozeki")]
	[OzA_Description("User Data Header Element")]
	[KnownType(typeof(OzUDHE_ApplicationPort))]
	[KnownType(typeof(OzUDHE_Concatenated_8_bit))]
	[KnownType(typeof(OzUDHE_Concatenated_16_bit))]
	public class OzUDHE : OzMsgAList {
		[DataMember]
		public byte IEI;
		public byte IEILength {
			get { return (byte)IEIValue.Length; }
		}
		[DataMember]
		public virtual byte[] IEIValue { get; set; }

		public OzUDHE() : base() { }
		public OzUDHE(byte[] value) {
			Bytes = value;
		}
		public override byte[] Bytes {
			get {
				return CyneTraStrings.ConcatByteArrays(new byte[] { IEI }, new byte[] { IEILength }, IEIValue);
			}
			set {
				IEI = value[0];
				IEIValue=CyneTraStrings.GetByteArraySubstring(value, 2, value[1]);
			}
		}
	}
}
