namespace Ozeki
{
	/// <summary>
	/// This class is for making Positive Response PDUs for a Cancel Message request.
	/// </summary>
	public class OzPDU_CIMD2_06_CancelMessage_ResPositive : OzPDU_CIMD2_ResPositive
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_CancelMessage_ResPositive.
		/// </summary>
		public  OzPDU_CIMD2_06_CancelMessage_ResPositive() {}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_CancelMessage_ResPositive, setting the Transaction number.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		public OzPDU_CIMD2_06_CancelMessage_ResPositive(
			string trn) { SetPDUHeader(OC_CANCEL_MESSAGE_RESP, trn); }
	}
}
