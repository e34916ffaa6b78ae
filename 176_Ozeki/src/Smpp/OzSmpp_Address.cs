/*
 * Models an SMPP address as a segment of three fields, TON, NPI and the address string, added to
 * Fields in that order. It converts to and from an OzSMSA_Address message object and, after
 * decoding, puts a leading plus on international numbers.
 */
using System;

namespace Ozeki.Smpp
{
	[OzA_NiceTypeName("Address")]
	public class OzSmpp_Address : OzSmpp_PDUSegment
	{
		public OzSmpp_TON TON;
		public OzSmpp_NPI NPI;
		public OzSmpp_PDUFieldString Address;
		/// <summary>
		/// AddressType is set only by constructors and is not added to Fields, so it sits beside
		/// the three fields rather than among them.
		/// </summary>
		public SmppAddressType AddressType;


		public enum SmppAddressType : byte
		{
			Source = 0,
			Destination = 1
		}

		public OzSmpp_Address()
		{
			CreateFields();
			AddFields();
		}


		public OzSmpp_Address(string value)
			: this()
		{
			Address.Value = value;
		}


		public OzSmpp_Address(SmppAddressType addressType)
			: this()
		{
			AddressType = addressType;
		}


		public OzSmpp_Address(string value, SmppAddressType addressType)
			: this(value)
		{
			AddressType = addressType;
		}


		public override void CreateFields()
		{
			TON = new OzSmpp_TON();
			NPI = new OzSmpp_NPI();
			Address = new OzSmpp_PDUFieldString();
		}


		public override void AddFields()
		{
			Fields.Add(TON);
			Fields.Add(NPI);
			Fields.Add(Address);
		}


		public OzSmpp_Address(byte[] bodyBytes)
			: base(bodyBytes)
		{
		}


		public T ToMsgA<T>() where T : OzMsgA
		{
			return (T) ToMsgA(typeof (T));
		}


		public override OzMsgA ToMsgA()
		{
			return ToMsgA(typeof (OzSMSA_Address));
		}


		/// <summary>
		/// t must be OzSMSA_Address or a subclass with a public parameterless constructor, because
		/// the new object is cast to OzSMSA_Address and filled at once.
		/// </summary>
		public OzMsgA ToMsgA(Type t)
		{
			OzSMSA_Address smsa = Activator.CreateInstance(t) as OzSMSA_Address;
			smsa.Address = Address.Value;
			smsa.TON.Value = TON.EValue;
			smsa.NPI.Value = NPI.EValue;
			return smsa;
		}


		public override void FromMsgA(OzMsgA smsa)
		{
			OzSMSA_Address addr = (OzSMSA_Address) smsa;
			TON.FromMsgA(addr.TON);
			NPI.FromMsgA(addr.NPI);
			Address.Value = addr.Address;
		}


		public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
		{
			if (!base.Decode(pdu, ref pos, ref errorMessage))
			{
				return false;
			}
			// if international then Address -> + Address
			string address = OzSmpp_PDUField_Parser.DecodeString(Address.OriginalBytes);
			if ((TON.EValue == OzSMSA_TON.TonName.International))
			{
				if (!address.StartsWith("+"))
				{
					address = "+" + address;
				}
			}
			Address.Value = address;
			return true;
		}

		public override string ToString()
		{
			return TON + "\r\n" + NPI + "\r\n" + Address;
		}
	}
}
