/*
 * Preset response that passes OT 60 and SM presence code O, with sm as the SM value.
 */
namespace Ozeki
{
    public class OzPDU_UCP_60_ResPositive_SessionManagement : OzPDU_UCP_60_ResPositive
    {
        public OzPDU_UCP_60_ResPositive_SessionManagement(string trn, string sm) : base(trn, "60", "O", sm) { }
    }
}
