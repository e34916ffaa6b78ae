/*
 * Defines the type-55 positive response and the inquiry operation. The three-argument constructor
 * builds a five-entry presence table of address fields only, with no message type or text, then
 * sets the header, AdC and OAdC.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzPDU_UCP_55_ResPositive : OzPDU_UCP_50_ResPositive
    {
        public OzPDU_UCP_55_ResPositive()
            : base()
        {
        }
        public OzPDU_UCP_55_ResPositive(string trn, string sm)
            : base(trn, "55", "-", "O", "", sm)
        {
        }
    }

    public class OzPDU_UCP_55_Operation_InquiryMessage : OzPDU_UCP_50_Operation
    {
        /// <summary>
        /// Sets no presence table, header or fields.
        /// </summary>
        public OzPDU_UCP_55_Operation_InquiryMessage()
        {
        }
        public OzPDU_UCP_55_Operation_InquiryMessage(string trn, string adC, string oAdC)
        {
            createPresence();
            setPDUHeader(trn, "O", OT_INQUIRY_MESSAGE);
            // setting pdu contents
            AdC = adC;
            OAdC = oAdC;
        }

        /// <summary>
        /// Has no message-type branch, so building this table never throws on input.
        /// </summary>
        private void createPresence()
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("AdC", "M");
            Presence.Add("OAdC", "M");
            Presence.Add("AC", "O");
            Presence.Add("OTOA", "O");
            Presence.Add("HPLMN", "O");
            ignorePresence = false;
        }
    }
}
