using System.Runtime.Serialization;

namespace Ozeki;

/// <summary>
/// Settings of the Gmail connection: the SMTP settings, set to Gmail's SMTP server (SSL/TLS, STARTTLS on port
/// 587, signed in with the account's name and password).
/// </summary>
[DataContract(Name = "OzConf_C_SmtpClient_Gmail", Namespace = "Ozeki")]
public class OzConf_C_SmtpClient_Gmail : OzConf_C_EmailClient_SMTPTest
{
    public string Username => SMTPServer.Username;

    public OzConf_C_SmtpClient_Gmail()
    {
        SMTPServer.Host = "smtp.gmail.com";
        SMTPServer.Port = 587;
        SMTPServer.Security = OzConf_EmailClient_SMTPServerDetails.SecurityType.Ssl;
        SMTPServer.Authentication = OzConf_EmailClient_SMTPServerDetails.AuthenticationType.WithPassword;
    }
}
