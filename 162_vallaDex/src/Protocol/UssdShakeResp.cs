using System.Text;
using vallaDex.Protocol.Components;

namespace vallaDex.Protocol
{
    /// <summary>
    /// Handshake reply with only a header.
    /// </summary>
    public class UssdShakeResp : UssdPdu
    {
        public UssdShakeResp(UssdHeader header)
        {
            Header = header;
        }

        public override void DecodePdu(byte[] buffer, ref int index)
        {
        }

        /// <summary>
        /// Header bytes are returned as the body, so the encoded message is 40 bytes.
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
