/*
 * Holds the BER tag constants and the shared codec helpers. EncodeLength writes the length field
 * used by every GetBerEncoding. ExtractNextTlv reads one tag-length-value element at a position,
 * and ExtractEncoding turns it into the matching SnmpObject subclass; for sequences this recurses
 * back into ExtractNextTlv through SnmpSequence.
 */
using System;
using System.Collections.Generic;

namespace OzSnmpLibrary {
    public static class SnmpUtil {
        public const byte SNMPINTEGER = 0x02;
        public const byte SNMPBITSTRING = 0x03;
        public const byte SNMPOCTETSTRING = 0x04;
        public const byte SNMPNULL = 0x05;
        public const byte SNMPOBJECTIDENTIFIER = 0x06;
        public const byte SNMPSEQUENCE = 0x30;
        public const byte SNMPIPADDRESS = 0x40;
        public const byte SNMPCOUNTER32 = 0x41;
        public const byte SNMPGAUGE32 = 0x42;
        public const byte SNMPTIMETICKS = 0x43;
        public const byte SNMPOPAQUE = 0x44;
        public const byte SNMPNSAPADDRESS = 0x45;
        public const byte SNMPCOUNTER64 = 0x46;
        public const byte SNMPUINTEGER32 = 0x47;

        public const byte SNMPGETREQUEST = 0xA0;
        public const byte SNMPGETNEXTREQUEST = 0xA1;
        public const byte SNMPGETRESPONSE = 0xA2;
        public const byte SNMPSETREQUEST = 0xA3;
        public const byte SNMPTRAP = 0xA4;
        /// <summary>
        /// Several names share 0xA1 or 0xA2. A switch may list each value only once, so
        /// ExtractEncoding uses SNMPGETRESPONSE for 0xA2 and none of the 0xA1 names.
        /// </summary>
        public const byte SNMPv2pCOMMUNICATION = 0xA2;
        public const byte SNMPv2pAUTHORIZEDMESSAGE = 0xA1;
        public const byte SNMPv2pENCRYPTEDMESSAGE = 0xA1;
        public const byte SNMPv2BULKREQUEST = 0xA5;
        public const byte SNMPv2INFORMREQUEST = 0xA6;
        public const byte SNMPv2TRAP = 0xA7;
        public const byte SNMPv2pENCRYPTEDDATA = 0xA1;
        public const byte SNMPUNKNOWNOBJECT = 0x00;

        public static byte[] EncodeLength(int length) {
            var encoding = new List<byte>();

            // Short form: lengths 0 to 127 fit in one byte, so 5 gives 05.
            if (length < 128) {
                var temp = new[] {(byte) length};
                encoding.AddRange(temp);
            } else {
                var numberOfOctets = 0;
                // Long form: counts the base-256 digits, then writes a head byte of 0x80 plus that
                // count, followed by the digits big-endian; 300 gives 82 01 2C.
                for (var i = length; i > 0; i /= 256) numberOfOctets++;

                var headOctet = (byte) numberOfOctets;
                headOctet += 128;
                encoding.Add(headOctet);

                var lengthOctets = new byte[numberOfOctets];
                for (var i = numberOfOctets - 1; i >= 0; i--) {
                    lengthOctets[i] = (byte) (length%256);
                    length /= 256;
                }

                encoding.AddRange(lengthOctets);
            }
            return encoding.ToArray();
        }

        public static SnmpTlv ExtractNextTlv(byte[] enc, int position) {
            var tlv = new SnmpTlv();
            try {
                var tmpPos = position;

                tlv.Tag = enc[tmpPos];
                tmpPos++;

                int length;
                int lengthOctet = enc[tmpPos];
                if (lengthOctet < 0) lengthOctet += 256;

                // Below 128 the byte itself is the length. Otherwise its low seven bits count the
                // big-endian length bytes that follow, so 82 01 2C means 300. A head byte of 0x80
                // means no bytes follow and gives length 0.
                if (lengthOctet/128 < 1)
                    length = lengthOctet;
                else {
                    var numberOfOctets = lengthOctet%128;
                    length = 0;

                    for (var i = 0; i < numberOfOctets; i++) {
                        tmpPos++;
                        lengthOctet = enc[tmpPos];
                        if (lengthOctet < 0) lengthOctet += 256;
                        // checked makes a length too big for an int throw OverflowException, which
                        // the catch below absorbs.
                        length = checked(length*256 + lengthOctet);
                    }
                }

                tmpPos++;
                // The content must fit in the remaining bytes; otherwise the element is treated as
                // malformed.
                if (length < 0 || length > enc.Length - tmpPos)
                    throw new IndexOutOfRangeException();
                // Header plus content: at position 0 with header 30 82 01 2C, tmpPos ends at 4 and
                // TotalLength is 304.
                tlv.TotalLength = tmpPos - position + length;

                var vEnc = new List<byte>();
                for (var i = 0; i < length; i++) {
                    vEnc.Add(enc[tmpPos + i]);
                }
                tlv.Value = vEnc.ToArray();

                return tlv;
            } catch (Exception) {
            }
            // Any read past the array, overflow or range failure ends up here and returns the TLV
            // with TotalLength still 0 and Value null. SnmpSequence treats that as the end of its
            // input.
            return tlv;
        }

        public static SnmpObject ExtractEncoding(SnmpTlv nextTlv) {
            // PDU tags 0xA0, 0xA2, 0xA4 and 0xA7 decode as plain SnmpSequence objects whose Tag
            // stays 0x30. Every other tag becomes SnmpNull, including counters, gauges and the
            // other PDU types. Its content is discarded and its value prints as "Null".
            switch (nextTlv.Tag) {
                case SNMPINTEGER:
                    return new SnmpInteger(nextTlv.Value);
                case SNMPSEQUENCE:
                case SNMPGETREQUEST:
                case SNMPGETRESPONSE:
                case SNMPTRAP:
                case SNMPv2TRAP:
                    return new SnmpSequence(nextTlv.Value);
                case SNMPOBJECTIDENTIFIER:
                    return new SnmpOid(nextTlv.Value);
                case SNMPOCTETSTRING:
                    return new SnmpOctetString(nextTlv.Value);
                case SNMPIPADDRESS:
                    return new SnmpIpAddress(nextTlv.Value);
                case SNMPTIMETICKS:
                    return new SnmpTimeTicks(nextTlv.Value);
                case SNMPNULL:
                default:
                    return new SnmpNull();
            }
        }
    }
}
