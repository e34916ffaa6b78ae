/*
 * Body carrying version, op type, MsIsdn, service code, code scheme and USSD string. DecodePdu
 * reads the fields in the order GetBytes writes them, and UssdPdu handles the header separately.
 */
using System.IO;
using System.Linq;
using vallaDex.Protocol.Components;
using vallaDex.Protocol.Helpers;

namespace vallaDex.Protocol
{
    public class UssdBegin : UssdPdu
    {
        public UssdVersion UssdVersion { get; set; }
        public UssdOpType UssdOpType { get; set; }
        public string MsIsdn { get; set; }
        public string ServiceCode { get; set; }
        public CodeScheme CodeScheme { get; set; }
        public string UssdString { get; set; }

        public UssdBegin(UssdHeader header)
        {
            Header = header;
        }

        public override void DecodePdu(byte[] buffer, ref int index)
        {
            // Called by UssdPdu.Decode with index at 20, just past the header.
            UssdVersion = (UssdVersion)Decoder.GetByte(buffer, ref index);
            UssdOpType = (UssdOpType)Decoder.GetByte(buffer, ref index);
            // Each string consumes the bytes up to and including its zero terminator.
            MsIsdn = Decoder.GetOctetString(buffer, ref index);
            ServiceCode = Decoder.GetOctetString(buffer, ref index);
            CodeScheme = (CodeScheme)Decoder.GetByte(buffer, ref index);
            UssdString = Decoder.GetOctetString(buffer, ref index);
        }

        public override byte[] GetBytes()
        {
            using (var memoryStream = new MemoryStream())
            {
                // Written as one byte each, the width DecodePdu reads back.
                memoryStream.WriteByte((byte)UssdVersion);
                memoryStream.WriteByte((byte)UssdOpType);

                var bytes = Encoder.GetBytes(MsIsdn);
                memoryStream.Write(bytes, 0, bytes.Length);

                bytes = Encoder.GetBytes(ServiceCode);
                memoryStream.Write(bytes, 0, bytes.Length);

                memoryStream.WriteByte((byte)CodeScheme);

                // Example: MsIsdn 123, ServiceCode *1# and an empty UssdString give 1+1+4+4+1+1 =
                // 12 body bytes, so Encode produces 32.
                bytes = Encoder.GetBytes(UssdString);
                memoryStream.Write(bytes, 0, bytes.Length);

                return memoryStream.ToArray();
            }
        }

        public override string ToString()
        {
            // The header text comes first, followed by every body field.
            return string.Format("{0}, UssdVersion: {1}, UssdOpType: {2}, MsIsdn: {3}, ServiceCode: {4}, CodeScheme: {5}, UssdString: {6}",
                Header.ToString(), UssdVersion, UssdOpType, MsIsdn, ServiceCode, CodeScheme, UssdString);
        }
    }
}
