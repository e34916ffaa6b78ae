using vallaDex.Protocol.Components;

namespace vallaDex.Protocol
{
    /// <summary>
    /// Abort of a USSD session, with only a header.
    /// </summary>
    public class UssdAbort : UssdPdu
    {
        public UssdAbort(UssdHeader header)
        {
            Header = header;
        }

        public override void DecodePdu(byte[] buffer, ref int index)
        {
        }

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
