namespace Ozeki
{
	/// <summary>
	/// This class is for making Negative Response PDUs for a Logout request.
	/// </summary>
	public class OzPDU_CIMD2_02_LogoutRequest_ResNegative : OzPDU_CIMD2_ResNegative
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_LogoutRequest_ResNegative.
		/// </summary>
		public OzPDU_CIMD2_02_LogoutRequest_ResNegative() {}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_LogoutRequest_ResNegative, setting the 
		/// Transaction Number
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		public OzPDU_CIMD2_02_LogoutRequest_ResNegative(
			string trn) { SetPDUHeader(OC_LOGOUT_RESP, trn); }
	}

	/// <summary>
	/// This class is for making Positive Response PDUs for a Logout request.
	/// </summary>
	public class OzPDU_CIMD2_02_LogoutRequest_ResPositive : OzPDU_CIMD2_ResPositive
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_LogoutRequest_ResPositive.
		/// </summary>
		public OzPDU_CIMD2_02_LogoutRequest_ResPositive(){}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_LogoutRequest_ResPositive, setting the Transaction number.
		/// </summary>
		/// <param name="trn">A Transaction number required by the SMSC.</param>
		public OzPDU_CIMD2_02_LogoutRequest_ResPositive(
			string trn) { SetPDUHeader(OC_LOGOUT_RESP, trn); }
	}

	/// <summary>
	/// This class is for making Request PDUs for a Logout request.
	/// An transaction number must be set before sending to the SMSC.
	/// </summary>
	public class OzPDU_CIMD2_02_Operation_LogoutRequest : OzPDU_CIMD2_Operation
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_LogoutRequest.
		/// </summary>
		public OzPDU_CIMD2_02_Operation_LogoutRequest() { }

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_LogoutRequest, setting the Transaction number.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		public OzPDU_CIMD2_02_Operation_LogoutRequest(
			string trn) { SetPDUHeader(OC_LOGOUT_REQ, trn); }
	}
}
