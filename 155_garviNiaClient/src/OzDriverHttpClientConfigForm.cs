/*
 * Builds a fixed-layout Windows Forms dialog for HTTP client connection settings, made of labeled
 * text boxes, drop-down lists and check boxes, with OK and Cancel buttons at the bottom. The
 * constructor calls InitializeComponent. That method creates every control and sets its position,
 * tab order and default text, then adds them all to the form between SuspendLayout and
 * ResumeLayout. The controls reach down to about y=865, but the client area is only 620 by 640, so
 * AutoScroll adds a vertical scroll bar to reach the lower rows.
 */
using System.Windows.Forms;

namespace garviNiaClient
{
    public class OzDriverHttpClientConfigForm : Form
    {
        /// <summary>
        /// InitializeComponent never assigns this, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label TargetURL_LABEL;
        private System.Windows.Forms.TextBox TargetURL;
        private System.Windows.Forms.Label TargetURLBIN_LABEL;
        private System.Windows.Forms.TextBox TargetURLBIN;
        private System.Windows.Forms.Label RequestMethod_LABEL;
        /// <summary>
        /// DropDownList style allows only "Get" or "Post", and no item is preselected, so
        /// SelectedIndex is -1 until the user picks one.
        /// </summary>
        private System.Windows.Forms.ComboBox RequestMethod;
        private System.Windows.Forms.Label PostDataContentType_LABEL;
        private System.Windows.Forms.TextBox PostDataContentType;
        private System.Windows.Forms.Label HTTPAuthorizationMethod_LABEL;
        /// <summary>
        /// The first item is an empty string, a blank choice listed before Basic and Digest.
        /// </summary>
        private System.Windows.Forms.ComboBox HTTPAuthorizationMethod;
        private System.Windows.Forms.Label HTTPAuthorizationUser_LABEL;
        private System.Windows.Forms.TextBox HTTPAuthorizationUser;
        private System.Windows.Forms.Label HTTPAuthorizationPassword_LABEL;
        /// <summary>
        /// PasswordChar masks input with '*'; ProxyPassword and PasswordCert do the same.
        /// </summary>
        private System.Windows.Forms.TextBox HTTPAuthorizationPassword;
        private System.Windows.Forms.Label Proxy_LABEL;
        private System.Windows.Forms.TextBox Proxy;
        private System.Windows.Forms.Label ProxyPort_LABEL;
        private System.Windows.Forms.TextBox ProxyPort;
        private System.Windows.Forms.Label ProxyUser_LABEL;
        private System.Windows.Forms.TextBox ProxyUser;
        private System.Windows.Forms.Label ProxyPassword_LABEL;
        private System.Windows.Forms.TextBox ProxyPassword;
        private System.Windows.Forms.Label UserAgent_LABEL;
        private System.Windows.Forms.TextBox UserAgent;
        private System.Windows.Forms.Label RespSuccess_LABEL;
        private System.Windows.Forms.TextBox RespSuccess;
        private System.Windows.Forms.Label RespFailed_LABEL;
        private System.Windows.Forms.TextBox RespFailed;
        private System.Windows.Forms.Label PollInterval_LABEL;
        /// <summary>
        /// Starts at "2" and SubmitTimeout at "20"; both are free text and this form does not check
        /// them.
        /// </summary>
        private System.Windows.Forms.TextBox PollInterval;
        private System.Windows.Forms.Label EncodingCharset_LABEL;
        private System.Windows.Forms.TextBox EncodingCharset;
        private System.Windows.Forms.Label SubmitTimeout_LABEL;
        private System.Windows.Forms.TextBox SubmitTimeout;
        private System.Windows.Forms.CheckBox cbTextAsBin;
        private System.Windows.Forms.CheckBox cbMultipartAsBin;
        private System.Windows.Forms.CheckBox cbUnicodeAsBin;
        private System.Windows.Forms.CheckBox cbSegment;
        private System.Windows.Forms.CheckBox noURLEncoding;
        private System.Windows.Forms.CheckBox useXMLEncoding;
        private System.Windows.Forms.CheckBox cbUseHTTP10;
        private System.Windows.Forms.CheckBox UseCert;
        private System.Windows.Forms.Label CertFile_LABEL;
        private System.Windows.Forms.TextBox CertFile;
        private System.Windows.Forms.Label PasswordCert_LABEL;
        private System.Windows.Forms.TextBox PasswordCert;
        private System.Windows.Forms.Label cbSslProtocols_LABEL;
        private System.Windows.Forms.ComboBox cbSslProtocols;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public OzDriverHttpClientConfigForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Owned components are released only when disposing is true; base.Dispose then handles
            // the controls added to the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Labels sit at x=12 and inputs at x=220, with rows 28 pixels apart (TargetURL at y=12,
        /// TargetURLBIN at 40). TabIndex runs from 0 to 52 in creation order, so inserting a row
        /// means shifting every later Location and TabIndex.
        /// </summary>
        private void InitializeComponent()
        {
            this.TargetURL_LABEL = new System.Windows.Forms.Label();
            this.TargetURL = new System.Windows.Forms.TextBox();
            this.TargetURLBIN_LABEL = new System.Windows.Forms.Label();
            this.TargetURLBIN = new System.Windows.Forms.TextBox();
            this.RequestMethod_LABEL = new System.Windows.Forms.Label();
            this.RequestMethod = new System.Windows.Forms.ComboBox();
            this.PostDataContentType_LABEL = new System.Windows.Forms.Label();
            this.PostDataContentType = new System.Windows.Forms.TextBox();
            this.HTTPAuthorizationMethod_LABEL = new System.Windows.Forms.Label();
            this.HTTPAuthorizationMethod = new System.Windows.Forms.ComboBox();
            this.HTTPAuthorizationUser_LABEL = new System.Windows.Forms.Label();
            this.HTTPAuthorizationUser = new System.Windows.Forms.TextBox();
            this.HTTPAuthorizationPassword_LABEL = new System.Windows.Forms.Label();
            this.HTTPAuthorizationPassword = new System.Windows.Forms.TextBox();
            this.Proxy_LABEL = new System.Windows.Forms.Label();
            this.Proxy = new System.Windows.Forms.TextBox();
            this.ProxyPort_LABEL = new System.Windows.Forms.Label();
            this.ProxyPort = new System.Windows.Forms.TextBox();
            this.ProxyUser_LABEL = new System.Windows.Forms.Label();
            this.ProxyUser = new System.Windows.Forms.TextBox();
            this.ProxyPassword_LABEL = new System.Windows.Forms.Label();
            this.ProxyPassword = new System.Windows.Forms.TextBox();
            this.UserAgent_LABEL = new System.Windows.Forms.Label();
            this.UserAgent = new System.Windows.Forms.TextBox();
            this.RespSuccess_LABEL = new System.Windows.Forms.Label();
            this.RespSuccess = new System.Windows.Forms.TextBox();
            this.RespFailed_LABEL = new System.Windows.Forms.Label();
            this.RespFailed = new System.Windows.Forms.TextBox();
            this.PollInterval_LABEL = new System.Windows.Forms.Label();
            this.PollInterval = new System.Windows.Forms.TextBox();
            this.EncodingCharset_LABEL = new System.Windows.Forms.Label();
            this.EncodingCharset = new System.Windows.Forms.TextBox();
            this.SubmitTimeout_LABEL = new System.Windows.Forms.Label();
            this.SubmitTimeout = new System.Windows.Forms.TextBox();
            this.cbTextAsBin = new System.Windows.Forms.CheckBox();
            this.cbMultipartAsBin = new System.Windows.Forms.CheckBox();
            this.cbUnicodeAsBin = new System.Windows.Forms.CheckBox();
            this.cbSegment = new System.Windows.Forms.CheckBox();
            this.noURLEncoding = new System.Windows.Forms.CheckBox();
            this.useXMLEncoding = new System.Windows.Forms.CheckBox();
            this.cbUseHTTP10 = new System.Windows.Forms.CheckBox();
            this.UseCert = new System.Windows.Forms.CheckBox();
            this.CertFile_LABEL = new System.Windows.Forms.Label();
            this.CertFile = new System.Windows.Forms.TextBox();
            this.PasswordCert_LABEL = new System.Windows.Forms.Label();
            this.PasswordCert = new System.Windows.Forms.TextBox();
            this.cbSslProtocols_LABEL = new System.Windows.Forms.Label();
            this.cbSslProtocols = new System.Windows.Forms.ComboBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // TargetURL_LABEL
            // 
            this.TargetURL_LABEL.AutoSize = true;
            this.TargetURL_LABEL.Location = new System.Drawing.Point(12, 15);
            this.TargetURL_LABEL.Name = "TargetURL_LABEL";
            this.TargetURL_LABEL.TabIndex = 0;
            this.TargetURL_LABEL.Text = "Target URL (text):";
            // 
            // TargetURL
            // 
            this.TargetURL.Location = new System.Drawing.Point(220, 12);
            this.TargetURL.Name = "TargetURL";
            this.TargetURL.Size = new System.Drawing.Size(380, 20);
            this.TargetURL.TabIndex = 1;
            // 
            // TargetURLBIN_LABEL
            // 
            this.TargetURLBIN_LABEL.AutoSize = true;
            this.TargetURLBIN_LABEL.Location = new System.Drawing.Point(12, 43);
            this.TargetURLBIN_LABEL.Name = "TargetURLBIN_LABEL";
            this.TargetURLBIN_LABEL.TabIndex = 2;
            this.TargetURLBIN_LABEL.Text = "Target URL (binary):";
            // 
            // TargetURLBIN
            // 
            this.TargetURLBIN.Location = new System.Drawing.Point(220, 40);
            this.TargetURLBIN.Name = "TargetURLBIN";
            this.TargetURLBIN.Size = new System.Drawing.Size(380, 20);
            this.TargetURLBIN.TabIndex = 3;
            // 
            // RequestMethod_LABEL
            // 
            this.RequestMethod_LABEL.AutoSize = true;
            this.RequestMethod_LABEL.Location = new System.Drawing.Point(12, 71);
            this.RequestMethod_LABEL.Name = "RequestMethod_LABEL";
            this.RequestMethod_LABEL.TabIndex = 4;
            this.RequestMethod_LABEL.Text = "Request method:";
            // 
            // RequestMethod
            // 
            this.RequestMethod.Location = new System.Drawing.Point(220, 68);
            this.RequestMethod.Name = "RequestMethod";
            this.RequestMethod.Size = new System.Drawing.Size(380, 20);
            this.RequestMethod.TabIndex = 5;
            this.RequestMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RequestMethod.Items.AddRange(new object[] { "Get", "Post" });
            // 
            // PostDataContentType_LABEL
            // 
            this.PostDataContentType_LABEL.AutoSize = true;
            this.PostDataContentType_LABEL.Location = new System.Drawing.Point(12, 99);
            this.PostDataContentType_LABEL.Name = "PostDataContentType_LABEL";
            this.PostDataContentType_LABEL.TabIndex = 6;
            this.PostDataContentType_LABEL.Text = "Post content type:";
            // 
            // PostDataContentType
            // 
            this.PostDataContentType.Location = new System.Drawing.Point(220, 96);
            this.PostDataContentType.Name = "PostDataContentType";
            this.PostDataContentType.Size = new System.Drawing.Size(380, 20);
            this.PostDataContentType.TabIndex = 7;
            this.PostDataContentType.Text = "application/x-www-form-urlencoded";
            // 
            // HTTPAuthorizationMethod_LABEL
            // 
            this.HTTPAuthorizationMethod_LABEL.AutoSize = true;
            this.HTTPAuthorizationMethod_LABEL.Location = new System.Drawing.Point(12, 127);
            this.HTTPAuthorizationMethod_LABEL.Name = "HTTPAuthorizationMethod_LABEL";
            this.HTTPAuthorizationMethod_LABEL.TabIndex = 8;
            this.HTTPAuthorizationMethod_LABEL.Text = "HTTP authorization:";
            // 
            // HTTPAuthorizationMethod
            // 
            this.HTTPAuthorizationMethod.Location = new System.Drawing.Point(220, 124);
            this.HTTPAuthorizationMethod.Name = "HTTPAuthorizationMethod";
            this.HTTPAuthorizationMethod.Size = new System.Drawing.Size(380, 20);
            this.HTTPAuthorizationMethod.TabIndex = 9;
            this.HTTPAuthorizationMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.HTTPAuthorizationMethod.Items.AddRange(new object[] { "", "Basic", "Digest" });
            // 
            // HTTPAuthorizationUser_LABEL
            // 
            this.HTTPAuthorizationUser_LABEL.AutoSize = true;
            this.HTTPAuthorizationUser_LABEL.Location = new System.Drawing.Point(12, 155);
            this.HTTPAuthorizationUser_LABEL.Name = "HTTPAuthorizationUser_LABEL";
            this.HTTPAuthorizationUser_LABEL.TabIndex = 10;
            this.HTTPAuthorizationUser_LABEL.Text = "HTTP username:";
            // 
            // HTTPAuthorizationUser
            // 
            this.HTTPAuthorizationUser.Location = new System.Drawing.Point(220, 152);
            this.HTTPAuthorizationUser.Name = "HTTPAuthorizationUser";
            this.HTTPAuthorizationUser.Size = new System.Drawing.Size(380, 20);
            this.HTTPAuthorizationUser.TabIndex = 11;
            // 
            // HTTPAuthorizationPassword_LABEL
            // 
            this.HTTPAuthorizationPassword_LABEL.AutoSize = true;
            this.HTTPAuthorizationPassword_LABEL.Location = new System.Drawing.Point(12, 183);
            this.HTTPAuthorizationPassword_LABEL.Name = "HTTPAuthorizationPassword_LABEL";
            this.HTTPAuthorizationPassword_LABEL.TabIndex = 12;
            this.HTTPAuthorizationPassword_LABEL.Text = "HTTP password:";
            // 
            // HTTPAuthorizationPassword
            // 
            this.HTTPAuthorizationPassword.Location = new System.Drawing.Point(220, 180);
            this.HTTPAuthorizationPassword.Name = "HTTPAuthorizationPassword";
            this.HTTPAuthorizationPassword.Size = new System.Drawing.Size(380, 20);
            this.HTTPAuthorizationPassword.TabIndex = 13;
            this.HTTPAuthorizationPassword.PasswordChar = '*';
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
            // UserAgent_LABEL
            // 
            this.UserAgent_LABEL.AutoSize = true;
            this.UserAgent_LABEL.Location = new System.Drawing.Point(12, 323);
            this.UserAgent_LABEL.Name = "UserAgent_LABEL";
            this.UserAgent_LABEL.TabIndex = 22;
            this.UserAgent_LABEL.Text = "User agent:";
            // 
            // UserAgent
            // 
            this.UserAgent.Location = new System.Drawing.Point(220, 320);
            this.UserAgent.Name = "UserAgent";
            this.UserAgent.Size = new System.Drawing.Size(380, 20);
            this.UserAgent.TabIndex = 23;
            // 
            // RespSuccess_LABEL
            // 
            this.RespSuccess_LABEL.AutoSize = true;
            this.RespSuccess_LABEL.Location = new System.Drawing.Point(12, 351);
            this.RespSuccess_LABEL.Name = "RespSuccess_LABEL";
            this.RespSuccess_LABEL.TabIndex = 24;
            this.RespSuccess_LABEL.Text = "Success response:";
            // 
            // RespSuccess
            // 
            this.RespSuccess.Location = new System.Drawing.Point(220, 348);
            this.RespSuccess.Name = "RespSuccess";
            this.RespSuccess.Size = new System.Drawing.Size(380, 20);
            this.RespSuccess.TabIndex = 25;
            // 
            // RespFailed_LABEL
            // 
            this.RespFailed_LABEL.AutoSize = true;
            this.RespFailed_LABEL.Location = new System.Drawing.Point(12, 379);
            this.RespFailed_LABEL.Name = "RespFailed_LABEL";
            this.RespFailed_LABEL.TabIndex = 26;
            this.RespFailed_LABEL.Text = "Failure response:";
            // 
            // RespFailed
            // 
            this.RespFailed.Location = new System.Drawing.Point(220, 376);
            this.RespFailed.Name = "RespFailed";
            this.RespFailed.Size = new System.Drawing.Size(380, 20);
            this.RespFailed.TabIndex = 27;
            // 
            // PollInterval_LABEL
            // 
            this.PollInterval_LABEL.AutoSize = true;
            this.PollInterval_LABEL.Location = new System.Drawing.Point(12, 407);
            this.PollInterval_LABEL.Name = "PollInterval_LABEL";
            this.PollInterval_LABEL.TabIndex = 28;
            this.PollInterval_LABEL.Text = "Poll interval (s):";
            // 
            // PollInterval
            // 
            this.PollInterval.Location = new System.Drawing.Point(220, 404);
            this.PollInterval.Name = "PollInterval";
            this.PollInterval.Size = new System.Drawing.Size(380, 20);
            this.PollInterval.TabIndex = 29;
            this.PollInterval.Text = "2";
            // 
            // EncodingCharset_LABEL
            // 
            this.EncodingCharset_LABEL.AutoSize = true;
            this.EncodingCharset_LABEL.Location = new System.Drawing.Point(12, 435);
            this.EncodingCharset_LABEL.Name = "EncodingCharset_LABEL";
            this.EncodingCharset_LABEL.TabIndex = 30;
            this.EncodingCharset_LABEL.Text = "Encoding:";
            // 
            // EncodingCharset
            // 
            this.EncodingCharset.Location = new System.Drawing.Point(220, 432);
            this.EncodingCharset.Name = "EncodingCharset";
            this.EncodingCharset.Size = new System.Drawing.Size(380, 20);
            this.EncodingCharset.TabIndex = 31;
            this.EncodingCharset.Text = "utf-8";
            // 
            // SubmitTimeout_LABEL
            // 
            this.SubmitTimeout_LABEL.AutoSize = true;
            this.SubmitTimeout_LABEL.Location = new System.Drawing.Point(12, 463);
            this.SubmitTimeout_LABEL.Name = "SubmitTimeout_LABEL";
            this.SubmitTimeout_LABEL.TabIndex = 32;
            this.SubmitTimeout_LABEL.Text = "Submit timeout (s):";
            // 
            // SubmitTimeout
            // 
            this.SubmitTimeout.Location = new System.Drawing.Point(220, 460);
            this.SubmitTimeout.Name = "SubmitTimeout";
            this.SubmitTimeout.Size = new System.Drawing.Size(380, 20);
            this.SubmitTimeout.TabIndex = 33;
            this.SubmitTimeout.Text = "20";
            // 
            // cbTextAsBin
            // 
            this.cbTextAsBin.AutoSize = true;
            this.cbTextAsBin.Location = new System.Drawing.Point(220, 488);
            this.cbTextAsBin.Name = "cbTextAsBin";
            this.cbTextAsBin.TabIndex = 34;
            this.cbTextAsBin.Text = "Send text as binary";
            this.cbTextAsBin.UseVisualStyleBackColor = true;
            // 
            // cbMultipartAsBin
            // 
            this.cbMultipartAsBin.AutoSize = true;
            this.cbMultipartAsBin.Location = new System.Drawing.Point(220, 514);
            this.cbMultipartAsBin.Name = "cbMultipartAsBin";
            this.cbMultipartAsBin.TabIndex = 35;
            this.cbMultipartAsBin.Text = "Send multipart as binary";
            this.cbMultipartAsBin.UseVisualStyleBackColor = true;
            // 
            // cbUnicodeAsBin
            // 
            this.cbUnicodeAsBin.AutoSize = true;
            this.cbUnicodeAsBin.Location = new System.Drawing.Point(220, 540);
            this.cbUnicodeAsBin.Name = "cbUnicodeAsBin";
            this.cbUnicodeAsBin.TabIndex = 36;
            this.cbUnicodeAsBin.Text = "Send unicode as binary";
            this.cbUnicodeAsBin.UseVisualStyleBackColor = true;
            // 
            // cbSegment
            // 
            this.cbSegment.AutoSize = true;
            this.cbSegment.Location = new System.Drawing.Point(220, 566);
            this.cbSegment.Name = "cbSegment";
            this.cbSegment.TabIndex = 37;
            this.cbSegment.Text = "Segment long messages";
            this.cbSegment.UseVisualStyleBackColor = true;
            // 
            // noURLEncoding
            // 
            this.noURLEncoding.AutoSize = true;
            this.noURLEncoding.Location = new System.Drawing.Point(220, 592);
            this.noURLEncoding.Name = "noURLEncoding";
            this.noURLEncoding.TabIndex = 38;
            this.noURLEncoding.Text = "No URL encoding";
            this.noURLEncoding.UseVisualStyleBackColor = true;
            // 
            // useXMLEncoding
            // 
            this.useXMLEncoding.AutoSize = true;
            this.useXMLEncoding.Location = new System.Drawing.Point(220, 618);
            this.useXMLEncoding.Name = "useXMLEncoding";
            this.useXMLEncoding.TabIndex = 39;
            this.useXMLEncoding.Text = "Use XML encoding";
            this.useXMLEncoding.UseVisualStyleBackColor = true;
            // 
            // cbUseHTTP10
            // 
            this.cbUseHTTP10.AutoSize = true;
            this.cbUseHTTP10.Location = new System.Drawing.Point(220, 644);
            this.cbUseHTTP10.Name = "cbUseHTTP10";
            this.cbUseHTTP10.TabIndex = 40;
            this.cbUseHTTP10.Text = "Use HTTP/1.0";
            this.cbUseHTTP10.UseVisualStyleBackColor = true;
            // 
            // UseCert
            // 
            this.UseCert.AutoSize = true;
            this.UseCert.Location = new System.Drawing.Point(220, 670);
            this.UseCert.Name = "UseCert";
            this.UseCert.TabIndex = 41;
            this.UseCert.Text = "Use client certificate";
            this.UseCert.UseVisualStyleBackColor = true;
            // 
            // CertFile_LABEL
            // 
            this.CertFile_LABEL.AutoSize = true;
            this.CertFile_LABEL.Location = new System.Drawing.Point(12, 699);
            this.CertFile_LABEL.Name = "CertFile_LABEL";
            this.CertFile_LABEL.TabIndex = 42;
            this.CertFile_LABEL.Text = "Certificate file:";
            // 
            // CertFile
            // 
            this.CertFile.Location = new System.Drawing.Point(220, 696);
            this.CertFile.Name = "CertFile";
            this.CertFile.Size = new System.Drawing.Size(380, 20);
            this.CertFile.TabIndex = 43;
            this.CertFile.Text = "C:\\mycert.cer";
            // 
            // PasswordCert_LABEL
            // 
            this.PasswordCert_LABEL.AutoSize = true;
            this.PasswordCert_LABEL.Location = new System.Drawing.Point(12, 727);
            this.PasswordCert_LABEL.Name = "PasswordCert_LABEL";
            this.PasswordCert_LABEL.TabIndex = 44;
            this.PasswordCert_LABEL.Text = "Certificate password:";
            // 
            // PasswordCert
            // 
            this.PasswordCert.Location = new System.Drawing.Point(220, 724);
            this.PasswordCert.Name = "PasswordCert";
            this.PasswordCert.Size = new System.Drawing.Size(380, 20);
            this.PasswordCert.TabIndex = 45;
            this.PasswordCert.PasswordChar = '*';
            // 
            // cbSslProtocols_LABEL
            // 
            this.cbSslProtocols_LABEL.AutoSize = true;
            this.cbSslProtocols_LABEL.Location = new System.Drawing.Point(12, 755);
            this.cbSslProtocols_LABEL.Name = "cbSslProtocols_LABEL";
            this.cbSslProtocols_LABEL.TabIndex = 46;
            this.cbSslProtocols_LABEL.Text = "SSL protocol:";
            // 
            // cbSslProtocols
            // 
            this.cbSslProtocols.Location = new System.Drawing.Point(220, 752);
            this.cbSslProtocols.Name = "cbSslProtocols";
            this.cbSslProtocols.Size = new System.Drawing.Size(380, 20);
            this.cbSslProtocols.TabIndex = 47;
            this.cbSslProtocols.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSslProtocols.Items.AddRange(new object[] { "Default", "SSL 3.0", "TLS 1.0", "TLS 1.1", "TLS 1.2" });
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 780);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 48;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 806);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 49;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 842);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 50;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 838);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 51;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 838);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 52;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // OzDriverHttpClientConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 640);
            this.Controls.Add(this.TargetURL_LABEL);
            this.Controls.Add(this.TargetURL);
            this.Controls.Add(this.TargetURLBIN_LABEL);
            this.Controls.Add(this.TargetURLBIN);
            this.Controls.Add(this.RequestMethod_LABEL);
            this.Controls.Add(this.RequestMethod);
            this.Controls.Add(this.PostDataContentType_LABEL);
            this.Controls.Add(this.PostDataContentType);
            this.Controls.Add(this.HTTPAuthorizationMethod_LABEL);
            this.Controls.Add(this.HTTPAuthorizationMethod);
            this.Controls.Add(this.HTTPAuthorizationUser_LABEL);
            this.Controls.Add(this.HTTPAuthorizationUser);
            this.Controls.Add(this.HTTPAuthorizationPassword_LABEL);
            this.Controls.Add(this.HTTPAuthorizationPassword);
            this.Controls.Add(this.Proxy_LABEL);
            this.Controls.Add(this.Proxy);
            this.Controls.Add(this.ProxyPort_LABEL);
            this.Controls.Add(this.ProxyPort);
            this.Controls.Add(this.ProxyUser_LABEL);
            this.Controls.Add(this.ProxyUser);
            this.Controls.Add(this.ProxyPassword_LABEL);
            this.Controls.Add(this.ProxyPassword);
            this.Controls.Add(this.UserAgent_LABEL);
            this.Controls.Add(this.UserAgent);
            this.Controls.Add(this.RespSuccess_LABEL);
            this.Controls.Add(this.RespSuccess);
            this.Controls.Add(this.RespFailed_LABEL);
            this.Controls.Add(this.RespFailed);
            this.Controls.Add(this.PollInterval_LABEL);
            this.Controls.Add(this.PollInterval);
            this.Controls.Add(this.EncodingCharset_LABEL);
            this.Controls.Add(this.EncodingCharset);
            this.Controls.Add(this.SubmitTimeout_LABEL);
            this.Controls.Add(this.SubmitTimeout);
            this.Controls.Add(this.cbTextAsBin);
            this.Controls.Add(this.cbMultipartAsBin);
            this.Controls.Add(this.cbUnicodeAsBin);
            this.Controls.Add(this.cbSegment);
            this.Controls.Add(this.noURLEncoding);
            this.Controls.Add(this.useXMLEncoding);
            this.Controls.Add(this.cbUseHTTP10);
            this.Controls.Add(this.UseCert);
            this.Controls.Add(this.CertFile_LABEL);
            this.Controls.Add(this.CertFile);
            this.Controls.Add(this.PasswordCert_LABEL);
            this.Controls.Add(this.PasswordCert);
            this.Controls.Add(this.cbSslProtocols_LABEL);
            this.Controls.Add(this.cbSslProtocols);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "OzDriverHttpClientConfigForm";
            this.Text = "HTTP client connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
