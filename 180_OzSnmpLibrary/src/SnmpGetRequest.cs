/*
 * A sequence whose encoding is tagged 0xA0 instead of 0x30; SnmpQuery fills it with the PDU fields
 * and bindings before encoding.
 */
using System.Collections.Generic;

namespace OzSnmpLibrary {
    public class SnmpGetRequest : SnmpSequence {
        public SnmpGetRequest() {
            Tag = 0xA0;
        }

        public SnmpGetRequest(byte[] enc) : base(enc) {
            Tag = 0xA0;
        }

        public SnmpGetRequest(List<SnmpObject> sequence) : base(sequence) {
            Tag = 0xA0;
        }
    }
}
