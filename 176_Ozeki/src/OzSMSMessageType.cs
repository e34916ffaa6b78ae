namespace Ozeki
{
    /// <summary>
    /// The kinds of SMS content (text, binary, WAP push, indications, voice ...); each SMS message
    /// class names its kind.
    /// </summary>
    public class OzSMSMessageType
    {
        public enum Name
        {
            SMS_TEXT,
            SMS_BINARY_XML,
            SMS_VCARD,
            SMS_VCALENDAR,
            SMS_WAPPUSH,
            SMS_WAPPUSH_SL,
            SMS_WAPPUSH_OMAOTASETTINGS_GPRS,
            SMS_WAPPUSH_OMAOTASETTINGS_GSMCSD,
            SMS_INDICATION_VOICEMAIL,
            SMS_INDICATION_FAX,
            SMS_INDICATION_EMAIL,
            SMS_INDICATION_VIDEO,
            SMS_INDICATION_COMBINED,
            MMS_XML,
            AUDIO_TEXT,
            AUDIO_WAV,
            AUDIO_MP3
        }
    }
}
