/*
 * Holds an ordered list of SNMP values and converts it to and from BER constructed content.
 * Decoding walks the content one TLV at a time through SnmpUtil and turns each TLV into an object,
 * which may itself be a sequence. Encoding recurses through each child's GetBerEncoding.
 * Subclasses reuse it by changing Tag.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace OzSnmpLibrary {
    public class SnmpSequence : SnmpObject {
        protected byte Tag = SnmpUtil.SNMPSEQUENCE;
        public List<SnmpObject> Sequence;

        public SnmpSequence(byte type) {
            Tag = type;
            Sequence = new List<SnmpObject>();
        }

        public SnmpSequence() {
            Sequence = new List<SnmpObject>();
        }

        public SnmpSequence(byte[] enc) {
            // A null input leaves Sequence null; Size treats that as zero, but other members would
            // throw.
            if (enc == null) return;

            ExtractFromBerEncoding(enc);
        }

        public void SetType(byte type) {
            Tag = type;
        }

        private void ExtractFromBerEncoding(byte[] enc) {
            var seq = new List<SnmpObject>();
            var length = enc.Length;
            var position = 0;

            while (position < length) {
                var nextTlv = SnmpUtil.ExtractNextTlv(enc, position);
                // ExtractNextTlv reports a malformed or truncated element with TotalLength 0, so
                // decoding stops there and keeps only the elements before it.
                if (nextTlv.TotalLength <= 0) break;
                seq.Add(SnmpUtil.ExtractEncoding(nextTlv));
                // Advances past both header and content (2 bytes for 05 00), so the next TLV
                // starts right after.
                position += nextTlv.TotalLength;
            }

            Sequence = seq;
        }

        public SnmpSequence(List<SnmpObject> sequence) {
            Sequence = sequence;
        }

        public override object GetValue() {
            return Sequence;
        }

        public override void SetValue(object o) {
            if (o is List<SnmpObject>)
                Sequence = (List<SnmpObject>) o;
            else throw new Exception();
        }

        public void AddSnmpObject(SnmpObject newObject) {
            Sequence.Add(newObject);
        }

        public void InsertSnmpObjectAt(SnmpObject newObject, int index) {
            Sequence.Insert(index, newObject);
        }

        public SnmpObject GetSnmpObjectAt(int index) {
            return Sequence[index];
        }

        public override byte[] GetBerEncoding() {
            var encoding = new List<byte>();
            // Children are encoded first because the length field needs their total size: a
            // sequence holding only a SnmpNull encodes as 30 02 05 00.
            var encodingVector = EncodeVector();
            var length = SnmpUtil.EncodeLength(encodingVector.Length);

            encoding.Add(Tag);
            encoding.AddRange(length);
            encoding.AddRange(encodingVector);
            
            return encoding.ToArray();
        }

        private byte[] EncodeVector() {
            var encodingVector = new List<byte>();
            var length = Sequence.Count;

            for (var i = 0; i < length; i++) {
                var encoding = Sequence[i].GetBerEncoding();
                encodingVector.AddRange(encoding);
            }

            return encodingVector.ToArray();
        }

        public override string ToString() {
            // Elements are separated by "|" inside parentheses, with a newline before and after,
            // so each nested sequence starts on a new line.
            var sb = new StringBuilder("\n(");
            for (var i = 0; i < Sequence.Count; i++) {
                sb.Append(Sequence[i].ToString());
                if (i < Sequence.Count - 1) sb.Append("|");
            }
            sb.Append(")\n");
            return sb.ToString();
        }

        public int Size() {
            return Sequence != null ? Sequence.Count : 0;
        }
    }
}
