using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Ozeki.Smpp
{
    /// <summary>
    /// The delivery receipt an SMSC sends in a deliver_sm: its text
    /// "id:ABC sub:001 dlvrd:001 submit date:2101011200 done date:2101011201 stat:DELIVRD err:000 text:..."
    /// read into the submit reference, the dates and the delivery status.
    /// </summary>
    public class OzSmppDeliveryReport
    {
        /// <summary>esm_class message type (bits 5-2) of an SMSC delivery receipt.</summary>
        const byte EsmSmscDeliveryReceipt = 0x04;
        /// <summary>esm_class message type of an intermediate delivery notification.</summary>
        const byte EsmIntermediateDeliveryNotification = 0x20;
        const byte EsmMessageTypeMask = 0x3C;

        static readonly Regex FieldRegex = new Regex(@"(id|sub|dlvrd|submit date|done date|stat|err|text):\s*(\S*)", RegexOptions.IgnoreCase);

        public string SubmitReference { get; set; }
        public DateTime SubmitDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public OzDeliveryReport.DeliveryStatusType DeliveryStatus { get; set; }

        /// <summary>
        /// True when the esm_class marks the deliver_sm as a delivery receipt or an intermediate
        /// delivery notification.
        /// </summary>
        public static bool IsSmppDeliveryReport(byte esmClass)
        {
            byte messageType = (byte)(esmClass & EsmMessageTypeMask);
            return messageType == EsmSmscDeliveryReceipt || messageType == EsmIntermediateDeliveryNotification;
        }

        /// <summary>
        /// Reads the receipt text. Fields it lacks keep their defaults (an unknown status, no date).
        /// </summary>
        public void Parse(string text)
        {
            DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Unknown;
            if (string.IsNullOrEmpty(text))
                return;
            foreach (Match m in FieldRegex.Matches(text))
            {
                string value = m.Groups[2].Value;
                switch (m.Groups[1].Value.ToLowerInvariant())
                {
                    case "id": SubmitReference = value; break;
                    case "submit date": SubmitDate = parseDate(value); break;
                    case "done date": DeliveryDate = parseDate(value); break;
                    case "stat": DeliveryStatus = parseStatus(value); break;
                }
            }
        }

        /// <summary>
        /// DELIVRD is delivered; EXPIRED, DELETED, UNDELIV and REJECTD are final failures;
        /// ENROUTE and ACCEPTD are not final yet; anything else is unknown.
        /// </summary>
        static OzDeliveryReport.DeliveryStatusType parseStatus(string stat)
        {
            switch (stat.ToUpperInvariant())
            {
                case "DELIVRD": return OzDeliveryReport.DeliveryStatusType.Delivered;
                case "EXPIRED":
                case "DELETED":
                case "UNDELIV":
                case "REJECTD": return OzDeliveryReport.DeliveryStatusType.NotDelivered;
                case "ENROUTE":
                case "ACCEPTD": return OzDeliveryReport.DeliveryStatusType.Pending;
                default: return OzDeliveryReport.DeliveryStatusType.Unknown;
            }
        }

        /// <summary>
        /// YYMMDDhhmm, or YYMMDDhhmmss with seconds; DateTime.MinValue when it is neither.
        /// </summary>
        static DateTime parseDate(string value)
        {
            DateTime date;
            if (DateTime.TryParseExact(value, new[] { "yyMMddHHmmss", "yyMMddHHmm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return DateTime.MinValue;
        }
    }
}
