/*
 * Header-only message: the body is empty on both sides, so decoding reads nothing after byte 20
 * and ToString prints just the header.
 */
using System.Text;
using vallaDex.Protocol.Components;

namespace vallaDex.Protocol
{
    public class UssdUnBind : UssdPdu
    {
        public UssdUnBind(UssdHeader header)
        {
            Header = header;
        }

        /// <summary>
        /// No body fields to read.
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
