/*
 * Builds the positive (ACK) response to a UCP 01 call-input operation. Both constructors start
 * with an empty Presence map and call init. init writes the header as a response "R", marks ACK
 * mandatory and SM optional, and sets ACK to "A". The first constructor composes SM as
 * AdC:timestamp.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki
{
    public class OzPDU_UCP_01_Call_Input_ResPositive : OzPDU_UCP_01_ResPositive
    {
        public OzPDU_UCP_01_Call_Input_ResPositive(string trn, string AdC, string SCTS)
        {
            Presence = new Dictionary<string, string>();
            string timeStamp;
            // When SCTS is empty, the current time in day-first form is used instead.
            if (!string.IsNullOrEmpty(SCTS))
                timeStamp = SCTS;
            else
                timeStamp = OzPDU_UCP.getDateTimeAsStringDayFirst(DateTime.Now);
            // For example, AdC "3620123" and SCTS "0101121200" give SM "3620123:0101121200".
            init(trn, AdC + ":" + timeStamp);
        }
        public OzPDU_UCP_01_Call_Input_ResPositive(string trn, string value_SM)
        {
            Presence = new Dictionary<string, string>();
            init(trn, value_SM);
        }

        private void init(string trn, string value_SM)
        {
            setPDUHeader(trn, "R", OT_LEGACY_CALL_INPUT);

            // message: O01/R/00002/O01/ACK/A/SM/(AdC):(SCTS)
            Presence.Add("ACK", "M");
            Presence.Add("SM", "O");
            ignorePresence = false;

            ACK = "A";
            // An empty value_SM leaves SM unset rather than setting it to "".
            if (!string.IsNullOrEmpty(value_SM))
                SM = value_SM;

        }
    }
}
