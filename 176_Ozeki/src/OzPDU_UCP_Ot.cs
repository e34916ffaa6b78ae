/*
 * Abstract base for operation messages; adds nothing to OzPDU_UCP.
 */
namespace Ozeki
{
    public abstract class OzPDU_UCP_Ot : OzPDU_UCP
    {
        protected OzPDU_UCP_Ot()
            : base()
        {
        }
    }
}
