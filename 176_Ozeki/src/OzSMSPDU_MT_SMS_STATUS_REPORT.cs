using System.Linq;

namespace Ozeki
{
  /// <summary>
  /// Status Report (SR) message format
  /// Check 3GPP TS 03.40, chapter 9.2.2.3 for more details.
  ///
  /// A SMS-COMMAND can return either a SMS-STATUS-REPORT or a SMS-SUBMIT-
  /// REPORT (for TP-Status-Report-Indication = 1 in SMS-COMMAND).
  ///
  /// Archived from 3GPP TS 03.40: "Subsequent to the transfer of a short
  /// message from the MS to the SC, the SC may issue a SMS-Status-Report (SMS-
  /// STATUS-REPORT) indicating whether or not the SC has succeeded in
  /// transferring the short message to the SME. The SC informs the MS of the
  /// final outcome either by sending one SMS-STATUS-Report or by reporting
  /// failure in sending one or more SMS-STATUS-REPORT-Puts.
  /// </summary>
  public class OzSMSPDU_MT_SMS_STATUS_REPORT : OzPDU_SMS
  {
    /// <summary>
    /// Returns the description string
    /// </summary>
    public override string GetDescription()
    {
      // Only descriptive text; this class adds no fields or decoding to the base SMS PDU.
      return
        "SMS-STATUS-REPORT may be sent by the SMSC to inform the originating mobile phone " +
        "about the final outcome of the message delivery or to reply to a SMS-COMMAND.";
    }
  }
}
