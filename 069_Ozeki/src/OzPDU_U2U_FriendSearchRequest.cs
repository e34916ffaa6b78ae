/*
 * Request message that sends a search text together with the sender's RSA public key; it is valid
 * for 300 seconds and has no logic of its own.
 */
using System;
using System.Dynamic;
using System.Runtime.Serialization;
using System.Linq.Expressions;

namespace Ozeki
{
	[OzA_NiceTypeName("OzPDU_U2U_FriendSearchRequest")]
	[DataContract(Name = "OzPDU_U2U_FriendSearchRequest", Namespace = "Ozeki")]

	public class OzPDU_U2U_FriendSearchRequest : OzPDU_U2U
	{
		public const string CommandID = "c8c81f69-1f41-4ce4-86b9-a6132fcf087e";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		// property names have to match output 
		[DataMember]
		public String SearchQuery;

		[DataMember]
		public String RSAPublicKey;

		public OzPDU_U2U_FriendSearchRequest()
		{
		}
	
		/// <summary>
		/// Stores both values as given; the parameterless constructor leaves them null.
		/// </summary>
		public OzPDU_U2U_FriendSearchRequest(String searchQuery, string publicKey)
		{
			SearchQuery = searchQuery;
			RSAPublicKey = publicKey;
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300;
		}
	}
}
