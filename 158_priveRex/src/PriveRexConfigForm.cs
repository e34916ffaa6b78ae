/*
 * Builds a scrollable dialog for a web-service connection, covering service host and credentials,
 * webserver URL and certificate, request method, proxy, HTTP authorization, user agent, client
 * certificate, logging and auto-connect. The constructor runs InitializeComponent once, and that
 * method creates every control and pre-fills the host, webserver URL, proxy port and certificate
 * file. It adds all controls between SuspendLayout and ResumeLayout, so layout is computed once at
 * the end.
 */
using System.Windows.Forms;

namespace priveRex
{
    public class PriveRexConfigForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label WSHost_LABEL;
        private System.Windows.Forms.TextBox WSHost;
        private System.Windows.Forms.Label WSUserName_LABEL;
        private System.Windows.Forms.TextBox WSUserName;
        private System.Windows.Forms.Label Password_LABEL;
        /// <summary>
        /// PasswordChar only masks what is shown, and Text still returns the typed value unchanged.
        /// </summary>
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.Label WSURL_LABEL;
        private System.Windows.Forms.TextBox WSURL;
        private System.Windows.Forms.Label WSCERT_LABEL;
        private System.Windows.Forms.TextBox WSCERT;
        private System.Windows.Forms.Label PASSWORD_CERT_LABEL;
        private System.Windows.Forms.TextBox PASSWORD_CERT;
        private System.Windows.Forms.Label RequestMethod_LABEL;
        private System.Windows.Forms.ComboBox RequestMethod;
        private System.Windows.Forms.Label Proxy_LABEL;
        private System.Windows.Forms.TextBox Proxy;
        private System.Windows.Forms.Label ProxyPort_LABEL;
        private System.Windows.Forms.TextBox ProxyPort;
        private System.Windows.Forms.Label ProxyUser_LABEL;
        private System.Windows.Forms.TextBox ProxyUser;
        private System.Windows.Forms.Label ProxyPassword_LABEL;
        private System.Windows.Forms.TextBox ProxyPassword;
        private System.Windows.Forms.Label HTTPAuthorizationMethod_LABEL;
        /// <summary>
        /// The first item is an empty string, which gives a blank choice beside Basic and Digest.
        /// As a DropDownList it accepts only these three values and starts with none selected.
        /// </summary>
        private System.Windows.Forms.ComboBox HTTPAuthorizationMethod;
        private System.Windows.Forms.Label HTTPAuthorizationUser_LABEL;
        private System.Windows.Forms.TextBox HTTPAuthorizationUser;
        private System.Windows.Forms.Label HTTPAuthorizationPassword_LABEL;
        private System.Windows.Forms.TextBox HTTPAuthorizationPassword;
        private System.Windows.Forms.Label UserAgent_LABEL;
        private System.Windows.Forms.TextBox UserAgent;
        private System.Windows.Forms.CheckBox UseCert;
        private System.Windows.Forms.Label CertFile_LABEL;
        private System.Windows.Forms.TextBox CertFile;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public PriveRexConfigForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The last text row ends at 458+20=478 and the check boxes follow 26 px apart. OK and
        /// Cancel end at 544+27=571, inside the 584 px client height. AutoScroll adds scrollbars if
        /// the window is made smaller than that.
        /// </summary>
        private void InitializeComponent()
        {
            this.WSHost_LABEL = new System.Windows.Forms.Label();
            this.WSHost = new System.Windows.Forms.TextBox();
            this.WSUserName_LABEL = new System.Windows.Forms.Label();
            this.WSUserName = new System.Windows.Forms.TextBox();
            this.Password_LABEL = new System.Windows.Forms.Label();
            this.Password = new System.Windows.Forms.TextBox();
            this.WSURL_LABEL = new System.Windows.Forms.Label();
            this.WSURL = new System.Windows.Forms.TextBox();
            this.WSCERT_LABEL = new System.Windows.Forms.Label();
            this.WSCERT = new System.Windows.Forms.TextBox();
            this.PASSWORD_CERT_LABEL = new System.Windows.Forms.Label();
            this.PASSWORD_CERT = new System.Windows.Forms.TextBox();
            this.RequestMethod_LABEL = new System.Windows.Forms.Label();
            this.RequestMethod = new System.Windows.Forms.ComboBox();
            this.Proxy_LABEL = new System.Windows.Forms.Label();
            this.Proxy = new System.Windows.Forms.TextBox();
            this.ProxyPort_LABEL = new System.Windows.Forms.Label();
            this.ProxyPort = new System.Windows.Forms.TextBox();
            this.ProxyUser_LABEL = new System.Windows.Forms.Label();
            this.ProxyUser = new System.Windows.Forms.TextBox();
            this.ProxyPassword_LABEL = new System.Windows.Forms.Label();
            this.ProxyPassword = new System.Windows.Forms.TextBox();
            this.HTTPAuthorizationMethod_LABEL = new System.Windows.Forms.Label();
            this.HTTPAuthorizationMethod = new System.Windows.Forms.ComboBox();
            this.HTTPAuthorizationUser_LABEL = new System.Windows.Forms.Label();
            this.HTTPAuthorizationUser = new System.Windows.Forms.TextBox();
            this.HTTPAuthorizationPassword_LABEL = new System.Windows.Forms.Label();
            this.HTTPAuthorizationPassword = new System.Windows.Forms.TextBox();
            this.UserAgent_LABEL = new System.Windows.Forms.Label();
            this.UserAgent = new System.Windows.Forms.TextBox();
            this.UseCert = new System.Windows.Forms.CheckBox();
            this.CertFile_LABEL = new System.Windows.Forms.Label();
            this.CertFile = new System.Windows.Forms.TextBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // WSHost_LABEL
            // 
            this.WSHost_LABEL.AutoSize = true;
            this.WSHost_LABEL.Location = new System.Drawing.Point(12, 15);
            this.WSHost_LABEL.Name = "WSHost_LABEL";
            this.WSHost_LABEL.TabIndex = 0;
            this.WSHost_LABEL.Text = "Service host:";
            // 
            // WSHost
            // 
            this.WSHost.Location = new System.Drawing.Point(220, 12);
            this.WSHost.Name = "WSHost";
            this.WSHost.Size = new System.Drawing.Size(380, 20);
            this.WSHost.TabIndex = 1;
            this.WSHost.Text = "http://wspf.pannon.hu:80";
            // 
            // WSUserName_LABEL
            // 
            this.WSUserName_LABEL.AutoSize = true;
            this.WSUserName_LABEL.Location = new System.Drawing.Point(12, 43);
            this.WSUserName_LABEL.Name = "WSUserName_LABEL";
            this.WSUserName_LABEL.TabIndex = 2;
            this.WSUserName_LABEL.Text = "Username:";
            // 
            // WSUserName
            // 
            this.WSUserName.Location = new System.Drawing.Point(220, 40);
            this.WSUserName.Name = "WSUserName";
            this.WSUserName.Size = new System.Drawing.Size(380, 20);
            this.WSUserName.TabIndex = 3;
            // 
            // Password_LABEL
            // 
            this.Password_LABEL.AutoSize = true;
            this.Password_LABEL.Location = new System.Drawing.Point(12, 71);
            this.Password_LABEL.Name = "Password_LABEL";
            this.Password_LABEL.TabIndex = 4;
            this.Password_LABEL.Text = "Password:";
            // 
            // Password
            // 
            this.Password.Location = new System.Drawing.Point(220, 68);
            this.Password.Name = "Password";
            this.Password.Size = new System.Drawing.Size(380, 20);
            this.Password.TabIndex = 5;
            this.Password.PasswordChar = '*';
            // 
            // WSURL_LABEL
            // 
            this.WSURL_LABEL.AutoSize = true;
            this.WSURL_LABEL.Location = new System.Drawing.Point(12, 99);
            this.WSURL_LABEL.Name = "WSURL_LABEL";
            this.WSURL_LABEL.TabIndex = 6;
            this.WSURL_LABEL.Text = "Webserver URL:";
            // 
            // WSURL
            // 
            this.WSURL.Location = new System.Drawing.Point(220, 96);
            this.WSURL.Name = "WSURL";
            this.WSURL.Size = new System.Drawing.Size(380, 20);
            this.WSURL.TabIndex = 7;
            this.WSURL.Text = "https://+:9000/";
            // 
            // WSCERT_LABEL
            // 
            this.WSCERT_LABEL.AutoSize = true;
            this.WSCERT_LABEL.Location = new System.Drawing.Point(12, 127);
            this.WSCERT_LABEL.Name = "WSCERT_LABEL";
            this.WSCERT_LABEL.TabIndex = 8;
            this.WSCERT_LABEL.Text = "Webserver certificate:";
            // 
            // WSCERT
            // 
            this.WSCERT.Location = new System.Drawing.Point(220, 124);
            this.WSCERT.Name = "WSCERT";
            this.WSCERT.Size = new System.Drawing.Size(380, 20);
            this.WSCERT.TabIndex = 9;
            // 
            // PASSWORD_CERT_LABEL
            // 
            this.PASSWORD_CERT_LABEL.AutoSize = true;
            this.PASSWORD_CERT_LABEL.Location = new System.Drawing.Point(12, 155);
            this.PASSWORD_CERT_LABEL.Name = "PASSWORD_CERT_LABEL";
            this.PASSWORD_CERT_LABEL.TabIndex = 10;
            this.PASSWORD_CERT_LABEL.Text = "Certificate password:";
            // 
            // PASSWORD_CERT
            // 
            this.PASSWORD_CERT.Location = new System.Drawing.Point(220, 152);
            this.PASSWORD_CERT.Name = "PASSWORD_CERT";
            this.PASSWORD_CERT.Size = new System.Drawing.Size(380, 20);
            this.PASSWORD_CERT.TabIndex = 11;
            this.PASSWORD_CERT.PasswordChar = '*';
            // 
            // RequestMethod_LABEL
            // 
            this.RequestMethod_LABEL.AutoSize = true;
            this.RequestMethod_LABEL.Location = new System.Drawing.Point(12, 183);
            this.RequestMethod_LABEL.Name = "RequestMethod_LABEL";
            this.RequestMethod_LABEL.TabIndex = 12;
            this.RequestMethod_LABEL.Text = "Request method:";
            // 
            // RequestMethod
            // 
            this.RequestMethod.Location = new System.Drawing.Point(220, 180);
            this.RequestMethod.Name = "RequestMethod";
            this.RequestMethod.Size = new System.Drawing.Size(380, 20);
            this.RequestMethod.TabIndex = 13;
            this.RequestMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RequestMethod.Items.AddRange(new object[] { "Get", "Post" });
            // 
            // Proxy_LABEL
            // 
            this.Proxy_LABEL.AutoSize = true;
            this.Proxy_LABEL.Location = new System.Drawing.Point(12, 211);
            this.Proxy_LABEL.Name = "Proxy_LABEL";
            this.Proxy_LABEL.TabIndex = 14;
            this.Proxy_LABEL.Text = "Proxy:";
            // 
            // Proxy
            // 
            this.Proxy.Location = new System.Drawing.Point(220, 208);
            this.Proxy.Name = "Proxy";
            this.Proxy.Size = new System.Drawing.Size(380, 20);
            this.Proxy.TabIndex = 15;
            // 
            // ProxyPort_LABEL
            // 
            this.ProxyPort_LABEL.AutoSize = true;
            this.ProxyPort_LABEL.Location = new System.Drawing.Point(12, 239);
            this.ProxyPort_LABEL.Name = "ProxyPort_LABEL";
            this.ProxyPort_LABEL.TabIndex = 16;
            this.ProxyPort_LABEL.Text = "Proxy port:";
            // 
            // ProxyPort
            // 
            this.ProxyPort.Location = new System.Drawing.Point(220, 236);
            this.ProxyPort.Name = "ProxyPort";
            this.ProxyPort.Size = new System.Drawing.Size(380, 20);
            this.ProxyPort.TabIndex = 17;
            this.ProxyPort.Text = "8080";
            // 
            // ProxyUser_LABEL
            // 
            this.ProxyUser_LABEL.AutoSize = true;
            this.ProxyUser_LABEL.Location = new System.Drawing.Point(12, 267);
            this.ProxyUser_LABEL.Name = "ProxyUser_LABEL";
            this.ProxyUser_LABEL.TabIndex = 18;
            this.ProxyUser_LABEL.Text = "Proxy username:";
            // 
            // ProxyUser
            // 
            this.ProxyUser.Location = new System.Drawing.Point(220, 264);
            this.ProxyUser.Name = "ProxyUser";
            this.ProxyUser.Size = new System.Drawing.Size(380, 20);
            this.ProxyUser.TabIndex = 19;
            // 
            // ProxyPassword_LABEL
            // 
            this.ProxyPassword_LABEL.AutoSize = true;
            this.ProxyPassword_LABEL.Location = new System.Drawing.Point(12, 295);
            this.ProxyPassword_LABEL.Name = "ProxyPassword_LABEL";
            this.ProxyPassword_LABEL.TabIndex = 20;
            this.ProxyPassword_LABEL.Text = "Proxy password:";
            // 
            // ProxyPassword
            // 
            this.ProxyPassword.Location = new System.Drawing.Point(220, 292);
            this.ProxyPassword.Name = "ProxyPassword";
            this.ProxyPassword.Size = new System.Drawing.Size(380, 20);
            this.ProxyPassword.TabIndex = 21;
            this.ProxyPassword.PasswordChar = '*';
            // 
            // HTTPAuthorizationMethod_LABEL
            // 
            this.HTTPAuthorizationMethod_LABEL.AutoSize = true;
            this.HTTPAuthorizationMethod_LABEL.Location = new System.Drawing.Point(12, 323);
            this.HTTPAuthorizationMethod_LABEL.Name = "HTTPAuthorizationMethod_LABEL";
            this.HTTPAuthorizationMethod_LABEL.TabIndex = 22;
            this.HTTPAuthorizationMethod_LABEL.Text = "HTTP authorization:";
            // 
            // HTTPAuthorizationMethod
            // 
            this.HTTPAuthorizationMethod.Location = new System.Drawing.Point(220, 320);
            this.HTTPAuthorizationMethod.Name = "HTTPAuthorizationMethod";
            this.HTTPAuthorizationMethod.Size = new System.Drawing.Size(380, 20);
            this.HTTPAuthorizationMethod.TabIndex = 23;
            this.HTTPAuthorizationMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.HTTPAuthorizationMethod.Items.AddRange(new object[] { "", "Basic", "Digest" });
            // 
            // HTTPAuthorizationUser_LABEL
            // 
            this.HTTPAuthorizationUser_LABEL.AutoSize = true;
            this.HTTPAuthorizationUser_LABEL.Location = new System.Drawing.Point(12, 351);
            this.HTTPAuthorizationUser_LABEL.Name = "HTTPAuthorizationUser_LABEL";
            this.HTTPAuthorizationUser_LABEL.TabIndex = 24;
            this.HTTPAuthorizationUser_LABEL.Text = "HTTP username:";
            // 
            // HTTPAuthorizationUser
            // 
            this.HTTPAuthorizationUser.Location = new System.Drawing.Point(220, 348);
            this.HTTPAuthorizationUser.Name = "HTTPAuthorizationUser";
            this.HTTPAuthorizationUser.Size = new System.Drawing.Size(380, 20);
            this.HTTPAuthorizationUser.TabIndex = 25;
            // 
            // HTTPAuthorizationPassword_LABEL
            // 
            this.HTTPAuthorizationPassword_LABEL.AutoSize = true;
            this.HTTPAuthorizationPassword_LABEL.Location = new System.Drawing.Point(12, 379);
            this.HTTPAuthorizationPassword_LABEL.Name = "HTTPAuthorizationPassword_LABEL";
            this.HTTPAuthorizationPassword_LABEL.TabIndex = 26;
            this.HTTPAuthorizationPassword_LABEL.Text = "HTTP password:";
            // 
            // HTTPAuthorizationPassword
            // 
            this.HTTPAuthorizationPassword.Location = new System.Drawing.Point(220, 376);
            this.HTTPAuthorizationPassword.Name = "HTTPAuthorizationPassword";
            this.HTTPAuthorizationPassword.Size = new System.Drawing.Size(380, 20);
            this.HTTPAuthorizationPassword.TabIndex = 27;
            this.HTTPAuthorizationPassword.PasswordChar = '*';
            // 
            // UserAgent_LABEL
            // 
            this.UserAgent_LABEL.AutoSize = true;
            this.UserAgent_LABEL.Location = new System.Drawing.Point(12, 407);
            this.UserAgent_LABEL.Name = "UserAgent_LABEL";
            this.UserAgent_LABEL.TabIndex = 28;
            this.UserAgent_LABEL.Text = "User agent:";
            // 
            // UserAgent
            // 
            this.UserAgent.Location = new System.Drawing.Point(220, 404);
            this.UserAgent.Name = "UserAgent";
            this.UserAgent.Size = new System.Drawing.Size(380, 20);
            this.UserAgent.TabIndex = 29;
            // 
            // UseCert
            // 
            this.UseCert.AutoSize = true;
            this.UseCert.Location = new System.Drawing.Point(220, 432);
            this.UseCert.Name = "UseCert";
            this.UseCert.TabIndex = 30;
            this.UseCert.Text = "Use client certificate";
            this.UseCert.UseVisualStyleBackColor = true;
            // 
            // CertFile_LABEL
            // 
            this.CertFile_LABEL.AutoSize = true;
            this.CertFile_LABEL.Location = new System.Drawing.Point(12, 461);
            this.CertFile_LABEL.Name = "CertFile_LABEL";
            this.CertFile_LABEL.TabIndex = 31;
            this.CertFile_LABEL.Text = "Certificate file:";
            // 
            // CertFile
            // 
            this.CertFile.Location = new System.Drawing.Point(220, 458);
            this.CertFile.Name = "CertFile";
            this.CertFile.Size = new System.Drawing.Size(380, 20);
            this.CertFile.TabIndex = 32;
            this.CertFile.Text = "C:\\mycert.cer";
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 486);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 33;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 512);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 34;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 548);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 35;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 544);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 36;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 544);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 37;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // PriveRexConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 584);
            this.Controls.Add(this.WSHost_LABEL);
            this.Controls.Add(this.WSHost);
            this.Controls.Add(this.WSUserName_LABEL);
            this.Controls.Add(this.WSUserName);
            this.Controls.Add(this.Password_LABEL);
            this.Controls.Add(this.Password);
            this.Controls.Add(this.WSURL_LABEL);
            this.Controls.Add(this.WSURL);
            this.Controls.Add(this.WSCERT_LABEL);
            this.Controls.Add(this.WSCERT);
            this.Controls.Add(this.PASSWORD_CERT_LABEL);
            this.Controls.Add(this.PASSWORD_CERT);
            this.Controls.Add(this.RequestMethod_LABEL);
            this.Controls.Add(this.RequestMethod);
            this.Controls.Add(this.Proxy_LABEL);
            this.Controls.Add(this.Proxy);
            this.Controls.Add(this.ProxyPort_LABEL);
            this.Controls.Add(this.ProxyPort);
            this.Controls.Add(this.ProxyUser_LABEL);
            this.Controls.Add(this.ProxyUser);
            this.Controls.Add(this.ProxyPassword_LABEL);
            this.Controls.Add(this.ProxyPassword);
            this.Controls.Add(this.HTTPAuthorizationMethod_LABEL);
            this.Controls.Add(this.HTTPAuthorizationMethod);
            this.Controls.Add(this.HTTPAuthorizationUser_LABEL);
            this.Controls.Add(this.HTTPAuthorizationUser);
            this.Controls.Add(this.HTTPAuthorizationPassword_LABEL);
            this.Controls.Add(this.HTTPAuthorizationPassword);
            this.Controls.Add(this.UserAgent_LABEL);
            this.Controls.Add(this.UserAgent);
            this.Controls.Add(this.UseCert);
            this.Controls.Add(this.CertFile_LABEL);
            this.Controls.Add(this.CertFile);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "PriveRexConfigForm";
            this.Text = "Pannon connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
