/*
 * Builds an outgoing UCP 52 delivery operation. The three-argument constructor fills Presence for
 * the message type and length and writes the header. The full constructor chains to it, then sets
 * MT, the addresses, the SCTS timestamp and the message field for the type. Because createPresence
 * runs first and throws for any type other than "2", "3" or "4", an invalid type fails before any
 * field is set.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki
{
    public class OzPDU_UCP_OT_52_DeliveryShortMessage : OzPDU_UCP_50_Operation
    {
        #region PDU Generation
        public OzPDU_UCP_OT_52_DeliveryShortMessage()
        {

        }

        public OzPDU_UCP_OT_52_DeliveryShortMessage(string trn, string messageType, int msgLength)
        {
            createPresence(messageType, msgLength);

            setPDUHeader(trn, "O", OT_DELIVER_SHORT_MESSAGE);
        }
        
        public OzPDU_UCP_OT_52_DeliveryShortMessage(string trn, string adC, string oAdC, DateTime timeStamp, string messageType, string msg, bool isGSM7bit, int msgLength)
            : this(trn, messageType, msgLength)
        {
            MT = messageType;
            AdC = adC;
            OAdC = oAdC;

            // DateTime.MinValue stands for "no timestamp given" and is replaced by the current
            // time.
            if (timeStamp == DateTime.MinValue)
                SCTS = OzPDU_UCP.getDateTimeAsStringDayFirst(DateTime.Now);
            else
                SCTS = OzPDU_UCP.getDateTimeAsStringDayFirst(timeStamp);

            if (messageType == "2")
            {
                // Unlike the call-input operation, type "2" text is stored here without a numeric
                // check.
                NMsg = msg;
            }
            else if (messageType == "3")
            {
                if (isGSM7bit)
                    AMsg = OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(msg);
                else
                    AMsg = OzPDU_UCP_IRAEncoder.EncodeToIRA(msg);
            }
            else if (messageType == "4")
            {
                // NB counts bits at eight per character: a 5-character msg gives "40".
                NB = (msg.Length * 8).ToString();
                TMsg = OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(msg);
            }
        }

        private void createPresence(string messageType, int msgLength)
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("AdC", "M");
            Presence.Add("OAdC", "M");
            Presence.Add("RPID", "O");
            Presence.Add("SCTS", "M");
            Presence.Add("MT", "M");

            if (messageType == "2")
            {
                Presence.Add("NB", "-");
                Presence.Add("NMsg", "O");
            }
            else if (messageType == "3")
            {
                Presence.Add("NB", "-");
                Presence.Add("AMsg", "O");
            }
            else if (messageType == "4")
            {
                // The presence of NB and TMsg depends on msgLength, not on msg. With msgLength 0
                // they are marked "-", yet the full constructor still sets both for type "4".
                if (msgLength > 0)
                {
                    Presence.Add("NB", "M");
                    Presence.Add("TMsg", "M");
                }
                else
                {
                    Presence.Add("NB", "-");
                    Presence.Add("TMsg", "-");
                }
            }
            else
            {
                throw new Exception("Invalid messageType");
            }

            // These entries are added for every valid type, after the type-specific ones.
            Presence.Add("MMS", "O");
            Presence.Add("DCs", "O");
            Presence.Add("MCLs", "O");
            Presence.Add("RPI", "O");
            Presence.Add("HPLMN", "O");
            Presence.Add("XSer", "O");

            ignorePresence = false;
        }
        #endregion PDU Generation
    }
}
