/*
 * Transceiver bind request: PDUBody_BIND unchanged, with only its constructors passed through.
 */
namespace Ozeki.Smpp
{
  public class PDUBody_BIND_TRANSCEIVER : PDUBody_BIND
  {
    #region Constructors

    public PDUBody_BIND_TRANSCEIVER()
    {
    }

    public PDUBody_BIND_TRANSCEIVER(byte[] bodyBytes)
      : base(bodyBytes)
    {
    }

    #endregion
  }
}
