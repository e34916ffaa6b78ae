/*
 * Relay's answer to a station registration, carrying the result as text, a list of domains and
 * upload server settings, with RequestID inherited from the response base. The constructor sets
 * only the result and the domains, and leaves the upload server fields null for the sender to
 * fill.
 */
using System;
using System.Dynamic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("OzPDU_U2U_StationRegistrationInRelay_Response")]
	[DataContract(Name = "OzPDU_U2U_StationRegistrationInRelay_Response", Namespace = "Ozeki")]

	public class OzPDU_U2U_StationRegistrationInRelay_Response : OzPDU_U2U_Response
	{
		public const string CommandID = "b3dd4b35-d4f8-4eee-a409-a62f4854a532";
		/// <summary>
		/// These two constants are the only values the constructor writes into RegistrationResult.
		/// </summary>
		public const string REGISTRATIONRESULT_Registered = "Registered";
		public const string REGISTRATIONRESULT_Rejected = "Rejected";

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
		public String[] Domains;

		/// <summary>
		/// Kept as text rather than as a bool, like every other field here.
		/// </summary>
		[DataMember]
		public String UploadServerEnabled;

		[DataMember]
		public String UploadServerUrl;

		[DataMember]
		public String UploadServerUsername;

		[DataMember]
		public String UploadServerPassword;

		public OzPDU_U2U_StationRegistrationInRelay_Response()
		{}

		public OzPDU_U2U_StationRegistrationInRelay_Response(OzRegistrationType registrationResult, String[] domainNames)
		{
			// Any type other than Registered is sent as Rejected.
			if ( registrationResult == OzRegistrationType.Registered)
				RegistrationResult = REGISTRATIONRESULT_Registered;
			else
				RegistrationResult = REGISTRATIONRESULT_Rejected;

			// The caller's array is stored by reference.
			this.Domains = domainNames;
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300;
		}

		public override string ToString()
		{
			// Domains is null after the parameterless constructor; it is then shown as empty.
			return base.ToString()+"; "+RegistrationResult+"; Dir: "+String.Join(",", Domains ?? new String[0]);
		}

	}
}
