/*
 * Declares an operation type that adds only a parameterless constructor to OzPDU_UCP.
 */
namespace Ozeki
{
    public class OzPDU_UCP_56_Operation_DeleteMessage : OzPDU_UCP
    {
        public OzPDU_UCP_56_Operation_DeleteMessage() { }
    }
}
