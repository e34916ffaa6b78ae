/*
 * Holds the SMTP host, port, security, authentication and login that SmtpCreateClient turns into
 * an SmtpClient. Each setter raises a property change under the property's form key. The password
 * is stored only in encrypted form for serialization and decrypted lazily into a cache on first
 * read.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki;

[DataContract(Name = "OzConf_EmailClient_SMTPServerDetails", Namespace = "Ozeki")]
public class OzConf_EmailClient_SMTPServerDetails : OzManagedItem
{
    /// <summary>
    /// SmtpCreateClient compares only against None, so any value other than None turns on
    /// EnableSsl.
    /// </summary>
    public enum SecurityType : byte
    {
        [OzA_NiceTypeName("None")]
        None = 0,
        [OzA_NiceTypeName("SSL/TLS")]
        Ssl = 1
    }

    /// <summary>
    /// Credentials are attached only for WithPassword; NoAuthentication leaves the client without
    /// credentials.
    /// </summary>
    public enum AuthenticationType : byte
    {
        [OzA_NiceTypeName("Normal password")]
        WithPassword = 0,
        [OzA_NiceTypeName("No authentication")]
        NoAuthentication = 1
    }

    private string _host;
    private int _port;
    private SecurityType _security;
    private AuthenticationType _authentication;
    private string _username;
    /// <summary>
    /// Only the encrypted password is a data member. The Password property itself is not
    /// serialized.
    /// </summary>
    [DataMember] private string _passwordEncrypted;
    /// <summary>
    /// Cache of the plain password, filled by the getter or setter and not serialized.
    /// </summary>
    private string _passwordDecrypted;

    [DataMember]
    [OzA_Form("SMTPHost",
        Label = "Host",
        Type = typeof(OzGPC_TextBox),
        GroupBox = "SMTP Server",
        TabPage = "General",
        Order = -1,
        Description = "Please enter the SMTP server settings.")]
    public virtual string Host
    {
        get => _host;
        set
        {
            _host = value;
            CallOnPropertyChanged("SMTPHost");
        }
    }

    [DataMember]
    [OzA_Validator(typeof(OzValidator_Port))]
    [OzA_Form("SMTPPort",
        Type = typeof(OzGPC_PortEditor),
        Label = "Port",
        GroupBox = "SMTP Server",
        TabPage = "General",
        Popup = "25 - Default SMTP port<BR>465 - SMTP over SSL<BR>587 - STARTTLS")]
    public virtual int Port
    {
        get => _port;
        set
        {
            _port = value;
            CallOnPropertyChanged("SMTPPort");
        }
    }

    [DataMember]
    [OzA_Form("SMTPSecurity",
        Label = "SMTP Security",
        Type = typeof(OzGPC_ComboBox_Enum<SecurityType>),
        GroupBox = "SMTP Server",
        TabPage = "General")]
    public virtual SecurityType Security
    {
        get => _security;
        set
        {
            _security = value;
            CallOnPropertyChanged("SMTPSecurity");
        }
    }

    [DataMember]
    [OzA_Form("SMTPAuthentication",
        Label = "Authentication",
        Type = typeof(OzGPC_ComboBox_Enum<AuthenticationType>),
        GroupBox = "SMTP Server",
        TabPage = "General")]
    public virtual AuthenticationType Authentication
    {
        get => _authentication;
        set
        {
            _authentication = value;
            CallOnPropertyChanged("SMTPAuthentication");
        }
    }

    [DataMember]
    [OzA_Form("SMTPUsername",
        Label = "Username",
        Type = typeof(OzGPC_TextBox),
        InitParameters = new object[]
        {
            "",
            "",
            "SMTP username"
        },
        GroupBox = "SMTP Server",
        TabPage = "General")]
    public virtual string Username
    {
        get => _username;
        set
        {
            _username = value;
            CallOnPropertyChanged("SMTPUsername");
        }
    }

    [OzA_Form("SMTPPassword",
        GroupBox = "SMTP Server",
        TabPage = "General",
        Type = typeof(OzGPC_PasswordEditorSimple),
        Label = "Password",
        InitParameters = new object[]
        {
            "Password"
        },
        CSSStyle = "width: 100%")]
    public string Password
    {
        // Returns the cache when it is set. Otherwise it returns an empty string if nothing is
        // stored, or decrypts the stored value once with Decrypt3DES and caches it.
        get
        {
            if (!string.IsNullOrEmpty(_passwordDecrypted))
                return _passwordDecrypted;
            if (string.IsNullOrEmpty(_passwordEncrypted))
                return "";
            _passwordDecrypted = OzFeatureEncryption.Decrypt3DES(_passwordEncrypted);
            return _passwordDecrypted;
        }
        // An empty or null value is ignored, so the stored password cannot be cleared through this
        // setter. Any other value updates both the cache and the encrypted copy.
        set
        {
            if (string.IsNullOrEmpty(value))
                return;
            _passwordDecrypted = value;
            _passwordEncrypted = OzFeatureEncryption.Encrypt3DES(value);
        }
    }

    /// <summary>
    /// Defaults are port 25 with no security and no authentication. Setting Password to an empty
    /// string here has no effect because of the setter's check.
    /// </summary>
    public OzConf_EmailClient_SMTPServerDetails()
    {
        Host = "smtp.mydomain.com";
        Port = 25;
        Authentication = AuthenticationType.NoAuthentication;
        Security = SecurityType.None;
        Username = string.Empty;
        Password = string.Empty;
    }
}
