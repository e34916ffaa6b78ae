/*
 * Holds the GSM protocol identifier byte, re-typed as a PidName, and copies it to and from
 * OzSMSA_TP_PID.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("PID")]
    public class OzSmpp_ProtocolID : OzSmpp_PDUFieldEnum1Byte
    {
        public new OzSMSA_TP_PID.PidName EValue {
            get { return (OzSMSA_TP_PID.PidName)base.EValue; }
            set { base.EValue = value; }
        }

        public OzSmpp_ProtocolID() {
            PossibleValues = typeof(OzSMSA_TP_PID.PidName);
        }

        /// <summary>
        /// Only the parameterless constructor assigns PossibleValues.
        /// </summary>
        public OzSmpp_ProtocolID(byte value) { Value = value; }
        public OzSmpp_ProtocolID(OzSMSA_TP_PID.PidName name) { EValue = name; }

        public override string GetDescription() {
            return "Protocol ID. Set according to GSM 03.40 [GSM 03.40].";
        }

        public override void FromMsgA(OzMsgA smsa) {
            // The direct cast throws InvalidCastException for any other message type.
            OzSMSA_TP_PID pid = (OzSMSA_TP_PID)smsa;
            Value = pid.Value;
        }

        public override OzMsgA ToMsgA() {
            return new OzSMSA_TP_PID() {
                Value = (byte)Value
            };
        }
    }
}
