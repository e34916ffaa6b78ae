/*
 * Builds a UCP 31 alert operation carrying AdC and PID, both marked mandatory. The parameterless
 * constructor gives only an empty Presence map.
 */
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki
{
    public class OzPDU_UCP_OT_31_SMTAlert : OzPDU_UCP_30_Operation
    {
        #region PDU Generation
        public OzPDU_UCP_OT_31_SMTAlert()
        {
            Presence = new Dictionary<string, string>();
        }
        public OzPDU_UCP_OT_31_SMTAlert(string trn, string adC, string pID)
        {
            Presence = new Dictionary<string, string>();
            // message: O31/O/(LEN)/AdC/PID
            setPDUHeader(trn, "O", OT_SMT_ALERT_OPERATION);

            AdC = adC;
            // PID is stored as given; the four-character limit and the zero padding apply only
            // when it is read.
            PID = pID;


            Presence.Add("AdC", "M");
            Presence.Add("PID", "M");

            ignorePresence = false;
        }
        #endregion PDU Generation
    }
}
