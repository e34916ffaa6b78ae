namespace Ozeki
{
	/// <summary>
	/// This class is for making Negative Response PDUs for a Enquire Status request.
	/// </summary>
	public class OzPDU_CIMD2_04_EnquireStatus_ResNegative : OzPDU_CIMD2_ResNegative
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_EnquireStatus_ResNegative.
		/// </summary>
		public OzPDU_CIMD2_04_EnquireStatus_ResNegative() {}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_EnquireStatus_ResNegative.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="ec">Setting the Error code.</param>
		/// <param name="et">Setting the Error text.</param>
		public OzPDU_CIMD2_04_EnquireStatus_ResNegative(
			string trn,
			int ec,
			string et) : base("54", trn, ec, et) {}

	}
}
