/*
 * Base class for response messages; adds no members to OzPDU_UCP.
 */
namespace Ozeki
{
    public class OzPDU_UCP_Res : OzPDU_UCP
    {
        public OzPDU_UCP_Res() : base()
        {
        }
    }
}
