/*
 * Parses an inbound MM7 HTTP POST body, read from the hashtable key POSTQUERYSTRING, into
 * connection API objects. The constructor labels the request as a delivery report, a read reply or
 * a message by searching its text. For a message, Parse(OzConnectionSMS) saves the raw body under
 * a new GUID directory and splits it into a SOAP XML part and a MIME part. It pulls header fields
 * out of the XML with regular expressions, writes the attachments, and serialises the result into
 * an XML string. Parse(OzConnectionDeliveryReport) runs only the regex extraction, over the whole
 * body. A static table of patterns, keyed by field, is built on first construction and shared by
 * every instance.
 */
using CyneTra;
using ozConnectionAPI;
using quareZo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace evreVia
{

    /// <summary>
    /// In this file only Unkown, MessageRequest, DeliveryReportRequest and ReadReplyRequest are
    /// ever assigned, all in the constructors.
    /// </summary>
    public enum Mm7MessageType
    {
        MessageRequest,
        MessageResponse,
        DeliveryReportRequest,
        DeliveryReportResponse,
        ReadReplyRequest,
        ReadReplyResponse,
        Unkown
    };

    /// <summary>
    /// These values are the keys of the regex table. StatusText has no pattern list, so ParseXml
    /// never sets it.
    /// </summary>
    public enum Mm7Field
    {
        Subject,
        DeliveryReport,
        ReadReply,
        Priority,
        MessageClass,
        Sender,
        Recipient,
        TransactionId,
        MessageId,
        Date,
        StatusCode,
        StatusText,
        Expiry,
        StatusMessage
    };

    class OzMm7Parser
    {
        /// <summary>
        /// This is the whole raw POST body. It is read once in the constructor and later split or
        /// scanned by both Parse overloads.
        /// </summary>
        private readonly string postquerystring;
        private readonly CyneTra.ozHashtable postQueryHt;
        private readonly string exedir = string.Empty;
        public Mm7MessageType MessageType { get; private set; }
        public string TransactionId { get; private set; }
        /// <summary>
        /// The patterns are built once by the first instance and reused by all instances after
        /// that. For each field, the patterns are tried in list order.
        /// </summary>
        static private Dictionary<Mm7Field, List<string>> expressionList;
        /// <summary>
        /// Parse(OzConnectionSMS) sets this to exedir/MMS/&lt;guid&gt;. SaveMessage and ParseBody
        /// both write into it, so it must be assigned before either of them runs.
        /// </summary>
        private string attachmentDir;
        private MMSMessage mms;
        private readonly OzError logger;


        /// <summary>
        /// Every pattern uses a lookbehind and a lookahead, so match.Value is only the element's
        /// inner text. For example, "&lt;Subject&gt;Hi&lt;/Subject&gt;" gives "Hi". A '.' between a
        /// tag name and an attribute matches any single character, such as the space.
        /// </summary>
        private OzMm7Parser()
        {
            MessageType = Mm7MessageType.Unkown;
            TransactionId = string.Empty;
            if (expressionList == null)
            {
                Dictionary<Mm7Field, List<string>> expDictionary = new Dictionary<Mm7Field, List<string>>();

                List<string> expList = new List<string> {
                    "(?<=<MessageID>).*(?=</MessageID>)",
                    "(?<=<mm7:MessageID>).*(?=</mm7:MessageID>)",
                    @"(?<=<Message-ID xsi:type=""xsd:string"">).*(?=</Message-ID>)",
                    @"(?<=<wsa:MessageID>).*(?=</wsa:MessageID>)",
                    @"(?<=<ns2:MessageID>).*(?=</ns2:MessageID>)"
                };
                expDictionary.Add(Mm7Field.MessageId, expList);

                expList = new List<string>();
                expList.Add(@"(?<=<Subject>).*(?=</Subject>)");
                expList.Add(@"(?<=<Subject xsi:type=""xsd:string"">).*(?=</Subject>)");
                expList.Add(@"(?<=<mm7:Subject>).*(?=</mm7:Subject>)");
                expList.Add(@"(?<=<ns2:Subject>).*(?=</ns2:Subject>)");
                expDictionary.Add(Mm7Field.Subject, expList);

                expList = new List<string>();
                expList.Add(@"(?<=<DeliveryReport>).*(?=</DeliveryReport>)");
                expList.Add(@"(?<=<Delivery-Report.xsi:type=""xsd:boolean"">).*(?=</Delivery-Report>)");
                expList.Add(@"(?<=<ns2:DeliveryReport>).*(?=</ns2:DeliveryReport>)");
                expDictionary.Add(Mm7Field.DeliveryReport, expList);

                expList = new List<string>();
                expList.Add(@"(?<=<ReadReply>).*(?=</ReadReply>)");
                expList.Add(@"(?<=<Read-Reply.xsi:type=""xsd:boolean"">).*(?=</Read-Reply>)");
                expList.Add(@"(?<=<ns2:ReadReply>).*(?=</ns2:ReadReply>)");
                expList.Add(@"(?<=<readreport>).*(?=</readreport>)");
                expDictionary.Add(Mm7Field.ReadReply, expList);

                expList = new List<string>();
                expList.Add(@"(?<=<Priority>).*(?=</Priority>)");
                expList.Add(@"(?<=<Priority.xsi:type=""xsd:string"">).*(?=</Priority>)");
                expList.Add(@"(?<=<mm7:Priority>).*(?=</mm7:Priority>)");
                expList.Add(@"(?<=<ns2:Priority>).*(?=</ns2:Priority>)");
                expDictionary.Add(Mm7Field.Priority, expList);

                expList = new List<string>();
                expList.Add(@"(?<=<MessageClass>).*(?=</MessageClass>)");
                expList.Add(@"(?<=<Message-Class.xsi:type=""xsd:string"">).*(?=</Message-Class>)");
                expList.Add(@"(?<=<ns2:MessageClass>).*(?=</ns2:MessageClass>)");
                expDictionary.Add(Mm7Field.MessageClass, expList);

                expList = new List<string>();
                // The first Sender pattern stops before a trailing "/TYPE=PLMN". Because the first
                // match wins, that suffix is dropped when present, and the second pattern only
                // takes over when there is no suffix.
                expList.Add(@"(?<=<SenderAddress><Number>).*(?=/TYPE=PLMN</Number></SenderAddress>)");
                expList.Add(@"(?<=<SenderAddress><Number>).*(?=</Number></SenderAddress>)");
                expList.Add(@"(?<=<From.xsi:type=""xsd:string"">).*(?=</From>)");
                expList.Add(@"(?<=<Sender><Number>).*(?=</Number></Sender>)");
                expList.Add(@"(?<=<mm7:Sender><mm7:Number>).*(?=</mm7:Number></mm7:Sender>)");
                expList.Add(@"(?<=<Sender><RFC2822Address>).*(?=</RFC2822Address></Sender>)");
                expList.Add(@"(?<=<ns2:SenderAddress><ns2:Number displayOnly=""false"">).*(?=</ns2:Number></ns2:SenderAddress>)");
                expList.Add(@"(?<=<ns2:Sender xsi:type=""ns2:addressType""><ns2:ShortCode displayOnly=""false"">).*(?=</ns2:ShortCode></ns2:Sender>)");
                expDictionary.Add(Mm7Field.Sender, expList);

                expList = new List<string>();
                expList.Add(@"(?<=<Recipients><To><Number>).*(?=</Number></To></Recipients>)");
                expList.Add(@"(?<=Recipient-Type=""TO"".xsi:type=""xsd:string"">).*(?=</Recipient>)");
                expList.Add(@"(?<=<Recipient xsi:type=""xsd:string"">).*(?=</Recipient>)");
                expList.Add(@"(?<=<Recipient><RFC2822Address>).*(?=</RFC2822Address></Recipient>)");
                expList.Add(@"(?<=<mm7:Recipients><mm7:To><mm7:Number>).*(?=</mm7:Number></mm7:To></mm7:Recipients>)");
                expList.Add(@"(?<=<ns2:Recipients><ns2:To><ns2:Number displayOnly=""false"">).*(?=</ns2:Number>)");
                expList.Add(@"(?<=<ns2:Recipient xsi:type=""ns2:addressType""><ns2:Number displayOnly=""false"">).*(?=</ns2:Number></ns2:Recipient>)");

                expDictionary.Add(Mm7Field.Recipient, expList);

                expList = new List<string>();
                // Several TransactionId patterns anchor on the mustUnderstand attribute that comes
                // before the value. They cover both double and single quotes and an optional space
                // before '>'.
                expList.Add(@"(?<=env:mustUnderstand=""1"">).*(?=</TransactionID>)");
                expList.Add(@"(?<=env:mustUnderstand=""1"" >).*(?=</TransactionID>)");
                expList.Add(@"(?<=env:mustUnderstand='1'>).*(?=</TransactionID>)");
                expList.Add(@"(?<=env:mustUnderstand='1' >).*(?=</TransactionID>)");
                expList.Add(@"(?<=<TransactionID>).*(?=</TransactionID>)");
                expList.Add(@"(?<=<Transaction-ID>).*(?=</Transaction-ID>)");
                expList.Add(@"(?<=<Transaction-ID.xsi:type=""xsd:string"">).*(?=</mm7:Transaction-ID>)");
                expList.Add(@"(?<=<Transaction-ID xsi:type=""xsd:string"">).*(?=</Transaction-ID>)");
                expList.Add(@"(?<=<Transaction-ID.xsi:type='xsd:string'>).*(?=</mm7:Transaction-ID>)");
                expList.Add(@"(?<=<Transaction-ID.xsi:type='xsd:string'>).*(?=</Transaction-ID>)");
                expList.Add(@"(?<=SOAP-ENV:mustUnderstand=""1"">).*(?=</mm7:TransactionID>)");
                expList.Add(@"(?<=<ns1:TransactionID soapenv:mustUnderstand=""1"" xsi:type=""xsd:string"" xmlns:ns1=""http://www.3gpp.org/ftp/Specs/archive/23_series/23.140/schema/REL-6-MM7-1-4"">).*(?=</ns1:TransactionID>)");
                expList.Add(@"(?<=soapenv:mustUnderstand=""0"">).*(?=</ns2:TransactionID>)");
                expDictionary.Add(Mm7Field.TransactionId, expList);

                expList = new List<string>();
                expList.Add(@"(?<=<Date>).*(?=</Date>)");
                expList.Add(@"(?<=<mm7:TimeStamp>).*(?=</mm7:TimeStamp>)");
                expList.Add(@"(?<=<mm7:Date>).*(?=</mm7:Date>)");
                expList.Add(@"(?<=<ns2:Date>).*(?=</ns2:Date>)");

                expDictionary.Add(Mm7Field.Date, expList);

                expList = new List<string>();
                expList.Add(@"(?<=<ExpiryDate>).*(?=</ExpiryDate>)");
                expList.Add(@"(?<=<ns2:ExpiryDate>).*(?=</ns2:ExpiryDate>)");

                expDictionary.Add(Mm7Field.Expiry, expList);


                expList = new List<string>();
                // StatusCode is taken from the Request-Status-Text element. StatusMessage, below,
                // is taken from MMStatus or Request-Status.
                expList.Add(@"(?<=<Request-Status-Text xsi:type=""xsd:string"">).*(?=</Request-Status-Text>)");
                expDictionary.Add(Mm7Field.StatusCode, expList);

                expList = new List<string>();
                expList.Add(@"(?<=<MMStatus>).*(?=</MMStatus>)");
                expList.Add(@"(?<=<mm7:MMStatus>).*(?=</mm7:MMStatus>)");
                expList.Add(@"(?<=<ns2:MMStatus>).*(?=</ns2:MMStatus>)");
                expList.Add(@"(?<=<Request-Status xsi:type=""xsd:string"">).*(?=</Request-Status>)");
                expList.Add(@"(?<=<ns2:StatusText>).*(?=</ns2:StatusText>)");
                expDictionary.Add(Mm7Field.StatusMessage, expList);

                // The shared field is set only after the dictionary is fully built.
                expressionList = expDictionary;
            }
        }

        /// <summary>
        /// postQueryHt must hold a string under POSTQUERYSTRING. If it is missing, postquerystring
        /// is null and the ToLowerInvariant call below throws.
        /// </summary>
        public OzMm7Parser(CyneTra.ozHashtable postQueryHt, OzError myError, string exedir) : this()
        {
            this.logger = myError;
            this.postQueryHt = postQueryHt;
            this.exedir = exedir;
            this.postquerystring = (string)postQueryHt["POSTQUERYSTRING"];

            string lowerCaseQueryString = postquerystring.ToLowerInvariant();
            // This is a substring test on the lowercased body, and the delivery report check comes
            // first. For example, a body containing "<DeliveryReportReq" becomes
            // DeliveryReportRequest even if it also mentions "readreplyreq". Any body matching
            // neither check becomes MessageRequest.
            if (lowerCaseQueryString.Contains(@"deliveryreportreq") ||
                lowerCaseQueryString.Contains(@"deliveryreportreq") ||
                lowerCaseQueryString.Contains(@"mm7deliveryreport.req"))
            {
                MessageType = Mm7MessageType.DeliveryReportRequest;
            }
            else if (lowerCaseQueryString.Contains(@"readreplyreq") ||
                      lowerCaseQueryString.Contains(@"mm7readreport.req"))
            {
                MessageType = Mm7MessageType.ReadReplyRequest;
            }
            else
            {
                MessageType = Mm7MessageType.MessageRequest;
            }
        }

        /// <summary>
        /// Parse the given MM7 MMS submit request to an ozConnectionAPI.OzConnectionSMS message.
        /// </summary>
        public Mm7Message Parse(OzConnectionSMS sms)
        {
            Mm7Message mm7Message = new Mm7Message();

            // Some providers deliver messages with the same message IDs,
            // so the provided MessageID can't be used for saving the message.
            mm7Message.MessageId = Guid.NewGuid().ToString();
            // The GUID is also used as the directory name and, further down, as the CallbackId.
            sms.MessageId = mm7Message.MessageId;

            attachmentDir = Path.Combine(Path.Combine(exedir, @"MMS"), sms.MessageId);
            CyneTraWindows.OzCreateDirIfNe(attachmentDir);
            mms = new MMSMessage(attachmentDir);

            // This must run after the directory exists, because SaveMessage writes Mms.dat into
            // attachmentDir.
            SaveMessage();

            // Find body-start between XML and body (MIME). This should be </env:Envelope>
            // so we select the highest start-position;
            int xmlBodyDivider = 0;
            int xmlBodyDividerLen = 0;
            List<string> sorcePostStringList = new List<string>() {
                            @"</soap-env:envelope>",
                            @"</env:envelope>",
                            @"</soapenv:envelope>",
                            @"</mms>"
            };

            foreach (string str in sorcePostStringList)
            {
                if (postquerystring.ToLowerInvariant().IndexOf(str) > xmlBodyDivider)
                {
                    xmlBodyDivider = postquerystring.ToLowerInvariant().IndexOf(str);
                    xmlBodyDividerLen = str.Length;
                }
            }

            // If no closing tag is found after index 0, neither the XML nor the MIME part is
            // parsed. mm7Message then keeps only the GUID, and mms stays empty.
            if (xmlBodyDivider > 0)
            {
                // This replaces the object that held the GUID, so the returned MessageId is the
                // one taken from the XML. sms.MessageId still holds the GUID.
                mm7Message = this.ParseXml(postquerystring.Substring(0, xmlBodyDivider + xmlBodyDividerLen));
                mms.addRecipientTel(mm7Message.Recipient);
                mms.setSenderTel(mm7Message.Sender);
                mms.subject = mm7Message.Subject;
                mms.deliveryReport = mm7Message.DeliveryReport;
                mms.readReply = mm7Message.ReadReply;
                mms.messagePriority = mm7Message.PriorityChar;
                mms.messageClass = mm7Message.MessageClassChar;

                this.ParseBody(mms, postquerystring.Substring(xmlBodyDivider + xmlBodyDividerLen));
            }


            // If reading mms or building the XML throws, the error is logged as an unknown format.
            // The message is still returned, and sms is left with whatever fields were assigned
            // before the exception.
            try
            {
                sms.CallbackId = sms.MessageId;
                sms.ReceivedTime = DateTime.Now;
                sms.SentTime = DateTime.Now;
                // The "/TYPE=PLMN" address suffix is removed from both sender and receiver. Only
                // the first recipient is used.
                sms.Sender = mms.hFrom != null ? mms.hFrom.Replace(@"/TYPE=PLMN", "") : string.Empty;
                sms.Receiver = mms.hTo.Count > 0 ? ((string)mms.hTo[0]).Replace(@"/TYPE=PLMN", "") : string.Empty;
                sms.MessageData = Mms2MessageData(mms);
                sms.MessageType = "MMS:XML";
            }
            catch (Exception)
            {
                logger.Report(OzError.ERROR_MM7_UNKOWNFORMAT);
            }

            return mm7Message;
        }

        public Mm7Message Parse(OzConnectionDeliveryReport report)
        {
            // The whole body is scanned with no XML/MIME split. No directory is created and
            // nothing is saved, so attachmentDir is not used here.
            Mm7Message mm7Message = this.ParseXml(postquerystring);
            report.Receiver = mm7Message.Recipient;
            report.Sender = mm7Message.Sender;
            report.ReferenceMessageId = mm7Message.MessageId;
            report.ReceivedTime = mm7Message.Date;
            report.StatusMessage = mm7Message.StatusMessage;
            report.StatusCode = mm7Message.StatusMessageCode;

            return mm7Message;
        }

        /// <summary>
        /// Writes the raw body as UTF-8 to Mms.dat. FileMode.CreateNew throws if the file already
        /// exists. That exception, like any other write failure, is reported as a warning and does
        /// not stop parsing.
        /// </summary>
        private void SaveMessage()
        {
            try
            {
                if (postQueryHt.ContainsKey("POSTQUERYSTRING"))
                {
                    Byte[] output = Encoding.UTF8.GetBytes((string)postQueryHt["POSTQUERYSTRING"]);
                    using (var fs = new FileStream(attachmentDir + CyneTraStrings.FileSep + "Mms.dat", FileMode.CreateNew))
                    {
                        fs.Write(output, 0, output.Length);
                        fs.Flush();
                    }
                }
            }
            catch (Exception)
            {
                logger.Report(OzError.WARN_CANNOTSAVE_MESSAGE, attachmentDir + CyneTraStrings.FileSep + "Mms.dat");
            }
        }

        private Mm7Message ParseXml(string xml)
        {
            // Cleaning XML of all non-relevant spaces/returns/tabs
            xml = Regex.Replace(xml, @"[\n\r\t] *", "");

            Mm7Message msg = new Mm7Message();

            foreach (KeyValuePair<Mm7Field, List<string>> pair in expressionList)
            {
                // Multiple variants for each field, the first match wins
                foreach (string expression in pair.Value)
                {
                    try
                    {
                        string matchValue = string.Empty;
                        // Matching ignores case, so tag spelling in any case matches.
                        Match match = Regex.Match(xml, expression, RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            // A match of "on" or "off", in any case, is stored as "True" or
                            // "False". Mms2MessageData writes these flags back out as on/off.
                            if (match.Value.ToLower().Equals(@"on")) //PLMN update
                            {
                                matchValue = @"True";
                            }
                            else if (match.Value.ToLower().Equals(@"off")) //PLMN update
                            {
                                matchValue = @"False";
                            }
                            else
                            {
                                matchValue = match.Value;
                            }
                        }

                        // An empty or missing match moves on to the next pattern. The first
                        // non-empty value is stored, and the remaining patterns for that field are
                        // skipped.
                        if (matchValue.Length > 0)
                        {
                            msg.Set(pair.Key, matchValue);
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // An exception while matching or storing one pattern is logged, and the
                        // next pattern for the same field is still tried.
                        logger.Report(OzError.ERROR_MM7_UNKOWNFORMAT);
                    }
                }
            }

            return msg;
        }

        /// <summary>
        /// Each MIME part with a real name is written into attachmentDir and then registered on
        /// mms. Parts whose name is null or the literal "null" are skipped. Path.GetFileName strips
        /// any directory parts from the name. File.Create overwrites, so a later part with the same
        /// file name replaces an earlier one. A failure on one part is logged, and the loop goes on
        /// to the next part.
        /// </summary>
        private void ParseBody(MMSMessage mms, string Body)
        {
            MimeAttachmentCollection mimeAtts = new MimeAttachmentCollection(Body);

            foreach (MimeAttachment mimeAtt in mimeAtts.Attachments)
            {
                try
                {
                    if ((mimeAtt.Name != null) && (mimeAtt.Name != @"null"))
                    {
                        string filename = attachmentDir + CyneTraStrings.FileSep + Path.GetFileName(mimeAtt.Name);
                        using (BinaryWriter fsM = new BinaryWriter(File.Create(filename)))
                        {
                            fsM.Write(mimeAtt.DecodedContent);
                        }
                        mms.addAttachment(filename, mimeAtt.ContentType);
                    }
                }
                catch (Exception)
                {
                    logger.Report(OzError.WARN_CANNOTSAVE_ATTACHMENT, attachmentDir + CyneTraStrings.FileSep + mimeAtt.Name);
                }
            }
        }

        /// <summary>
        /// Builds an &lt;MMS&gt; element holding subject, messagetext, deliveryreport, readreport,
        /// priority, messageclass and an attachments list. Subject and message text are written
        /// only when they are non-empty.
        /// </summary>
        private static string Mms2MessageData(MMSMessage Mms)
        {
            Mms.getRecipient();

            StringWriter sw = new StringWriter();
            XmlTextWriter xtw = new XmlTextWriter(sw);

            xtw.WriteStartElement(@"MMS");
            if (!string.IsNullOrEmpty(Mms.subject))
            {
                xtw.WriteStartElement(@"subject");
                xtw.WriteString(Mms.subject);
                xtw.WriteEndElement();
            }

            string messagetext = Mms.getMessageText();
            if (messagetext.Length > 0)
            {
                xtw.WriteStartElement(@"messagetext");
                xtw.WriteString(messagetext);
                xtw.WriteEndElement();
            }

            xtw.WriteStartElement(@"deliveryreport");
            xtw.WriteString(Mms.deliveryReport ? @"on" : @"off");
            xtw.WriteEndElement();

            xtw.WriteStartElement(@"readreport");
            xtw.WriteString(Mms.readReply ? "on" : "off");
            xtw.WriteEndElement();

            xtw.WriteStartElement(@"priority");
            xtw.WriteString(Mms.getMessagePriorityString());
            xtw.WriteEndElement();

            xtw.WriteStartElement(@"messageclass");
            xtw.WriteString(Mms.getMessageClassString());
            xtw.WriteEndElement();

            xtw.WriteStartElement(@"attachments");
            // Files whose names contain "AAAA.smil" or "msgdata.txt" are left out of the list.
            // Each listed file name is also appended to Mms.subject after the subject element has
            // been written. For example, subject "Hi" with a.jpg and b.txt leaves Mms.subject as
            // "Hi;a.jpg;b.txt", while the XML still says "Hi".
            foreach (MMSMessageAttachment att in (ArrayList)Mms.attachments)
            {
                if (!att.getFileName().Contains(@"AAAA.smil") &&
                    !att.getFileName().Contains(@"msgdata.txt"))
                {
                    string filename = att.getFullPath();
                    xtw.WriteStartElement(@"attachment");
                    xtw.WriteStartElement(@"filename");
                    xtw.WriteString(filename);
                    xtw.WriteEndElement();

                    string contenttype = att.contentType;
                    // The contenttype element is left out when the attachment has no content type.
                    if (contenttype != null)
                    {
                        xtw.WriteStartElement(@"contenttype");
                        xtw.WriteString(contenttype);
                        xtw.WriteEndElement();
                    }
                    xtw.WriteEndElement();
                    if (Mms.subject == null) Mms.subject = "";
                    if (Mms.subject.Length > 0) Mms.subject += @";";
                    Mms.subject += att.getFileName();
                }
            }
            xtw.WriteEndElement();	// attachments
            xtw.WriteEndElement();	// MMS

            return sw.ToString();
        }

    }
}
