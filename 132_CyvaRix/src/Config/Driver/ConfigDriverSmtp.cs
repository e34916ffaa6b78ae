/*
 * Carries the SMTP mail settings as public fields marked for data contract serialization, each
 * tagged with its ConfigName key; key and field names are kept apart, so a key can stay fixed when
 * a field is renamed.
 */
using System.Runtime.Serialization;

namespace CyvaRix.Config.Driver
{
    /// <summary>
    /// Settings of the SMTP connection ("SMTP"); the keys are the ones its driver reads.
    /// </summary>
    [DataContract(Namespace = "http://www.sms-gateway.example")]
    public class ConfigDriverSmtp : ConfigDriver
    {
        [DataMember]
        [ConfigName("MailFrom")]
        public string MailFrom;

        [DataMember]
        [ConfigName("MailTo")]
        public string MailTo;

        [DataMember]
        [ConfigName("MailSubject")]
        public string MailSubject;

        [DataMember]
        [ConfigName("MailBody")]
        public string MailBody;

        [DataMember]
        [ConfigName("SMTPServer")]
        public string SmtpServer;

        /// <summary>
        /// An int, so an unset port reads as 0.
        /// </summary>
        [DataMember]
        [ConfigName("SMTPPort")]
        public int SmtpPort;

        /// <summary>
        /// The keys put SMTP last (UsernameSMTP, PasswordSMTP) while the fields put it first.
        /// </summary>
        [DataMember]
        [ConfigName("UsernameSMTP")]
        public string SmtpUsername;

        [DataMember]
        [ConfigName("PasswordSMTP")]
        public string SmtpPassword;

        /// <summary>
        /// Two independent bools, both false when unset.
        /// </summary>
        [DataMember]
        [ConfigName("SMTPAuth")]
        public bool SmtpAuth;

        [DataMember]
        [ConfigName("SMTPSsl")]
        public bool SmtpSsl;

        /// <summary>
        /// Subject and body each take their own character set string.
        /// </summary>
        [DataMember]
        [ConfigName("CharacterSetSubject")]
        public string CharacterSetSubject;

        [DataMember]
        [ConfigName("CharacterSetBody")]
        public string CharacterSetBody;
    }
}
