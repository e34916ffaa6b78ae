/*
 * The result of SnmpUtil.ExtractNextTlv: the tag, the header-plus-content byte count and the
 * content bytes.
 */
namespace OzSnmpLibrary {
    public class SnmpTlv {
        public byte Tag;
        public int TotalLength;
        public byte[] Value;
    }
}
