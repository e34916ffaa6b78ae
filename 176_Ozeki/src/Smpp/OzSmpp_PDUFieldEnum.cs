/*
 * Base for enum-valued fields: the numeric Value and the enum EValue are kept in step, each setter
 * updating the other, and PossibleValues names the enum type used to turn a number into EValue.
 * Subclasses supply Decode and may override Encode to change the width.
 */
using System;

namespace Ozeki.Smpp
{
    public abstract class OzSmpp_PDUFieldEnum : OzSmpp_PDUField
    {
        public Type PossibleValues;

        private UInt32 _value;
        private Enum _eValue;

        public abstract override bool Decode(byte[] pdu, ref int pos, ref string errorMessage);

        #region Properties
        public uint Value
        {
            get { return _value; }
            set {
                _value = value;
                // PossibleValues must be set before Value is assigned, since Enum.ToObject needs
                // the target enum type.
                EValue = (Enum)Enum.ToObject(PossibleValues, Value);
            }
        }

        public virtual bool BoolValue
        {
            get { return Value != 0; }
            set { Value = (UInt32)CyneTraStrings.BoolToInt(value); }
        }

        public Enum EValue {
            get { return _eValue; }
            set
            {
                _eValue = value;

                // Unboxes as uint when the enum's underlying type is UInt32 and as int otherwise.
                if (Enum.GetUnderlyingType(value.GetType()) == typeof(UInt32))
                {
                    _value = (UInt32)(object)value;
                }
                else
                {
                    _value = (UInt32)(int)(object)value;
                }
            }
        }
        #endregion

        public override byte[] Encode()
        {
            // Default width is two bytes.
            return OzSmpp_PDUField_Parser.EncodeInt(this._value, 2);
        }

        public override string ToString()
        {
            var ret = CyneTraStrings.ToHexString(Encode()) + " - " + EValue.ToString();

            string name = GetDescription();
            if (String.IsNullOrEmpty(name))
                return ret;

            return ret + " (" + name + ") \n";
        }

        protected OzSmpp_PDUFieldEnum() : base(){}
    }
}
