/*
 * Keeps the SMPP priority_flag as a single byte and computes EValue from it. Bytes 0–3 map to Bulk
 * through VeryUrgent, and anything higher reads as Other. Encode and Bytes emit the stored byte as
 * is.
 */
using System;
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Priority flag")]
    public class OzSmpp_PriorityFlag : OzSmpp_PDUFieldEnum1Byte
    {
        public enum FlagType {
            [OzA_NiceTypeName("Bulk")]
            Bulk = 0,
            
            [OzA_NiceTypeName("Normal")]
            Normal = 1,
            
            [OzA_NiceTypeName("Urgent")]
            Urgent = 2,
            
            [OzA_NiceTypeName("Very Urgent")]
            VeryUrgent = 3,
        
            Other = 0xFF
        }

        /// <summary>
        /// These hide the base members; Value reads and writes the base class's Value, and EValue follows it.
        /// </summary>
        public new FlagType EValue {
            get { return Value > 3 ? FlagType.Other : (FlagType)Value; }
            // Assigning Other is ignored, so the byte cannot be set to 0xFF through EValue.
            set { if (value != FlagType.Other) Value = (byte)value; }
        }

        public new byte Value { get { return (byte)base.Value; } set { base.Value = value; } }
        
        public override byte[] Bytes { get { return new byte[] { Value }; } }

        public OzSmpp_PriorityFlag() {
            PossibleValues = typeof(FlagType);
            // Starts at Normal, which is the byte 1.
            EValue = FlagType.Normal;
            Value = 1;
        }
        public OzSmpp_PriorityFlag(byte value) : this(){
            Value = value;
            // For bytes above 3 the EValue assignment does nothing, so the raw byte is kept.
            // Example: 7 encodes as 7 and reads back as Other.
            if(Value >3) {
                EValue = FlagType.Other;
            } else
                EValue = (FlagType)System.Enum.ToObject(PossibleValues, Value);
        }

        /// <summary>
        /// Other casts to 0xFF, so this stores the byte 255.
        /// </summary>
        public OzSmpp_PriorityFlag(FlagType name) : this((byte)name) { }

        public override byte[] Encode() {
            return new byte[] { Value };
        }

        public override string GetDescription() {
            return "Designates the priority level of the message ";
        }
    }
}
