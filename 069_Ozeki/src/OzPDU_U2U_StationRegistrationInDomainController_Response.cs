/*
 * Domain controller's answer to a station registration, carrying the result as text, a reject
 * reason and a station password, with RequestID inherited from the response base. The constructor
 * converts OzRegistrationType to text, and GetRegistrationResult converts it back.
 */
using System;
using System.Dynamic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("OzPDU_U2U_StationRegistrationInDomainController_Response")]
	[DataContract(Name = "OzPDU_U2U_StationRegistrationInDomainController_Response", Namespace = "Ozeki")]

	public class OzPDU_U2U_StationRegistrationInDomainController_Response : OzPDU_U2U_Response
	{
		public const string CommandID = "fc40521f-a308-4605-833e-23ef6742e37c";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		[DataMember]
		public String RegistrationResult;

		[DataMember]
		public String RejectReason;

		[DataMember]
		public String StationPassword;

		public OzPDU_U2U_StationRegistrationInDomainController_Response()
		{ }

		/// <summary>
		/// rejectReason defaults to the empty string, so an accepted registration carries "" rather
		/// than null.
		/// </summary>
		public OzPDU_U2U_StationRegistrationInDomainController_Response(OzRegistrationType registrationResult, String stationPassword, String rejectReason="")
		: this()
		{
			setRegistrationResult(registrationResult);
			StationPassword = stationPassword;
			this.RejectReason = rejectReason;
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300;
		}

		private void setRegistrationResult(OzRegistrationType registrationResult)
		{
			// Every type other than Registered is sent as "Rejected".
			if ( registrationResult == OzRegistrationType.Registered)
				RegistrationResult = "Registered";
			else
				RegistrationResult = "Rejected";
		}


		public OzRegistrationType GetRegistrationResult()
		{ 
			// Only the exact text "Registered" maps back to Registered; null or anything else
			// reads as Rejected.
			if ( RegistrationResult == "Registered")
				return OzRegistrationType.Registered;
			else
				return OzRegistrationType.Rejected;
		}

		public override string ToString()
		{
			return base.ToString()+"; "+RegistrationResult;
		}

	}
}
