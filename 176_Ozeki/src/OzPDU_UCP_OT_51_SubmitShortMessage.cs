/*
 * Builds a type-51 submit operation. A constructor or a direct call to init first builds the field
 * presence table for the chosen message type, then sets the header and the address and message
 * fields. The message type decides which text field is filled: "2" stores msg unchanged as NMsg,
 * "3" encodes it into AMsg, and "4" encodes it into TMsg and sets NB to its bit count. Any other
 * type throws from createPresence before the header or any field is set.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzPDU_UCP_OT_51_SubmitShortMessage : OzPDU_UCP_50_Operation
    {
        /// <summary>
        /// Starts with an empty presence table and sets no header or fields; ignorePresence keeps
        /// whatever value the base gives it.
        /// </summary>
        public OzPDU_UCP_OT_51_SubmitShortMessage()
        {
            Presence = new Dictionary<string, string>();
        }

        /// <param name="trn"></param>
        /// <param name="adC">destination address</param>
        /// <param name="oAdC">source address</param>
        /// <param name="messageType">2=NMsg, 3=AMsg, 4=TMsg</param>
        /// <param name="msg">Hex string (NMsg) / string (AMsg) / string (TMsg)</param>
        public OzPDU_UCP_OT_51_SubmitShortMessage(string trn, string adC, string oAdC, string messageType, string msg, bool isGSM7bit)
        {
            init(trn, adC, oAdC, messageType, msg, isGSM7bit);
        }

        /// <summary>
        /// Can be called again on an existing object, because createPresence replaces the table
        /// instead of adding to the old one, whose keys would make Add throw on duplicates.
        /// </summary>
        public void init(string trn, string adC, string oAdC, string messageType, string msg, bool isGSM7bit)
        {
            // Runs first so that an invalid messageType throws before any header or field is
            // changed.
            createPresence(messageType, msg);
            setPDUHeader(trn, "O", OT_SUBMIT_SHORT_MESSAGE);
            // setting pdu contents
            MT = messageType;
            AdC = adC;
            OAdC = oAdC;
            if (messageType == "2")
            {
                NMsg = msg;
            }
            else if (messageType == "3")
            {
                // isGSM7bit picks EncodeStringDataToIRA; otherwise EncodeToIRA encodes the text.
                if (isGSM7bit)
                    AMsg = (OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(msg));
                else
                    AMsg = (OzPDU_UCP_IRAEncoder.EncodeToIRA(msg));
            }
            else if (messageType == "4")
            {
                // NB counts eight bits per character of the unencoded msg, so a 5-character msg
                // gives "40".
                NB = (msg.Length * 8).ToString();
                TMsg = OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(msg);
            }
        }

        /// <summary>
        /// Maps each field name to a marker "M", "O" or "-". Only NB and the message-text entry
        /// depend on messageType, and every other entry is fixed.
        /// </summary>
        private void createPresence(string messageType, string msg)
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("AdC", "M");
            Presence.Add("OAdC", "M");
            Presence.Add("AC", "O");
            Presence.Add("NRq", "O");
            Presence.Add("NAdC", "O");
            Presence.Add("NT", "O");
            Presence.Add("NPID", "O");
            Presence.Add("LRq", "O");
            Presence.Add("LRAd", "O");
            Presence.Add("LPID", "O");
            Presence.Add("DD", "O");
            Presence.Add("DDT", "O");
            Presence.Add("VP", "O");
            Presence.Add("RPID", "O");
            Presence.Add("SCTS", "-");
            Presence.Add("Dst", "-");
            Presence.Add("Rsn", "-");
            Presence.Add("DSCTS", "-");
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
                // Only a non-empty text marks NB and TMsg "M"; an empty one marks both "-".
                if (msg.Length > 0)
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
            else throw new Exception("Invalid messageType");
            // The entries from here on are added for every valid message type.
            Presence.Add("MMS", "O");
            Presence.Add("PR", "O");
            Presence.Add("DCs", "-");
            Presence.Add("MCLs", "O");
            Presence.Add("RPI", "O");
            Presence.Add("CPg", "-");
            Presence.Add("RPLy", "-");
            Presence.Add("OTOA", "O");
            Presence.Add("HPLMN", "-");
            Presence.Add("XSer", "O");
            Presence.Add("RES4", "-");
            Presence.Add("RES5", "-");
            // Reached only when no Add threw, so on an invalid type ignorePresence keeps its
            // previous value.
            ignorePresence = false;
        }
    }
}
