/*
 * Defines the base e-mail content, which holds a subject, a body and a list of attachment file
 * paths, and event arguments that pair such a message with recipients and an error text. The
 * message converts to a System.Net.Mail MailMessage with plain-text and HTML alternate views and
 * file attachments. It also converts to and from a flat tag dictionary: HtmlBody, Subject, and
 * Attachment_Name_n, Attachment_Path_n and Attachment_Mime_n numbered from 1. The ToMessages
 * methods copy those tags into one OzMessage per recipient, and Tags_AddAttachment appends to the
 * same numbering on an existing OzMessage. Disposing the message deletes attachment files still on
 * disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Event data for an e-mail operation; the parameterless constructor gives an empty message, an
    /// empty recipient list and an empty error text instead of nulls.
    /// </summary>
    public class OzEmailMessageArgs : EventArgs
    {
        public OzEmailMessage Message { get; private set; }
        public List<MailAddress> Recipients { get; private set; }
        public string ErrorMessage { get; private set; }

        public OzEmailMessageArgs()
        {
            Message = new OzEmailMessage(string.Empty,string.Empty, new List<string>());
            Recipients = new List<MailAddress>();
            ErrorMessage = string.Empty;
        }

        public OzEmailMessageArgs(OzEmailMessage message, List<MailAddress> recipients, string errorMessage = "")
        {
            Message = message;
            Recipients = recipients;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Represents an e-mail with the sender, recipients, message and attachments
    /// </summary>
    [DataContract(Name = "OzEmailMessage", Namespace = "Ozeki")]
    [OzA_NiceTypeName("E-mail message", ShortName = "E-mail")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "Please compose your E-mail message. Please provide the subject and the message content. Optionally you may attach one or more files to the e-mail.", DescriptionTitle = "Compose E-mail")]
    [OzA_Icon("OzEmailClient.svg", Mini16x16 = "email@_TypeIcon.svg")]
    public class OzEmailMessage : OzContent, IOzUpdateNotification
    {
        #region Instance variables -------------------------




        [OzA_Form("Subject", Type = typeof(OzGPC_TextBox), GroupBox = "Email", TabPage = "General", LabelPosition = OzA.LabelPosition.None, InitParameters = new Object[] { "", "", "Please enter the e-mail subject" }, CSSLabel = "width: 17px", CSSStyle = "width: 100%; max-width: none;", Label = "", Order = 3)]
        [OzA_List("Subject")]
        [DataMember]
        public virtual string Subject { get; set; }             //subject of the email


        [OzA_Validator(typeof(OzValidator_EmptyEmail))]
        [OzA_Form("Body", Type = typeof(OzGPC_CodeContentEditor), GroupBox = "Email", TabPage = "General", LabelPosition = OzA.LabelPosition.None, InitParameters = new Object[] {"", "Please enter the e-mail message text", "", 10, 20 }, CSSStyle = "width: 600px; height: 250%;", Label = "", Order = 4)]
        [OzA_List("Body", Type = typeof(OzGPC_LabelShortened_ToolTip))]
        [DataMember]
        public override string MessageText { get; set; }//text body of the email

        [OzA_Form("Attachments", Type = typeof(OzGPC_AttachmentUpload), GroupBox = "Email", TabPage = "General", Label = "", Order = 5, LabelPosition = OzA.LabelPosition.None)]
        [OzA_List("Attachments", Type = typeof(OzGPC_AttachmentLabel))]
        [DataMember]
        public virtual OzAttachmentList Attachments { get; set; }  //contains a local copy of all files attached to the email



        private string GetIconPath(bool mini = false)
        {
            string result = string.Empty;

            var icons = this.GetType().GetCustomAttributes(typeof(OzA_Icon), true);
            if(icons.Length > 0)
            {
                if (mini)
                {
                    result = ((OzA_Icon)icons[0]).Mini16x16;
                }
                else
                {
                    result = ((OzA_Icon)icons[0]).Name;
                }
            }

            return result;
        }

        public override OzGPC GetContentGPC()
        {
            var list = new OzGPC_List { Orientation = OzListItemType.Vertical, ItemDistance = "5px" };
            list.Add(new OzGPC_Label(Subject));
            list.Add(GetPreviewIconGPC());
            return list;
        }

        protected override OzGPC GetContentTypeGPC()
        {
            OzGPC icon = new OzGPC_Image("email@_TypeIcon.svg");
            icon.CSS.Box.Width = "16px";
            icon.CSS.Box.Height = "16px";
            icon.CSSUpdate();
            return icon;
        }

        public override string ToString()
        {
            return $"E-mail: {CyneTraStrings.Substring(Subject, 20)}";
        }

        public override OzGPC GetPreviewIconGPC()
        {
            var icon = new OzGPC_Image(GetIconPath(false));
            icon.CSS.Box.Display = BoxDisplay.Flex;
            icon.CSSUpdate();
            var email = new OzGPC_EmailSimple() { Title = this.Subject, Icon = icon, Content = GetPreviewContent() };
            return email;
        }
        #endregion



        #region Constructors -------------------------------

        /// <summary>
        /// Chains to the three-argument constructor, so a default message starts with an empty
        /// subject, an empty body and an empty attachment list.
        /// </summary>
        public OzEmailMessage() : this("","", new List<string>()) { }

        public OzEmailMessage(String subject, String body)
            :this(subject, body, new List<string>()) { }


        /// <summary>
        /// Exceptions while setting the fields are logged at Error level rather than thrown, so a
        /// failure here yields an object with only the fields set before the exception.
        /// </summary>
        public OzEmailMessage(String subject, string body, List<String> attachments)
        {
            try
            {
                Subject = subject;
                MessageText = body;
                Attachments = new OzAttachmentList(attachments);
            }
            catch (Exception ex)
            {
                OzFramework.LogSource.Log(LogLevel.Error, "Cannot create mail address. Message: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Creates dictionary cotaning the e-mail message Subject, Body, and attachments.
        /// </summary>
        /// <returns>Returns the e-mail message you have created.</returns>
        public override Dictionary<string, string> ToTags()
        {
            // Tags are built fresh on each call. HtmlBody is written only for a non-empty body and
            // holds MessageText as is, HTML or not; Subject is always written, even when null.
            // Attachments get three tags each, numbered from 1 in list order, e.g. files
            // "C:\in\r.pdf" and "C:\in\x.png" give Attachment_Name_1 "r.pdf", Attachment_Path_1
            // the full path and Attachment_Mime_1 looked up from ".pdf", then the same three keys
            // ending in 2.
            Dictionary<string, string> result = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(MessageText))
            {
                string activebody = null;
                activebody = MessageText;
                result.Add("HtmlBody", activebody);
            }
            result.Add("Subject", Subject);
           
            if (Attachments != null)
            {
                int counter = 1;
                foreach (var item in Attachments)
                {
                    var counterstring = counter.ToString();
                    result.Add("Attachment_Name_" + counterstring, Path.GetFileName(item));
                    result.Add("Attachment_Path_" + counterstring, item);
                    result.Add("Attachment_Mime_" + counterstring, OzHTTPContentType.GetMimeType(Path.GetExtension(item)));
                    counter++;
                }
            };

            return result;
        }

        public override List<OzMessage> ToMessages(List<string> emails)
        {
            // Unlike the two-argument overload this does not check for a null list; empty or null
            // addresses are skipped, and each message gets the address both as ToAddress and as a
            // To tag.
            List<OzMessage> messages = new List<OzMessage>();
            foreach (var item in emails)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    OzMessage msg = ToMessage(item);
                    msg.Tags.AddTag("To", item);
                    msg.ToAddress = item;
                    messages.Add(msg);
                }
            }
            return messages;
        }
        public OzMessage ToMessage(string from, string to)
        {
            // Takes the first element, so to must be a non-empty string; for null or empty the
            // list is empty and indexing it throws.
            return ToMessages(from, new List<string>() { to })[0];
        }
        public List<OzMessage> ToMessages(string from, List<string> toEmails)
        {
            if (toEmails == null) { return null; }

            List<OzMessage> messages = new List<OzMessage>();
            foreach (var item in toEmails)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    // Each recipient gets its own message with a fresh tag set from ToTags, then
                    // To and From tags and addresses for that recipient; a null list returns null
                    // rather than an empty list.
                    OzMessage msg = new OzMessage();
                    msg.Text = MessageText;
                    var tags = ToTags();
                    msg.Tags.AddTag(tags, true);
                    msg.ToAddress = item;
                    msg.Tags.AddTag("To", item);
                    msg.Tags.AddTag("From", from);
                    msg.FromAddress = from;
                    messages.Add(msg);
                }
            }
            return messages;
        }


        /// <summary>
        /// A missing HtmlBody, which is what ToTags produces for an empty body, yields an empty
        /// body. Attachments are added to the current list, not used in its
        /// place.
        /// </summary>
        public override void FromTags(Dictionary<string, string> tags)
        {
            // Subject must be present or the indexer throws KeyNotFoundException, and Attachments
            // must be non-null. Attachment paths are taken in the dictionary's enumeration order,
            // not by their number suffix.
            Subject = tags["Subject"];
            MessageText = tags.TryGetValue("HtmlBody", out string htmlBody) ? htmlBody : string.Empty;
            foreach (var item in tags.Where(x => x.Key.StartsWith("Attachment_Path_")).Select(x => x.Value).ToList())
            {
                Attachments.Add(item);
            }
        }

        public static void Tags_AddAttachment(OzMessage env, string filepath, int attachmentPosition = 0)
        {
            // A position below 1 means the next free slot: one more than the count of existing
            // Attachment_Path_ tags, e.g. two attached files give position 3. A position of 1 or
            // more is used as given.
            if(attachmentPosition < 1)
            {
                attachmentPosition = 1;
                foreach (KeyValuePair<string, string> item in env.Tags.GetTagsCopy())
                {
                    if (item.Key.StartsWith("Attachment_Path_"))
                    {
                        attachmentPosition++;
                    }
                }
            }
            string filename = Path.GetFileName(filepath);
            string mime = OzHTTPContentType.GetMimeType(Path.GetExtension(filepath));
            env.Tags.AddTag("Attachment_Name_" + attachmentPosition, filename);
            env.Tags.AddTag("Attachment_Path_" + attachmentPosition, filepath);
            env.Tags.AddTag("Attachment_Mime_" + attachmentPosition, mime);
        }

        #endregion

        #region public functions ---------------------------

        /// <summary>
        /// Converts the e-mail message with its attachments to a MailMessage
        /// </summary>
        /// <returns>A Mail Message</returns>
        public virtual MailMessage ToMailMessage()
        {
            MailMessage email = new MailMessage();
            email.Subject = Subject;
            // IsBodyHtml is set, but the body itself goes into alternate views; a body in which no
            // HTML tags are found is converted, turning line breaks into <BR>.
            email.IsBodyHtml = true;
            
            AddHtmlAndTextBody(email, MessageText, !CyneTraStrings.HTMLTagsPresent(MessageText));

            // Attachments must be non-null. A file that cannot be attached is left out and its
            // error text is dropped, so the mail is still built without it.
            foreach (var attachment in Attachments)
            {
                if (CreateAttachment(attachment, out Attachment newAttachment, out string errorMessage))
                {
                    email.Attachments.Add(newAttachment);
                }
            }
            return email;
        }

        public static void AddHtmlAndTextBody(MailMessage message, string body, bool convertToHtml = false)
        {
            var plainTextBody = CyneTraStrings.HTMLToPlainText(body);
            AlternateView plainTextMail = null;
            AlternateView htmlMail = null;
            // Only the HTML view gets the line-break conversion, e.g. "a\nb" becomes "a\n<BR>b";
            // the plain-text view comes from HTMLToPlainText on the original body.
            var htmlbody = convertToHtml ? body.Replace("\n", "\n<BR>") : body;

            // On Windows both views are UTF-8 with 7-bit transfer encoding; on Unix-like systems
            // they carry the charset of Encoding.Default instead.
            if (CyneTraWindows.IsRunningOnWindows())
            {
                plainTextMail = AlternateView.CreateAlternateViewFromString(plainTextBody, Encoding.UTF8, "text/plain");
                plainTextMail.TransferEncoding = System.Net.Mime.TransferEncoding.SevenBit;
                htmlMail = AlternateView.CreateAlternateViewFromString(htmlbody, Encoding.UTF8, "text/html");
                htmlMail.TransferEncoding = System.Net.Mime.TransferEncoding.SevenBit;
            }
            if (CyneTraWindows.IsRunningOnUnixLikeSystem())
            {
                plainTextMail = AlternateView.CreateAlternateViewFromString(plainTextBody, new ContentType("text/plain"));
                plainTextMail.ContentType.CharSet = Encoding.Default.HeaderName;
                htmlMail = AlternateView.CreateAlternateViewFromString(htmlbody, new ContentType("text/html"));
                htmlMail.ContentType.CharSet = Encoding.Default.HeaderName;
            }
                
            // Plain text is added before HTML because in multipart/alternative the last part is
            // the most preferred, so clients that can show HTML pick it.
            message.AlternateViews.Add(plainTextMail);
            message.AlternateViews.Add(htmlMail);

        }


        public static bool CreateAttachment(string attachmentPath, out Attachment attachment, out string errorMessage)
        {
            // The file is checked first so a missing path gives a specific message; other failures
            // are caught below, and errors come back through errorMessage rather than as
            // exceptions.
            if (!File.Exists(attachmentPath))
            {
                errorMessage = $"Could not find e-mail attachment '{attachmentPath}'";
                attachment = null;
                return false;
            }
            try
            {
                //create attachment
                attachment = new Attachment(attachmentPath, MediaTypeNames.Application.Octet);

                //set attachment properties
                ContentDisposition disposition = attachment.ContentDisposition;
                // The disposition copies the file's timestamps and size and names it by file name
                // only, so the local directory is not sent with the mail.
                disposition.CreationDate = File.GetCreationTime(attachmentPath);
                disposition.ModificationDate = File.GetLastWriteTime(attachmentPath);
                disposition.ReadDate = File.GetLastAccessTime(attachmentPath);
                disposition.FileName = Path.GetFileName(attachmentPath);
                disposition.Size = new FileInfo(attachmentPath).Length;
                disposition.DispositionType = DispositionTypeNames.Attachment;
                
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not attach file to the e-mail. " + ex.Message;
                attachment = null;
                return false;
            }
        }
       
        #endregion

        #region IOzUpdateNotification implementation

        protected override void SafeDispose()
        {
            // Every attachment path still on disk is deleted, so Attachments must hold only files
            // this message owns; a failed delete is logged as a warning and the rest are still
            // tried.
            if (Attachments == null) { return; }

            foreach (var item in Attachments)
            {
                if (File.Exists(item))
                {
                    try
                    {
                        ZenbeNex.DeleteFile(item);
                    }
                    catch (Exception ex)
                    {
                        M.LogSource.Log(LogLevel.Warning, ex.Message);
                    }
                }
            }
        }

        #endregion
    }
}
