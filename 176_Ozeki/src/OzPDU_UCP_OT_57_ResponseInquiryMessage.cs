/*
 * Defines the type-57 positive response and the response-inquiry operation. The constructor builds
 * the presence table first, so an invalid messageType throws before the header is set; it then
 * sets MT and AdC. Only type "3" stores text, encoding msg into AMsg with one of two IRA encoders.
 * For types "2" and "4" msg is ignored, and the table marks NB and the text entry "-".
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzPDU_UCP_57_ResPositive : OzPDU_UCP_50_ResPositive
    {
        public OzPDU_UCP_57_ResPositive()
            : base()
        {
        }
        public OzPDU_UCP_57_ResPositive(string trn, string sm)
            : base(trn, "57", "-", "O", "", sm)
        {
        }
    }

    public class OzPDU_UCP_57_Operation_ResponseInquiryMessage : OzPDU_UCP_50_Operation
    {
        public OzPDU_UCP_57_Operation_ResponseInquiryMessage()
        {
        }
        /// <summary>
        /// msg is read only for type "3", so a null msg with type "2" or "4" passes through here.
        /// </summary>
        public OzPDU_UCP_57_Operation_ResponseInquiryMessage(string trn, string adC, string messageType, string msg, bool isGSM7bit)
        {
            createPresence(messageType);
            setPDUHeader(trn, "O", OT_RESPONSE_INQUIRY_MESSAGE);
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

        /// <summary>
        /// NB is "-" for every valid type, because the constructor never sets NB; HPLMN is added
        /// for each valid type.
        /// </summary>
        private void createPresence(string messageType)
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("AdC", "M");
            Presence.Add("MT", "M");
            if (messageType == "2")
            {
                Presence.Add("NB", "-");
                Presence.Add("NMsg", "-");
            }
            else if (messageType == "3")
            {
                Presence.Add("NB", "-");
                Presence.Add("AMsg", "O");
            }
            else if (messageType == "4")
            {
                Presence.Add("NB", "-");
                Presence.Add("TMsg", "-");
            }
            else throw new Exception("Invalid messageType");
            Presence.Add("HPLMN", "O");
            ignorePresence = false;
        }
    }
}
