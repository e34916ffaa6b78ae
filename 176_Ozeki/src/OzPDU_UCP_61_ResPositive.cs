/*
 * Passes OT 61 and SM presence code O, with sm as the SM value, to the base response.
 */
namespace Ozeki
{
    public class OzPDU_UCP_61_ResPositive : OzPDU_UCP_60_ResPositive
    {
        public OzPDU_UCP_61_ResPositive() { }
        public OzPDU_UCP_61_ResPositive(string trn, string sm) : base(trn, "61", "O", sm) { }
    }
}
