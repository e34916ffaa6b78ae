/*
 * Outcomes a charge can report, each with a display name.
 */
namespace Ozeki
{
	public enum OzEnum_PaymentResult
	{
		[OzA_NiceTypeName("Successful")]
		Successful,
		[OzA_NiceTypeName("Rejected")]
		Rejected,
		[OzA_NiceTypeName("Pending")]
		Pending,
	}
}
