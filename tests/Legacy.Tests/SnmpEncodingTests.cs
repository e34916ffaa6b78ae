/*
 * Checks the library's BER output against hand-worked bytes and decodes it back with
 * ExtractNextTlv.
 */
using OzSnmpLibrary;
using Xunit;

namespace Legacy.Tests
{
    /// <summary>
    /// The BER rules of library 180 that the SNMP applications' packets rest on.
    /// </summary>
    public class SnmpEncodingTests
    {
        [Fact]
        public void OidEncodesFirstTwoArcsInOneByteAndLargeArcsInBase128()
        {
            byte[] ber = new SnmpOid("1.3.6.1.4.1.99999").GetBerEncoding();
            // The first two arcs share one byte, 40 × 1 + 3 = 0x2B. 99999 = 6 × 16384 + 13 × 128 +
            // 31 gives 0x86 0x8D 0x1F, with the high bit marking every byte but the last.
            Assert.Equal(new byte[] { 0x06, 0x08, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x86, 0x8D, 0x1F }, ber);
            Assert.Equal("1.3.6.1.4.1.99999", new SnmpOid(SnmpUtil.ExtractNextTlv(ber, 0).Value).ToString());
        }

        [Fact]
        public void LengthsFrom128OnUseTheLongForm()
        {
            Assert.Equal(new byte[] { 0x7F }, SnmpUtil.EncodeLength(127));
            Assert.Equal(new byte[] { 0x82, 0x01, 0x2C }, SnmpUtil.EncodeLength(300));
            SnmpSequence sequence = new SnmpSequence();
            sequence.AddSnmpObject(new SnmpOctetString(new string('x', 300)));
            SnmpTlv tlv = SnmpUtil.ExtractNextTlv(sequence.GetBerEncoding(), 0);
            Assert.Equal(0x30, tlv.Tag);
            // 304 is the string's 300 bytes plus its tag and its three length bytes, 0x82 0x01
            // 0x2C.
            Assert.Equal(304, tlv.Value.Length);
        }

        [Fact]
        public void IntegerShorterThanFourBytesKeepsItsSign()
        {
            Assert.Equal(-1, new SnmpInteger(new byte[] { 0xFF }).GetValue());
            // 0xFF38 is -200 in two's complement; the leading 0x00 keeps 0xC8 positive.
            Assert.Equal(-200, new SnmpInteger(new byte[] { 0xFF, 0x38 }).GetValue());
            Assert.Equal(200, new SnmpInteger(new byte[] { 0x00, 0xC8 }).GetValue());
        }
    }
}
