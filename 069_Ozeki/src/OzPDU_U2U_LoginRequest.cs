/*
 * Login request carrying the user's credentials, domain, keys and type names. It is valid for 60
 * seconds, and its ToString shows only Username and Domain. The parameterless constructor leaves
 * every field null, so the sender fills the fields directly.
 */
using System.Dynamic;
using System.Net.Cache;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("PDU_U2U_LoginRequest")]
	[DataContract(Name = "OzPDU_U2U_LoginRequest", Namespace = "Ozeki")]

	public class OzPDU_U2U_LoginRequest : OzPDU_U2U
	{
		public const string CommandID = "5707159c-447f-4599-8035-1a24d400a617";

		// property names have to match output 
		[DataMember]
		public string Username;

		[DataMember]
		public string Password;

		[DataMember]
		public string Domain;

		[DataMember]
		public string RSAPublicKey;

		[DataMember]
		public string UserPrivateKey;

		[DataMember]
		public string UserPublicKey;

		[DataMember]
		public string TypeName;
		
		[DataMember]
		public string TypeNameNice;

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_U2U_LoginRequest()
		{ }

		protected override int getValidityPeriodInSeconds()
		{
			return 60;
		}

		public override string ToString()
		{
			return base.ToString()+"; "+Username+"@"+Domain;
		}
	}
}
