/*
 * Receiver bind response, identical to PDUBody_BIND_RESP with both constructors passed through.
 */
namespace Ozeki.Smpp
{
  public class PDUBody_BIND_RECEIVER_RESP : PDUBody_BIND_RESP
  {
    #region Constructors

    public PDUBody_BIND_RECEIVER_RESP() { }

    public PDUBody_BIND_RECEIVER_RESP(byte[] bytes) : base(bytes) { }
    #endregion
  }
}
