using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A delivery report to pass on as an SMS PDU (SMS-STATUS-REPORT); its tags carry the report
    /// (submit reference, status, dates) as OzDeliveryReport writes them.
    /// </summary>
    public class OzSMSMessage_DeliveryReport : OzSMSMessage
    {
        public OzDeliveryReport Report { get; private set; }

        public OzSMSMessage_DeliveryReport()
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
            var pdu = new OzPDU_SMS_MO_DELIVERY_REPORT();
            pdu.TP_MR.StringValue = Report.SubmitReference;
            pdu.TP_SCTS.Value = Report.SubmitDate;
            pdu.TP_DT.Value = Report.DeliveryDate;
            pdu.TP_ST.Value = Report.DeliveryStatus;
            return pdu;
        }
    }
}
