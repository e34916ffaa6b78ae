/*
 * Builds a calendar entry SMS by writing the description and the start and end times into a
 * vCalendar 1.0 text with one VEVENT. EncodeMessageData turns that text into message data that
 * holds one character per byte. GetDescriptionGPC reuses the same text for the short list preview.
 * A private helper formats both times as compact timestamps with no time-zone suffix.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Calendar Entry SMS", ShortName = "Calendar")]
    [OzA_Icon("OzSMSMessage_CalendarEntry.svg", Mini16x16 = "Message_Calendar.gif")]
    [DataContract(Name = "OzSMSMessage_CalendarEntry", Namespace = "Ozeki")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm,
        DescriptionLabel = "This is a type of message you can use to send a calendar entry to a mobile phone to remind the user of an important date.")]
    public sealed class OzSMSMessage_CalendarEntry : OzSMSMessage_Binary
    {
        public const string MessageType = "SMS:VCALENDAR";

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Description", Label = "Description", Type = typeof(OzGPC_TextArea),
            InitParameters = new object[] { "description", "", "", 3, 35, 435, true }, GroupBox = "Sms settings",
            TabPage = "General", CSSStyle = "width: 100%")]
        public string Desc { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_DateTime))]
        [OzA_Form("StartDateTime", Label = "Start date and time", GroupBox = "Sms settings",
            Type = typeof(OzGPC_DateTimePicker), TabPage = "General")]
        public DateTime StartDateTime { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_DateTime))]
        [OzA_Form("EndDateTime", Label = "End date and time", GroupBox = "Sms settings",
            Type = typeof(OzGPC_DateTimePicker), TabPage = "General")]
        public DateTime EndDateTime { get; set; }

        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.SMS_VCALENDAR; }
        }

        protected override OzGPC GetDescriptionGPC()
        {
            OzGPC_List item = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            // The label is made from the full vCalendar text, which starts with the
            // BEGIN:VCALENDAR and VERSION lines rather than with the description.
            item.Add<OzGPC_Label>(new OzGPC_Label(CyneTraStrings.Substring(ConvertToMessageText(), 30)));
            item.Add(GetPreviewIconGPC());

            return item;
        }

        protected override string ConvertToMessageText()
        {
            // Each property sits on its own CRLF-ended line, and DTSTART and DTEND come from
            // convertDateTimeToVCalendarFormat.
            return "BEGIN:VCALENDAR\r\nVERSION:1.0\r\n" +
                   "BEGIN:VEVENT\r\nDESCRIPTION:" + Desc +
                   "\r\nDTSTART:" + convertDateTimeToVCalendarFormat(StartDateTime) +
                   "\r\nDTEND:" + convertDateTimeToVCalendarFormat(EndDateTime) +
                   "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
        }

        public override string EncodeMessageData()
        {
            StringBuilder sb = new StringBuilder();
            // Turns each two-character sequence backslash-r in the text into a real CR. The next
            // line then does the same for backslash-n, which becomes LF.
            string messageText = this.ConvertToMessageText().Replace("\\" + "r", "" + '\r');
            messageText = messageText.Replace("\\" + "n", "" + '\n');

            // Each UTF-8 byte becomes one char of the same value, so the string carries the raw
            // bytes. For example, é is encoded as the two bytes 0xC3 0xA9 and ends up as two
            // chars.
            byte[] input_ByteArray = System.Text.Encoding.UTF8.GetBytes(messageText);

            for (int i = 0; i < input_ByteArray.Length; i++)
            {
                sb.Append((char)input_ByteArray[i]);
            }
            // The result is both kept in MessageData and returned to the caller.
            this.MessageData = sb.ToString();
            return this.MessageData;
        }

        /// <summary>
        /// Zero-pads month, day, hour, minute and second to two digits and joins them as year,
        /// month, day, T, hour, minute, second. For example, month 3, day 5, hour 9, minute 7 and
        /// second 0 produce ...0305T090700. The year is not padded, and no time-zone suffix is
        /// added.
        /// </summary>
        private string convertDateTimeToVCalendarFormat(DateTime dateTime)
        {
            string year = dateTime.Year.ToString();

            string month = dateTime.Month.ToString();
            if (month.Length == 1)
                month = "0" + month;

            string day = dateTime.Day.ToString();
            if (day.Length == 1)
                day = "0" + day;

            string hour = dateTime.Hour.ToString();
            if (hour.Length == 1)
                hour = "0" + hour;

            string minute = dateTime.Minute.ToString();
            if (minute.Length == 1)
                minute = "0" + minute;
            
            string second = dateTime.Second.ToString();
            if (second.Length == 1)
                second = "0" + second;

            return (year + month + day + "T" + hour + minute + second);
        }
    }
}
