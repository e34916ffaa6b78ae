/*
 * Holds the SVG icon file names for the Gmail, POP3, SMTP and IMAP email clients.
 */
namespace Ozeki;

public class OzIcon_Email
{
    public const string GmailClient = "oz-emailclient-gmail.svg";
    public const string Pop3Client = "oz-emailclient-pop3.svg";
    public const string SmtpClient = "oz-emailclient-smtp.svg";
    public const string ImapClient = "oz-emailclient-imap.svg";
}
