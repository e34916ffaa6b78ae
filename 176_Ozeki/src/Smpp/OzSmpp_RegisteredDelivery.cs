/*
 * Holds the SMPP registered_delivery byte in two forms: the raw Value and a separate
 * RegisteredDeliveryType in its own auto-property, so every setter here updates both. parse maps
 * only single-bit values to a named type. Conversion to and from TP-SRR reduces it to a yes/no
 * receipt request.
 */
using System;
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Registered delivery")]
    public class OzSmpp_RegisteredDelivery : OzSmpp_PDUFieldEnum1Byte
    {
        public enum RegisteredDeliveryType
        {
            None = 0x00,
            DeliveryReceipt = 0x01,
            DeliveryReceiptFailure = 0x02,
            DeliveryAcknoledgement = 0x04,
            ManualAcknoledgement = 0x08,
            IntermediateNotification = 0x10,
        }

        /// <summary>
        /// Hides the base EValue with an independent store, so changing the base Value alone does
        /// not update it.
        /// </summary>
        public new RegisteredDeliveryType EValue { get; set; }

        /// <summary>
        /// True only for exactly DeliveryReceipt; DeliveryReceiptFailure or any other type reads as
        /// false.
        /// </summary>
        public override Boolean BoolValue { //simplifed access
            get {
                return (EValue == RegisteredDeliveryType.DeliveryReceipt);
            }

            set {
                EValue = value ? RegisteredDeliveryType.DeliveryReceipt : RegisteredDeliveryType.None;
                Value = (byte)EValue;
            }
        }

        public OzSmpp_RegisteredDelivery() {
            PossibleValues = typeof(RegisteredDeliveryType);
        }

        public OzSmpp_RegisteredDelivery(byte value) : this() {
            parse(value);
        }

        /// <summary>
        /// Combined or unknown bytes such as 0x03 or 0x11 set EValue to None but still keep the raw
        /// byte in Value.
        /// </summary>
        void parse(byte value) {
            try {
                switch (value) {
                    case 0x00: {
                        EValue = RegisteredDeliveryType.None;
                        break;
                    }

                    case 0x01: {
                        EValue = RegisteredDeliveryType.DeliveryReceipt;
                        break;
                    }

                    case 0x02: {
                        EValue = RegisteredDeliveryType.DeliveryReceiptFailure;
                        break;
                    }

                    case 0x04: {
                        EValue = RegisteredDeliveryType.DeliveryAcknoledgement;
                        break;
                    }

                    case 0x08: {
                        EValue = RegisteredDeliveryType.ManualAcknoledgement;
                        break;
                    }

                    case 0x10: {
                        EValue = RegisteredDeliveryType.IntermediateNotification;
                        break;
                    }
                    default: {
                        EValue = RegisteredDeliveryType.None;
                        break;
                    }
                }
                Value = value;
            } catch {
                EValue = RegisteredDeliveryType.None;
                Value = 0;
            }
        }

        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage) {
            // parse reads the byte at pos without moving it, and the base decode then starts from
            // the same pos. If pos is past the end, only the base decode runs.
            if (pos < pdu.Length)
                parse(pdu[pos]);
            return base.Decode(pdu, ref pos, ref errorMessage);
        }

        /// <summary>
        /// Goes through parse, so the name and the byte start out matching.
        /// </summary>
        public OzSmpp_RegisteredDelivery(RegisteredDeliveryType name) : this((byte)name) { }

        public override OzMsgA ToMsgA() {
            // Where it was used (Submit_sm) EValue is required
            // to decode from bytes, otherwise it will be not defined
            if (EValue == RegisteredDeliveryType.None)
                return new OzSMSA_TP_SRR { BoolValue = false };
            // Every type other than None, for example DeliveryReceiptFailure, becomes an SRR of
            // true.
            return new OzSMSA_TP_SRR { BoolValue = true };
        }

        public override void FromMsgA(OzMsgA smsa) {
            OzSMSA_TP_SRR srr = smsa as OzSMSA_TP_SRR;
            // Input that is not a TP-SRR leaves both values unchanged.
            if (srr != null) {
                if (srr.BoolValue) {
                    EValue = RegisteredDeliveryType.DeliveryReceipt;
                    Value = 1;
                } else {
                    EValue = RegisteredDeliveryType.None;
                    Value = 0;
                }
            }
        }

        public override string GetDescription() {
            return "Indicator to signify if a MC delivery receipt or an SME acknowledgement is required.";
        }
    }

}
