namespace Ozeki
{
	/// <summary>
	/// This class is for making Negative Response PDUs for a Cancel Message request.
	/// </summary>
	public class OzPDU_CIMD2_06_CancelMessage_ResNegative : OzPDU_CIMD2_ResNegative
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_CancelMessage_ResNegative.
		/// </summary>
		public OzPDU_CIMD2_06_CancelMessage_ResNegative() {}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_CancelMessage_ResNegative, setting the Transaction number,
		/// Error Code, and Error text.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="ec">Sets the Error Code.</param>
		/// <param name="et">Sets the Error Text.</param>
		public OzPDU_CIMD2_06_CancelMessage_ResNegative(
			string trn,
			int ec,
			string et) : base("56", trn, ec, et) {}

	}
}
