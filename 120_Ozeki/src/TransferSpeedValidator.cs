/*
 * A numeric validator built with 0 and 60000; it checks the throttling MaxSpeed field.
 */
using Ozeki;

namespace Ozeki
{
	public class TransferSpeedValidator : OzValidator_Numeric
	{
		public TransferSpeedValidator() : base(0, 60000)
		{
			
		}
	}
}
