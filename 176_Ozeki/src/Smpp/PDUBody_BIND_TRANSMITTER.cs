/*
 * Transmitter bind request: PDUBody_BIND with nothing added and both constructors passed through.
 */
namespace Ozeki.Smpp
{
    public class PDUBody_BIND_TRANSMITTER : PDUBody_BIND
    {
        #region Constructors

        public PDUBody_BIND_TRANSMITTER()
        {
        }

        public PDUBody_BIND_TRANSMITTER(byte[] bodyBytes)
            : base(bodyBytes)
        {
        }

        #endregion
    }
}
