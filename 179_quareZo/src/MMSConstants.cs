/*
 * Builds, once and in the static constructor, two lookup tables between content type names and
 * their codes, where a name's code is its position in WellKnownContentTypes stored as a
 * one-character string. Encoding looks a name up in contentType, and decoding looks a code up in
 * contentTypeRev, so both depend on the array keeping its order.
 */
using System.Collections;

namespace quareZo
{
    /// <summary>
    /// The well-known content types of the WAP/MMS binary encoding (WSP assigned numbers 0x00 -
    /// 0x45). contentType maps a type name to its code (as a one-char string, without the 0x80
    /// short-integer bit); contentTypeRev maps the code back to the name.
    /// </summary>
    public static class MMSConstants
    {
        private static readonly string[] WellKnownContentTypes =
        {
            "*/*", "text/*", "text/html", "text/plain",
            "text/x-hdml", "text/x-ttml", "text/x-vCalendar", "text/x-vCard",
            "text/vnd.wap.wml", "text/vnd.wap.wmlscript", "text/vnd.wap.channel", "multipart/*",
            "multipart/mixed", "multipart/form-data", "multipart/byteranges", "multipart/alternative",
            "application/*", "application/java-vm", "application/x-www-form-urlencoded", "application/x-hdmlc",
            "application/vnd.wap.wmlc", "application/vnd.wap.wmlscriptc", "application/vnd.wap.channelc", "application/vnd.wap.uaprof",
            "application/vnd.wap.wtls-ca-certificate", "application/vnd.wap.wtls-user-certificate", "application/x-x509-ca-cert", "application/x-x509-user-cert",
            "image/*", "image/gif", "image/jpeg", "image/tiff",
            "image/png", "image/vnd.wap.wbmp", "application/vnd.wap.multipart.*", "application/vnd.wap.multipart.mixed",
            "application/vnd.wap.multipart.form-data", "application/vnd.wap.multipart.byteranges", "application/vnd.wap.multipart.alternative", "application/xml",
            "text/xml", "application/vnd.wap.wbxml", "application/x-x968-cross-cert", "application/x-x968-ca-cert",
            "application/x-x968-user-cert", "text/vnd.wap.si", "application/vnd.wap.sic", "text/vnd.wap.sl",
            "application/vnd.wap.slc", "text/vnd.wap.co", "application/vnd.wap.coc", "application/vnd.wap.multipart.related",
            "application/vnd.wap.sia", "text/vnd.wap.connectivity-xml", "application/vnd.wap.connectivity-wbxml", "application/pkcs7-mime",
            "application/vnd.wap.hashed-certificate", "application/vnd.wap.signed-certificate", "application/vnd.wap.cert-response", "application/xhtml+xml",
            "application/wml+xml", "text/css", "application/vnd.wap.mms-message", "application/vnd.wap.rollover-certificate",
            "application/vnd.wap.locc+wbxml", "application/vnd.wap.loc+xml", "application/vnd.syncml.dm+wbxml", "application/vnd.syncml.dm+xml",
            "application/vnd.syncml.notification", "application/vnd.wap.xhtml+xml",
        };

        /// <summary>
        /// Keys are compared in exact letter case, so "text/x-vCard" is found but "text/x-vcard" is
        /// not, and an unknown name reads back as null.
        /// </summary>
        public static readonly Hashtable contentType = new Hashtable();
        /// <summary>
        /// A byte read from a message must first have its high bit cleared and then become a
        /// one-char string, e.g. 0x83 is looked up as ((char)3).ToString() and gives "text/plain".
        /// </summary>
        public static readonly Hashtable contentTypeRev = new Hashtable();

        static MMSConstants()
        {
            // A name listed twice would keep only its later code in contentType, while
            // contentTypeRev would hold both codes.
            for (int i = 0; i < WellKnownContentTypes.Length; i++)
            {
                string code = ((char)i).ToString();
                contentType[WellKnownContentTypes[i]] = code;
                contentTypeRev[code] = WellKnownContentTypes[i];
            }
        }
    }
}
