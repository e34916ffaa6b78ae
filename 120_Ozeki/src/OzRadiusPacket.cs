/*
 * Encodes and decodes RADIUS packets: a 20-byte header of code, identifier, two-byte length and
 * 16-byte authenticator, followed by the attributes' encodings. New packets take the next
 * identifier from a shared counter and get a random request authenticator. For accounting
 * requests, ToByteArray replaces that authenticator with an MD5 over the encoded packet and the
 * secret. Parse builds the received form, filling Authenticator and raw attribute values and
 * leaving RequestAuthenticator unset.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A RADIUS packet (RFC 2865 3): code, identifier, authenticator and attributes. Access
    /// requests carry a random authenticator; accounting requests one computed from the shared
    /// Secret (RFC 2866 3).
    /// </summary>
    public class OzRadiusPacket
    {
        /// <summary>
        /// Shared by all packets and started at a random value below 256, so the identifiers of
        /// successive packets run on from there.
        /// </summary>
        private static int _lastIdentifier = new Random().Next(256);

        public RadiusPacketType Type { get; set; }
        public byte Identifier { get; set; }
        public byte[] RequestAuthenticator { get; private set; }
        public byte[] Authenticator { get; private set; }
        public string Secret { get; set; }
        public List<OzRadiusAttribute> Attributes { get; } = new List<OzRadiusAttribute>();

        public OzRadiusPacket(RadiusPacketType type)
        {
            Type = type;
            // Interlocked keeps concurrent constructors from getting the same value. The mask
            // keeps the low byte, so a counter at 255 gives identifier 0 next.
            Identifier = (byte)(System.Threading.Interlocked.Increment(ref _lastIdentifier) & 0xff);
            RequestAuthenticator = RandomNumberGenerator.GetBytes(16);
        }

        private OzRadiusPacket()
        {
        }

        public OzRadiusAttribute GetAttribute(RadiusAttributeType type)
        {
            return Attributes.Find(x => x.Type == type);
        }

        /// <summary>
        /// The packet as sent on the wire.
        /// </summary>
        public byte[] ToByteArray()
        {
            var attributes = new List<byte>();
            foreach (var attribute in Attributes)
                attributes.AddRange(attribute.ToByteArray());

            // Attribute lengths set the total: attributes of 6 and 10 bytes give 36, written
            // big-endian as bytes 0 and 36.
            int length = 20 + attributes.Count;
            byte[] packet = new byte[length];
            packet[0] = (byte)Type;
            packet[1] = Identifier;
            packet[2] = (byte)(length >> 8);
            packet[3] = (byte)length;
            attributes.CopyTo(packet, 20);

            // The hash runs before the authenticator is copied in, so bytes 4 to 19 of the hashed
            // packet are still zero. The result also overwrites RequestAuthenticator.
            if (Type == RadiusPacketType.AccountingRequest)
            {
                // MD5(Code + Identifier + Length + 16 zero octets + Attributes + Secret)
                byte[] secret = Encoding.UTF8.GetBytes(Secret ?? "");
                byte[] input = new byte[length + secret.Length];
                Buffer.BlockCopy(packet, 0, input, 0, length);
                Buffer.BlockCopy(secret, 0, input, length, secret.Length);
                RequestAuthenticator = MD5.HashData(input);
            }
            Buffer.BlockCopy(RequestAuthenticator, 0, packet, 4, 16);
            return packet;
        }

        /// <summary>
        /// Reads a packet from the wire; attributes keep their raw values.
        /// </summary>
        public static OzRadiusPacket Parse(byte[] source)
        {
            if (source == null || source.Length < 20)
                throw new FormatException("RADIUS packet too short.");
            int length = (source[2] << 8) | source[3];
            // A length field shorter than the buffer is allowed; the bytes after it are ignored.
            if (length < 20 || length > source.Length)
                throw new FormatException("Invalid RADIUS packet length.");

            var packet = new OzRadiusPacket
            {
                Type = (RadiusPacketType)source[0],
                Identifier = source[1],
                Authenticator = new byte[16]
            };
            Buffer.BlockCopy(source, 4, packet.Authenticator, 0, 16);

            int pos = 20;
            // A single trailing byte after the last attribute, too short for a type and a length,
            // is ignored.
            while (pos + 2 <= length)
            {
                int attrLength = source[pos + 1];
                // Rejecting lengths below 2 also keeps pos advancing, since each attribute's
                // length counts its own two header bytes.
                if (attrLength < 2 || pos + attrLength > length)
                    throw new FormatException("Invalid RADIUS attribute length.");
                byte[] value = new byte[attrLength - 2];
                Buffer.BlockCopy(source, pos + 2, value, 0, value.Length);
                packet.Attributes.Add(new OzRadiusAttribute((RadiusAttributeType)source[pos]) { RawValue = value });
                pos += attrLength;
            }
            return packet;
        }
    }
}
