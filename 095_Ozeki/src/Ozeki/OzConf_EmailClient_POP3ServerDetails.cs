/*
 * Stores POP3 connection settings: host, port, security mode, username and a password that is
 * serialized only in encrypted form. Each setter raises a change notification under its form key.
 * The password property decrypts on first read and caches the plain text.
 */
namespace Ozeki;

[global::System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzConf_EmailClient_POP3ServerDetails")]
public class OzConf_EmailClient_POP3ServerDetails : OzManagedItem
{
	/// <summary>
	/// This is a byte-backed enum shown in an enum combo box, and the attribute text gives the
	/// displayed names.
	/// </summary>
	public enum SecurityType : byte
	{
		[OzA_NiceTypeName("None")]
		None,
		[OzA_NiceTypeName("SSL/TLS")]
		Ssl
	}

	private const string groupBox = "POP3 Server";

	private const string tabPage = "General";

	private string _host;

	private int _port;

	private SecurityType _security;

	private string _username;

	/// <summary>
	/// Only the 3DES-encrypted password is a data member. The plain-text field below is never
	/// serialized and is filled lazily by the Password getter.
	/// </summary>
	[global::System.Runtime.Serialization.DataMember]
	private string _passwordEncrypted;

	private string _passwordDecrypted;

	[OzA_Form("POP3Host", Type = typeof(OzGPC_TextBox), GroupBox = "POP3 Server", TabPage = "General", Description = "Please enter the POP3 server settings.", Order = -1, Label = "Host")]
	[global::System.Runtime.Serialization.DataMember]
	public virtual string Host
	{
		get
		{
			return _host;
		}
		set
		{
			_host = value;
			// The name passed is the form key "POP3Host", not the property name, and the other
			// setters follow the same pattern.
			CallOnPropertyChanged("POP3Host");
		}
	}

	[OzA_Form("POP3Port", Type = typeof(OzGPC_PortEditor), GroupBox = "POP3 Server", TabPage = "General", Popup = "110 - Standad connections<BR>995 - SSL/TLS", Label = "Port")]
	[OzA_Validator(typeof(OzValidator_Port))]
	[global::System.Runtime.Serialization.DataMember]
	public virtual int Port
	{
		get
		{
			return _port;
		}
		set
		{
			_port = value;
			CallOnPropertyChanged("POP3Port");
		}
	}

	[OzA_Form("POP3Security", Type = typeof(OzGPC_ComboBox_Enum<SecurityType>), GroupBox = "POP3 Server", TabPage = "General", Label = "POP3 Security")]
	[global::System.Runtime.Serialization.DataMember]
	public virtual SecurityType Security
	{
		get
		{
			return _security;
		}
		set
		{
			_security = value;
			CallOnPropertyChanged("POP3Security");
		}
	}

	[OzA_Form("POP3Username", Type = typeof(OzGPC_TextBox), GroupBox = "POP3 Server", TabPage = "General", Label = "Username", InitParameters = new object[] { "", "", "Username" })]
	[global::System.Runtime.Serialization.DataMember]
	public virtual string Username
	{
		get
		{
			return _username;
		}
		set
		{
			_username = value;
			CallOnPropertyChanged("POP3Username");
		}
	}

	[OzA_Form("POP3Password", Type = typeof(OzGPC_PasswordEditorSimple), GroupBox = "POP3 Server", TabPage = "General", Label = "Password", InitParameters = new object[] { "Password" }, CSSStyle = "width: 100%")]
	public string Password
	{
		get
		{
			// A read returns the cached plain text if there is one. Otherwise an empty encrypted
			// value yields "", and a non-empty one is decrypted once and cached.
			if (!string.IsNullOrEmpty(_passwordDecrypted))
			{
				return _passwordDecrypted;
			}
			if (string.IsNullOrEmpty(_passwordEncrypted))
			{
				return "";
			}
			_passwordDecrypted = OzFeatureEncryption.Decrypt3DES(_passwordEncrypted, null);
			return _passwordDecrypted;
		}
		set
		{
			// Null or empty input is ignored, so a stored password cannot be cleared here and the
			// constructor's empty assignment changes neither field.
			if (!string.IsNullOrEmpty(value))
			{
				_passwordDecrypted = value;
				_passwordEncrypted = OzFeatureEncryption.Encrypt3DES(value, null);
			}
		}
	}

	public OzConf_EmailClient_POP3ServerDetails()
	{
		Host = "pop3.mydomain.com";
		Port = 110;
		Security = SecurityType.None;
		Username = string.Empty;
		Password = string.Empty;
	}
}
