/*
 * Cancel request body with service type, message ID, source address and destination address. The
 * parameterless constructor creates and registers them, and the byte constructor leaves parsing to
 * the base segment.
 */
namespace Ozeki.Smpp
{
  /// <summary>
  /// Represents cancel sm bodies.
  /// </summary>
  public class PDUBody_CANCEL_SM : OzSmpp_PDUSegment
  {

    public OzSmpp_ServiceType ServiceType { get; set; }
    public OzSmpp_MessageId MessageId { get; set; }
    public OzSmpp_Address SourceAddr { get; set; }
    public OzSmpp_Address DestAddr { get; set; }

    #region Constructors

    public PDUBody_CANCEL_SM()
    {
      CreateFields();
      AddFields();
    }

    public PDUBody_CANCEL_SM(byte[] bodyBytes)
      : base(bodyBytes)
    {
    }
    #endregion

    #region Fields

    public override void CreateFields()
    {
      ServiceType = new OzSmpp_ServiceType();
      MessageId = new OzSmpp_MessageId();
      SourceAddr = new OzSmpp_Address();
      DestAddr = new OzSmpp_Address();
    }

    /// <summary>
    /// Both addresses share the OzSmpp_Address type. SourceAddr is registered before DestAddr.
    /// </summary>
    public override void AddFields()
    {
      Fields.Add(ServiceType);
      Fields.Add(MessageId);
      Fields.Add(SourceAddr);
      Fields.Add(DestAddr);
    }
    #endregion
  }
}
