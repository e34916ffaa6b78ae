/*
 * Body of the charge indication: ChargeRatio and ChargeType as four-byte uints, ChargeSource as a
 * zero-terminated string, then ChargeLocation as one byte. DecodePdu consumes exactly what
 * GetBytes produces, in that order.
 */
using System.IO;
using System.Linq;
using vallaDex.Protocol.Components;
using vallaDex.Protocol.Helpers;

namespace vallaDex.Protocol
{
    public class UssdChargeInd : UssdPdu
    {
        public uint ChargeRatio { get; set; }
        public ChargeType ChargeType { get; set; }
        public string ChargeSource { get; set; }
        public ChargeLocation ChargeLocation { get; set; }

        public UssdChargeInd(Components.UssdHeader header)
        {
            Header = header;
        }

        public override void DecodePdu(byte[] buffer, ref int index)
        {
            ChargeRatio = Decoder.GetUint(buffer, ref index);
            // ChargeType is a uint-backed enum, so the raw four bytes cast directly; a number it
            // does not list still casts without error.
            ChargeType = (ChargeType)Decoder.GetUint(buffer, ref index);
            ChargeSource = Decoder.GetOctetString(buffer, ref index);
            ChargeLocation = (ChargeLocation)Decoder.GetByte(buffer, ref index);
        }

        public override byte[] GetBytes()
        {
            using (var memoryStream = new MemoryStream())
            {
                // Example: ChargeSource x gives 4+4+2+1 = 11 body bytes, a 31-byte message after
                // Encode.
                var bytes = Encoder.GetBytes(ChargeRatio);
                memoryStream.Write(bytes, 0, bytes.Length);

                bytes = Encoder.GetBytes((uint)ChargeType);
                memoryStream.Write(bytes, 0, bytes.Length);
                
                // A null ChargeSource is written as a lone zero byte and decodes as an empty
                // string.
                bytes = Encoder.GetBytes(ChargeSource);
                memoryStream.Write(bytes, 0, bytes.Length);

                // ChargeLocation is written as one byte, as DecodePdu reads it. Any change
                // to either side has to keep the two sizes matched.
                memoryStream.WriteByte((byte)ChargeLocation);

                return memoryStream.ToArray();
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, ChargeRatio: {1}, CargeType: {2}, ChargeSource: {3}, ChargeLocation: {4}",
                Header.ToString(), ChargeRatio, ChargeType, ChargeSource, ChargeLocation);
        }
    }
}
