/*
 * Alert notification body with a source address and an ESME address. The parameterless constructor
 * creates and registers both. The byte constructor leaves parsing to the base segment.
 */
namespace Ozeki.Smpp
{
  public class PDUBody_ALERT_NOTIFICATION : OzSmpp_PDUSegment
  {
    public OzSmpp_Address SourceAddr { get; set; }
    public OzSmpp_Address EsmeAddr { get; set; }

    #region Constructors

    public PDUBody_ALERT_NOTIFICATION()
    {
      CreateFields();
      AddFields();
    }

    public PDUBody_ALERT_NOTIFICATION(byte[] bodyBytes)
      : base(bodyBytes)
    {
    }
    #endregion

    #region Fields

    public override void CreateFields()
    {
      SourceAddr = new OzSmpp_Address();
      EsmeAddr = new OzSmpp_Address();
    }

    public override void AddFields()
    {
      Fields.Add(SourceAddr);
      Fields.Add(EsmeAddr);
    }
    #endregion
  }
}
