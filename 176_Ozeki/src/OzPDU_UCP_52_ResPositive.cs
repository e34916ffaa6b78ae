/*
 * Builds the positive response to a UCP 52 operation, passing fixed codes, an empty MVP and the
 * given SM to the base.
 */
using Ozeki.Common;
using Ozeki.Libs;

namespace Ozeki
{
    public class OzPDU_UCP_52_ResPositive : OzPDU_UCP_50_ResPositive
    {
        

        #region PDU Generation
        public OzPDU_UCP_52_ResPositive()
        {
        }
        public OzPDU_UCP_52_ResPositive(string trn, string sm)
            : base(trn, "52", "-", "O", "", sm)
        {
        }
        #endregion PDU Generation
    }
}
