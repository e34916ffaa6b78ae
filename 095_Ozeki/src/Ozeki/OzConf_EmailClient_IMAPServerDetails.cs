/*
 * Holds the IMAP host, port, security mode, user name and password shown in the IMAP Server group
 * of the General tab. Every setter except Password's stores its backing field and then calls
 * CallOnPropertyChanged with the form key, such as IMAPHost, rather than the property name. The
 * constructor sets up an SSL connection on port 993 with empty credentials.
 */
using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_EmailClient_IMAPServerDetails", Namespace = "Ozeki")]
    public class OzConf_EmailClient_IMAPServerDetails : OzManagedItem
    {
        /// <summary>
        /// Every OzA_Form attribute below uses these constants, so all five fields land in one
        /// group on one tab.
        /// </summary>
        const string groupBox = "IMAP Server";
        const string tabPage = "General";

        string _host;
        int _port;
        SecurityType _security;
        string _username;

        [DataMember]
        [OzA_Form("IMAPHost", Label="Host", Type=typeof(OzGPC_TextBox), GroupBox=groupBox, TabPage=tabPage, Order=-1, Description="Please enter the IMAP server settings.")]
        public virtual string Host
        {
            get { return _host; }
            set
            {
                _host = value;
                // The key is the OzA_Form name IMAPHost rather than Host, and the other notifying
                // setters follow the same pattern.
                CallOnPropertyChanged("IMAPHost");
            }
        }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("IMAPPort", Type = typeof(OzGPC_PortEditor), Label = "Port", GroupBox = groupBox, TabPage = tabPage, Popup = "143 - Standad connections<BR>993 - SSL/TLS")]
        public virtual int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                CallOnPropertyChanged("IMAPPort");
            }
        }

        /// <summary>
        /// Ssl has value 0, so default(SecurityType) is Ssl.
        /// </summary>
        public enum SecurityType : byte
        {
            [OzA_NiceTypeName("SSL/TLS")]
            Ssl,
            [OzA_NiceTypeName("None")]
            None
        }

        [DataMember]
        [OzA_Form("IMAPSecurity", Label="IMAP Security", Type = typeof(OzGPC_ComboBox_Enum<SecurityType>), GroupBox = groupBox, TabPage = tabPage)]
        public virtual SecurityType Security
        {
            get { return _security; }
            set
            {
                _security = value;
                CallOnPropertyChanged("IMAPSecurity");
            }
        }

        [DataMember]
        [OzA_Form("IMAPUsername", Label="Username", Type = typeof(OzGPC_TextBox), InitParameters = new object[] {"", "", "Username"}, GroupBox = groupBox, TabPage = tabPage)]
        public virtual string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                CallOnPropertyChanged("IMAPUsername");
            }
        }

        /// <summary>
        /// A plain auto-property, so assigning Password raises no CallOnPropertyChanged.
        /// </summary>
        [DataMember]
        [OzA_Form("IMAPPassword", GroupBox = groupBox, TabPage = tabPage)]
        public OzPassword Password { get; set; }

        /// <summary>
        /// Each assignment goes through a setter, so building the object raises four change
        /// notifications.
        /// </summary>
        public OzConf_EmailClient_IMAPServerDetails()
        {
            Host = "imap.mydomain.com";
            Port = 993;
            Security = SecurityType.Ssl;
            Username = string.Empty;
            // The explicit cast from string to OzPassword supplies an empty password.
            Password = (OzPassword)string.Empty;
        }
    }
}
