/*
 * Message with no body fields: DecodePdu leaves index at the end of the header, and ToString shows
 * only the header values.
 */
using System.Text;
using vallaDex.Protocol.Components;

namespace vallaDex.Protocol
{
    public class UssdShake : UssdPdu
    {
        public UssdShake(UssdHeader header)
        {
            Header = header;
        }

        /// <summary>
        /// Nothing to read after the header.
        /// </summary>
        public override void DecodePdu(byte[] buffer, ref int index)
        {
        }

        /// <summary>
        /// No body: Encode yields the 20-byte header alone.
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
