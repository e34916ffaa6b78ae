/*
 * Builds an outgoing UCP 01 call-input operation. The constructor first fills Presence for the
 * given MT, then writes the header as an operation "O", sets AdC and MT, and stores the message.
 * MT "2" requires a numeric text and stores it in NMsg; MT "3" IRA-encodes the text into AMsg; any
 * other MT throws.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki
{
    public class OzPDU_UCP_01_Operation_Call_Input : OzPDU_UCP_01_Operation
    {
        public OzPDU_UCP_01_Operation_Call_Input(string trn, string adC, string mT, string msg, bool isGSM7bit)
        {
            createPresence(mT);

            setPDUHeader(trn, "O", OT_LEGACY_CALL_INPUT);

            AdC = adC;
            MT = mT;
            if (mT == "2")
            {
                // Numeric messages are checked here, when the operation is built, not later in the
                // NMsg getter.
                if (!OzPDU_UCP.isNumeric(msg))
                    throw new Exception("msg is not numeric");
                NMsg = msg;
            }
            else if (mT == "3")
            {
                // isGSM7bit selects which of the two IRA encoders turns msg into AMsg.
                if (isGSM7bit)
                    AMsg = OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(msg);
                else
                    AMsg = OzPDU_UCP_IRAEncoder.EncodeToIRA(msg);
            }
            else
            {
                throw new Exception("Invalid MT");
            }
        }

        private void createPresence(string mT)
        {
            Presence = new Dictionary<string, string>();

            // message: O01/O/(LEN)/AdC/OAdC/AC/MT/NMsg/AMsg
            Presence.Add("AdC", "M");
            Presence.Add("OAdC", "O");
            Presence.Add("AC", "O");
            Presence.Add("MT", "M");

            // For any MT other than "2" or "3", no message entries are added; the constructor then
            // throws anyway once it reaches the MT check.
            if (mT == "2")
            {
                Presence.Add("NMsg", "O");
                Presence.Add("AMsg", "-");
            }
            else if (mT == "3")
            {
                Presence.Add("NMsg", "-");
                Presence.Add("AMsg", "O");
            }

            ignorePresence = false;
        }

    }
}
