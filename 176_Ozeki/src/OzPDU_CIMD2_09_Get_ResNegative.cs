namespace Ozeki
{
	/// <summary>
	/// This class is for making Negative Response PDUs for a Get request.
	/// </summary>
	public class OzPDU_CIMD2_09_Get_ResNegative : OzPDU_CIMD2_ResNegative
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_09_Get_ResNegative.
		/// </summary>
		public OzPDU_CIMD2_09_Get_ResNegative() 
		{
		}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_09_Get_ResNegative.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="ec">Sets the Error Code.</param>
		/// <param name="et">Sets the Error Text.</param>
		public OzPDU_CIMD2_09_Get_ResNegative(
			string trn,
			int ec,
			string et) : base("59", trn, ec, et) {}
	}
}
