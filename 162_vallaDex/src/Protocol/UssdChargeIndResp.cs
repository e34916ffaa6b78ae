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
        /// Returns an empty body. Encode then adds the header, giving a header-only message.
        /// </summary>
        public override byte[] GetBytes()
        {
            return new byte[0];
        }

        public override string ToString()
        {
            return Header.ToString();
        }
    }
}
