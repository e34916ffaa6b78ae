/*
 * Holds raw bytes for a BER octet string and is the base of SnmpIpAddress. Strings go in and come
 * out through ASCII, so characters outside ASCII become '?'. Decoding just copies the content
 * bytes, and encoding prefixes the tag and length.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace OzSnmpLibrary {
    public class SnmpOctetString : SnmpObject {
        protected byte Tag = SnmpUtil.SNMPOCTETSTRING;
        protected byte[] Data;

        public SnmpOctetString() {
            Data = new byte[0];
        }

        public SnmpOctetString(byte[] enc) {
            ExtractFromBerEncoding(enc);
        }

        public SnmpOctetString(string stringData) {
            Data = Encoding.ASCII.GetBytes(stringData);
        }

        public override object GetValue() {
            // Returns the internal array itself, so a caller that changes it also changes later
            // encodings.
            return Data;
        }

        public override void SetValue(object o) {
            if (o is byte[])
                Data = (byte[]) o;
            else if (o is string)
                Data = Encoding.ASCII.GetBytes(((string) o).ToCharArray());
            else throw new Exception();
        }

        public override byte[] GetBerEncoding() {
            var encoding = new List<byte>();
            var length = SnmpUtil.EncodeLength(Data.Length);

            encoding.Add(Tag);
            encoding.AddRange(length);
            encoding.AddRange(Data);

            return encoding.ToArray();
        }

        public override string ToString() {
            return Encoding.ASCII.GetString(Data);
        }

        protected void ExtractFromBerEncoding(byte[] enc) {
            // enc is the content only; SnmpUtil.ExtractNextTlv has already stripped the tag and
            // length.
            Data = new byte[enc.Length];
            for (var i = 0; i < enc.Length; i++)
                Data[i] = enc[i];
        }

        public string ToHexString() {
            // Each byte becomes two uppercase hex digits plus a space, e.g. {0x0A, 0xFF} gives "0A
            // FF " with a trailing space.
            var sb = new StringBuilder();
            foreach (var t in Data)
                sb.Append(string.Format("{0:X2} ", t));
            return sb.ToString();
        }
    }
}
