/*
 * Reply to a login request carrying user, domain, result text, error text and a private key, with
 * RequestID inherited from the response base. SetResult and GetResult translate between
 * OzAuthenticationStatus and the two result strings.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("PDU_U2U_LoginResponse")]
	[DataContract(Name = "OzPDU_U2U_LoginResponse", Namespace = "Ozeki")]

	public class OzPDU_U2U_LoginResponse : OzPDU_U2U_Response
	{
		public const string CommandID = "fc2dbff5-7670-4833-ae37-331486089522";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		[DataMember]
		public String Username;

		[DataMember]
		public String Domain;

		public const string LOGINRESULT_UserSuccessfullyLoggedOn = "UserSuccessfullyLoggedOn";
		public const string LOGINRESULT_UserLogonFailed = "UserLogonFailed";

		[DataMember]
		public string Result;

		[DataMember]
		public string ErrorMessage;

		[DataMember]
		public String RSAPrivateKey;

		public OzPDU_U2U_LoginResponse()
		{
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 60;
		}

		public OzAuthenticationStatus GetResult()
		{
			// Only the exact success string counts; null or any other text reads as failed.
			if (Result == LOGINRESULT_UserSuccessfullyLoggedOn)
				return OzAuthenticationStatus.UserSuccessfullyLoggedIn;
			else
				return OzAuthenticationStatus.UserLogonFailed;
		}

		public void SetResult(OzAuthenticationStatus result)
		{
			// Every status other than UserSuccessfullyLoggedIn is written as the failure string.
			if ( result == OzAuthenticationStatus.UserSuccessfullyLoggedIn)
				Result = LOGINRESULT_UserSuccessfullyLoggedOn;
			else
				Result = LOGINRESULT_UserLogonFailed;
		}

		public override string ToString()
		{
			return base.ToString()+"; "+Result+"; "+Username+"@"+Domain;
		}
	}
}
