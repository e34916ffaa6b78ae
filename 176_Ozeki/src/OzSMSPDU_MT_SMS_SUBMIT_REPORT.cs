namespace Ozeki
{
  /// <summary>
  /// SMS-SUBMIT acknowledgment format
  /// Check 3GPP TS 03.40, chapters 9.2.2.1a and 9.2.3.25 for more details.
  /// </summary>
  public class OzSMSPDU_MT_SMS_SUBMIT_REPORT : OzPDU_SMS
  {
    /// <summary>
    /// Returns the description string
    /// </summary>
    public override string GetDescription()
    {
      // Only descriptive text; encoding is left entirely to the base class.
      return
        "SMS-SUBMIT-REPORT is an acknowledgement to the SMS-SUBMIT; a success means that the " +
        "message was stored (buffered) in the SMSC, a failure means that the message was rejected by the SMSC.";
    }
  }
}
