/*
 * An integer value tagged 0x43 that shares SnmpInteger's four-byte encoding and sign-extending
 * decoding; only the tag byte differs.
 */
namespace OzSnmpLibrary {
    public class SnmpTimeTicks : SnmpInteger {
        public SnmpTimeTicks() : base(0) {
            Tag = SnmpUtil.SNMPTIMETICKS;
        }

        public SnmpTimeTicks(byte[] enc) : base(enc) {
            Tag = SnmpUtil.SNMPTIMETICKS;
        }

        public SnmpTimeTicks(int value) : base(value) {
            Tag = SnmpUtil.SNMPTIMETICKS;
        }
    }
}
