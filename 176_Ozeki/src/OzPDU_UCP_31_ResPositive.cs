/*
 * Builds the positive response to a UCP 31 alert operation. It uses the same ACK/SM layout as the
 * 01 response but puts the alert operation type in the header. The parameterless constructor
 * leaves the header and Presence unset.
 */
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Libs;

namespace Ozeki
{
    public class OzPDU_UCP_31_ResPositive : OzPDU_UCP_30_ResPositive
    {
        #region PDU Generation
        public OzPDU_UCP_31_ResPositive()
        {

        }
        public OzPDU_UCP_31_ResPositive(string trn, string value_SM)
        {
            setPDUHeader(trn, "R", OT_SMT_ALERT_OPERATION);

            // message: O01/R/00002/O01/ACK/A/SM/(AdC):(SCTS)
            Presence = new Dictionary<string, string>();
            Presence.Add("ACK", "M");
            Presence.Add("SM", "O");
            ignorePresence = false;

            ACK = "A";
            // An empty value_SM leaves SM unset.
            if (!string.IsNullOrEmpty(value_SM))
                SM = value_SM;
        }
        #endregion PDU Generation
    }
}
