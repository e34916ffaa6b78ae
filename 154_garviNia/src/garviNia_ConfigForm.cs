/*
 * Lays out a fixed Windows Forms dialog for an HTTP connection: URLs, template and authentication
 * choice, HTTP and proxy credentials, client certificate, encoding, content types, parameter
 * mapping, timeout, extra headers and the usual logging, startup and OK/Cancel controls.
 */
using System.Windows.Forms;

namespace garviNia
{
    public class garviNia_ConfigForm : Form
    {
        /// <summary>
        /// Stays null here, so Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label tSendUrl_LABEL;
        private System.Windows.Forms.TextBox tSendUrl;
        private System.Windows.Forms.Label tListenUrl_LABEL;
        private System.Windows.Forms.TextBox tListenUrl;
        private System.Windows.Forms.Label tSelectedTemplate_LABEL;
        /// <summary>
        /// Like tAuthMethod and the two content-type boxes, this is a drop-down list that holds
        /// only the values its type's GetValues returns, copied through an ArrayList into an object
        /// array.
        /// </summary>
        private System.Windows.Forms.ComboBox tSelectedTemplate;
        private System.Windows.Forms.Label tAuthMethod_LABEL;
        private System.Windows.Forms.ComboBox tAuthMethod;
        private System.Windows.Forms.Label tHttpUsername_LABEL;
        private System.Windows.Forms.TextBox tHttpUsername;
        private System.Windows.Forms.Label PasswordHTTP_LABEL;
        private System.Windows.Forms.TextBox PasswordHTTP;
        /// <summary>
        /// A check box beside the HTTP password, labelled to send the password as a SHA1 hash.
        /// </summary>
        private System.Windows.Forms.CheckBox tSha1Password;
        private System.Windows.Forms.Label tLoginUrl_LABEL;
        private System.Windows.Forms.TextBox tLoginUrl;
        private System.Windows.Forms.CheckBox tIssueLoginRequest;
        private System.Windows.Forms.CheckBox tIssuePeriodicLoginRequest;
        private System.Windows.Forms.Label tProxy_LABEL;
        private System.Windows.Forms.TextBox tProxy;
        private System.Windows.Forms.Label tProxyPort_LABEL;
        /// <summary>
        /// A text box, so the port is entered as text.
        /// </summary>
        private System.Windows.Forms.TextBox tProxyPort;
        private System.Windows.Forms.Label tProxyUsername_LABEL;
        private System.Windows.Forms.TextBox tProxyUsername;
        private System.Windows.Forms.Label PasswordProxy_LABEL;
        private System.Windows.Forms.TextBox PasswordProxy;
        /// <summary>
        /// A check box placed above the certificate file and password boxes.
        /// </summary>
        private System.Windows.Forms.CheckBox tUseCert;
        private System.Windows.Forms.Label tCertFile_LABEL;
        private System.Windows.Forms.TextBox tCertFile;
        private System.Windows.Forms.Label PasswordCert_LABEL;
        private System.Windows.Forms.TextBox PasswordCert;
        private System.Windows.Forms.CheckBox tEncodeOutgoing;
        private System.Windows.Forms.CheckBox tEncodeIncoming;
        private System.Windows.Forms.Label tRequestContentType_LABEL;
        private System.Windows.Forms.ComboBox tRequestContentType;
        private System.Windows.Forms.Label tResponseContentType_LABEL;
        private System.Windows.Forms.ComboBox tResponseContentType;
        private System.Windows.Forms.Label tParameterMapping_LABEL;
        /// <summary>
        /// Multiline and 60 pixels tall, like tAdditionalHeaders; the row after each of these boxes
        /// sits 68 pixels down instead of the usual 28.
        /// </summary>
        private System.Windows.Forms.TextBox tParameterMapping;
        private System.Windows.Forms.Label tTimeout_LABEL;
        /// <summary>
        /// Starts at 10; its label gives the unit as seconds.
        /// </summary>
        private System.Windows.Forms.TextBox tTimeout;
        private System.Windows.Forms.Label tAdditionalHeaders_LABEL;
        private System.Windows.Forms.TextBox tAdditionalHeaders;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public garviNia_ConfigForm()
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
        /// ClientSize is 640 pixels high while the last controls sit near y 810 to 837, so
        /// AutoScroll is what lets the user reach the lower part.
        /// </summary>
        private void InitializeComponent()
        {
            this.tSendUrl_LABEL = new System.Windows.Forms.Label();
            this.tSendUrl = new System.Windows.Forms.TextBox();
            this.tListenUrl_LABEL = new System.Windows.Forms.Label();
            this.tListenUrl = new System.Windows.Forms.TextBox();
            this.tSelectedTemplate_LABEL = new System.Windows.Forms.Label();
            this.tSelectedTemplate = new System.Windows.Forms.ComboBox();
            this.tAuthMethod_LABEL = new System.Windows.Forms.Label();
            this.tAuthMethod = new System.Windows.Forms.ComboBox();
            this.tHttpUsername_LABEL = new System.Windows.Forms.Label();
            this.tHttpUsername = new System.Windows.Forms.TextBox();
            this.PasswordHTTP_LABEL = new System.Windows.Forms.Label();
            this.PasswordHTTP = new System.Windows.Forms.TextBox();
            this.tSha1Password = new System.Windows.Forms.CheckBox();
            this.tLoginUrl_LABEL = new System.Windows.Forms.Label();
            this.tLoginUrl = new System.Windows.Forms.TextBox();
            this.tIssueLoginRequest = new System.Windows.Forms.CheckBox();
            this.tIssuePeriodicLoginRequest = new System.Windows.Forms.CheckBox();
            this.tProxy_LABEL = new System.Windows.Forms.Label();
            this.tProxy = new System.Windows.Forms.TextBox();
            this.tProxyPort_LABEL = new System.Windows.Forms.Label();
            this.tProxyPort = new System.Windows.Forms.TextBox();
            this.tProxyUsername_LABEL = new System.Windows.Forms.Label();
            this.tProxyUsername = new System.Windows.Forms.TextBox();
            this.PasswordProxy_LABEL = new System.Windows.Forms.Label();
            this.PasswordProxy = new System.Windows.Forms.TextBox();
            this.tUseCert = new System.Windows.Forms.CheckBox();
            this.tCertFile_LABEL = new System.Windows.Forms.Label();
            this.tCertFile = new System.Windows.Forms.TextBox();
            this.PasswordCert_LABEL = new System.Windows.Forms.Label();
            this.PasswordCert = new System.Windows.Forms.TextBox();
            this.tEncodeOutgoing = new System.Windows.Forms.CheckBox();
            this.tEncodeIncoming = new System.Windows.Forms.CheckBox();
            this.tRequestContentType_LABEL = new System.Windows.Forms.Label();
            this.tRequestContentType = new System.Windows.Forms.ComboBox();
            this.tResponseContentType_LABEL = new System.Windows.Forms.Label();
            this.tResponseContentType = new System.Windows.Forms.ComboBox();
            this.tParameterMapping_LABEL = new System.Windows.Forms.Label();
            this.tParameterMapping = new System.Windows.Forms.TextBox();
            this.tTimeout_LABEL = new System.Windows.Forms.Label();
            this.tTimeout = new System.Windows.Forms.TextBox();
            this.tAdditionalHeaders_LABEL = new System.Windows.Forms.Label();
            this.tAdditionalHeaders = new System.Windows.Forms.TextBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tSendUrl_LABEL
            // 
            this.tSendUrl_LABEL.AutoSize = true;
            this.tSendUrl_LABEL.Location = new System.Drawing.Point(12, 15);
            this.tSendUrl_LABEL.Name = "tSendUrl_LABEL";
            this.tSendUrl_LABEL.TabIndex = 0;
            this.tSendUrl_LABEL.Text = "Send URL:";
            // 
            // tSendUrl
            // 
            this.tSendUrl.Location = new System.Drawing.Point(220, 12);
            this.tSendUrl.Name = "tSendUrl";
            this.tSendUrl.Size = new System.Drawing.Size(380, 20);
            this.tSendUrl.TabIndex = 1;
            this.tSendUrl.Text = "http://0.0.0.0:4000/Send";
            // 
            // tListenUrl_LABEL
            // 
            this.tListenUrl_LABEL.AutoSize = true;
            this.tListenUrl_LABEL.Location = new System.Drawing.Point(12, 43);
            this.tListenUrl_LABEL.Name = "tListenUrl_LABEL";
            this.tListenUrl_LABEL.TabIndex = 2;
            this.tListenUrl_LABEL.Text = "Listen URL:";
            // 
            // tListenUrl
            // 
            this.tListenUrl.Location = new System.Drawing.Point(220, 40);
            this.tListenUrl.Name = "tListenUrl";
            this.tListenUrl.Size = new System.Drawing.Size(380, 20);
            this.tListenUrl.TabIndex = 3;
            // 
            // tSelectedTemplate_LABEL
            // 
            this.tSelectedTemplate_LABEL.AutoSize = true;
            this.tSelectedTemplate_LABEL.Location = new System.Drawing.Point(12, 71);
            this.tSelectedTemplate_LABEL.Name = "tSelectedTemplate_LABEL";
            this.tSelectedTemplate_LABEL.TabIndex = 4;
            this.tSelectedTemplate_LABEL.Text = "Template:";
            // 
            // tSelectedTemplate
            // 
            this.tSelectedTemplate.Location = new System.Drawing.Point(220, 68);
            this.tSelectedTemplate.Name = "tSelectedTemplate";
            this.tSelectedTemplate.Size = new System.Drawing.Size(380, 20);
            this.tSelectedTemplate.TabIndex = 5;
            this.tSelectedTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tSelectedTemplate.Items.AddRange(new System.Collections.ArrayList(Template.GetValues()).ToArray());
            // 
            // tAuthMethod_LABEL
            // 
            this.tAuthMethod_LABEL.AutoSize = true;
            this.tAuthMethod_LABEL.Location = new System.Drawing.Point(12, 99);
            this.tAuthMethod_LABEL.Name = "tAuthMethod_LABEL";
            this.tAuthMethod_LABEL.TabIndex = 6;
            this.tAuthMethod_LABEL.Text = "Authentication method:";
            // 
            // tAuthMethod
            // 
            this.tAuthMethod.Location = new System.Drawing.Point(220, 96);
            this.tAuthMethod.Name = "tAuthMethod";
            this.tAuthMethod.Size = new System.Drawing.Size(380, 20);
            this.tAuthMethod.TabIndex = 7;
            this.tAuthMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tAuthMethod.Items.AddRange(new System.Collections.ArrayList(AuthenticationType.GetValues()).ToArray());
            // 
            // tHttpUsername_LABEL
            // 
            this.tHttpUsername_LABEL.AutoSize = true;
            this.tHttpUsername_LABEL.Location = new System.Drawing.Point(12, 127);
            this.tHttpUsername_LABEL.Name = "tHttpUsername_LABEL";
            this.tHttpUsername_LABEL.TabIndex = 8;
            this.tHttpUsername_LABEL.Text = "HTTP username:";
            // 
            // tHttpUsername
            // 
            this.tHttpUsername.Location = new System.Drawing.Point(220, 124);
            this.tHttpUsername.Name = "tHttpUsername";
            this.tHttpUsername.Size = new System.Drawing.Size(380, 20);
            this.tHttpUsername.TabIndex = 9;
            // 
            // PasswordHTTP_LABEL
            // 
            this.PasswordHTTP_LABEL.AutoSize = true;
            this.PasswordHTTP_LABEL.Location = new System.Drawing.Point(12, 155);
            this.PasswordHTTP_LABEL.Name = "PasswordHTTP_LABEL";
            this.PasswordHTTP_LABEL.TabIndex = 10;
            this.PasswordHTTP_LABEL.Text = "HTTP password:";
            // 
            // PasswordHTTP
            // 
            this.PasswordHTTP.Location = new System.Drawing.Point(220, 152);
            this.PasswordHTTP.Name = "PasswordHTTP";
            this.PasswordHTTP.Size = new System.Drawing.Size(380, 20);
            this.PasswordHTTP.TabIndex = 11;
            this.PasswordHTTP.PasswordChar = '*';
            // 
            // tSha1Password
            // 
            this.tSha1Password.AutoSize = true;
            this.tSha1Password.Location = new System.Drawing.Point(220, 180);
            this.tSha1Password.Name = "tSha1Password";
            this.tSha1Password.TabIndex = 12;
            this.tSha1Password.Text = "Send the password as SHA1 hash";
            this.tSha1Password.UseVisualStyleBackColor = true;
            // 
            // tLoginUrl_LABEL
            // 
            this.tLoginUrl_LABEL.AutoSize = true;
            this.tLoginUrl_LABEL.Location = new System.Drawing.Point(12, 209);
            this.tLoginUrl_LABEL.Name = "tLoginUrl_LABEL";
            this.tLoginUrl_LABEL.TabIndex = 13;
            this.tLoginUrl_LABEL.Text = "Login URL:";
            // 
            // tLoginUrl
            // 
            this.tLoginUrl.Location = new System.Drawing.Point(220, 206);
            this.tLoginUrl.Name = "tLoginUrl";
            this.tLoginUrl.Size = new System.Drawing.Size(380, 20);
            this.tLoginUrl.TabIndex = 14;
            // 
            // tIssueLoginRequest
            // 
            this.tIssueLoginRequest.AutoSize = true;
            this.tIssueLoginRequest.Location = new System.Drawing.Point(220, 234);
            this.tIssueLoginRequest.Name = "tIssueLoginRequest";
            this.tIssueLoginRequest.TabIndex = 15;
            this.tIssueLoginRequest.Text = "Issue login request";
            this.tIssueLoginRequest.UseVisualStyleBackColor = true;
            // 
            // tIssuePeriodicLoginRequest
            // 
            this.tIssuePeriodicLoginRequest.AutoSize = true;
            this.tIssuePeriodicLoginRequest.Location = new System.Drawing.Point(220, 260);
            this.tIssuePeriodicLoginRequest.Name = "tIssuePeriodicLoginRequest";
            this.tIssuePeriodicLoginRequest.TabIndex = 16;
            this.tIssuePeriodicLoginRequest.Text = "Issue periodic login request";
            this.tIssuePeriodicLoginRequest.UseVisualStyleBackColor = true;
            // 
            // tProxy_LABEL
            // 
            this.tProxy_LABEL.AutoSize = true;
            this.tProxy_LABEL.Location = new System.Drawing.Point(12, 289);
            this.tProxy_LABEL.Name = "tProxy_LABEL";
            this.tProxy_LABEL.TabIndex = 17;
            this.tProxy_LABEL.Text = "Proxy:";
            // 
            // tProxy
            // 
            this.tProxy.Location = new System.Drawing.Point(220, 286);
            this.tProxy.Name = "tProxy";
            this.tProxy.Size = new System.Drawing.Size(380, 20);
            this.tProxy.TabIndex = 18;
            // 
            // tProxyPort_LABEL
            // 
            this.tProxyPort_LABEL.AutoSize = true;
            this.tProxyPort_LABEL.Location = new System.Drawing.Point(12, 317);
            this.tProxyPort_LABEL.Name = "tProxyPort_LABEL";
            this.tProxyPort_LABEL.TabIndex = 19;
            this.tProxyPort_LABEL.Text = "Proxy port:";
            // 
            // tProxyPort
            // 
            this.tProxyPort.Location = new System.Drawing.Point(220, 314);
            this.tProxyPort.Name = "tProxyPort";
            this.tProxyPort.Size = new System.Drawing.Size(380, 20);
            this.tProxyPort.TabIndex = 20;
            // 
            // tProxyUsername_LABEL
            // 
            this.tProxyUsername_LABEL.AutoSize = true;
            this.tProxyUsername_LABEL.Location = new System.Drawing.Point(12, 345);
            this.tProxyUsername_LABEL.Name = "tProxyUsername_LABEL";
            this.tProxyUsername_LABEL.TabIndex = 21;
            this.tProxyUsername_LABEL.Text = "Proxy username:";
            // 
            // tProxyUsername
            // 
            this.tProxyUsername.Location = new System.Drawing.Point(220, 342);
            this.tProxyUsername.Name = "tProxyUsername";
            this.tProxyUsername.Size = new System.Drawing.Size(380, 20);
            this.tProxyUsername.TabIndex = 22;
            // 
            // PasswordProxy_LABEL
            // 
            this.PasswordProxy_LABEL.AutoSize = true;
            this.PasswordProxy_LABEL.Location = new System.Drawing.Point(12, 373);
            this.PasswordProxy_LABEL.Name = "PasswordProxy_LABEL";
            this.PasswordProxy_LABEL.TabIndex = 23;
            this.PasswordProxy_LABEL.Text = "Proxy password:";
            // 
            // PasswordProxy
            // 
            this.PasswordProxy.Location = new System.Drawing.Point(220, 370);
            this.PasswordProxy.Name = "PasswordProxy";
            this.PasswordProxy.Size = new System.Drawing.Size(380, 20);
            this.PasswordProxy.TabIndex = 24;
            this.PasswordProxy.PasswordChar = '*';
            // 
            // tUseCert
            // 
            this.tUseCert.AutoSize = true;
            this.tUseCert.Location = new System.Drawing.Point(220, 398);
            this.tUseCert.Name = "tUseCert";
            this.tUseCert.TabIndex = 25;
            this.tUseCert.Text = "Use client certificate";
            this.tUseCert.UseVisualStyleBackColor = true;
            // 
            // tCertFile_LABEL
            // 
            this.tCertFile_LABEL.AutoSize = true;
            this.tCertFile_LABEL.Location = new System.Drawing.Point(12, 427);
            this.tCertFile_LABEL.Name = "tCertFile_LABEL";
            this.tCertFile_LABEL.TabIndex = 26;
            this.tCertFile_LABEL.Text = "Certificate file:";
            // 
            // tCertFile
            // 
            this.tCertFile.Location = new System.Drawing.Point(220, 424);
            this.tCertFile.Name = "tCertFile";
            this.tCertFile.Size = new System.Drawing.Size(380, 20);
            this.tCertFile.TabIndex = 27;
            // 
            // PasswordCert_LABEL
            // 
            this.PasswordCert_LABEL.AutoSize = true;
            this.PasswordCert_LABEL.Location = new System.Drawing.Point(12, 455);
            this.PasswordCert_LABEL.Name = "PasswordCert_LABEL";
            this.PasswordCert_LABEL.TabIndex = 28;
            this.PasswordCert_LABEL.Text = "Certificate password:";
            // 
            // PasswordCert
            // 
            this.PasswordCert.Location = new System.Drawing.Point(220, 452);
            this.PasswordCert.Name = "PasswordCert";
            this.PasswordCert.Size = new System.Drawing.Size(380, 20);
            this.PasswordCert.TabIndex = 29;
            this.PasswordCert.PasswordChar = '*';
            // 
            // tEncodeOutgoing
            // 
            this.tEncodeOutgoing.AutoSize = true;
            this.tEncodeOutgoing.Location = new System.Drawing.Point(220, 480);
            this.tEncodeOutgoing.Name = "tEncodeOutgoing";
            this.tEncodeOutgoing.TabIndex = 30;
            this.tEncodeOutgoing.Text = "Encode outgoing messages";
            this.tEncodeOutgoing.UseVisualStyleBackColor = true;
            // 
            // tEncodeIncoming
            // 
            this.tEncodeIncoming.AutoSize = true;
            this.tEncodeIncoming.Location = new System.Drawing.Point(220, 506);
            this.tEncodeIncoming.Name = "tEncodeIncoming";
            this.tEncodeIncoming.TabIndex = 31;
            this.tEncodeIncoming.Text = "Decode incoming messages";
            this.tEncodeIncoming.UseVisualStyleBackColor = true;
            // 
            // tRequestContentType_LABEL
            // 
            this.tRequestContentType_LABEL.AutoSize = true;
            this.tRequestContentType_LABEL.Location = new System.Drawing.Point(12, 535);
            this.tRequestContentType_LABEL.Name = "tRequestContentType_LABEL";
            this.tRequestContentType_LABEL.TabIndex = 32;
            this.tRequestContentType_LABEL.Text = "Request content type:";
            // 
            // tRequestContentType
            // 
            this.tRequestContentType.Location = new System.Drawing.Point(220, 532);
            this.tRequestContentType.Name = "tRequestContentType";
            this.tRequestContentType.Size = new System.Drawing.Size(380, 20);
            this.tRequestContentType.TabIndex = 33;
            this.tRequestContentType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tRequestContentType.Items.AddRange(new System.Collections.ArrayList(ContentType.GetValues()).ToArray());
            // 
            // tResponseContentType_LABEL
            // 
            this.tResponseContentType_LABEL.AutoSize = true;
            this.tResponseContentType_LABEL.Location = new System.Drawing.Point(12, 563);
            this.tResponseContentType_LABEL.Name = "tResponseContentType_LABEL";
            this.tResponseContentType_LABEL.TabIndex = 34;
            this.tResponseContentType_LABEL.Text = "Response content type:";
            // 
            // tResponseContentType
            // 
            this.tResponseContentType.Location = new System.Drawing.Point(220, 560);
            this.tResponseContentType.Name = "tResponseContentType";
            this.tResponseContentType.Size = new System.Drawing.Size(380, 20);
            this.tResponseContentType.TabIndex = 35;
            this.tResponseContentType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tResponseContentType.Items.AddRange(new System.Collections.ArrayList(ContentType.GetValues()).ToArray());
            // 
            // tParameterMapping_LABEL
            // 
            this.tParameterMapping_LABEL.AutoSize = true;
            this.tParameterMapping_LABEL.Location = new System.Drawing.Point(12, 591);
            this.tParameterMapping_LABEL.Name = "tParameterMapping_LABEL";
            this.tParameterMapping_LABEL.TabIndex = 36;
            this.tParameterMapping_LABEL.Text = "Parameter mapping:";
            // 
            // tParameterMapping
            // 
            this.tParameterMapping.Location = new System.Drawing.Point(220, 588);
            this.tParameterMapping.Name = "tParameterMapping";
            this.tParameterMapping.Size = new System.Drawing.Size(380, 60);
            this.tParameterMapping.TabIndex = 37;
            this.tParameterMapping.Multiline = true;
            this.tParameterMapping.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // tTimeout_LABEL
            // 
            this.tTimeout_LABEL.AutoSize = true;
            this.tTimeout_LABEL.Location = new System.Drawing.Point(12, 659);
            this.tTimeout_LABEL.Name = "tTimeout_LABEL";
            this.tTimeout_LABEL.TabIndex = 38;
            this.tTimeout_LABEL.Text = "Timeout (s):";
            // 
            // tTimeout
            // 
            this.tTimeout.Location = new System.Drawing.Point(220, 656);
            this.tTimeout.Name = "tTimeout";
            this.tTimeout.Size = new System.Drawing.Size(380, 20);
            this.tTimeout.TabIndex = 39;
            this.tTimeout.Text = "10";
            // 
            // tAdditionalHeaders_LABEL
            // 
            this.tAdditionalHeaders_LABEL.AutoSize = true;
            this.tAdditionalHeaders_LABEL.Location = new System.Drawing.Point(12, 687);
            this.tAdditionalHeaders_LABEL.Name = "tAdditionalHeaders_LABEL";
            this.tAdditionalHeaders_LABEL.TabIndex = 40;
            this.tAdditionalHeaders_LABEL.Text = "Additional headers:";
            // 
            // tAdditionalHeaders
            // 
            this.tAdditionalHeaders.Location = new System.Drawing.Point(220, 684);
            this.tAdditionalHeaders.Name = "tAdditionalHeaders";
            this.tAdditionalHeaders.Size = new System.Drawing.Size(380, 60);
            this.tAdditionalHeaders.TabIndex = 41;
            this.tAdditionalHeaders.Multiline = true;
            this.tAdditionalHeaders.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 752);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 42;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 778);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 43;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 814);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 44;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 810);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 45;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 810);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 46;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // garviNia_ConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 640);
            this.Controls.Add(this.tSendUrl_LABEL);
            this.Controls.Add(this.tSendUrl);
            this.Controls.Add(this.tListenUrl_LABEL);
            this.Controls.Add(this.tListenUrl);
            this.Controls.Add(this.tSelectedTemplate_LABEL);
            this.Controls.Add(this.tSelectedTemplate);
            this.Controls.Add(this.tAuthMethod_LABEL);
            this.Controls.Add(this.tAuthMethod);
            this.Controls.Add(this.tHttpUsername_LABEL);
            this.Controls.Add(this.tHttpUsername);
            this.Controls.Add(this.PasswordHTTP_LABEL);
            this.Controls.Add(this.PasswordHTTP);
            this.Controls.Add(this.tSha1Password);
            this.Controls.Add(this.tLoginUrl_LABEL);
            this.Controls.Add(this.tLoginUrl);
            this.Controls.Add(this.tIssueLoginRequest);
            this.Controls.Add(this.tIssuePeriodicLoginRequest);
            this.Controls.Add(this.tProxy_LABEL);
            this.Controls.Add(this.tProxy);
            this.Controls.Add(this.tProxyPort_LABEL);
            this.Controls.Add(this.tProxyPort);
            this.Controls.Add(this.tProxyUsername_LABEL);
            this.Controls.Add(this.tProxyUsername);
            this.Controls.Add(this.PasswordProxy_LABEL);
            this.Controls.Add(this.PasswordProxy);
            this.Controls.Add(this.tUseCert);
            this.Controls.Add(this.tCertFile_LABEL);
            this.Controls.Add(this.tCertFile);
            this.Controls.Add(this.PasswordCert_LABEL);
            this.Controls.Add(this.PasswordCert);
            this.Controls.Add(this.tEncodeOutgoing);
            this.Controls.Add(this.tEncodeIncoming);
            this.Controls.Add(this.tRequestContentType_LABEL);
            this.Controls.Add(this.tRequestContentType);
            this.Controls.Add(this.tResponseContentType_LABEL);
            this.Controls.Add(this.tResponseContentType);
            this.Controls.Add(this.tParameterMapping_LABEL);
            this.Controls.Add(this.tParameterMapping);
            this.Controls.Add(this.tTimeout_LABEL);
            this.Controls.Add(this.tTimeout);
            this.Controls.Add(this.tAdditionalHeaders_LABEL);
            this.Controls.Add(this.tAdditionalHeaders);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "garviNia_ConfigForm";
            this.Text = "HTTP connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
