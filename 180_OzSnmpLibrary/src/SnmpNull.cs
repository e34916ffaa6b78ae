/*
 * Represents the BER null value: it encodes as tag 0x05 with zero length, carries no value and
 * rejects every SetValue call.
 */
using System;

namespace OzSnmpLibrary {
    public class SnmpNull : SnmpObject {
        protected byte Tag = SnmpUtil.SNMPNULL;

        public override object GetValue() {
            return null;
        }

        public override void SetValue(object o) {
            throw new Exception();
        }

        public override byte[] GetBerEncoding() {
            return new[] {Tag, (byte) 0};
        }

        public override string ToString() {
            return "Null";
        }
    }
}
