/*
 * Builds and parses binary multimedia messages held as strings in which each char carries one
 * octet. A message is filled in one of two ways: field by field through the public setters and
 * address helpers, or, in the four-argument constructor, from an XML description or plain text
 * wrapped into one. encode first adds a SMIL part if none exists, then writes the header fields,
 * then the content-type value, then each attachment part. decode goes the other way. readMMHeader
 * consumes fields until it reaches the content-type field. readMMBodyMultiPartRelated then splits
 * the remaining parts, saves each under attachmentPath and adds it to attachments, and the subject
 * is also saved to a text file. Both directions share the header fields, the address lists, the
 * attachment collection and attachmentPath, and init must set attachmentPath before anything
 * touches attachments.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;
using CyneTra;

namespace quareZo
    {
    public class MMSMessage
        {
        /// <summary>
        /// Prefix for every attachment file. The decoder joins it to file names by plain
        /// concatenation, while getMessageText uses Path.Combine, so it should end with a directory
        /// separator for both to point at the same folder.
        /// </summary>
        private string attachmentPath = "";
        public bool flagMultipartRelated;
        /// <summary>
        /// The decoder overwrites this with the version byte stripped of its high bit.
        /// encodeMessage writes its own fixed version byte and never reads this field.
        /// </summary>
        private int hVersion = 10;
        public bool flagBccAvailable;
        public bool flagCcAvailable;
        public bool flagContentTypeAvailable;
        public bool flagDateAvailable;
        public bool flagDeliveryReportAvailable;
        public bool flagDeliveryTimeAvailable;
        public bool flagDeliveryTimeAbsolute;
        public bool flagExpiryAvailable;
        public bool flagExpiryAbsolute;
        public bool flagFromAvailable;
        public bool flagMessageClassAvailable;
        public bool flagMessageIdAvailable;
        public bool flagMessageTypeAvailable;
        public bool flagMMSVersionAvailable;
        public bool flagPriorityAvailable;
        public bool flagReadReplyAvailable;
        public bool flagSenderVisibilityAvailable;
        public bool flagStatusAvailable;
        public bool flagSubjectAvailable;
        public bool flagToAvailable;
        public bool flagTransactionIdAvailable;
        public int hMessageType;
        public string hTransactionId;
        public string hMessageId;
        public string hFrom;
        /// <summary>
        /// Default code 128, which getMessageClassString reports as "personal".
        /// </summary>
        public char hMessageClass = (char)(128);
        public int responseStatus;
        public string responseText;
        public long hExpiry;
        public bool hReadReply;
        public long hDeliveryTime;
        /// <summary>
        /// Set to the current Unix time when the object is made. encodeMessage writes it as the
        /// date field and falls back to the current time only when it is zero.
        /// </summary>
        private long hReceivedDate = (long)CyneTraDate.UnixNow();
        private Int64 hReplyChargingDeadline;
        public bool flagReplyChargingDeadlinAbsolute;
        public string hContentType;
        /// <summary>
        /// Both flags default to true, so a new message asks for a delivery report and leaves the
        /// sender visible unless changed.
        /// </summary>
        public bool hDeliveryReport = true;
        public bool hSenderVisibility = true;
        private int hStatus;
        private string multipartRelatedType;
        public string presentationId;
        /// <summary>
        /// Default code 129, which getMessagePriorityString reports as "normal".
        /// </summary>
        public char hPriority = (char)(129);
        /// <summary>
        /// Address lists hold strings with their type suffix, as added by the helpers below or as
        /// read by the decoder. encodeMessage writes each entry null-terminated under its own field
        /// code.
        /// </summary>
        public ArrayList hTo = new ArrayList();
        public ArrayList hCc = new ArrayList();
        public ArrayList hBcc = new ArrayList();
        public MMSMessageAttachmentCollection attachments;
        /// <summary>
        /// Stays null until set, so encodeMessage can leave the subject field out. The subject
        /// property hides the null as an empty string.
        /// </summary>
        private string hSubject = null;
        private OzLogger logger = null;

        #region Constructors
        /// <summary>
        /// init must run first, because fromOzXML adds text and attachments to the collection that
        /// init creates.
        /// </summary>
        public MMSMessage(string AttachmentPath, string originator, string recipient, string ozMMSXML)
            {
            init(AttachmentPath);
            fromOzXML(originator, recipient, ozMMSXML);
        }

        public MMSMessage(string AttachmentPath)
            {
            init(AttachmentPath);
            }

        private void init(string AttachmentPath)
            {
            attachmentPath = AttachmentPath;
            attachments = new MMSMessageAttachmentCollection(attachmentPath);
            }
        #endregion
        #region XML Support
        /// <summary>
        /// Sets the sender and the first recipient as PLMN numbers, then reads the XML. Text that
        /// doesn't begin with '&lt;' after trimming is treated as the message itself. It is wrapped
        /// in a default document with that text as both subject and body, both reports on, high
        /// priority and personal class.
        /// </summary>
        private void fromOzXML(string originator, string recipient, string ozMMSXML)
            {
            setSenderTel(originator);
            addRecipientTel(recipient);
            if (!ozMMSXML.Trim().StartsWith("<"))
                {
                // The text is escaped before it is spliced in, so a '<' or '&' in it stays text.
                string ozText = CyneTraXml.XmlEncode(ozMMSXML);
                ozMMSXML = @"<MMS>
                <subject>"+ozText+@"</subject>
                <messagetext>"+ozText+@"</messagetext>
                <deliveryreport>on</deliveryreport>
                <readreport>on</readreport>
                <priority>high</priority>
                <messageclass>personal</messageclass>
                </MMS>";
                }
            
            // Any exception while reading is swallowed. A malformed document therefore leaves
            // whatever fields and attachments were read before the error in place, and the caller
            // gets no signal.
            try
                {
                XmlTextReader reader = new XmlTextReader(new StringReader(ozMMSXML));
                // With no resolver set, external entities and DTD references are not fetched.
                reader.XmlResolver = null;
                // Whitespace nodes are dropped so that the attachment case below can expect its
                // child elements to be the very next nodes read.
                reader.WhitespaceHandling = WhitespaceHandling.None;
                while (reader.Read())
                    {
                    if(reader.NodeType == XmlNodeType.Element)
                        {
                        string prefix;
                        string localName;
                        ozHashtable Attributes;
                        // Dispatch uses only the local name; the prefix and attributes are
                        // ignored, and unknown elements fall to the default case and are skipped.
                        CyneTra.CyneTraXml.ParseNodeElement(reader, out prefix, out localName, out Attributes);
                        switch(localName)
                            {
                            case "subject":
                                this.subject = CyneTra.CyneTraXml.ReadTextValue(reader);
                                break;
                            case "messagetext":
                                String messageText = CyneTra.CyneTraXml.ReadTextValue(reader);
                                // Each messagetext element adds another text part, so repeated
                                // elements give several parts.
                                this.attachments.addText(messageText);
                                break;
                            case "deliveryreport":
                                // Only "on", in any letter case, turns the report on; any other
                                // text, including empty text, turns it off.
                                if(CyneTra.CyneTraXml.ReadTextValue(reader).ToLowerInvariant() == "on")
                                    this.deliveryReport = true;
                                else
                                    this.deliveryReport = false;
                                break;
                            case "readreport":
                                if(CyneTra.CyneTraXml.ReadTextValue(reader).ToLowerInvariant() == "on")
                                    this.readReply = true;
                                else
                                    this.readReply = false;
                                break;
                            case "priority":
                                String priorityString = CyneTra.CyneTraXml.ReadTextValue(reader);
                                // The priority setter matches lower-case names exactly. An
                                // unrecognised value makes it return false, which is not checked
                                // here, and the previous priority stays (normal by default).
                                this.setMessagePriorityString(priorityString);
                                break;
                            case "messageclass":
                                String messageclass = CyneTra.CyneTraXml.ReadTextValue(reader);
                                // Same rule as priority: an unrecognised class name leaves the
                                // current class, personal by default.
                                this.setMessageClassString(messageclass);
                                break;
                            // Expects filename as the first child and content-type or contenttype
                            // as the second, in that order. If the filename is missing or comes
                            // second, the name stays empty and no attachment is added. If only the
                            // type is missing, the file is added with an empty type.
                            case "attachment":
                                String attFileName = "";
                                String attContentType = "";
                                reader.Read();
                                if(reader.NodeType == XmlNodeType.Element)
                                    {
                                    CyneTra.CyneTraXml.ParseNodeElement(reader, out prefix, out localName, out Attributes);
                                    if(localName == "filename")
                                        {
                                        attFileName = CyneTra.CyneTraXml.ReadTextValue(reader);
                                        }
                                    }
                                reader.Read();
                                if(reader.NodeType == XmlNodeType.Element)
                                    {
                                    CyneTra.CyneTraXml.ParseNodeElement(reader, out prefix, out localName, out Attributes);
                                    if(localName == "content-type" || localName == "contenttype")
                                        {
                                        attContentType = CyneTra.CyneTraXml.ReadTextValue(reader);
                                        }
                                    }

                                if (attFileName != "")
                                    {
                                    if(attContentType != "")
                                        this.addAttachment(attFileName, attContentType);
                                    else
                                        this.addAttachment(attFileName);
                                    }
                                break;
                            default:
                                break;
                            }
                        }
                    }
                }
            catch
                {
                }
            }
        #endregion        
        #region External from/to/cc accessors        
        /// <summary>
        /// Marks the sender as present so that encodeMessage writes it. The number gets the PLMN
        /// suffix, so "12345" is stored as "12345/TYPE=PLMN".
        /// </summary>
        public void setSenderTel(string telNum)
            {
            flagFromAvailable = true;
            hFrom = telNum+"/TYPE=PLMN";
            }

        /// <summary>
        /// Each call appends another To entry, and duplicates are kept.
        /// </summary>
        public void addRecipientTel(string telNum)
            {
            hTo.Add((telNum+"/TYPE=PLMN"));
            }

        public void addRecipientIP4(string ip)
            {
            hTo.Add((ip+"/TYPE=IPv4"));
            }

        public void addRecipientIP6(string ip)
            {
            hTo.Add((ip+"/TYPE=IPv6"));
            }        

        /// <summary>
        /// E-mail addresses are stored without any type suffix.
        /// </summary>
        public void addRecipientEMail(string email)
            {
            hTo.Add(email);
            }

        public string getRecipient()
            {
            string s = "";
            for(int i = 0;i < hTo.Count; i++)
                {
                if(s.Length > 0) s += ";";
                s += ((string)hTo[i]).Replace("/TYPE=PLMN","");
                }
            for(int i = 0;i < hCc.Count; i++)
                {
                if(s.Length > 0) s += ";";
                s += ((string)hCc[i]).Replace("/TYPE=PLMN","");
                }
            return s;
            }
        #endregion
        #region MMS address field handling
        /// <summary>
        /// Splits an address at its first '/' and picks the type from the end of the value: 1 for
        /// PLMN, 2 for IPv4, 3 for IPv6. For example, "+49123/TYPE=PLMN" gives "+49123" and 1. A
        /// suffix matching none of these keeps type 0.
        /// </summary>
        public void decodeAddress(string value, out string address, out int typ)
            {
            int p;
            typ = 0;
            address = value;
            p = value.IndexOf('/');
            // A slash at position 0 counts as no slash, so the whole value stays the address.
            if (p > 0)
                {
                address = value.Substring(0, p);
                if (value.EndsWith("PLMN")) typ = 1;
                if (value.EndsWith("IPv4")) typ = 2;
                if (value.EndsWith("IPv6")) typ = 3;
                }
            else
                {
                // Without a slash, a value with '@' after its first char gets type 3; anything
                // else keeps type 0 and the whole value.
                if (value.IndexOf('@') > 0)
                    typ = 3;
                }
            }
        #endregion
        #region Internal accessors
        // ========================= ReadReply ======================
        public bool readReply
            {
            get
                {
                return hReadReply;
                }
            set
                {
                hReadReply = value;
                }
            }

        // ========================= deliveryReport ======================
        public bool deliveryReport
            {
            get
                {
                return hDeliveryReport;
                }
            set
                {
                hDeliveryReport = value;
                }
            }

        // ========================= getMessageClass ======================
        public char messageClass
            {
            get
                {
                return hMessageClass;
                }
            set
                {
                hMessageClass = value;
                }
            }

        /// <summary>
        /// Maps the class codes 128 to 131 to names. Any other code, such as an unexpected byte
        /// read from a PDU, gives "unknown".
        /// </summary>
        public string getMessageClassString()
            {
            switch (hMessageClass)
                {
                case (char)(128):
                    {
                    return ("personal");
                    }

                case (char)(129):
                    {
                    return ("advertisment");
                    }

                case (char)(130):
                    {
                    return ("informational");
                    }

                case (char)(131):
                    {
                    return ("auto");
                    }
                }
            return ("unknown");
            }

        /// <summary>
        /// Case-sensitive: only the four names spelled exactly as in the case labels match. Any
        /// other input returns false and leaves the class unchanged.
        /// </summary>
        public bool setMessageClassString(string value)
            {
            switch (value)
                {
                case "personal":
                    {
                    hMessageClass = (char)(128);
                    return (true);
                    }

                case "advertisment":
                    {
                    hMessageClass = (char)(129);
                    return (true);
                    }

                case "informational":
                    {
                    hMessageClass = (char)(130);
                    return (true);
                    }

                case "auto":
                    {
                    hMessageClass = (char)(131);
                    return (true);
                    }
                }
            return (false);
            }

        // ========================= getMessagePriority ======================
        public char messagePriority
            {
            get
                {
                return hPriority;
                }
            set
                {
                hPriority = value;
                }
            }
    /// <summary>
    /// Codes 128, 129 and 130 map to low, normal and high; any other value gives "unknown".
    /// </summary>
    public string getMessagePriorityString()
        {
        switch (hPriority)
            {
            case (char)(128):
                {
                return ("low");
                }

            case (char)(129):
                {
                return ("normal");
                }

            case (char)(130):
                {
                return ("high");
                }
            }
        return ("unknown");
        }

    /// <summary>
    /// Inverse of getMessagePriorityString. Matching is case-sensitive, so "High" returns false and
    /// the priority is kept.
    /// </summary>
    public bool setMessagePriorityString(string value)
        {
        switch (value)
            {
            case "normal":
                {
                hPriority = (char)(129);
                return (true);
                }

            case "low":
                {
                hPriority = (char)(128);
                return (true);
                }

            case "high":
                {
                hPriority = (char)(130);
                return (true);
                }
            }
        return (false);
        }
    #endregion

    #region Other accessors
    /// <summary>
    /// Reading never returns null. Setting "" still stores a non-null value, though, so
    /// encodeMessage writes an empty subject field; only null leaves the field out.
    /// </summary>
    public string subject
            {
            get
                {
                if(hSubject == null)
                    {
                    return "";
                    }
                return hSubject;
                }
            set
                {
                hSubject = value;
                }
            }

        // ========= add an attachment

        public void addAttachment(string fileName)
            {
            // Delegates with an empty content type, passed to MMSMessageAttachment as given.
            addAttachment(fileName, "");
            }

        /// <summary>
        /// The attachment goes after any existing parts, and encodeMessage writes parts in
        /// collection order.
        /// </summary>
        public void addAttachment(string fileNameWithFullPath, string contentType)
            {
            MMSMessageAttachment m = new MMSMessageAttachment(fileNameWithFullPath, contentType);
            attachments.Add(m);
            }
        #endregion
        #region Encode a message to the MMS format
        /// <summary>
        /// When no SMIL part exists yet, one is built from the message's current state and added.
        /// Fields and attachments should therefore be final before calling. encodeMessage then
        /// produces the PDU.
        /// </summary>
        public bool encode(out string encodedMMS, out string errorMessage)
            {
            if(!attachments.hasSMIL())
                {
                SMIL S = new SMIL();
                string smilString = S.buildFromMMS(this);
                attachments.addSMIL(smilString);
                }
            return(encodeMessage(out encodedMMS, out errorMessage));
            }

        /// <summary>
        /// Writes the header fields in a fixed order with the content-type field last, because the
        /// decoder stops reading fields there and treats what follows as the body. It fails only
        /// when there is no To recipient, returning an empty result and a message.
        /// </summary>
        private bool encodeMessage(out string resp, out string errorMessage)
            {
            string mmsout;

            // A new random transaction id is made on each call, so two encodings of the same
            // message differ.
            mmsout = CyneTraStrings.RandomString();

            StringBuilder sb = new StringBuilder();
            // encode1 sets the high bit on a field code, so 0x0C becomes 0x8C; readMMHeader masks
            // that bit off again.
            sb.Append(encode1((char)0x0C));
            sb.Append((char)(0x80));
            sb.Append(encode1((char)0x18));
            sb.Append(mmsout);
            // The transaction id is a null-terminated string.
            sb.Append("\0");
            sb.Append(encode1((char)0x0D));
            sb.Append((char)(0x90));
            // The date is written as a length byte followed by its significant bytes from
            // encodeMultiByteNumber, e.g. 0x01020304 gives length 4 then 01 02 03 04.
            double date = hReceivedDate;
            if (date == 0) date = CyneTraDate.UnixNow();
            string sdate = encodeMultiByteNumber(date);
            sb.Append(encode1((char)0x05));
            sb.Append((char)(sdate.Length));
            sb.Append(sdate);
            // The value length counts the 0x80 token and the trailing null besides the address.
            // For "123/TYPE=PLMN" (13 chars) the length is 15, a single byte because it is at most
            // 30.
            if (flagFromAvailable && hFrom != null)
                {
                sb.Append(encode1((char)0x09));
                sb.Append(encodeValueLength(hFrom.Length + 2));
                sb.Append((char)(0x80));
                sb.Append(hFrom + "\0");
                }
            else
                {
                // Without a sender, a one-byte value holding only the 0x81 token is written
                // instead.
                sb.Append(encode1((char)0x09));
                sb.Append('\x01');
                sb.Append((char)(0x81));
                }
            // The earlier fields are already appended at this point, but on failure the builder is
            // simply dropped.
            if (hTo.Count < 1)
                {
                resp = "";
                errorMessage = "No recipient address is specified.";
                return (false);
                }
            else
                {
                for (int i = 0; i < hTo.Count; i++)
                    {
                    sb.Append(encode1((char)0x17));
                    sb.Append((string)(hTo[i]) + "\0");
                    }
                for (int i = 0; i < hCc.Count; i++)
                    {
                    sb.Append(encode1((char)0x02));
                    sb.Append((string)(hCc[i]) + "\0");
                    }
                for (int i = 0; i < hBcc.Count; i++)
                    {
                    sb.Append(encode1((char)0x01));
                    sb.Append((string)(hBcc[i]) + "\0");
                    }
                }
            // Only a null subject is left out. The text is written as is, null-terminated, without
            // the charset prefix the decoder recognises.
            if (hSubject != null)
                {
                sb.Append(encode1((char)0x16));
                sb.Append(hSubject + "\0");
                }
            // Each yes/no field is a single token: 0x80 when the flag is true and 0x81 when it is
            // false.
            sb.Append(encode1((char)0x06));
            if (hDeliveryReport == true)
                sb.Append((char)(0x80));
            else
                sb.Append((char)(0x81));

            sb.Append(encode1((char)0x14));
            if (hSenderVisibility == true)
                sb.Append((char)(0x80));
            else
                sb.Append((char)(0x81));
            sb.Append(encode1((char)0x10));
            if (hReadReply == true)
                sb.Append((char)(0x80));
            else
                sb.Append((char)(0x81));
            // Class and priority are written as their raw chars, so they must already hold the
            // 128-range codes that the string setters use.
            sb.Append(encode1((char)0x0A));
            sb.Append(hMessageClass);
            sb.Append(encode1((char)0x0F));
            sb.Append(hPriority);

            sb.Append(encode1((char)0x04));
            // The content-type value is built separately because its length must come before it.
            // It holds a short type code, then parameter 0x89 with the SMIL type, then parameter
            // 0x8A with the presentation id. This is the parameter layout readContentTypeValue
            // reads after a multipart related type.
            StringBuilder header = new StringBuilder();
            header.Append((char)(0x33 + 0x80));
            header.Append(encode1((char)0x09));
            header.Append("application/smil\0");
            header.Append(encode1((char)0x0A));
            header.Append(attachments.presentationID + "\0");
            // A header longer than 30 bytes gets the 0x1F marker and a uintvar length from
            // encodeValueLength.
            sb.Append(encodeValueLength(header.Length));
            sb.Append(header.ToString());
            // The part count is written as a single char.
            sb.Append((char)(attachments.Count));
            for (int i = 0; i < attachments.Count; i++)
                {
                MMSMessageAttachment m = (MMSMessageAttachment)attachments[i];
                string header_mmpart = m.makeHeader();
                string part_body = m.makeBody();
                // Each part is written as header length, body length, header, then body, using the
                // lengths of the strings that makeHeader and makeBody return.
                sb.Append(CyneTraStrings.LittleEndianEncode(header_mmpart.Length));
                sb.Append(CyneTraStrings.LittleEndianEncode(part_body.Length));
                sb.Append(header_mmpart);
                sb.Append(part_body);
                }
            resp = sb.ToString();
            errorMessage = "";
            return (true);
            }
        #endregion
        #region MMS PDU Decoder
        /// <summary>
        /// Consumes header fields from the front of pdu. Each field is a code byte with its high
        /// bit masked off, followed by a value whose shape depends on the code. Reading ends at the
        /// content-type field or when pdu runs out, so on return pdu starts at the body.
        /// </summary>
        private void readMMHeader(ref string pdu)
            {
            bool flagReadHeader = true;
            bool traceFields = false;
            while (flagReadHeader && pdu.Length > 0)
                {
                // A code with no case consumes no value, so its value bytes are then read as
                // further field codes.
                char fieldName = (char)(CyneTraStrings.ChopChar(ref pdu) & 0x7f);
                switch (fieldName)
                    {
                    case (char)0x0C:                                                                // 0x8c
                        {                                                                           // Message Type
                        if (logger != null && traceFields) logger.Log("FN_MESSAGE_TYPE (0C)");
                        hMessageType = CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x18:                                                                // 0x98
                        {                                                                           // Transaction Id
                        if (logger != null && traceFields) logger.Log("FN_TRANSACTION_ID (18)");
                        hTransactionId = CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    case (char)0x0B:                                                                // 0x8b
                        {
                        if (logger != null && traceFields) logger.Log("FN_MESSAGE_ID (0B)");
                        hMessageId = CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    case (char)0x12:                                                                // 0x92
                        {
                        responseStatus = CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x13:                                                                // 0x93
                        {
                        responseText = CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    case (char)0x15:                                                                // 0x95
                        {
                        if (logger != null && traceFields) logger.Log("FN_STATUS (15)");
                        hStatus = CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x0D:                                                                // 0x8d
                        {
                        if (logger != null && traceFields) logger.Log("FN_MMS_VERSION (0D)");
                        // Only the low seven bits of the version byte are kept.
                        hVersion = CyneTraStrings.ChopChar(ref pdu) & 0x7f;
                        }
                        break;
                    case (char)0x17:                                                                // 0x97
                        {
                        if (logger != null && traceFields) logger.Log("FN_TO (17)");
                        // An address whose first char equals its own length is taken as
                        // length-prefixed with a charset byte, and both bytes are dropped:
                        // "\x05\xEAabc" becomes "abc".
                        string h = CyneTraStrings.Splithead('\0', ref pdu);
                        if (h.Length == h[0])
                            {
                            CyneTraStrings.ChopChar(ref h);
                            CyneTraStrings.ChopChar(ref h);
                            }
                        hTo.Add(h);
                        }
                        break;
                    case (char)0x02:                                                                // 0x82
                        {
                        if (logger != null && traceFields) logger.Log("FN_CC (02)");
                        string h = CyneTraStrings.Splithead('\0', ref pdu);
                        if (h.Length == h[0])
                            {
                            CyneTraStrings.ChopChar(ref h);
                            CyneTraStrings.ChopChar(ref h);
                            }
                        hCc.Add(h);
                        }
                        break;
                    case (char)0x01:                                                                // 0x81
                        {
                        if (logger != null && traceFields) logger.Log("FN_BCC (01)");
                        string h = CyneTraStrings.Splithead('\0', ref pdu);
                        if (h.Length == h[0])
                            {
                            CyneTraStrings.ChopChar(ref h);
                            CyneTraStrings.ChopChar(ref h);
                            }
                        hBcc.Add(h);
                        }
                        break;
                    case (char)0x05:                                                                // 0x85
                        {
                        if (logger != null && traceFields) logger.Log("FN_DATE (05)");
                        // The date is only skipped: the length byte gives how many following bytes
                        // to discard, and hReceivedDate is not changed.
                        CyneTraStrings.Splitnum(CyneTraStrings.ChopChar(ref pdu), ref pdu);
                        }
                        break;
                    case (char)0x06:                                                                // 0x86
                        {
                        if (logger != null && traceFields) logger.Log("FN_DELIVERY_REPORT (06)");
                        // Only the 0x80 token means yes; any other byte turns the report off.
                        if (CyneTraStrings.ChopChar(ref pdu) == 0x80)
                            deliveryReport = true;
                        else
                            deliveryReport = false;
                        }
                        break;
                    case (char)0x14:                                                                // 0x94
                        {
                        if (logger != null && traceFields) logger.Log("FN_STATUS (14)");
                        if (CyneTraStrings.ChopChar(ref pdu) == 0x80)
                            hSenderVisibility = false;
                        else
                            hSenderVisibility = true;
                        }
                        break;
                    case (char)0x10:                                                                // 0x90
                        {
                        if (logger != null && traceFields) logger.Log("FN_READ_REPLY (10)");
                        if (CyneTraStrings.ChopChar(ref pdu) == 0x80)
                            hReadReply = true;
                        else
                            hReadReply = false;
                        }
                        break;
                    case (char)0x09:                                                                // 0x89
                        {
                        if (logger != null && traceFields) logger.Log("FN_FROM (09)");
                        // The first byte, taken as a one-byte value length, is skipped. Only the
                        // 0x80 token is followed by an address; any other token leaves hFrom
                        // unchanged.
                        CyneTraStrings.ChopChar(ref pdu);
                        if (CyneTraStrings.ChopChar(ref pdu) == 0x80)
                            hFrom = CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    case (char)0x16:                                                                // 0x96
                        {
                        if (logger != null && traceFields) logger.Log("FN_SUBJECT (16)");
                        // The else belongs to the inner if, so with two or fewer bytes left
                        // nothing is consumed. When the second byte is 0xEA, the length and
                        // charset bytes are dropped and the text's chars are turned back into
                        // bytes and read as UTF-8. Otherwise the text is taken as is.
                        if (pdu.Length > 2)
                            if (pdu[1] == 0xEA)           // UTF-8 encoding
                                {
                                CyneTraStrings.ChopChar(ref pdu);
                                CyneTraStrings.ChopChar(ref pdu);
                                hSubject = CyneTraStrings.Splithead('\0', ref pdu);
                                hSubject = Encoding.UTF8.GetString(
                                    CyneTraStrings.StringToByteArray(hSubject));
                                }
                            else
                                hSubject = CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    case (char)0x0A:                                                                // 0x8a
                        {
                        if (logger != null && traceFields) logger.Log("FN_MESSAGE_CLASS (0A)");
                        // The raw class byte is stored, so getMessageClassString gives a name only
                        // for codes 128 to 131.
                        messageClass = CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x08:                                                                // 0x88
                        {
                        if (logger != null && traceFields) logger.Log("FN_EXPIRY (08)");
                        // decodeTime also sets the matching absolute flag, and the stored value is
                        // already multiplied by 1000.
                        hExpiry = decodeTime(ref pdu, ref flagExpiryAbsolute);
                        }
                        break;
                    case (char)0x07:                                                                // 0x87
                        {
                        if (logger != null && traceFields) logger.Log("FN_DELIVERY_TIME (07)");
                        hDeliveryTime = decodeTime(ref pdu, ref flagDeliveryTimeAbsolute);
                        }
                        break;
                    case (char)0x0F:                                                                // 0x8f
                        {
                        if (logger != null && traceFields) logger.Log("FN_PRIORITY (0F)");
                        hPriority = CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x04:                                                                // 0x84
                        {
                        if (logger != null && traceFields) logger.Log("FN_CONTENT_TYPE (04)");
                        hContentType = readContentTypeValue(ref pdu, out multipartRelatedType, out presentationId);
                        // The content type is the last header field, so the loop stops here and
                        // the body follows.
                        flagReadHeader = false;
                        }
                        break;
                    // This case and the ones after it only skip their values, each in the shape
                    // its code uses, so the cursor stays on a field code. Only 0x1D keeps its
                    // value.
                    case (char)0x19:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x1A:
                        {
                        CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    case (char)0x1B:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x1C:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x1D:
                        {
                        hReplyChargingDeadline = decodeTime(ref pdu, ref flagReplyChargingDeadlinAbsolute);
                        }
                        break;
                    case (char)0x1E:
                        {
                        CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    case (char)0x1F:
                        {
                        decodeMultipleByteInt(CyneTraStrings.ChopChar(ref pdu), ref pdu);
                        }
                        break;
                    // Two single bytes and then a null-terminated string are skipped.
                    case (char)0x20:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        CyneTraStrings.ChopChar(ref pdu);
                        CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    case (char)0x21:
                        {
                        CyneTraStrings.Splitnum((int)decodeValueLength(ref pdu), ref pdu);
                        }
                        break;
                    case (char)0x22:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x23:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x24:
                        {
                        decodeValueLength(ref pdu);
                        CyneTraStrings.ChopChar(ref pdu);
                        CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    case (char)0x25:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x26:
                        {
                        CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    case (char)0x27:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x29:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x2A:
                        {
                        // A value length, then one byte, then an integer filling the remaining len
                        // - 1 bytes, which is discarded.
                        int len = (int)decodeValueLength(ref pdu);
                        CyneTraStrings.ChopChar(ref pdu);
                        decodeMultipleByteInt(len - 1, ref pdu);
                        }
                        break;
                    case (char)0x2B:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x2C:
                        {
                        // Same shape as 0x2A: value length, one byte, then len - 1 bytes of
                        // integer, discarded.
                        int len = (int)decodeValueLength(ref pdu);
                        CyneTraStrings.ChopChar(ref pdu);
                        decodeMultipleByteInt(len - 1, ref pdu);
                        }
                        break;
                    case (char)0x2D:
                        {
                        decodeMultipleByteInt(CyneTraStrings.ChopChar(ref pdu), ref pdu);
                        }
                        break;
                    case (char)0x2F:
                        {
                        decodeMultipleByteInt(CyneTraStrings.ChopChar(ref pdu), ref pdu);
                        }
                        break;
                    case (char)0x31:
                        {
                        CyneTraStrings.ChopChar(ref pdu);
                        }
                        break;
                    case (char)0x32:
                        {
                        CyneTraStrings.Splitnum((int)decodeValueLength(ref pdu), ref pdu);
                        }
                        break;
                    case (char)0x33:
                        {
                        decodeMultipleByteInt(CyneTraStrings.ChopChar(ref pdu), ref pdu);
                        }
                        break;
                    case (char)0x36:
                        {
                        CyneTraStrings.Splithead('\0', ref pdu);
                        }
                        break;
                    } // Switch end
                } // while end
            }

        public static string encode1(byte bytec)
            {
            // Adds 0x80 to set the high bit of a code, the same as the char overload.
            return (((char)(bytec + 0x0080)).ToString());
            }

        public static string encode1(char bytec)
            {
            // Sets the high bit of a code, e.g. 0x0C to 0x8C, the form the short field codes take
            // in the PDU.
            return (((char)(bytec + 0x0080)).ToString());
            }

        public static string encode1(string bytes)
            {
            // Applies the same offset to each char, so "\x0C\x0D" gives 0x8C 0x8D; an empty input
            // gives "".
            string r = "";
            for (int i = 0; i < bytes.Length; i++)
                r += ((char)(bytes[i] + 0x0080)).ToString();
            return r;
            }

        //================================================

        public static string encodeMultiByteNumber(double lData)
            {
            // Writes the integer part of lData as big-endian bytes with leading zero bytes
            // dropped, using at most five bytes. The cast to long truncates any fraction, and zero
            // gives an empty string.
            string encodedNumber = "";
            long lPower = 1;
            long lResidual = (long)lData;
            int Digit;
            int Position = 0;
            int NoOfDigits;
            char[] sRet = new char[32];
            for (byte m = 0; m <= 31; m++)
                sRet[m] = (char)0;
            for (int n = 4; n >= 0; n--)
                {
                lPower = 1;
                for (int l = 0; l < n; l++)
                    lPower = lPower * 256;
                // Digit is the byte at weight 256^n. Once a non-zero byte has been found, later
                // zero bytes are kept, so inner zeros survive: 0x010002 gives 01 00 02.
                Digit = (int)(lResidual / lPower);
                if ((Digit != 0) || (Position != 0))
                    {
                    int temp = (int)(lResidual % (lPower));
                    sRet[Position] = (char)Digit;
                    lResidual = temp;
                    Position += 1;
                    }
                }
            NoOfDigits = Position;
            encodedNumber = "";
            // The loop copies every significant byte in order. For 0x01020304
            // it yields 01 02 03 04.
            for (int j = 0; j < NoOfDigits; j++)
                encodedNumber = encodedNumber + (sRet[j]).ToString();
            return (encodedNumber);
            }

        public static int decodeMultipleByteInt(int len, ref string pdu)
            {
            // Reads len bytes as a big-endian unsigned number: 01 2C gives 300. A len of 0 or less
            // returns 0 and consumes nothing, and more than four bytes can exceed the range of
            // int.
            int ret = 0;
            char dig;
            for (int i = 0; i < len; i++)
                {
                dig = CyneTraStrings.ChopChar(ref pdu);
                // Each byte shifts the result by 256.
                ret = ret * 256 + dig;
                }
            return (ret);
            }

        public static string encodeValueLength(Int64 value)
            {
            string r;
            // Lengths up to 30 fit in one byte. Larger ones get the 0x1F marker and a uintvar, so
            // 300 gives 1F 82 2C.
            if (value <= 30)
                {
                r = (((char)value).ToString());
                }
            else
                {
                r = "\x1f" + encodeUintVarNumber(value);
                }
            return (r);
            }

        public static Int64 decodeValueLength(ref string pdu)
            {
            // Inverse of encodeValueLength: a first byte below 31 is the length itself, and 31
            // means a uintvar follows. Any byte above 31 is consumed and 0 is returned.
            Int64 r = 0;
            char c = CyneTraStrings.ChopChar(ref pdu);
            if (c < (char)31)
                {
                r = c;
                }
            else
                {
                if (c == (char)31)
                    {
                    r = CyneTraStrings.SplitUIntVal(ref pdu);
                    }
                }
            return (r);
            }
        // convert from integer to BE 
        public static string encodeUintVarNumber(Int64 ldata)
            {
            // Splits ldata into 7-bit groups from weight 128^4 down, setting the high bit on every
            // group but the last so a reader knows more follow. Leading zero groups are skipped,
            // so 0 yields an empty string.
            Int32 Power = 1;
            Int32 Position = 0;
            Int64 lResidual = ldata;
            int Digit;
            char[] sRet = new char[32];

            for (byte m = 0; m <= 31; m++)
                sRet[m] = (char)0;
            for (int n = 4; n >= 0; n--)
                {
                Power = 1;
                for (int l = 0; l < n; l++)
                    Power = Power * 128;
                // For 300, the group at weight 128 is 2, written as 0x82, and the final group is
                // 44, written as 0x2C.
                Digit = (int)(lResidual / Power);
                if ((Digit != 0) || (Position != 0))
                    {
                    long temp = lResidual % Power;
                    if (n != 0)
                        {
                        sRet[Position + 1] = (char)(Digit + 0x80);
                        }
                    else
                        {
                        sRet[Position + 1] = (char)(Digit);
                        }
                    lResidual = temp;
                    Position += 1;
                    }
                }
            // Slot 0 gets the count. The copy starts at 1 and includes Position, so the output
            // holds only the groups. For 300 it yields 82 2C.
            sRet[0] = (char)Position;
            string ret = "";
            for (int j = 1; j <= Position; j++)
                ret = ret + (sRet[j]).ToString();
            return (ret);
            }
        public static int decodeTime(ref string pdu, ref bool flagAbsolute)
            {
            // Reads a value length and a token. Token 128 is followed by its own length byte and
            // that many bytes. Token 129 holds a length-prefixed integer when the value length is
            // over 3, otherwise a single byte whose low seven bits are the number. The result is
            // multiplied by 1000, and any other token returns 0 with the flag unchanged.
            int flen = (int)(decodeValueLength(ref pdu));
            char ftype = CyneTraStrings.ChopChar(ref pdu);
            int time = 0;
            if (ftype == (char)(128))
                {
                flen = CyneTraStrings.ChopChar(ref pdu);
                time = decodeMultipleByteInt(flen, ref pdu) * 1000;
                flagAbsolute = true;
                }
            if (ftype == (char)(129))
                {
                flagAbsolute = false;
                if (flen > 3)
                    {
                    flen = CyneTraStrings.ChopChar(ref pdu);
                    time = decodeMultipleByteInt(flen, ref pdu) * 1000;
                    }
                else
                    {
                    // Value length 2, token 0x81 and byte 0x8A give 10 * 1000 = 10000.
                    time = (((char)(CyneTraStrings.ChopChar(ref pdu) & (0x7f))) * 1000);
                    }
                }
            return (time);
            }
        public static string readContentTypeValue(ref string pdu, out string multipartRelatedType, out string presentationID)
            {
            // Reads one content type in one of three forms chosen by the first byte. At 0x80 or
            // above it is a short code looked up by its low seven bits in
            // MMSConstants.contentTypeRev. From 32 to 127 it starts a null-terminated text. Below
            // 32 it is a value length wrapping a type plus parameters. The out values start as the
            // multipart related default and an empty id, and change only in the third form.
            char octet = CyneTraStrings.ChopChar(ref pdu);
            string ret = "";
            multipartRelatedType = "application/vnd.wap.multipart.related";
            presentationID = "";
            if (octet >= 0x80)
                {
                char hbyte = (char)(octet & (0x7f));
                // The key is the masked code as a one-char string.
                ret = (string)MMSConstants.contentTypeRev[hbyte.ToString()];
                }
            else if (octet >= 32 && octet < 0x80)
                {
                // The byte belongs to the text, so it is put back before reading up to the null.
                pdu = octet.ToString() + pdu;
                ret = CyneTraStrings.Splithead('\0', ref pdu);
                }
            else if (octet < 32)
                {
                // Put back so that decodeValueLength can read it as the length, including the 31
                // marker for longer values. The whole value is cut out into ctvalue, and pdu keeps
                // what follows it.
                pdu = octet.ToString() + pdu;
                string ctvalue = CyneTraStrings.Splitnum((int)(decodeValueLength(ref pdu)), ref pdu);
                octet = CyneTraStrings.ChopChar(ref ctvalue);
                if (octet >= 0x80)
                    {
                    char hbyte = (char)(octet & (0x7f));
                    ret = (string)MMSConstants.contentTypeRev[hbyte.ToString()];
                    }
                else if (octet >= 32 && octet < 0x80)
                    {
                    ctvalue = octet.ToString() + ctvalue;
                    ret = CyneTraStrings.Splithead('\0', ref ctvalue);
                    }
                else
                    {
                    // An inner byte below 32 fits neither form, so it and the rest of the value
                    // are returned as the type.
                    ret = octet.ToString() + ctvalue;
                    }
                // Parameters are read only after this exact type. A 0x89 parameter gives the
                // related type, and only right after it a 0x8A parameter gives the presentation
                // id; both codes are compared with the high bit masked off.
                if (ret == "application/vnd.wap.multipart.related")
                    {
                    if ((ushort)(CyneTraStrings.ChopChar(ref ctvalue) & 0x7f) == 9)
                        {
                        multipartRelatedType = CyneTraStrings.Splithead('\0', ref ctvalue);
                        if ((ushort)(CyneTraStrings.ChopChar(ref ctvalue) & 0x7f) == 10)
                            {
                            presentationID = CyneTraStrings.Splithead('\0', ref ctvalue);
                            }
                        }
                    }
                }
            return (ret);
            }

        private void readMMBodyMultiPartRelated(ref string pdu)
            {
            // Reads a one-byte part count, then for each part two uintvar lengths, the header and
            // the body. Each part is saved to a file and added to attachments in PDU order.
            for (int i = 0, nParts = CyneTraStrings.ChopChar(ref pdu); i < nParts; i++)
                {
                uint lenNextHeader = CyneTraStrings.SplitUIntVal(ref pdu);
                uint lenNextBody = CyneTraStrings.SplitUIntVal(ref pdu);
                string mmheader = CyneTraStrings.Splitnum((int)lenNextHeader, ref pdu);
                string mmbody = CyneTraStrings.Splitnum((int)lenNextBody, ref pdu);
                // The fields are passed as out arguments, so each part's content type overwrites
                // multipartRelatedType and presentationId read from the message header.
                string ct = readContentTypeValue(ref mmheader, out multipartRelatedType, out presentationId);
                // The default name is "A" plus the part index, e.g. "A0", used when the header
                // gives no usable name.
                string fn = "A" + i;
                if (mmheader.Length > 0)
                    {
                    // After the content type, a header byte of '@' (after masking) or 0x0E
                    // introduces a null-terminated name; with '@', one more byte is skipped first.
                    char n = (char)(CyneTraStrings.ChopChar(ref mmheader) & 0x7f);
                    if (n == '@' || n == 0x0e)
                        {
                        if (n == '@')
                            CyneTraStrings.ChopChar(ref mmheader);
                        fn = attachmentFileName(CyneTraStrings.Splithead('\0', ref mmheader), fn);
                        }
                    }
                // attachmentPath and the name are joined by plain concatenation.
                MMSMessageAttachment mm = new MMSMessageAttachment(attachmentPath + fn, ct)
                    {
                    content = mmbody
                    };
                mm.save();
                attachments.Add(mm);
                }
            }

        /// <summary>
        /// Replaces each char the platform forbids in file names with '_', so "../x" becomes
        /// ".._x", a single name with no separator. A null or empty name, or a result that is blank
        /// or only dots such as "..", falls back to the default name.
        /// </summary>
        private static string attachmentFileName(string name, string fallback)
            {
            if (string.IsNullOrEmpty(name))
                return fallback;
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
                sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            string r = sb.ToString();
            if (r.Trim().Trim('.').Length == 0)
                return fallback;
            return r;
            }

        /// <summary>
        /// Order matters: readMMHeader must leave pdu at the body for readMMBodyMultiPartRelated,
        /// which parses the body as multipart whatever content type the header gave. Decoded
        /// addresses and parts are added to the existing lists, not replacing them.
        /// </summary>
        public void decode(string mmspdu)
            {
            readMMHeader(ref mmspdu);
            readMMBodyMultiPartRelated(ref mmspdu);
            addSubjectToBody();
            }

        /// <summary>
        /// A non-empty subject is also saved as subject.txt under attachmentPath; the file is not
        /// added to attachments.
        /// </summary>
        private void addSubjectToBody()
            {
            if (hSubject != null)
                if (hSubject.Length > 0)
                    {
                    MMSMessageAttachment att = new MMSMessageAttachment(attachmentPath+"subject.txt", "text/plain");
                    att.content = hSubject;
                    att.save();
                    }
            }

        #endregion

        #region Interpret facilities
        /// <summary>
        /// Collects text from plain-text parts. A part with empty content is read from its file
        /// under attachmentPath, replacing what s held, and a non-empty s then gets a trailing
        /// CRLF. A part's own content is used only while s is still empty. With no text at all, the
        /// subject is returned.
        /// </summary>
        public string getMessageText()
            {
            string s = "";
            for (int i = 0; i < attachments.Count; i++)
                {
                MMSMessageAttachment a = (MMSMessageAttachment)attachments[i];

                if (a.isPlainText == true)
                    {
                    try
                        {
                        if (string.IsNullOrEmpty(a.content))
                            {
                            var fn = Path.Combine(attachmentPath, a.getFileName());
                            if (File.Exists(fn))
                                {
                                s = File.ReadAllText(fn);
                                }
                            }
                        }
                    catch (Exception)
                        {
                        }
                    if (s.Length > 0)
                        {
                        if (!s.EndsWith("\r\n"))
                            s = s + "\r\n";
                        }

                    if (string.IsNullOrEmpty(s))
                        {
                        s = s + a.content;
                        }
                    }
                }
            // The subject is a fallback only when no part gave any text.
            if (s == "" && hSubject != null)
                s = hSubject;
            return (s);
            }
        #endregion
        }
    }
