/*
 * 16-bit concatenation element (IEI 8) holding a two-byte reference number, the total part count
 * and this part's sequence number. Each constructor copies the hiding IEI constant into the
 * inherited field; the default one picks a random reference.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzUDHE_Concatenated_16_bit", Namespace = "Ozeki")]
	public class OzUDHE_Concatenated_16_bit : OzUDHE_Concatenated {
		public new const byte IEI = 8;
		public override byte[] IEIValue {
			get {
				// Reference byte order comes from the helper's GetBytes, while the setter reads it
				// high byte first.
				byte[] rm = CyneTraStrings.GetBytes(MessageReferenceNumber);
				return new byte[] { rm[0], rm[1], TotalNumberOfParts, SequenceNumber };
			}
			set {
				if(value.Length==4) {
					MessageReferenceNumber = (ushort)(value[0] * 0x100 + value[1]);
					TotalNumberOfParts = value[2];
					SequenceNumber = value[3];
				}
			}
		}
		public OzUDHE_Concatenated_16_bit() : this((ushort)OzRandomProvider.Instance.GetNext(0, 65536)) { }
		public OzUDHE_Concatenated_16_bit(ushort referenceNumber) {
			MessageReferenceNumber = referenceNumber;
			base.IEI = OzUDHE_Concatenated_16_bit.IEI;
		}
		/// <summary>
		/// A full element is parsed by the base constructor through the IEIValue setter; a bare
		/// four-byte value is also read directly.
		/// </summary>
		public OzUDHE_Concatenated_16_bit(byte[] value):base(value) {
			base.IEI = OzUDHE_Concatenated_16_bit.IEI;
			if(value.Length==4) {
				MessageReferenceNumber=(ushort)(value[0]*0x100+value[1]);
				TotalNumberOfParts=value[2];
				SequenceNumber=value[3];
			}
		}
	}
}
