using System.Windows.Forms;

namespace vallaDex
{
    public class VallaDex_ConfigForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label tHost_LABEL;
        private System.Windows.Forms.TextBox tHost;
        private System.Windows.Forms.Label tPort_LABEL;
        private System.Windows.Forms.TextBox tPort;
        private System.Windows.Forms.Label tUserName_LABEL;
        private System.Windows.Forms.TextBox tUserName;
        private System.Windows.Forms.Label PasswordCredential_LABEL;
        private System.Windows.Forms.TextBox PasswordCredential;
        private System.Windows.Forms.Label tServiceCode_LABEL;
        private System.Windows.Forms.TextBox tServiceCode;
        private System.Windows.Forms.CheckBox tSendUssdHandshake;
        private System.Windows.Forms.Label tSendUssdHandshakeInterval_LABEL;
        private System.Windows.Forms.TextBox tSendUssdHandshakeInterval;
        private System.Windows.Forms.CheckBox tSendUssdUnbind;
        private System.Windows.Forms.Label tUssdVersion_LABEL;
        private System.Windows.Forms.ComboBox tUssdVersion;
        private System.Windows.Forms.Label tCodeScheme_LABEL;
        private System.Windows.Forms.ComboBox tCodeScheme;
        private System.Windows.Forms.Label tOperationType_LABEL;
        private System.Windows.Forms.ComboBox tOperationType;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public VallaDex_ConfigForm()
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

        private void InitializeComponent()
        {
            this.tHost_LABEL = new System.Windows.Forms.Label();
            this.tHost = new System.Windows.Forms.TextBox();
            this.tPort_LABEL = new System.Windows.Forms.Label();
            this.tPort = new System.Windows.Forms.TextBox();
            this.tUserName_LABEL = new System.Windows.Forms.Label();
            this.tUserName = new System.Windows.Forms.TextBox();
            this.PasswordCredential_LABEL = new System.Windows.Forms.Label();
            this.PasswordCredential = new System.Windows.Forms.TextBox();
            this.tServiceCode_LABEL = new System.Windows.Forms.Label();
            this.tServiceCode = new System.Windows.Forms.TextBox();
            this.tSendUssdHandshake = new System.Windows.Forms.CheckBox();
            this.tSendUssdHandshakeInterval_LABEL = new System.Windows.Forms.Label();
            this.tSendUssdHandshakeInterval = new System.Windows.Forms.TextBox();
            this.tSendUssdUnbind = new System.Windows.Forms.CheckBox();
            this.tUssdVersion_LABEL = new System.Windows.Forms.Label();
            this.tUssdVersion = new System.Windows.Forms.ComboBox();
            this.tCodeScheme_LABEL = new System.Windows.Forms.Label();
            this.tCodeScheme = new System.Windows.Forms.ComboBox();
            this.tOperationType_LABEL = new System.Windows.Forms.Label();
            this.tOperationType = new System.Windows.Forms.ComboBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tHost_LABEL
            // 
            this.tHost_LABEL.AutoSize = true;
            this.tHost_LABEL.Location = new System.Drawing.Point(12, 15);
            this.tHost_LABEL.Name = "tHost_LABEL";
            this.tHost_LABEL.TabIndex = 0;
            this.tHost_LABEL.Text = "Host:";
            // 
            // tHost
            // 
            this.tHost.Location = new System.Drawing.Point(220, 12);
            this.tHost.Name = "tHost";
            this.tHost.Size = new System.Drawing.Size(380, 20);
            this.tHost.TabIndex = 1;
            this.tHost.Text = "127.0.0.1";
            // 
            // tPort_LABEL
            // 
            this.tPort_LABEL.AutoSize = true;
            this.tPort_LABEL.Location = new System.Drawing.Point(12, 43);
            this.tPort_LABEL.Name = "tPort_LABEL";
            this.tPort_LABEL.TabIndex = 2;
            this.tPort_LABEL.Text = "Port:";
            // 
            // tPort
            // 
            this.tPort.Location = new System.Drawing.Point(220, 40);
            this.tPort.Name = "tPort";
            this.tPort.Size = new System.Drawing.Size(380, 20);
            this.tPort.TabIndex = 3;
            this.tPort.Text = "4400";
            // 
            // tUserName_LABEL
            // 
            this.tUserName_LABEL.AutoSize = true;
            this.tUserName_LABEL.Location = new System.Drawing.Point(12, 71);
            this.tUserName_LABEL.Name = "tUserName_LABEL";
            this.tUserName_LABEL.TabIndex = 4;
            this.tUserName_LABEL.Text = "Username:";
            // 
            // tUserName
            // 
            this.tUserName.Location = new System.Drawing.Point(220, 68);
            this.tUserName.Name = "tUserName";
            this.tUserName.Size = new System.Drawing.Size(380, 20);
            this.tUserName.TabIndex = 5;
            // 
            // PasswordCredential_LABEL
            // 
            this.PasswordCredential_LABEL.AutoSize = true;
            this.PasswordCredential_LABEL.Location = new System.Drawing.Point(12, 99);
            this.PasswordCredential_LABEL.Name = "PasswordCredential_LABEL";
            this.PasswordCredential_LABEL.TabIndex = 6;
            this.PasswordCredential_LABEL.Text = "Password:";
            // 
            // PasswordCredential
            // 
            this.PasswordCredential.Location = new System.Drawing.Point(220, 96);
            this.PasswordCredential.Name = "PasswordCredential";
            this.PasswordCredential.Size = new System.Drawing.Size(380, 20);
            this.PasswordCredential.TabIndex = 7;
            this.PasswordCredential.PasswordChar = '*';
            // 
            // tServiceCode_LABEL
            // 
            this.tServiceCode_LABEL.AutoSize = true;
            this.tServiceCode_LABEL.Location = new System.Drawing.Point(12, 127);
            this.tServiceCode_LABEL.Name = "tServiceCode_LABEL";
            this.tServiceCode_LABEL.TabIndex = 8;
            this.tServiceCode_LABEL.Text = "Service code:";
            // 
            // tServiceCode
            // 
            this.tServiceCode.Location = new System.Drawing.Point(220, 124);
            this.tServiceCode.Name = "tServiceCode";
            this.tServiceCode.Size = new System.Drawing.Size(380, 20);
            this.tServiceCode.TabIndex = 9;
            // 
            // tSendUssdHandshake
            // 
            this.tSendUssdHandshake.AutoSize = true;
            this.tSendUssdHandshake.Location = new System.Drawing.Point(220, 152);
            this.tSendUssdHandshake.Name = "tSendUssdHandshake";
            this.tSendUssdHandshake.TabIndex = 10;
            this.tSendUssdHandshake.Text = "Send handshake";
            this.tSendUssdHandshake.UseVisualStyleBackColor = true;
            // 
            // tSendUssdHandshakeInterval_LABEL
            // 
            this.tSendUssdHandshakeInterval_LABEL.AutoSize = true;
            this.tSendUssdHandshakeInterval_LABEL.Location = new System.Drawing.Point(12, 181);
            this.tSendUssdHandshakeInterval_LABEL.Name = "tSendUssdHandshakeInterval_LABEL";
            this.tSendUssdHandshakeInterval_LABEL.TabIndex = 11;
            this.tSendUssdHandshakeInterval_LABEL.Text = "Handshake interval (s):";
            // 
            // tSendUssdHandshakeInterval
            // 
            this.tSendUssdHandshakeInterval.Location = new System.Drawing.Point(220, 178);
            this.tSendUssdHandshakeInterval.Name = "tSendUssdHandshakeInterval";
            this.tSendUssdHandshakeInterval.Size = new System.Drawing.Size(380, 20);
            this.tSendUssdHandshakeInterval.TabIndex = 12;
            this.tSendUssdHandshakeInterval.Text = "30";
            // 
            // tSendUssdUnbind
            // 
            this.tSendUssdUnbind.AutoSize = true;
            this.tSendUssdUnbind.Location = new System.Drawing.Point(220, 206);
            this.tSendUssdUnbind.Name = "tSendUssdUnbind";
            this.tSendUssdUnbind.TabIndex = 13;
            this.tSendUssdUnbind.Text = "Send unbind on disconnect";
            this.tSendUssdUnbind.UseVisualStyleBackColor = true;
            // 
            // tUssdVersion_LABEL
            // 
            this.tUssdVersion_LABEL.AutoSize = true;
            this.tUssdVersion_LABEL.Location = new System.Drawing.Point(12, 235);
            this.tUssdVersion_LABEL.Name = "tUssdVersion_LABEL";
            this.tUssdVersion_LABEL.TabIndex = 14;
            this.tUssdVersion_LABEL.Text = "USSD version:";
            // 
            // tUssdVersion
            // 
            this.tUssdVersion.Location = new System.Drawing.Point(220, 232);
            this.tUssdVersion.Name = "tUssdVersion";
            this.tUssdVersion.Size = new System.Drawing.Size(380, 20);
            this.tUssdVersion.TabIndex = 15;
            this.tUssdVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tUssdVersion.Items.AddRange(new object[] { "PHASE1", "PHASE2", "PHASE2PLUS" });
            // 
            // tCodeScheme_LABEL
            // 
            this.tCodeScheme_LABEL.AutoSize = true;
            this.tCodeScheme_LABEL.Location = new System.Drawing.Point(12, 263);
            this.tCodeScheme_LABEL.Name = "tCodeScheme_LABEL";
            this.tCodeScheme_LABEL.TabIndex = 16;
            this.tCodeScheme_LABEL.Text = "Code scheme:";
            // 
            // tCodeScheme
            // 
            this.tCodeScheme.Location = new System.Drawing.Point(220, 260);
            this.tCodeScheme.Name = "tCodeScheme";
            this.tCodeScheme.Size = new System.Drawing.Size(380, 20);
            this.tCodeScheme.TabIndex = 17;
            this.tCodeScheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tCodeScheme.Items.AddRange(new object[] { "SevenDigit", "SixteenDigit", "EightDigit" });
            // 
            // tOperationType_LABEL
            // 
            this.tOperationType_LABEL.AutoSize = true;
            this.tOperationType_LABEL.Location = new System.Drawing.Point(12, 291);
            this.tOperationType_LABEL.Name = "tOperationType_LABEL";
            this.tOperationType_LABEL.TabIndex = 18;
            this.tOperationType_LABEL.Text = "Operation type:";
            // 
            // tOperationType
            // 
            this.tOperationType.Location = new System.Drawing.Point(220, 288);
            this.tOperationType.Name = "tOperationType";
            this.tOperationType.Size = new System.Drawing.Size(380, 20);
            this.tOperationType.TabIndex = 19;
            this.tOperationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tOperationType.Items.AddRange(new object[] { "Request", "Notify", "Response", "Release" });
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 316);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 20;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 342);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 21;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 378);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 22;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 374);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 23;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 374);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 24;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // VallaDex_ConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 414);
            this.Controls.Add(this.tHost_LABEL);
            this.Controls.Add(this.tHost);
            this.Controls.Add(this.tPort_LABEL);
            this.Controls.Add(this.tPort);
            this.Controls.Add(this.tUserName_LABEL);
            this.Controls.Add(this.tUserName);
            this.Controls.Add(this.PasswordCredential_LABEL);
            this.Controls.Add(this.PasswordCredential);
            this.Controls.Add(this.tServiceCode_LABEL);
            this.Controls.Add(this.tServiceCode);
            this.Controls.Add(this.tSendUssdHandshake);
            this.Controls.Add(this.tSendUssdHandshakeInterval_LABEL);
            this.Controls.Add(this.tSendUssdHandshakeInterval);
            this.Controls.Add(this.tSendUssdUnbind);
            this.Controls.Add(this.tUssdVersion_LABEL);
            this.Controls.Add(this.tUssdVersion);
            this.Controls.Add(this.tCodeScheme_LABEL);
            this.Controls.Add(this.tCodeScheme);
            this.Controls.Add(this.tOperationType_LABEL);
            this.Controls.Add(this.tOperationType);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "VallaDex_ConfigForm";
            this.Text = "USSD connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
