/*
 * Defines the type-58 positive response and the response-delete operation. As with type 57, the
 * constructor builds the presence table before the header, so an invalid messageType throws first,
 * and only type "3" stores text, in AMsg. Here types "2" and "4" add no NB or text entries to the
 * table at all.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzPDU_UCP_58_ResPositive : OzPDU_UCP_50_ResPositive
    {
        public OzPDU_UCP_58_ResPositive()
            : base()
        {
        }
        public OzPDU_UCP_58_ResPositive(string trn, string sm)
            : base(trn, "58", "-", "O", "", sm)
        {
        }
    }

    public class OzPDU_UCP_58_Operation_ResponseDeleteMessage : OzPDU_UCP_50_Operation
    {
        public OzPDU_UCP_58_Operation_ResponseDeleteMessage()
        {
        }
        /// <summary>
        /// isGSM7bit picks EncodeStringDataToIRA for type "3"; otherwise EncodeToIRA is used.
        /// </summary>
        public OzPDU_UCP_58_Operation_ResponseDeleteMessage(string trn, string adC, string messageType, string msg, bool isGSM7bit)
        {
            createPresence(messageType);
            setPDUHeader(trn, "O", OT_RESPONSE_DELETE_MESSAGE);
            // setting pdu contents
            MT = messageType;
            AdC = adC;
            if (messageType == "3")
            {
                if (isGSM7bit)
                    AMsg = (OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(msg));
                else
                    AMsg = (OzPDU_UCP_IRAEncoder.EncodeToIRA(msg));
            }
        }

        private void createPresence(string messageType)
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("AdC", "M");
            Presence.Add("MT", "M");
            // These empty branches still accept types "2" and "4", so those types reach the shared
            // entries instead of the throw.
            if (messageType == "2")
            {
            }
            else if (messageType == "3")
            {
                Presence.Add("NB", "-");
                Presence.Add("AMsg", "O");
            }
            else if (messageType == "4")
            {
            }
            else throw new Exception("Invalid messageType");
            // MMS and HPLMN are added for each valid type.
            Presence.Add("MMS", "O");
            Presence.Add("HPLMN", "O");
            ignorePresence = false;
        }
    }
}
