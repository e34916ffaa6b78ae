/*
 * Fixes the inherited numeric validator's limits at 1 and 20.
 */
namespace Ozeki
{
    public class BindingLimitValidator : OzValidator_Numeric
    {
        public BindingLimitValidator()
            : base(1, 20)
        {
        }
    }
}
