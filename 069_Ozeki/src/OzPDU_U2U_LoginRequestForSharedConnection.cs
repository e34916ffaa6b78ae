/*
 * Variant of the login request that also names the user who shared the connection. It hides the
 * base CommandID with its own and returns that from Command, so it can be told apart from a plain
 * login request.
 */
using System;
using System.Dynamic;
using System.Net.Cache;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("PDU_U2U_LoginRequestForSharedConnection")]
	[DataContract(Name = "PDU_U2U_LoginRequestForSharedConnection", Namespace = "Ozeki")]

	public class OzPDU_U2U_LoginRequestForSharedConnection : OzPDU_U2U_LoginRequest
	{
		public new const string CommandID = "55b325df-1ce4-432d-850c-afd389198ab8";

		// property names have to match output 
		[DataMember]
		public String SharedByUserName;

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_U2U_LoginRequestForSharedConnection()
		{
		}

		/// <summary>
		/// Sets only the login fields and SharedByUserName; the key and type-name fields stay null.
		/// </summary>
		public OzPDU_U2U_LoginRequestForSharedConnection(String domain, String userName, String password, string sharedbyUserName)
		{
			this.SharedByUserName = sharedbyUserName;
			this.Domain = domain;
			this.Username = userName;
			this.Password = password;
		}

		protected override int getValidityPeriodInSeconds()
		{
			// 300 seconds, overriding the base login request's 60.
			return 300;
		}

		public override string ToString()
		{
			return base.ToString()+"; "+Username+"@"+Domain + "; shared by " + SharedByUserName;
		}
	}
}
