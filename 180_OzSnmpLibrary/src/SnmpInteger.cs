/*
 * Holds a 32-bit signed value and converts it to and from BER integer content. Encoding always
 * writes four big-endian content bytes. Decoding accepts content of any length, sign-extends short
 * input and keeps only the last four bytes of longer input. SnmpTimeTicks reuses both and changes
 * only Tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace OzSnmpLibrary {
    public class SnmpInteger : SnmpObject {
        protected byte Tag = SnmpUtil.SNMPINTEGER;
        protected int Value;

        public SnmpInteger() {
            Value = 0;
        }

        public SnmpInteger(int value) {
            Value = value;
        }

        public SnmpInteger(byte[] enc) {
            ExtractValueFromBerEncoding(enc);
        }

        public override object GetValue() {
            return Value;
        }

        public override void SetValue(object newValue) {
            // Unboxes directly, so anything other than a boxed int throws InvalidCastException.
            Value = (int) newValue;
        }

        public override byte[] GetBerEncoding() {
            // Always four content bytes, even for small values: 0x2C3D encodes as 02 04 00 00 2C
            // 3D.
            var vBytes = BitConverter.GetBytes(Value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(vBytes);
            var length = SnmpUtil.EncodeLength(vBytes.Length);
            var encoding = new List<byte>(new[] {Tag});
            encoding.AddRange(length);
            encoding.AddRange(vBytes);

            return encoding.ToArray();
        }

        public override string ToString() {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        private void ExtractValueFromBerEncoding(byte[] enc) {
            var vEnc = new byte[4];
            // Prefills with 0xFF when the first content byte has its top bit set, so negative
            // short values sign-extend: FF 38 becomes FF FF FF 38, which is -200. Empty content
            // leaves zero.
            if (enc.Length > 0 && (enc[0] & 0x80) != 0)
                for (var i = 0; i < 4; i++)
                    vEnc[i] = 0xFF;
            // Right-aligns the last four bytes or fewer into vEnc; any earlier bytes are dropped,
            // so only the low 32 bits are kept.
            for (var i = Math.Max(0, enc.Length - 4); i < enc.Length; i++)
                vEnc[4 - enc.Length + i] = enc[i];
            if (BitConverter.IsLittleEndian)
                Array.Reverse(vEnc);

            Value = BitConverter.ToInt32(vEnc, 0);
        }
    }
}
