/*
 * Holds the type-of-number byte and converts it to and from the OzSMSA_TON message object.
 */
using System;
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("TON")]
    public class OzSmpp_TON : OzSmpp_PDUFieldEnum1Byte
    {
        public new OzSMSA_TON.TonName EValue {
            get {
                return (OzSMSA_TON.TonName)base.EValue;
            }
            set {
                base.EValue = value;
            }
        }

        public OzSmpp_TON() {
            PossibleValues = typeof(OzSMSA_TON.TonName);
        }

        /// <summary>
        /// Both value constructors chain to the parameterless one, so PossibleValues is always set
        /// first.
        /// </summary>
        public OzSmpp_TON(byte value) : this() {
            Value = value;
        }

        public OzSmpp_TON(OzSMSA_TON.TonName name) :this() {
            EValue = name;
        }

        public override string GetDescription() {
            return "Type of Number (TON) for ESME address(es) served via this SMPP receiver session.";
        }

        public override OzMsgA ToMsgA() {
            return new OzSMSA_TON(Value);
        }

        public override void FromMsgA(OzMsgA smsa) {
            // An argument that is not an OzSMSA_TON leaves n null, so reading n.EValue throws
            // NullReferenceException.
            OzSMSA_TON n = smsa as OzSMSA_TON;
            base.EValue = n.EValue;
        }
    }
}
