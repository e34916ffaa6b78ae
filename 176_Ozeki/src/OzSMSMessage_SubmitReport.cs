using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A submit report to pass back as an SMS PDU (SMS-SUBMIT-REPORT); its tags carry the
    /// report (submit reference, status, dates) as OzDeliveryReport writes them.
    /// </summary>
    public class OzSMSMessage_SubmitReport : OzSMSMessage
    {
        public OzDeliveryReport Report { get; private set; }

        public OzSMSMessage_SubmitReport()
        {
            Report = new OzDeliveryReport();
        }

        public override void FromTags(Dictionary<string, string> tags)
        {
            base.FromTags(tags);
            Report.FromTags(tags);
        }

        protected override OzPDU_SMS CreatePDU()
        {
            var pdu = new OzPDU_SMS_MO_SUBMIT_REPORT();
            pdu.TP_MR.StringValue = Report.SubmitReference;
            pdu.TP_SCTS.Value = Report.SubmitDate;
            pdu.TP_DT.Value = Report.DeliveryDate;
            pdu.TP_ST.Value = Report.DeliveryStatus;
            return pdu;
        }
    }
}
