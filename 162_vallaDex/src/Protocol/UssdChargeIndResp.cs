using System.Text;
using vallaDex.Protocol.Components;

namespace vallaDex.Protocol
{
    /// <summary>
    /// Header-only message with no body fields.
    /// </summary>
    public class UssdChargeIndResp : UssdPdu
    {
        public UssdChargeIndResp(UssdHeader header)
        {
            Header = header;
        }

        public override void DecodePdu(byte[] buffer, ref int index)
        {
        }

        /// <summary>
        /// Returns the header bytes as the body. Encode then adds the header again, giving 40 bytes
        /// with CommandLength 40.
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
