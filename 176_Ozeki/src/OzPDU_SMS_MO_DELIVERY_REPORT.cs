using System;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Libs;

namespace Ozeki
{
  /// <summary>
  /// Delivery Report (DR) message format
  /// Check 3GPP TS 03.40, chapter 9.2.2.2 for more details.
  /// 
  /// Reports for SMS messages (SMS-STATUS-REPORT, or SMS-SUBMIT-REPORT is
  /// returned) may be sent after the final outcome of the message delivery or
  /// to reply to a SMS-COMMAND.
  /// </summary>
  [Serializable]
  [DataContract(Name = "OzPDU_SMS_MO_DELIVERY_REPORT", Namespace = "Ozeki")]
  public class OzPDU_SMS_MO_DELIVERY_REPORT : OzPDU_SMS
  {
    /// <summary>
    /// 3GPP TS 03.40, chapter 9.2.3.11
    /// 
    /// This field is used to identify the service centre time stamp, i.e. the
    /// time when the message was received by the SMSC. The Time stamp field
    /// (TP-SCTS) is represented in semi-octets with the following format: 
    /// YY MM DD HH MM SS TZ
    /// 
    /// Example: 42210225674423 indicates time 24 February 2012 15:30:47, time 
    /// zone +0400 (1 unit of time zone = 15 minutes).
    /// </summary>
    [DataMember]
    public OzSMSA_TP_SCTS TP_SCTS;

    /// <summary>
    /// 3GPP TS 03.40, chapter 9.2.3.12.2
    /// 
    /// This field is used to identify the SMS message service centre time stamp
    /// in integer representation, i.e. the time when the message was
    /// discharged. The Time stamp field (TP-DT) is represented in semi-octets 
    /// with the following format: 
    /// YY MM DD HH MM SS TZ 
    /// where the digits have the following decimal weighting; YY: Year, MM: 
    /// Month, DD: Day, HH: Hour, MM: Minute, SS: Second and TZ: Time Zone.
    /// 
    /// 
    /// Example: 42210225674423 indicates time 24 February 2012 15:30:47, time 
    /// zone +0400 (1 unit of time zone = 15 minutes)
    /// </summary>
    [DataMember]
    public OzSMSA_TP_DT TP_DT;

    /// <summary>
    /// 3GPP TS 03.40, chapter 9.2.3.15
    /// 
    /// This parameter gives the status of a previously submitted SMS from the
    /// SC to the MS. When set to success, the TP-Status may give additional
    /// information about the circumstances of the successful transfer. When set
    /// to failure, the Status may give the reason for failure and whether or not
    /// a re-attempt is likely to be successful
    /// </summary>
    [DataMember]
    public OzSMSA_TP_ST TP_ST;

    /// <summary>
    /// This property returns the more detailed PDU element which describes the
    /// PDU element TP-MTI
    /// </summary>
    public OzPDU_SMS_DR_FirstOctet FirstOctetDR
    {
      // Returns null when FirstOctet holds some other first-octet type.
      get { return FirstOctet as OzPDU_SMS_DR_FirstOctet; }
    }

    /// <summary>
    /// Calls the base class's constructor and sets some elements
    /// </summary>
    public OzPDU_SMS_MO_DELIVERY_REPORT()
    {
      // FirstOctet is set to the report-specific type so FirstOctetDR can cast it; the attributes
      // are registered in the same order Decode reads them.
      FirstOctet = new OzPDU_SMS_DR_FirstOctet();
      TP_SCTS = AddAttr<OzSMSA_TP_SCTS>();
      TP_DT = AddAttr<OzSMSA_TP_DT>();
      TP_ST = AddAttr<OzSMSA_TP_ST>();
    }

    /// <summary>
    /// Fields are read in wire order, each Decode consuming its part of pdu; reordering these calls
    /// would shift every later field.
    /// </summary>
    public override void Decode(ref string pdu, ref string errorMessage)
    {
      // Decode all elements
      TP_MR.Decode(ref pdu, ref errorMessage); // message ID
      TP_RA.Decode(ref pdu, ref errorMessage); // recipient address
      TP_SCTS.Decode(ref pdu, ref errorMessage); // timestamp
      TP_DT.Decode(ref pdu, ref errorMessage); // discharge time
      TP_ST.Decode(ref pdu, ref errorMessage); // report new state

      // The payload text is built after decoding so it can quote the reference, status and
      // discharge time just read.
      TP_UD.Payload = GetReportData();

      // If the pre-internal submit identifier TP_MR is not set,
      // create a string by the recipients phone number and the message reference.
      if (String.IsNullOrEmpty(TP_MR.StringValue))
        TP_MR.StringValue = createSubmitReferenceString();
    }

    /// <summary>
    /// Takes the last five characters of the recipient address, or the whole address when shorter.
    /// Example: "36201234567" with reference 12 gives "34567:12"; "123" with reference 7 gives
    /// "123:7".
    /// </summary>
    private string createSubmitReferenceString()
    {
      int count = 5;
      int rA_length = TP_RA.Address.Length;
      int position = 0;
      if (rA_length > 5)
      {
        // Start index so that exactly the last five characters are taken.
        position = rA_length - 5;
      }
      else
      {
        count = rA_length;
      }

      return TP_RA.Address.Substring(position, count) + ":" + TP_MR.Value.ToString();
    }

    private string GetReportData()
    {
      // The received time is the local clock at decode time, not a value carried in the report.
      string returnValue = "Status report for message " + TP_MR.Value.ToString() + ". " +
        "Status code: " + OzA_NiceTypeName.Get(TP_ST.EValue) + ". " +
        "Discharge time: " + TP_DT.Value.ToString() + ". " +
        "Received time: " + OzDateTime.Now.ToString() + ".";
      return returnValue;
    }

    /// <summary>
    /// Returns the description string
    /// </summary>
    public override string GetDescription()
    {
      return "";
    }
  }
}
