/*
 * Receiver bind request: PDUBody_BIND unchanged, with its parameterless and byte constructors
 * passed through.
 */
namespace Ozeki.Smpp
{
  public class PDUBody_BIND_RECEIVER : PDUBody_BIND
  {
    #region Constructors

    public PDUBody_BIND_RECEIVER()
    {
    }

    public PDUBody_BIND_RECEIVER(byte[] bodyBytes)
      : base(bodyBytes)
    {
    }

    #endregion
  }
}
