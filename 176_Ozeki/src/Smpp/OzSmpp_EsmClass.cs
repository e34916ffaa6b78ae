/*
 * Maps the SMPP esm_class byte to four flags: SRI at bit 2, SRR at bit 3, UDHI at bit 6 and reply
 * path at bit 7. Setting Bytes decodes the first byte into both Value and the flags. Reading Bytes
 * rebuilds the byte from the flags unless the base marks it as encoded.
 */
using System;
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("ESM class")]
    [OzA_Description("ESM Class.Indicates Message Mode and Message Type.")]
    public class OzSmpp_EsmClass : OzSmpp_PDUField1Byte
    {
        public OzSMSA_TP_RP ReplyPath;
        public OzSMSA_TP_UDHI Udhi;
        public OzSMSA_TP_SRR Srr;
        public OzSMSA_TP_SRI Sri;


        public OzSmpp_EsmClass() {
            init();
        }
        public OzSmpp_EsmClass(byte value)
            : this() {
            Value = value;
        }

        /// <summary>
        /// The chained constructor creates all four flags; this one then replaces three of them and
        /// keeps the fresh Sri.
        /// </summary>
        public OzSmpp_EsmClass(OzSMSA_TP_RP replyPath, OzSMSA_TP_UDHI udhi, OzSMSA_TP_SRR srr)
            : this() {
            ReplyPath = replyPath;
            Udhi = udhi;
            Srr = srr;
        }

        void init() {
            ReplyPath = new OzSMSA_TP_RP();
            Udhi = new OzSMSA_TP_UDHI();
            Srr = new OzSMSA_TP_SRR();
            Sri = new OzSMSA_TP_SRI();
        }

        public override byte[] Bytes { get { return Encode(); } set { Decode(value[0]); } }

        public override byte[] Encode() {
            if (Encoded) return new byte[] { Value };
            // Bits 0, 1, 4 and 5 always come out as zero. Example: Udhi and Srr set gives 0x40 |
            // 0x08 = 0x48.
            return new byte[] { (byte)(CyneTraStrings.BoolToInt(Sri.BoolValue) << 2 | CyneTraStrings.BoolToInt(Srr.BoolValue) << 3 | CyneTraStrings.BoolToInt(Udhi.BoolValue) << 6 | CyneTraStrings.BoolToInt(ReplyPath.BoolValue) << 7) };
        }

        /// <summary>
        /// Example: 0xC4 sets Sri, Udhi and ReplyPath and clears Srr.
        /// </summary>
        private void Decode(byte B) {
            Value = B;
            Sri.BoolValue = CyneTraStrings.IntToBool((B & 0x04) >> 2);
            Srr.BoolValue = CyneTraStrings.IntToBool((B & 0x08) >> 3);
            Udhi.BoolValue = CyneTraStrings.IntToBool((B & 0x40) >> 6);
            ReplyPath.BoolValue = CyneTraStrings.IntToBool((B & 0x80) >> 7);
        }

        public override string GetDescription() {
            return "ESM class; SRI: " + Sri + " SRR: " + Srr + "; UDHI:" + Udhi + "; RP: " + ReplyPath;
        }
    }
}
