/*
 * 8-bit concatenation element (IEI 0) holding a one-byte reference number, the total part count
 * and this part's sequence number; the default constructor picks a random reference.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzUDHE_Concatenated_8_bit", Namespace = "Ozeki")]
	public class OzUDHE_Concatenated_8_bit : OzUDHE_Concatenated {
		public new const byte IEI = 0;
		/// <summary>
		/// Only the low byte of MessageReferenceNumber is written, and the setter ignores values
		/// not exactly three bytes long.
		/// </summary>
		public override byte[] IEIValue {
			get {
				return new byte[] { (byte)MessageReferenceNumber, TotalNumberOfParts, SequenceNumber };
			}
			set {
				if(value.Length==3) {
					MessageReferenceNumber=value[0];
					TotalNumberOfParts=value[1];
					SequenceNumber=value[2];
				}
			}
		}
		public OzUDHE_Concatenated_8_bit() : this((byte)OzRandomProvider.Instance.GetNext(0, 256)) { }
		public OzUDHE_Concatenated_8_bit(byte referenceNumber) {
			MessageReferenceNumber = referenceNumber;
			base.IEI = OzUDHE_Concatenated_8_bit.IEI;
		}
		/// <summary>
		/// A full element is parsed through the base constructor; a bare three-byte value is read
		/// directly.
		/// </summary>
		public OzUDHE_Concatenated_8_bit(byte[] value):base(value) {
			base.IEI = OzUDHE_Concatenated_8_bit.IEI;
			if(value.Length==3){
				MessageReferenceNumber=value[0];
				TotalNumberOfParts=value[1];
				SequenceNumber=value[2];
			}
		}
	}
}
