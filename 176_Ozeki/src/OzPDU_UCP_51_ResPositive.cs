/*
 * Builds the positive response to a UCP 51 operation. The base constructor receives fixed codes,
 * the given MVP and an SM of AdC:SCTS; the current time in day-first form is used when SCTS is
 * empty.
 */
using System;
using Ozeki.Common;
using Ozeki.Libs;

namespace Ozeki
{
    public class OzPDU_UCP_51_ResPositive : OzPDU_UCP_50_ResPositive
    {
        

        #region PDU Generation
        public OzPDU_UCP_51_ResPositive()
        {
        }
        public OzPDU_UCP_51_ResPositive(string trn, string mvp, string AdC, string SCTS)
            : base(trn, "51", "O", "O", mvp, string.IsNullOrEmpty(SCTS) ? AdC + ":" + OzPDU_UCP.getDateTimeAsStringDayFirst(DateTime.Now) : AdC + ":" + SCTS)
        {
        }
        #endregion PDU Generation
    }
}
