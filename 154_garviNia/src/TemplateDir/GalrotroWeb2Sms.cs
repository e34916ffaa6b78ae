/*
 * Builds and signs the XML request for the GalrotroWeb2Sms template and reads its XML reply. A
 * caller fills the request and its SMSList, then calls GenerateSecureHash to compute SecureHash
 * from those fields. Next, GalrotroWeb2SmsUtilities.Serialize writes the XML and swaps in a fixed
 * root start tag. GalrotroWeb2Sms_Response extracts three fields from the reply and leaves them
 * null when the reply cannot be used.
 */
namespace garviNia.TemplateDir
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Serialization;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Xml;

    /// <summary>
    /// The Order values fix the element sequence inside SMSList as SenderName, ReceiverMSISDN,
    /// SMSText.
    /// </summary>
    [XmlRoot("SMSList")]
    public class SMSList
    {
        [XmlElement(Order = 1)]
        public string SenderName;
        [XmlElement(Order = 2)]
        public string ReceiverMSISDN;
        [XmlElement(Order = 3)]
        public string SMSText;
    }

    [XmlRoot(ElementName = "SubmitSMSRequest")]
    public class GalrotroWeb2Sms_Request
    {
        [XmlElement(Order = 1)]
        public string AccountId;
        [XmlElement(Order = 2)]
        public string Password;
        [XmlElement(Order = 3)]
        public string SecureHash;
        [XmlElement(Order = 4)]
        public SMSList SMSList;

        /// <summary>
        /// Must run after every hashed field is set, because it reads them, and SMSList must not be
        /// null. Pack runs first, so a key that is not made of hex-digit pairs throws
        /// FormatException here. The HMAC-SHA256 key is the UTF-8 bytes of the key text. The
        /// 32-byte result is stored as 64 upper-case hex digits; for example, bytes 0A and FF
        /// become "0A-FF" from BitConverter and then "0AFF".
        /// </summary>
        public void GenerateSecureHash(string secretKey)
        {
            Pack(secretKey);
            var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey));
            var input = Encoding.UTF8.GetBytes(GenerateHashInput());
            byte[] value = hmac.ComputeHash(input);
            var base64 = Convert.ToBase64String(value);
            SecureHash = (BitConverter.ToString(value).Replace("-", "")).ToUpper();
        }

        /// <summary>
        /// Field values are joined raw, with no encoding, so the hash covers exactly the text held
        /// in the fields; a null field adds nothing after its name.
        /// </summary>
        private string GenerateHashInput()
        {
            var sb = new StringBuilder();
            sb.Append("AccountId=" + AccountId + "&");
            sb.Append("Password=" + Password + "&");
            sb.Append("SenderName=" + SMSList.SenderName + "&");
            sb.Append("ReceiverMSISDN=" + SMSList.ReceiverMSISDN + "&");
            sb.Append("SMSText=" + SMSList.SMSText);
            return sb.ToString();
        }


        /// <summary>
        /// Reads two characters per byte, so "0aFF" gives {0x0A, 0xFF}. Integer division skips an
        /// odd final character.
        /// </summary>
        private static byte[] Pack(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2),
                                      System.Globalization.NumberStyles.HexNumber);
            }
            return bytes;
        }
    }

    public class GalrotroWeb2Sms_Response
    {
        public string SmsStatus;
        public string ResultStatus;
        public string Description;

        public GalrotroWeb2Sms_Response(string response)
        {
            ParseResponse(response);
        }

        /// <summary>
        /// Any exception, including malformed XML or an empty reply, is swallowed and leaves the
        /// fields null.
        /// </summary>
        private void ParseResponse(string response)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(response);
                // Removing the declaration makes FirstChild the root element, which the name check
                // below relies on.
                if (xmlDoc.FirstChild is XmlDeclaration)
                {
                    xmlDoc.RemoveChild(xmlDoc.FirstChild);
                }
                // When the root is not SubmitSMSResponse, compared in any letter case, all three
                // fields stay null.
                if (xmlDoc.FirstChild.Name.ToLowerInvariant() != "submitsmsresponse")
                {
                    return;
                }
                foreach (XmlNode item in xmlDoc.FirstChild.ChildNodes)
                {
                    switch (item.Name.ToLowerInvariant())
                    {
                        case "smsstatus":
                            {
                                // InnerXml returns markup, so an escaped character such as &amp;
                                // stays escaped in the stored value.
                                SmsStatus = item.InnerXml;
                                break;
                            }
                        case "resultstatus":
                            {
                                ResultStatus = item.InnerXml;
                                break;
                            }
                        case "description":
                            {
                                Description = item.InnerXml;
                                break;
                            }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public static class GalrotroWeb2SmsUtilities
    {
        /// <summary>
        /// The greedy '.' stops at a line break. With Indent on, it therefore takes the whole root
        /// start-tag line, attributes included, up to that line's last '&gt;'. The closing tag
        /// begins with '&lt;/' and does not match.
        /// </summary>
        private const string Pattern = @"<SubmitSMSRequest.+>";
        private const string Replacement = "<SubmitSMSRequest xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://www.edafa.com/web2sms/sms/model/\" xsi:schemaLocation=\"http://www.edafa.com/web2sms/sms/model/SMSAPI.xsd\" xsi:type=\"SubmitSMSRequest\">";

        public static string Serialize(GalrotroWeb2Sms_Request sms)
        {
            try
            {
                var encoding = Encoding.UTF8;
                var serializer = new XmlSerializer(typeof(GalrotroWeb2Sms_Request));
                var settings = new XmlWriterSettings { Indent = true, Encoding = encoding};

                using (var ms = new MemoryStream())
                {
                    using (var writer = XmlWriter.Create(ms, settings))
                    {
                        serializer.Serialize(writer, sms);
                        // The namespace attributes that XmlSerializer writes on the root are
                        // replaced by the fixed tag held in Replacement.
                        return Regex.Replace(encoding.GetString(ms.ToArray()), Pattern, Replacement);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure returns an empty string, so callers never receive an exception from
                // this method.
                return string.Empty;
            }
        }
    }
}
