using System.Linq;

namespace Ozeki
{
  /// <summary>
  /// SMS-DELIVER message format
  /// Check 3GPP TS 03.40, chapter 9.2.2.1 for more details.
  /// </summary>
  public class OzSMSPDU_MT_SMS_DELIVER : OzPDU_SMS
  {
    /// <summary>
    /// Returns the description string
    /// </summary>
    public override string GetDescription()
    {
      // Only descriptive text shown to users; this class adds no fields of its own.
      return "SMS-DELIVER is used to deliver a message from SMSC to a mobile phone. " +
        "The acknowledgement returned by the mobile phone may optionally contain a SMS-DELIVER-REPORT. " +
        "When home routing applies, SMS-DELIVER is used to submit messages from an SMSC to another one.";
    }
  }
}
