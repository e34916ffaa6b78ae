/*
 * Same body layout as the begin message: two single-byte enums, MsIsdn and ServiceCode as
 * zero-terminated strings, a code-scheme byte and the USSD string. DecodePdu and GetBytes walk the
 * fields in one shared order, so adding or moving a field means changing both.
 */
using System.IO;
using System.Linq;
using vallaDex.Protocol.Components;
using vallaDex.Protocol.Helpers;

namespace vallaDex.Protocol
{
    public class UssdContinue : UssdPdu
    {
        public UssdVersion UssdVersion { get; set; }
        public UssdOpType UssdOpType { get; set; }
        public string MsIsdn { get; set; }
        public string ServiceCode { get; set; }
        public CodeScheme CodeScheme { get; set; }
        public string UssdString { get; set; }

        public UssdContinue(UssdHeader header)
        {
            Header = header;
        }

        public override void DecodePdu(byte[] buffer, ref int index)
        {
            // Reads start where the header ended; each GetByte moves index by one.
            UssdVersion = (UssdVersion)Decoder.GetByte(buffer, ref index);
            UssdOpType = (UssdOpType)Decoder.GetByte(buffer, ref index);
            MsIsdn = Decoder.GetOctetString(buffer, ref index);
            ServiceCode = Decoder.GetOctetString(buffer, ref index);
            CodeScheme = (CodeScheme)Decoder.GetByte(buffer, ref index);
            // A missing terminator makes this return an empty string after skipping one byte.
            UssdString = Decoder.GetOctetString(buffer, ref index);
        }

        public override byte[] GetBytes()
        {
            using (var memoryStream = new MemoryStream())
            {
                // Written as single bytes, matching the GetByte calls in DecodePdu.
                memoryStream.WriteByte((byte)UssdVersion);
                memoryStream.WriteByte((byte)UssdOpType);

                var bytes = Encoder.GetBytes(MsIsdn);
                memoryStream.Write(bytes, 0, bytes.Length);

                bytes = Encoder.GetBytes(ServiceCode);
                memoryStream.Write(bytes, 0, bytes.Length);

                memoryStream.WriteByte((byte)CodeScheme);

                // An empty or null UssdString still writes one zero byte, so the reader always
                // finds a terminator for this last field.
                bytes = Encoder.GetBytes(UssdString);
                memoryStream.Write(bytes, 0, bytes.Length);

                return memoryStream.ToArray();
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, UssdVersion: {1}, UssdOpType: {2}, MsIsdn: {3}, ServiceCode: {4}, CodeScheme: {5}, UssdString: {6}",
                Header.ToString(), UssdVersion, UssdOpType, MsIsdn, ServiceCode, CodeScheme, UssdString);
        }
    }
}
