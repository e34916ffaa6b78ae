/*
 * Provides the positive response for type 53 and the type-53 delivery notification operation. The
 * notification constructor sets the header and every field first and builds the presence table
 * last, based on messageType and on whether msg is empty. Type "3" encodes the text into AMsg with
 * one of two IRA encoders, "4" encodes it into TMsg and sets NB to eight bits per character, and
 * "2" stores no text. OAdC is overridden to use a 22-character limit, checked through
 * handleLengthError.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzPDU_UCP_53_ResPositive : OzPDU_UCP_50_ResPositive
    {
        public OzPDU_UCP_53_ResPositive()
            : base()
        {
        }
        public OzPDU_UCP_53_ResPositive(string trn, string sm)
            : base(trn, "53", "-", "O", "", sm)
        {
        }
    }

    public class OzPDU_UCP_OT_53_DeliveryNotification : OzPDU_UCP_50_Operation
    {
        /// <summary>
        /// Builds the presence table for message type "3" with text, because no message type is
        /// known yet.
        /// </summary>
        public OzPDU_UCP_OT_53_DeliveryNotification()
        {
            setPresence("3", true);
        }

        public OzPDU_UCP_OT_53_DeliveryNotification(string trn, string adC, string oAdC, string sCTS, string dst, string rsn, string dSCTS, string messageType, string msg, bool isGSM7bit)
        {
            // Unlike the type-51 submit, this constructor builds the table after the fields, so an
            // invalid messageType throws only after the header and fields are already set.
            setPDUHeader(trn, "O", OT_DELIVER_NOTIFICATION);
            // setting pdu contents
            MT = messageType;
            AdC = adC;
            OAdC = oAdC;
            SCTS = sCTS;
            Dst = dst;
            Rsn = rsn;
            DSCTS = dSCTS;
            if (messageType == "3")
            {
                if (isGSM7bit)
                    AMsg = (OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(msg));
                else
                    AMsg = (OzPDU_UCP_IRAEncoder.EncodeToIRA(msg));
            }
            else if (messageType == "4")
            {
                // For example, a 5-character msg gives NB "40".
                NB = (msg.Length * 8).ToString();
                TMsg = OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(msg);
            }
            // msg.Length is read for every type, so msg must not be null even for type "2".
            setPresence(messageType, msg.Length > 0);
        }

        /// <summary>
        /// messageTextPresent matters only for type "4"; types "2" and "3" get fixed markers.
        /// </summary>
        private void setPresence(string messageType, bool messageTextPresent)
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("AdC", "M");
            Presence.Add("OAdC", "M");
            Presence.Add("RPID", "O");
            // The four status entries are "M" here, whereas the type-51 submit table marks them
            // "-".
            Presence.Add("SCTS", "M");
            Presence.Add("Dst", "M");
            Presence.Add("Rsn", "M");
            Presence.Add("DSCTS", "M");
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
                if (messageTextPresent)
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
            Presence.Add("MMS", "O");
            Presence.Add("HPLMN", "O");
            Presence.Add("XSer", "O");
            Presence.Add("RES4", "-");
            Presence.Add("RES5", "-");
            ignorePresence = false;
        }

        /// <summary>
        /// OAdC - Originator address
        /// </summary>
        public override string OAdC
        {
            // Instead of throwing directly, this passes the limit 22 and the field by reference to
            // handleLengthError, so _OAdC may be changed before it is returned.
            get { if (getMember(_OAdC, "OAdC") == "") return ""; handleLengthError("OAdC", 22, ref _OAdC); return _OAdC; }
            set { _OAdC = value; }
        }
    }
}
