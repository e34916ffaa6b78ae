/*
 * Defines the type-54 positive response and a modify operation that adds nothing to its base. The
 * response's trailing text joins the address with a colon to SCTS, or to the current local time
 * when SCTS is empty.
 */
using System;

namespace Ozeki
{
    public class OzPDU_UCP_54_ResPositive : OzPDU_UCP_50_ResPositive
    {
        public OzPDU_UCP_54_ResPositive()
            : base()
        {
        }
        /// <summary>
        /// AdC "123" and SCTS "456" give "123:456"; a null or empty SCTS uses DateTime.Now
        /// formatted by getDateTimeAsStringDayFirst.
        /// </summary>
        public OzPDU_UCP_54_ResPositive(string trn, string mvp, string AdC, string SCTS)
            : base(trn, "54", "O", "O", mvp, string.IsNullOrEmpty(SCTS) ? AdC + ":" + OzPDU_UCP.getDateTimeAsStringDayFirst(DateTime.Now) : AdC + ":" + SCTS)
        {
        }
    }

    public class OzPDU_UCP_54_Operation_ModifyShortMessage : OzPDU_UCP_50_Operation
    {
        public OzPDU_UCP_54_Operation_ModifyShortMessage()
        {
        }
    }
}
