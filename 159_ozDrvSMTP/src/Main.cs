/*
 * Sends SMS messages as e-mail through an SMTP server, acting as one connection type for the SMS
 * server. OnInit fills in the connection's description and, when a server is attached, creates the
 * error reporter on that server's log writer. OnConfigure reads the address, subject and body
 * templates, the SMTP settings and two character sets into protected fields. OnSubmit then expands
 * those templates for each message, builds a MailMessage with the chosen encodings and sends it.
 * OnSubmit relies on OnConfigure having run first, because it reads every field that OnConfigure
 * stores.
 */
using System.Text;
using System.Windows.Forms;
using ozConnectionAPI;
using CyneTra;

namespace ozDrvSMTP
{
    public class Main : OzConnectionEventsImpl
    {
        /// <summary>
        /// Created on the first request for the configuration form and reused afterwards.
        /// </summary>
        private ozDrvSMTP_ConfigForm configForm;
        private ozError myError;

        // config variables
        protected string mailfrom;
        protected string mailto;
        protected string mailsubject;
        protected string mailbody;
        protected string smtpserver;
        protected int smtpport;
        protected string smtpusername;
        protected string smtppassword;
        protected bool smtpssl;
        protected bool smtpauth;
        protected Encoding subjectEncoding;
        protected Encoding bodyEncoding;

        #region Overridables


        public override Form OnGetConfigformControl()
        {
            // The first call creates the form and caches it, so every later call returns that same
            // instance.
            return configForm ?? (configForm = new ozDrvSMTP_ConfigForm());
        }




        public override string OnGetConfigFormControlName()
        {
            return "ozDrvSMTP.ozDrvSMTP_ConfigForm"; // - This is the name of the form on the OnGetConfigformControl function
        }




        public override void OnInit()
        {
            Description.ServiceProviderConnectionName = "SMTP (E-mail to SMS) Connection";
            Description.ServiceProviderConnectionDescription = "The SMTP connection allows you to send SMS messages through E-mail to SMS services. E-mail to SMS connectivity is provided by many mobile network operators and multichannel IP based GSM gateways. If you install this connection, you can connect to these services.";
            Description.ServiceProviderProtocol              = "SMTP";
            Description.ServiceProviderConnectionIcon80X56   = "smtp.gif";
            Description.Page = "IP SMS connections (SMS)";
            Description.LicenceName = "SMT";
            Description.Order = 28;

            // The error reporter writes to the server's log writer, so it can only be created when
            // a server is attached.
            if (SmsServer != null)
            {
                myError = new ozError(SmsServer.Logwriter);
            }
        }




        public override string OnGetNiceName()
        {
            return SmsServer.NiceName + " at " + mailto;
        }




        public override void OnConfigure(ozHashtable settings, StringBuilder error)
        {
            // The four address and text templates keep placeholders such as $recipient and
            // $messagetext, which OnSubmit replaces per message. The shared error builder is
            // passed to every check.
            mailfrom =         OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "MailFrom",    settings, "sms@mycompany.com",              error).GetStringParamValue;
            mailto   =         OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "MailTo",      settings, "$recipient@serviceprovider.com", error).GetStringParamValue;
            mailsubject =      OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "MailSubject", settings, "$messagetext",                   error).GetStringParamValue;
            mailbody =         OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "MailBody",    settings, "$messagetext",                   error).GetStringParamValue;
            smtpserver =       OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "SMTPServer",  settings, "mail.mailserver.com",            error).GetStringParamValue;
            // The port is read as an Int32 and is given "25" as its default.
            smtpport =         OzValueValidator.CheckValue(SmsServer.Logwriter, "SMTPPort",     settings, null,      "25", false, false, false, OzValueValidator.ValueCheckNonEmpty, false, error).GetInt32ParamValue;
            smtpusername =     OzValueValidator.CheckValue(SmsServer.Logwriter, "UsernameSMTP", settings, null,      "",   true,  true,  false, OzValueValidator.ValueCheckGeneral,  false, error).GetStringParamValue;
            smtppassword =     OzValueValidator.CheckValue(SmsServer.Logwriter, "PasswordSMTP", settings, null,      "",   true,  true,  false, OzValueValidator.ValueCheckGeneral,  false, error).GetStringParamValue;
            smtpauth =         OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "SMTPAuth", settings, error).GetBoolParamValue;
            smtpssl =          OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "SMTPSsl", settings, error).GetBoolParamValue;


            // *** CHARACTER SETS **

            System.Collections.ArrayList availableCharsets = CyneTra.CyneTraStrings.CharsetNames(CyneTra.CyneTraStrings.CharsetInfo.NAME);
            // The sorted list of known charset names is passed to both charset checks as their
            // list of values.
            availableCharsets.Sort();

            // Subject
            string charsetSubject = OzValueValidator.CheckValue(SmsServer.Logwriter, "CharacterSetSubject",    settings, availableCharsets, "Default", true, false, false, OzValueValidator.ValueCheckGeneral    , false, error).GetStringParamValue;
            // "Default" selects Encoding.Default. If Encoding.GetEncoding rejects any other name,
            // the name is reported under 4806 and the subject also falls back to Default, so
            // configuration carries on.
            if (charsetSubject == "Default")
            {
                subjectEncoding = System.Text.Encoding.Default;
            }
            else
            {
                try
                {
                    subjectEncoding = Encoding.GetEncoding(charsetSubject);
                }
                catch
                {
                    myError.Report(4806, "CHARSET", charsetSubject);
                    subjectEncoding = System.Text.Encoding.Default;
                }
            }

            // Body
            string charsetBody = OzValueValidator.CheckValue(SmsServer.Logwriter, "CharacterSetBody",    settings, availableCharsets, "Default", true, false, false, OzValueValidator.ValueCheckGeneral    , false, error).GetStringParamValue;
            // Same rule as the subject: "Default" or an unusable name both end in
            // Encoding.Default.
            if (charsetBody == "Default")
            {
                bodyEncoding = Encoding.Default;
            }
            else
            {
                try
                {
                    bodyEncoding = Encoding.GetEncoding(charsetBody);
                }
                catch
                {
                    myError.Report(4806, "CHARSET", charsetBody);
                    bodyEncoding = Encoding.Default;
                }
            }

 
        } // OnConfigure





        public override int OnSubmit(OzConnectionSMS env, ref int errorCode, ref string errorMessage)
        {
            try
            {

                // $sender is filled from the message. A sender that already contains "@" replaces
                // the whole template and is used as the From address as it stands.
                string fromaddr = mailfrom.Replace("$sender",   env.Sender);

                if (env.Sender.Contains("@"))
                    fromaddr = env.Sender;

                string toaddr =   mailto.Replace  ("$recipient" , env.Receiver).Replace("$messagetext" , env.MessageData);

                if (env.Receiver.Contains("@"))
                    toaddr = env.Receiver;

                // Only $recipient and $messagetext are substituted in the body and subject.
                // $sender is not.
                string mybody =    mailbody.Replace("$recipient", env.Receiver).Replace("$messagetext", env.MessageData);
                string mysubject = mailsubject.Replace("$recipient", env.Receiver).Replace("$messagetext", env.MessageData);


                // MailAddress throws on a malformed address. The catch below turns that into error
                // 4801 with the exception's message.
                System.Net.Mail.MailAddress from =    new System.Net.Mail.MailAddress(fromaddr);
                System.Net.Mail.MailAddress receiver= new System.Net.Mail.MailAddress(toaddr);

                System.Net.Mail.MailMessage mailmessage= new System.Net.Mail.MailMessage(from, receiver);

                mailmessage.Body=mybody;
                mailmessage.Subject=mysubject;
                mailmessage.BodyEncoding = bodyEncoding;
                mailmessage.SubjectEncoding = subjectEncoding;

                // Logs the server and port together with the full expanded message before the send
                // is attempted.
                myError.Report(4811, "SMTPINFO", smtpserver + ":" + smtpport.ToString(), "MAILINFO", "From: " + fromaddr + " To: " + toaddr + " Subject: " + mysubject + " Body: " + mybody);

                System.Net.Mail.SmtpClient sender  = new System.Net.Mail.SmtpClient(smtpserver, smtpport);

                // Credentials are set only when SMTPAuth is on. Otherwise the client sends without
                // any being assigned here.
                if(smtpauth)
                    sender.Credentials = new System.Net.NetworkCredential(smtpusername, smtppassword);
                    
                sender.EnableSsl = smtpssl;
                    
                // Send is synchronous. Any SMTP failure throws and is handled by the catch below.
                sender.Send(mailmessage);

                mailmessage.Dispose();

                // Returns 0 on success. On failure it returns 1, with errorCode set to 4801 and
                // errorMessage set to the exception text.
                return 0;
            }
            catch (System.Exception e)
            {
                errorCode = 4801;
                errorMessage = e.Message;
                return 1;
            }
        }

        #endregion

    } // Main
} // ozDrvSMTP
