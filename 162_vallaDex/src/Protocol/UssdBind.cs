/*
 * Body of the bind message: AccountName, Password and SystemType as zero-terminated ASCII strings,
 * then InterfaceVersion as a four-byte uint. DecodePdu and GetBytes follow that same order.
 */
using System.IO;
using System.Linq;
using vallaDex.Protocol.Helpers;

namespace vallaDex.Protocol
{
    public class UssdBind : UssdPdu
    {
        public string AccountName { get; set; }
        public string Password { get; set; }
        public string SystemType { get; set; }
        public uint InterfaceVersion { get; set; }

        public UssdBind(Components.UssdHeader header)
        {
            Header = header;
        }

        public override void DecodePdu(byte[] buffer, ref int index)
        {
            // Index starts just after the 20-byte header.
            AccountName = Decoder.GetOctetString(buffer, ref index);
            Password = Decoder.GetOctetString(buffer, ref index);
            SystemType = Decoder.GetOctetString(buffer, ref index);
            // The uint comes last and is read in host byte order, like every header field.
            InterfaceVersion = Decoder.GetUint(buffer, ref index);
        }

        public override byte[] GetBytes()
        {
            using (var memoryStream = new MemoryStream())
            {
                // Example: AccountName ab, an empty Password and SystemType x give 3+1+2+4 = 10
                // body bytes and a 30-byte message after Encode.
                var bytes = Encoder.GetBytes(AccountName);
                memoryStream.Write(bytes, 0, bytes.Length);

                bytes = Encoder.GetBytes(Password);
                memoryStream.Write(bytes, 0, bytes.Length);

                bytes = Encoder.GetBytes(SystemType);
                memoryStream.Write(bytes, 0, bytes.Length);

                bytes = Encoder.GetBytes(InterfaceVersion);
                memoryStream.Write(bytes, 0, bytes.Length);

                return memoryStream.ToArray();
            }
        }

        public override string ToString()
        {
            // The header text comes first, then every body field as set.
            return string.Format("{0}, AccountName: {1}, Password: {2}, SystemType: {3}, InterfaceVersion: {4}",
                Header.ToString(), AccountName, Password, SystemType, InterfaceVersion);
        }
    }
}
