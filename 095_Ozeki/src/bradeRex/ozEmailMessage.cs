/*
 * Turns raw message text into sender, recipients, subject, extra header values and a list of
 * decoded body parts, then builds plain text from the subject and the first non-empty text part.
 * parseMessage passes the split lines to ozPop3Message, copies its results into this object's
 * fields, and decodes each component with ozPop3Support.decodeBody. getText reads only what
 * parseMessage stored, so it must run after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Mail;

namespace bradeRex
{
    public class ozEmailMessage
    {
        public List<ozEmailBodyPart> bodyParts = new List<ozEmailBodyPart>();
        public string from;
        public ArrayList recipients;
        public string subject;
        public Dictionary<string, string> OptionalParams = new Dictionary<string, string>();

        public bool parseMessage(string messageBody, bool findAllRecipient)
        {
            // Every carriage return is removed first, so splitting on line feeds gives lines with
            // no trailing \r whether the input used CRLF or LF endings.
            messageBody = messageBody.Replace("\r", "");
            var lines = messageBody.Split('\n');

            ozPop3Message parsedMessage = new ozPop3Message(findAllRecipient);
            parsedMessage.ParseEmail(lines);

            from = parsedMessage.From;
            recipients = parsedMessage.recipients;
            subject = parsedMessage.Subject;
            foreach (var v in parsedMessage.OptionalParams)
            {
                // Add throws on a key that is already present, so a second parseMessage call on
                // the same instance fails here when a key repeats, and body parts would also be
                // appended again.
                OptionalParams.Add(v.Key, v.Value);
            }

            for (int i = 0; i < parsedMessage.m_messageComponents.NumberOfComponents; i++)
            {
                ozPop3Component component = (ozPop3Component)parsedMessage.m_messageComponents.m_component[i];
                ozEmailBodyPart bodyPart = new ozEmailBodyPart();
                bodyPart.contentType = component.ContentType;
                bodyPart.rawData = component.Data;
                bodyPart.details = component;

                string encoding = component.ContentTransferEncoding;
                // A part with no transfer encoding or character set of its own uses the value from
                // the message headers instead.
                if (encoding == null) { encoding = parsedMessage.BodyContentTransferEncoding; }
                string charset = component.CharacterSet;
                if (charset == null) { charset = parsedMessage.BodyCharSet; }

                bodyPart.decodedData = ozPop3Support.decodeBody(bodyPart.rawData, charset, encoding);
                bodyParts.Add(bodyPart);
            }
            return true;
        }

        public enum contentMode { CONTENTMODE_SUBJECT, CONTENTMODE_BODY, CONTENTMODE_SUBJECT_AND_BODY }

        public string getText(contentMode cm)
        {
            var result = string.Empty;

            if (cm == contentMode.CONTENTMODE_SUBJECT_AND_BODY || cm == contentMode.CONTENTMODE_SUBJECT)
            {
                if (subject.Length > 0) { result = subject; }
            }
            if (cm == contentMode.CONTENTMODE_BODY || cm == contentMode.CONTENTMODE_SUBJECT_AND_BODY)
            {
                // Parts are checked in list order, and the method returns at the first text/plain
                // or text/html part whose trimmed content is non-empty. For example, subject "Hi"
                // with a first text/plain part "  hello\n" gives "Hi hello".
                foreach (ozEmailBodyPart bp in bodyParts)
                {
                    string contentType = bp.contentType.ToLower();
                    string content = bp.decodedData.Trim();
                    if (contentType.StartsWith("text/plain") && content.Length > 0)
                    {
                        if (result.Length > 0) { result = result + " "; }
                        return (result + bp.decodedData).Trim();
                    }
                    else if (contentType.StartsWith("text/html") && content.Length > 0)
                    {
                        if (result.Length > 0) { result = result + " "; }
                        string body = ozPop3Parse.html2text(bp.decodedData);
                        return (result + body).Trim();
                    }
                }
            }

            return result.Trim();
        }
    }
}
