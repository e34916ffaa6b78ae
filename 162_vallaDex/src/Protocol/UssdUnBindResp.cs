using System.Text;
using vallaDex.Protocol.Components;

namespace vallaDex.Protocol
{
    /// <summary>
    /// Unbind reply with only a header.
    /// </summary>
    public class UssdUnBindResp : UssdPdu
    {
        public UssdUnBindResp(UssdHeader header)
        {
            Header = header;
        }

        public override void DecodePdu(byte[] buffer, ref int index)
        {
        }

        /// <summary>
        /// Header bytes are returned as the body, so Encode yields a 40-byte message.
        /// </summary>
        public override byte[] GetBytes()
        {
            return Header.GetBytes();
        }

        public override string ToString()
        {
            return Header.ToString();
        }
    }
}
