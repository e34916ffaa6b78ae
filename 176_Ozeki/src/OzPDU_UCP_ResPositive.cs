/*
 * Abstract base for positive responses; adds no members to OzPDU_UCP_Res.
 */
namespace Ozeki
{
    public abstract class OzPDU_UCP_ResPositive : OzPDU_UCP_Res
    {
        protected OzPDU_UCP_ResPositive()
            : base()
        {
        }
    }
}
