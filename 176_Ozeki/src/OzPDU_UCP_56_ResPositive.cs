/*
 * Builds the positive response for operation type 56 by passing fixed codes to the shared type-50
 * response base.
 */
namespace Ozeki
{
    public class OzPDU_UCP_56_ResPositive : OzPDU_UCP_50_ResPositive
    {
        public OzPDU_UCP_56_ResPositive()
            : base()
        {
        }
        public OzPDU_UCP_56_ResPositive(string trn, string sm)
            : base(trn, "56", "-", "O", "", sm)
        {
        }
    }
}
