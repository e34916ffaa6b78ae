namespace Ozeki.Smpp
{
  /// <summary>
  /// Represents cancel sm response bodies.
  /// </summary>
  public class PDUBody_CANCEL_SM_RESP : OzSmpp_PDUSegment
  {
    #region Constructors

    /// <summary>
    /// Cancel response with no fields of its own.
    /// </summary>
    public PDUBody_CANCEL_SM_RESP() { }

    public PDUBody_CANCEL_SM_RESP(byte[] bytes) : base(bytes) { }
    #endregion
  }
}
