using System.Text;
using vallaDex.Protocol.Components;

namespace vallaDex.Protocol
{
    /// <summary>
    /// Handshake message with only a header.
    /// </summary>
    public class UssdShake : UssdPdu
    {
        public UssdShake(UssdHeader header)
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
