/*
 * Converts an object identifier between an int array, dotted text and BER content. Encoding packs
 * the first two arcs into one byte as 40*first+second and writes each later arc in base 128, with
 * the top bit set on all but its last byte. Decoding reverses this and sizes the array by counting
 * bytes whose top bit is clear. Text parsing splits on dots, and ToString joins the arcs with
 * dots.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace OzSnmpLibrary {
    public class SnmpOid : SnmpObject {
        protected byte Tag = SnmpUtil.SNMPOBJECTIDENTIFIER;
        protected int[] Digits;

        public SnmpOid() {
            Digits = new int[0];
        }

        public SnmpOid(byte[] enc) {
            ExtractFromBerEncoding(enc);
        }

        public SnmpOid(int[] digits) {
            Digits = digits;
        }

        public SnmpOid(string digitString) {
            ConvertDigitString(digitString);
        }

        public override object GetValue() {
            return Digits;
        }

        public override void SetValue(object o) {
            if (o is int[])
                Digits = (int[]) o;
            else if (o is int) {
                Digits = new int[1];
                for (var i = 0; i < Digits.Length; i++) {
                    Digits[i] = (int) o;
                }
            } else if (o is string)
                ConvertDigitString((string) o);
            else throw new Exception();
        }

        public override byte[] GetBerEncoding() {
            var encoding = new List<byte>();

            var encodingArray = EncodeArray();
            var length = SnmpUtil.EncodeLength(encodingArray.Length);

            encoding.Add(Tag);
            encoding.AddRange(length);
            encoding.AddRange(encodingArray);

            return encoding.ToArray();
        }

        private byte[] EncodeArray() {
            var encoding = new List<byte>();

            var length = Digits.Length;
            if (length >= 2)
                encoding.Add((byte) (40*Digits[0] + Digits[1]));
            else if (length == 1)
                encoding.Add((byte) (40*Digits[0]));

            for (var i = 2; i < length; i++) {
                var englishValue = EncodeValue(Digits[i]);
                encoding.AddRange(englishValue);
            }

            return encoding.ToArray();
        }

        /// <summary>
        /// Base 128, big-endian, with continuation bits. 300 needs two groups: the last is 300%128
        /// = 44 (0x2C) and the first is 2+128 = 130 (0x82), giving 82 2C.
        /// </summary>
        private static IEnumerable<byte> EncodeValue(int v) {
            var i = 0;
            var x = v;

            // Counts the base-128 groups; the do loop gives zero one group.
            do {
                i++;
                x /= 128;
            } while (x > 0);

            var encoding = new byte[i];
            encoding[i - 1] = (byte) (v%128);
            v /= 128;

            for (var j = i - 2; j >= 0; j--) {
                encoding[j] = (byte) (v%128 + 128);
                v /= 128;
            }

            return encoding;
        }

        public override string ToString() {
            var sb = new StringBuilder();
            if (Digits.Length != 0) {
                sb.Append(Digits[0]);
                for (var i = 1; i < Digits.Length; i++)
                    sb.Append("." + Digits[i]);
            }
            return sb.ToString();
        }

        private void ConvertDigitString(string digitString) {
            // Each dot-separated piece must parse as an int. An empty string, or a leading,
            // trailing or doubled dot, leaves an empty piece and int.Parse throws FormatException.
            var digits = digitString.Split('.');
            Digits = new int[digits.Length];
            for (var i = 0; i < digits.Length; i++)
                Digits[i] = int.Parse(digits[i]);
        }

        private void ExtractFromBerEncoding(byte[] enc) {
            var length = 0;
            // Every subidentifier ends with a byte whose top bit is clear, so this counts
            // subidentifiers. The first one expands into two arcs, hence length+1 digits.
            for (var i = 0; i < enc.Length; i++)
                if ((enc[i] & 0x80) == 0)
                    length++;
            if (length > 0) {
                Digits = new int[length + 1];
                var i = -1;
                var v = 0;

                do {
                    i++;
                    v = v*0x80 + (enc[i] & 0x7f);
                } while ((enc[i] & 0x80) > 0);

                // For content 2B 06 01 the first value is 43, giving 43/40 = 1 and 43%40 = 3, then
                // 6 and 1: 1.3.6.1.
                Digits[0] = v/40;
                Digits[1] = v%40;

                for (var j = 2; j < length + 1; j++) {
                    v = 0;

                    do {
                        i++;
                        v = v*0x80 + (enc[i] & 0x7f);
                    } while ((enc[i] & 0x80) > 0);
                    Digits[j] = v;
                }
            } else {
                Digits = new int[0];
            }
        }
    }
}
