/*
 * Serializable data-contract messages for store traffic: ping and pong, named data lists and list
 * requests, account registration and device registration. All derive from OzPDU_AppStore, whose
 * constructor stamps CreateDate with the current time. The base type's KnownType attributes list
 * only DataList, DataListRequest and Register, so those three can be deserialized where the base
 * type is declared. Each ToString gives a one-line summary for logs.
 */
using Ozeki;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract]
	public class OzPDU_AppStore_Pong : OzPDU_AppStore
	{
		[DataMember]
		public string RequestDate;

		[DataMember]
		public string RequestID;

		[DataMember]
		public string Number;

		public override string ToString()
		{
			return "OzPDU_AppStore_Pong. Request: " + this.Number + ". " + this.RequestID;
		}
	}
	[DataContract]
	public class OzPDU_AppStore_Ping : OzPDU_AppStore
	{
		[DataMember]
		public string RequestID;

		[DataMember]
		public string Number;
		public override string ToString()
		{
			return "OzPDU_AppStore_Ping. Request: " + this.Number + ". " + this.RequestID;
		}
	}
	[DataContract]
	public class OzPDU_AppStore_DataList : OzPDU_AppStore
	{
		[DataMember]
		public string Name;

		[DataMember]
		public string[] Data;
		public override string ToString()
		{
			// A message that arrived without a Data array reports a count of 0 rather than
			// throwing.
			int count = (this.Data == null) ? 0 : this.Data.Length;
			return "OzPDU_AppStore_DataList. Name: " + this.Name + ". Count: " + count.ToString();
		}
	}
	/// <summary>
	/// Ping, Pong and RegisterAccount are not in this list, so they deserialize only where their
	/// own type is expected.
	/// </summary>
	[DataContract]
	[KnownType(typeof(OzPDU_AppStore_DataList))]
	[KnownType(typeof(OzPDU_AppStore_DataListRequest))]
	[KnownType(typeof(OzPDU_AppStore_Register))]
	public class OzPDU_AppStore : OzManagedItem
	{
		[DataMember]
		public string CreateDate;
		public OzPDU_AppStore()
		{
			// DataContractSerializer does not run constructors when reading, so a received message
			// keeps the sender's CreateDate rather than the receiver's clock.
			this.CreateDate = OzDateTime.NowMySQLString;
		}
	}
	[DataContract]
	public class OzPDU_AppStore_DataListRequest : OzPDU_AppStore
	{
		[DataMember]
		public string Name;

		[DataMember]
		public string[] Data;
		public override string ToString()
		{
			return "OzPDU_AppStore_DataListRequest. Name: " + this.Name + ".";
		}
	}
	[DataContract]
	public class OzPDU_AppStore_RegisterAccount : OzPDU_AppStore
	{
		[DataMember]
		public string Email;

		[DataMember]
		public string FullName;

		[DataMember]
		public string PhoneNumber;

		[DataMember]
		public string StationID;

		[DataMember]
		public string PublicKey;
		public override string ToString()
		{
			return "PDU_AppStore_RegisterAccount. Email: " + this.Email;
		}
	}
	[DataContract]
	public class OzPDU_AppStore_Register : OzPDU_AppStore
	{
		[DataMember]
		public string HardwareID;

		[DataMember]
		public string StationID;

		[DataMember]
		public string DeviceName;

		[DataMember]
		public string DeviceNameFriendly;

		[DataMember]
		public string HardwareCategory;

		[DataMember]
		public string OS;

		[DataMember]
		public string RSAPublicKey;

		[DataMember]
		public string PublicIP;

		[DataMember]
		public string InstallerVersion;
		public override string ToString()
		{
			// string.Concat treats null entries as empty, so missing fields leave blank gaps in
			// the text instead of throwing.
			return string.Concat(new string[]
			{
				"PDU_AppStore_Register. Hardware ID: ",
				this.HardwareID,
				"; Station ID: ",
				this.StationID,
				"; Public IP: ",
				this.PublicIP,
				"; OS: ",
				this.OS
			});
		}
	}
}
