/*
 * Holds the numbering plan indicator byte and converts it to and from the OzSMSA_NPI message
 * object.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("NPI")]
    public class OzSmpp_NPI : OzSmpp_PDUFieldEnum1Byte
    {
        public new OzSMSA_NPI.NpiName EValue {
            get {
                return (OzSMSA_NPI.NpiName)base.EValue;
            }
            set {
                base.EValue = value;
            }
        }


        public OzSmpp_NPI() {
            PossibleValues = typeof(OzSMSA_NPI.NpiName);
        }

        /// <summary>
        /// Both value constructors chain to the parameterless one, so PossibleValues is always set
        /// before the value.
        /// </summary>
        public OzSmpp_NPI(byte value)
            : this() {
            Value = value;
        }

        public OzSmpp_NPI(OzSMSA_NPI.NpiName name)
            : this() {
            EValue = name;
        }

        public override string GetDescription() {
            return "Numbering Plan Indicator (NPI) for ESME address(es) served via this SMPP receiver session.";
        }

        public override OzMsgA ToMsgA() {
            // Passes the raw Value across rather than the enum.
            return new OzSMSA_NPI(Value);
        }

        public override void FromMsgA(OzMsgA smsa) {
            // An argument that is not an OzSMSA_NPI leaves n null, so reading n.EValue throws
            // NullReferenceException.
            OzSMSA_NPI n = smsa as OzSMSA_NPI;
            base.EValue = n.EValue;
        }

    }
}
