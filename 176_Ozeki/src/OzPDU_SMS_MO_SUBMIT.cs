using System;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Common;

namespace Ozeki
{
  /// <summary>
  /// PDU: primary/main/fundamental unit; pseudo-data unit. In general, any
  /// actual datagram or packet under some network protocol, such as TCP/IP.
  /// 
  /// SMS-SUBMIT message format
  /// Check 3GPP TS 03.40, chapter 9.2.2.1 for more details.
  /// 
  /// If the message is received without a failure, then a message reference
  /// value is given back to the terminal device (mobile phone). A
  /// SMS-SUBMIT-REPORT or a SMS-DELIVER-REPORT is sent back to the SMS device.
  /// </summary>
  [Serializable]
  [DataContract(Name = "OzPDU_SMS_MO_SUBMIT", Namespace = "Ozeki")]
  public class OzPDU_SMS_MO_SUBMIT : OzPDU_SMS
  {
    /// <summary>
    /// SC Address (passed to the SIM by the TE) [3GPP TS 11.11, section 10.3.28]
    /// </summary>
    [DataMember]
    public OzSMSA_SCA_Address SCA;

    /// <summary>
    /// Initalizes this class and calls the parent's constructor
    /// </summary>
    public OzPDU_SMS_MO_SUBMIT()
    {
      // Registers the SC address as an extra attribute on top of the base SMS elements.
      SCA = AddAttr<OzSMSA_SCA_Address>();
    }

    /// <summary>
    /// Returns the description string
    /// </summary>
    public override string GetDescription()
    {
      // Only descriptive text; it takes no part in encoding or decoding.
      return
        "SMS-SUBMIT is used to submit a short message from a mobile phone(Mobile Station, MS) " +
        "to a short message service centre (SMSC, SC)";
    }
  }
}
