/*
 * Body of the bind response: a single zero-terminated AccountName, read and written the same way.
 */
using System.IO;
using System.Linq;
using vallaDex.Protocol.Helpers;

namespace vallaDex.Protocol
{
    public class UssdBindResp : UssdPdu
    {
        public string AccountName { get; set; }

        public UssdBindResp(Components.UssdHeader header)
        {
            Header = header;
        }

        public override void DecodePdu(byte[] buffer, ref int index)
        {
            // Reads up to the next zero byte.
            AccountName = Decoder.GetOctetString(buffer, ref index);
        }

        public override byte[] GetBytes()
        {
            using (var memoryStream = new MemoryStream())
            {
                // A null or empty AccountName still yields one zero byte, so the smallest encoded
                // response is 21 bytes.
                var bytes = Encoder.GetBytes(AccountName);
                memoryStream.Write(bytes, 0, bytes.Length);

                return memoryStream.ToArray();
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, AccountName: {1}", Header.ToString(), AccountName);
        }
    }
}
