namespace Ozeki
{
	/// <summary>
	/// This class is for making Negative Response PDUs for a Delivery Request.
	/// </summary>
	public class OzPDU_CIMD2_05_DeliveryRequest_ResNegative : OzPDU_CIMD2_ResNegative
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_DeliveryRequest_ResNegative.
		/// </summary>
		public OzPDU_CIMD2_05_DeliveryRequest_ResNegative() {}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_DeliveryRequest_ResNegative.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="ec">Sets the Error Code.</param>
		/// <param name="et">Sets the Error text.</param>
		public OzPDU_CIMD2_05_DeliveryRequest_ResNegative(
			string trn,
			int ec,
			string et) : base("55", trn, ec, et) {}

	}
}
