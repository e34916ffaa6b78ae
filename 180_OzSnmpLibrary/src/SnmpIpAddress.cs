/*
 * An octet string tagged 0x40 that stores an IPv4 address as four raw bytes; it can be set from
 * bytes or a dotted string and prints in dotted decimal.
 */
using System.Net;

namespace OzSnmpLibrary {
    public class SnmpIpAddress : SnmpOctetString {
        public SnmpIpAddress() {
            var data = new byte[4];
            Tag = SnmpUtil.SNMPIPADDRESS;
            Data = data;
        }

        public SnmpIpAddress(byte[] enc) : base(enc) {
            Tag = SnmpUtil.SNMPIPADDRESS;
        }

        public SnmpIpAddress(string stringAddress) {
            Tag = SnmpUtil.SNMPIPADDRESS;
            Data = parseIpAddress(stringAddress);
        }

        public override void SetValue(object newAddress) {
            // Byte arrays that are not exactly four long, and values of other types, are ignored
            // and leave the address unchanged.
            if (newAddress is byte[] && ((byte[]) newAddress).Length == 4)
                Data = (byte[]) newAddress;
            else if (newAddress is string)
                Data = parseIpAddress((string) newAddress);
        }

        public override string ToString() {
            // Reads Data[0] to Data[3], so Data must hold at least four bytes.
            return string.Format("{0}.{1}.{2}.{3}", Data[0], Data[1], Data[2], Data[3]);
        }

        private byte[] parseIpAddress(string addressString) {
            return IPAddress.Parse(addressString).GetAddressBytes();
        }
    }
}
