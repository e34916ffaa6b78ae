/*
 * Builds a fixed dialog for an O2 M2M connection, with sender, receiver and confirm URLs,
 * certificate file and password, user credentials, certificate-acceptance flags, report level,
 * logging and auto-connect. The constructor calls InitializeComponent once, and that method
 * creates and places every control. The form holds no values of its own beyond those of its
 * controls.
 */
using System.Windows.Forms;

namespace ozDrvO2M2M
{
    public class OzDrvO2M2MConfigForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label URLSender_LABEL;
        private System.Windows.Forms.TextBox URLSender;
        private System.Windows.Forms.Label URLReceiver_LABEL;
        private System.Windows.Forms.TextBox URLReceiver;
        private System.Windows.Forms.Label URLConfirm_LABEL;
        private System.Windows.Forms.TextBox URLConfirm;
        private System.Windows.Forms.Label CertPath_LABEL;
        private System.Windows.Forms.TextBox CertPath;
        private System.Windows.Forms.Label PasswordCert_LABEL;
        private System.Windows.Forms.TextBox PasswordCert;
        private System.Windows.Forms.Label Username_LABEL;
        private System.Windows.Forms.TextBox Username;
        private System.Windows.Forms.Label PasswordUser_LABEL;
        private System.Windows.Forms.TextBox PasswordUser;
        private System.Windows.Forms.Label Authmethod_LABEL;
        /// <summary>
        /// DropDownList allows only the single listed item and starts with nothing selected, so
        /// SelectedIndex stays -1 until code or the user sets it.
        /// </summary>
        private System.Windows.Forms.ComboBox Authmethod;
        private System.Windows.Forms.CheckBox AcceptInvalidCertCN;
        private System.Windows.Forms.CheckBox AcceptInvalidCertCA;
        private System.Windows.Forms.CheckBox AcceptInvalidCertDate;
        private System.Windows.Forms.CheckBox CheckUniqueFromID;
        private System.Windows.Forms.CheckBox UseAggregation;
        private System.Windows.Forms.Label ReportLevel_LABEL;
        private System.Windows.Forms.ComboBox ReportLevel;
        private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
        private System.Windows.Forms.CheckBox LOGMESSAGES;
        private System.Windows.Forms.CheckBox AUTOCONNECT;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;

        public OzDrvO2M2MConfigForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The disposing flag is false on the finalizer path, where owned components must not
            // be touched, so only base.Dispose runs then.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Rows step down 28 px (labels at y 15, 43, 71…, inputs 3 px higher at x 220 so the text
        /// lines up), and TabIndex rises in the same order so Tab walks from top to bottom.
        /// </summary>
        private void InitializeComponent()
        {
            this.URLSender_LABEL = new System.Windows.Forms.Label();
            this.URLSender = new System.Windows.Forms.TextBox();
            this.URLReceiver_LABEL = new System.Windows.Forms.Label();
            this.URLReceiver = new System.Windows.Forms.TextBox();
            this.URLConfirm_LABEL = new System.Windows.Forms.Label();
            this.URLConfirm = new System.Windows.Forms.TextBox();
            this.CertPath_LABEL = new System.Windows.Forms.Label();
            this.CertPath = new System.Windows.Forms.TextBox();
            this.PasswordCert_LABEL = new System.Windows.Forms.Label();
            this.PasswordCert = new System.Windows.Forms.TextBox();
            this.Username_LABEL = new System.Windows.Forms.Label();
            this.Username = new System.Windows.Forms.TextBox();
            this.PasswordUser_LABEL = new System.Windows.Forms.Label();
            this.PasswordUser = new System.Windows.Forms.TextBox();
            this.Authmethod_LABEL = new System.Windows.Forms.Label();
            this.Authmethod = new System.Windows.Forms.ComboBox();
            this.AcceptInvalidCertCN = new System.Windows.Forms.CheckBox();
            this.AcceptInvalidCertCA = new System.Windows.Forms.CheckBox();
            this.AcceptInvalidCertDate = new System.Windows.Forms.CheckBox();
            this.CheckUniqueFromID = new System.Windows.Forms.CheckBox();
            this.UseAggregation = new System.Windows.Forms.CheckBox();
            this.ReportLevel_LABEL = new System.Windows.Forms.Label();
            this.ReportLevel = new System.Windows.Forms.ComboBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // URLSender_LABEL
            // 
            this.URLSender_LABEL.AutoSize = true;
            this.URLSender_LABEL.Location = new System.Drawing.Point(12, 15);
            this.URLSender_LABEL.Name = "URLSender_LABEL";
            this.URLSender_LABEL.TabIndex = 0;
            this.URLSender_LABEL.Text = "Sender URL:";
            // 
            // URLSender
            // 
            this.URLSender.Location = new System.Drawing.Point(220, 12);
            this.URLSender.Name = "URLSender";
            this.URLSender.Size = new System.Drawing.Size(380, 20);
            this.URLSender.TabIndex = 1;
            // 
            // URLReceiver_LABEL
            // 
            this.URLReceiver_LABEL.AutoSize = true;
            this.URLReceiver_LABEL.Location = new System.Drawing.Point(12, 43);
            this.URLReceiver_LABEL.Name = "URLReceiver_LABEL";
            this.URLReceiver_LABEL.TabIndex = 2;
            this.URLReceiver_LABEL.Text = "Receiver URL:";
            // 
            // URLReceiver
            // 
            this.URLReceiver.Location = new System.Drawing.Point(220, 40);
            this.URLReceiver.Name = "URLReceiver";
            this.URLReceiver.Size = new System.Drawing.Size(380, 20);
            this.URLReceiver.TabIndex = 3;
            // 
            // URLConfirm_LABEL
            // 
            this.URLConfirm_LABEL.AutoSize = true;
            this.URLConfirm_LABEL.Location = new System.Drawing.Point(12, 71);
            this.URLConfirm_LABEL.Name = "URLConfirm_LABEL";
            this.URLConfirm_LABEL.TabIndex = 4;
            this.URLConfirm_LABEL.Text = "Confirm URL:";
            // 
            // URLConfirm
            // 
            this.URLConfirm.Location = new System.Drawing.Point(220, 68);
            this.URLConfirm.Name = "URLConfirm";
            this.URLConfirm.Size = new System.Drawing.Size(380, 20);
            this.URLConfirm.TabIndex = 5;
            // 
            // CertPath_LABEL
            // 
            this.CertPath_LABEL.AutoSize = true;
            this.CertPath_LABEL.Location = new System.Drawing.Point(12, 99);
            this.CertPath_LABEL.Name = "CertPath_LABEL";
            this.CertPath_LABEL.TabIndex = 6;
            this.CertPath_LABEL.Text = "Certificate file:";
            // 
            // CertPath
            // 
            this.CertPath.Location = new System.Drawing.Point(220, 96);
            this.CertPath.Name = "CertPath";
            this.CertPath.Size = new System.Drawing.Size(380, 20);
            this.CertPath.TabIndex = 7;
            // 
            // PasswordCert_LABEL
            // 
            this.PasswordCert_LABEL.AutoSize = true;
            this.PasswordCert_LABEL.Location = new System.Drawing.Point(12, 127);
            this.PasswordCert_LABEL.Name = "PasswordCert_LABEL";
            this.PasswordCert_LABEL.TabIndex = 8;
            this.PasswordCert_LABEL.Text = "Certificate password:";
            // 
            // PasswordCert
            // 
            this.PasswordCert.Location = new System.Drawing.Point(220, 124);
            this.PasswordCert.Name = "PasswordCert";
            this.PasswordCert.Size = new System.Drawing.Size(380, 20);
            this.PasswordCert.TabIndex = 9;
            this.PasswordCert.PasswordChar = '*';
            // 
            // Username_LABEL
            // 
            this.Username_LABEL.AutoSize = true;
            this.Username_LABEL.Location = new System.Drawing.Point(12, 155);
            this.Username_LABEL.Name = "Username_LABEL";
            this.Username_LABEL.TabIndex = 10;
            this.Username_LABEL.Text = "Username:";
            // 
            // Username
            // 
            this.Username.Location = new System.Drawing.Point(220, 152);
            this.Username.Name = "Username";
            this.Username.Size = new System.Drawing.Size(380, 20);
            this.Username.TabIndex = 11;
            // 
            // PasswordUser_LABEL
            // 
            this.PasswordUser_LABEL.AutoSize = true;
            this.PasswordUser_LABEL.Location = new System.Drawing.Point(12, 183);
            this.PasswordUser_LABEL.Name = "PasswordUser_LABEL";
            this.PasswordUser_LABEL.TabIndex = 12;
            this.PasswordUser_LABEL.Text = "Password:";
            // 
            // PasswordUser
            // 
            this.PasswordUser.Location = new System.Drawing.Point(220, 180);
            this.PasswordUser.Name = "PasswordUser";
            this.PasswordUser.Size = new System.Drawing.Size(380, 20);
            this.PasswordUser.TabIndex = 13;
            this.PasswordUser.PasswordChar = '*';
            // 
            // Authmethod_LABEL
            // 
            this.Authmethod_LABEL.AutoSize = true;
            this.Authmethod_LABEL.Location = new System.Drawing.Point(12, 211);
            this.Authmethod_LABEL.Name = "Authmethod_LABEL";
            this.Authmethod_LABEL.TabIndex = 14;
            this.Authmethod_LABEL.Text = "Authentication method:";
            // 
            // Authmethod
            // 
            this.Authmethod.Location = new System.Drawing.Point(220, 208);
            this.Authmethod.Name = "Authmethod";
            this.Authmethod.Size = new System.Drawing.Size(380, 20);
            this.Authmethod.TabIndex = 15;
            this.Authmethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Authmethod.Items.AddRange(new object[] { "Hash" });
            // 
            // AcceptInvalidCertCN
            // 
            this.AcceptInvalidCertCN.AutoSize = true;
            this.AcceptInvalidCertCN.Location = new System.Drawing.Point(220, 236);
            this.AcceptInvalidCertCN.Name = "AcceptInvalidCertCN";
            this.AcceptInvalidCertCN.TabIndex = 16;
            this.AcceptInvalidCertCN.Text = "Accept certificate with invalid name";
            this.AcceptInvalidCertCN.UseVisualStyleBackColor = true;
            // 
            // AcceptInvalidCertCA
            // 
            this.AcceptInvalidCertCA.AutoSize = true;
            this.AcceptInvalidCertCA.Location = new System.Drawing.Point(220, 262);
            this.AcceptInvalidCertCA.Name = "AcceptInvalidCertCA";
            this.AcceptInvalidCertCA.TabIndex = 17;
            this.AcceptInvalidCertCA.Text = "Accept certificate with unknown issuer";
            this.AcceptInvalidCertCA.UseVisualStyleBackColor = true;
            // 
            // AcceptInvalidCertDate
            // 
            this.AcceptInvalidCertDate.AutoSize = true;
            this.AcceptInvalidCertDate.Location = new System.Drawing.Point(220, 288);
            this.AcceptInvalidCertDate.Name = "AcceptInvalidCertDate";
            this.AcceptInvalidCertDate.TabIndex = 18;
            this.AcceptInvalidCertDate.Text = "Accept expired certificate";
            this.AcceptInvalidCertDate.UseVisualStyleBackColor = true;
            // 
            // CheckUniqueFromID
            // 
            this.CheckUniqueFromID.AutoSize = true;
            this.CheckUniqueFromID.Location = new System.Drawing.Point(220, 314);
            this.CheckUniqueFromID.Name = "CheckUniqueFromID";
            this.CheckUniqueFromID.TabIndex = 19;
            this.CheckUniqueFromID.Text = "Check unique sender ID";
            this.CheckUniqueFromID.UseVisualStyleBackColor = true;
            // 
            // UseAggregation
            // 
            this.UseAggregation.AutoSize = true;
            this.UseAggregation.Location = new System.Drawing.Point(220, 340);
            this.UseAggregation.Name = "UseAggregation";
            this.UseAggregation.TabIndex = 20;
            this.UseAggregation.Text = "Use aggregation";
            this.UseAggregation.UseVisualStyleBackColor = true;
            // 
            // ReportLevel_LABEL
            // 
            this.ReportLevel_LABEL.AutoSize = true;
            this.ReportLevel_LABEL.Location = new System.Drawing.Point(12, 369);
            this.ReportLevel_LABEL.Name = "ReportLevel_LABEL";
            this.ReportLevel_LABEL.TabIndex = 21;
            this.ReportLevel_LABEL.Text = "Report level:";
            // 
            // ReportLevel
            // 
            this.ReportLevel.Location = new System.Drawing.Point(220, 366);
            this.ReportLevel.Name = "ReportLevel";
            this.ReportLevel.Size = new System.Drawing.Size(380, 20);
            this.ReportLevel.TabIndex = 22;
            this.ReportLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ReportLevel.Items.AddRange(new object[] { "final", "failures", "none" });
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(220, 394);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.TabIndex = 23;
            this.LOGCOMMUNICATION.Text = "Log low level communication";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(220, 420);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.TabIndex = 24;
            this.LOGMESSAGES.Text = "Log message submission and reception";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(12, 456);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.TabIndex = 25;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(450, 452);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(70, 27);
            this.bOk.TabIndex = 26;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(530, 452);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(70, 27);
            this.bCancel.TabIndex = 27;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // OzDrvO2M2MConfigForm
            // 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(620, 492);
            this.Controls.Add(this.URLSender_LABEL);
            this.Controls.Add(this.URLSender);
            this.Controls.Add(this.URLReceiver_LABEL);
            this.Controls.Add(this.URLReceiver);
            this.Controls.Add(this.URLConfirm_LABEL);
            this.Controls.Add(this.URLConfirm);
            this.Controls.Add(this.CertPath_LABEL);
            this.Controls.Add(this.CertPath);
            this.Controls.Add(this.PasswordCert_LABEL);
            this.Controls.Add(this.PasswordCert);
            this.Controls.Add(this.Username_LABEL);
            this.Controls.Add(this.Username);
            this.Controls.Add(this.PasswordUser_LABEL);
            this.Controls.Add(this.PasswordUser);
            this.Controls.Add(this.Authmethod_LABEL);
            this.Controls.Add(this.Authmethod);
            this.Controls.Add(this.AcceptInvalidCertCN);
            this.Controls.Add(this.AcceptInvalidCertCA);
            this.Controls.Add(this.AcceptInvalidCertDate);
            this.Controls.Add(this.CheckUniqueFromID);
            this.Controls.Add(this.UseAggregation);
            this.Controls.Add(this.ReportLevel_LABEL);
            this.Controls.Add(this.ReportLevel);
            this.Controls.Add(this.LOGCOMMUNICATION);
            this.Controls.Add(this.LOGMESSAGES);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.Name = "OzDrvO2M2MConfigForm";
            this.Text = "O2 M2M connection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
