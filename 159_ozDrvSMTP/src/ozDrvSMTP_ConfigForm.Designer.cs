using System.Windows.Forms;
namespace ozDrvSMTP
{
    public class ozDrvSMTP_ConfigForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ozDrvSMTP_ConfigForm()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ozDrvSMTP_ConfigForm));
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bCancel = new System.Windows.Forms.Button();
            this.bOk = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.SMTPPORT = new System.Windows.Forms.TextBox();
            this.SMTPPORT_LABEL = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.SMTPSERVER_LABEL = new System.Windows.Forms.Label();
            this.SMTPSERVER = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.MAILBODY_LABEL = new System.Windows.Forms.Label();
            this.MAILBODY = new System.Windows.Forms.TextBox();
            this.MAILSUBJECT_LABEL = new System.Windows.Forms.Label();
            this.MAILSUBJECT = new System.Windows.Forms.TextBox();
            this.MAILTO_LABEL = new System.Windows.Forms.Label();
            this.MAILTO = new System.Windows.Forms.TextBox();
            this.MAILFROM_LABEL = new System.Windows.Forms.Label();
            this.MAILFROM = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.label13 = new System.Windows.Forms.Label();
            this.CHARACTERSETSUBJECT = new System.Windows.Forms.ComboBox();
            this.CHARACTERSETSUBJECT_LABEL = new System.Windows.Forms.Label();
            this.CHARACTERSETBODY = new System.Windows.Forms.ComboBox();
            this.CHARACTERSETBODY_LABEL = new System.Windows.Forms.Label();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.IDOVERRIDE = new System.Windows.Forms.CheckBox();
            this.label21 = new System.Windows.Forms.Label();
            this.OPERATOR_LABEL = new System.Windows.Forms.Label();
            this.OPERATOR = new System.Windows.Forms.TextBox();
            this.PHONENUMBER_LABEL = new System.Windows.Forms.Label();
            this.PHONENUMBER = new System.Windows.Forms.TextBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.SMTPSSL = new System.Windows.Forms.CheckBox();
            this.label15 = new System.Windows.Forms.Label();
            this.SMTPAUTH = new System.Windows.Forms.CheckBox();
            this.PASSWORDSMTP = new System.Windows.Forms.TextBox();
            this.USERNAMESMTP = new System.Windows.Forms.TextBox();
            this.PASSWORDSMTP_LABEL = new System.Windows.Forms.Label();
            this.USERNAMESMTP_LABEL = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.ZipRotatedFiles = new System.Windows.Forms.CheckBox();
            this.LOGDIRECTORY = new System.Windows.Forms.TextBox();
            this.LOGDIRECTORY_LABEL = new System.Windows.Forms.Label();
            this.LOGHISTORYCOUNT = new System.Windows.Forms.TextBox();
            this.LOGMAXFILESIZE_LABEL = new System.Windows.Forms.Label();
            this.LOGHISTORYCOUNT_LABEL = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.LOGMAXFILESIZE = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(19, 392);
            this.AUTOCONNECT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.Size = new System.Drawing.Size(222, 20);
            this.AUTOCONNECT.TabIndex = 26;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(533, 392);
            this.bCancel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(73, 27);
            this.bCancel.TabIndex = 28;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(459, 392);
            this.bOk.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(69, 27);
            this.bOk.TabIndex = 27;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new System.Drawing.Point(3, 2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(617, 385);
            this.tabControl1.TabIndex = 29;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox5);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(609, 356);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.SMTPPORT);
            this.groupBox5.Controls.Add(this.SMTPPORT_LABEL);
            this.groupBox5.Controls.Add(this.label6);
            this.groupBox5.Controls.Add(this.SMTPSERVER_LABEL);
            this.groupBox5.Controls.Add(this.SMTPSERVER);
            this.groupBox5.Location = new System.Drawing.Point(12, 226);
            this.groupBox5.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox5.Size = new System.Drawing.Size(582, 114);
            this.groupBox5.TabIndex = 4;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "SMTP server settings";
            // 
            // SMTPPORT
            // 
            this.SMTPPORT.Location = new System.Drawing.Point(486, 81);
            this.SMTPPORT.Name = "SMTPPORT";
            this.SMTPPORT.Size = new System.Drawing.Size(54, 22);
            this.SMTPPORT.TabIndex = 18;
            // 
            // SMTPPORT_LABEL
            // 
            this.SMTPPORT_LABEL.AutoSize = true;
            this.SMTPPORT_LABEL.Location = new System.Drawing.Point(364, 84);
            this.SMTPPORT_LABEL.Name = "SMTPPORT_LABEL";
            this.SMTPPORT_LABEL.Size = new System.Drawing.Size(116, 16);
            this.SMTPPORT_LABEL.TabIndex = 17;
            this.SMTPPORT_LABEL.Text = "SMTP server port:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(11, 23);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(470, 48);
            this.label6.TabIndex = 10;
            this.label6.Text = resources.GetString("label6.Text");
            // 
            // SMTPSERVER_LABEL
            // 
            this.SMTPSERVER_LABEL.Location = new System.Drawing.Point(6, 84);
            this.SMTPSERVER_LABEL.Name = "SMTPSERVER_LABEL";
            this.SMTPSERVER_LABEL.Size = new System.Drawing.Size(152, 18);
            this.SMTPSERVER_LABEL.TabIndex = 9;
            this.SMTPSERVER_LABEL.Text = "SMTP server host:";
            this.SMTPSERVER_LABEL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // SMTPSERVER
            // 
            this.SMTPSERVER.Location = new System.Drawing.Point(164, 81);
            this.SMTPSERVER.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SMTPSERVER.Name = "SMTPSERVER";
            this.SMTPSERVER.Size = new System.Drawing.Size(169, 22);
            this.SMTPSERVER.TabIndex = 5;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.MAILBODY_LABEL);
            this.groupBox1.Controls.Add(this.MAILBODY);
            this.groupBox1.Controls.Add(this.MAILSUBJECT_LABEL);
            this.groupBox1.Controls.Add(this.MAILSUBJECT);
            this.groupBox1.Controls.Add(this.MAILTO_LABEL);
            this.groupBox1.Controls.Add(this.MAILTO);
            this.groupBox1.Controls.Add(this.MAILFROM_LABEL);
            this.groupBox1.Controls.Add(this.MAILFROM);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(12, 5);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Size = new System.Drawing.Size(582, 217);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "E-mail parameters (outgoing messages)";
            // 
            // MAILBODY_LABEL
            // 
            this.MAILBODY_LABEL.Location = new System.Drawing.Point(4, 171);
            this.MAILBODY_LABEL.Name = "MAILBODY_LABEL";
            this.MAILBODY_LABEL.Size = new System.Drawing.Size(100, 20);
            this.MAILBODY_LABEL.TabIndex = 15;
            this.MAILBODY_LABEL.Text = "Body:";
            this.MAILBODY_LABEL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // MAILBODY
            // 
            this.MAILBODY.Location = new System.Drawing.Point(113, 171);
            this.MAILBODY.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MAILBODY.Name = "MAILBODY";
            this.MAILBODY.Size = new System.Drawing.Size(450, 22);
            this.MAILBODY.TabIndex = 14;
            // 
            // MAILSUBJECT_LABEL
            // 
            this.MAILSUBJECT_LABEL.Location = new System.Drawing.Point(4, 145);
            this.MAILSUBJECT_LABEL.Name = "MAILSUBJECT_LABEL";
            this.MAILSUBJECT_LABEL.Size = new System.Drawing.Size(100, 20);
            this.MAILSUBJECT_LABEL.TabIndex = 13;
            this.MAILSUBJECT_LABEL.Text = "Subject:";
            this.MAILSUBJECT_LABEL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // MAILSUBJECT
            // 
            this.MAILSUBJECT.Location = new System.Drawing.Point(113, 145);
            this.MAILSUBJECT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MAILSUBJECT.Name = "MAILSUBJECT";
            this.MAILSUBJECT.Size = new System.Drawing.Size(450, 22);
            this.MAILSUBJECT.TabIndex = 12;
            // 
            // MAILTO_LABEL
            // 
            this.MAILTO_LABEL.Location = new System.Drawing.Point(4, 119);
            this.MAILTO_LABEL.Name = "MAILTO_LABEL";
            this.MAILTO_LABEL.Size = new System.Drawing.Size(100, 20);
            this.MAILTO_LABEL.TabIndex = 11;
            this.MAILTO_LABEL.Text = "To:";
            this.MAILTO_LABEL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // MAILTO
            // 
            this.MAILTO.Location = new System.Drawing.Point(113, 119);
            this.MAILTO.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MAILTO.Name = "MAILTO";
            this.MAILTO.Size = new System.Drawing.Size(341, 22);
            this.MAILTO.TabIndex = 10;
            // 
            // MAILFROM_LABEL
            // 
            this.MAILFROM_LABEL.Location = new System.Drawing.Point(4, 93);
            this.MAILFROM_LABEL.Name = "MAILFROM_LABEL";
            this.MAILFROM_LABEL.Size = new System.Drawing.Size(100, 20);
            this.MAILFROM_LABEL.TabIndex = 9;
            this.MAILFROM_LABEL.Text = "From:";
            this.MAILFROM_LABEL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // MAILFROM
            // 
            this.MAILFROM.Location = new System.Drawing.Point(113, 93);
            this.MAILFROM.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MAILFROM.Name = "MAILFROM";
            this.MAILFROM.Size = new System.Drawing.Size(341, 22);
            this.MAILFROM.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(423, 48);
            this.label2.TabIndex = 3;
            this.label2.Text = "Your SMS messages will be sent as e-mail messages. Please specify\r\nthe parameters to be used. You may use the following keywords in\r\nthe parameter values: $recipie" +
    "nt, $messagetext ";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox8);
            this.tabPage2.Controls.Add(this.groupBox9);
            this.tabPage2.Controls.Add(this.groupBox7);
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(609, 356);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Advanced";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.label13);
            this.groupBox8.Controls.Add(this.CHARACTERSETSUBJECT);
            this.groupBox8.Controls.Add(this.CHARACTERSETSUBJECT_LABEL);
            this.groupBox8.Controls.Add(this.CHARACTERSETBODY);
            this.groupBox8.Controls.Add(this.CHARACTERSETBODY_LABEL);
            this.groupBox8.Location = new System.Drawing.Point(352, 5);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(242, 216);
            this.groupBox8.TabIndex = 2;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Charset encoding";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(16, 24);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(168, 80);
            this.label13.TabIndex = 31;
            this.label13.Text = "The e-mail subject and the \r\ne-mail body can contain\r\ninternational characters. \r\nPlease provide the charset\r\nencoding to use.";
            // 
            // CHARACTERSETSUBJECT
            // 
            this.CHARACTERSETSUBJECT.FormattingEnabled = true;
            this.CHARACTERSETSUBJECT.Location = new System.Drawing.Point(136, 156);
            this.CHARACTERSETSUBJECT.Name = "CHARACTERSETSUBJECT";
            this.CHARACTERSETSUBJECT.Size = new System.Drawing.Size(98, 24);
            this.CHARACTERSETSUBJECT.TabIndex = 30;
            // 
            // CHARACTERSETSUBJECT_LABEL
            // 
            this.CHARACTERSETSUBJECT_LABEL.AutoSize = true;
            this.CHARACTERSETSUBJECT_LABEL.Location = new System.Drawing.Point(7, 159);
            this.CHARACTERSETSUBJECT_LABEL.Name = "CHARACTERSETSUBJECT_LABEL";
            this.CHARACTERSETSUBJECT_LABEL.Size = new System.Drawing.Size(115, 16);
            this.CHARACTERSETSUBJECT_LABEL.TabIndex = 29;
            this.CHARACTERSETSUBJECT_LABEL.Text = "Subject encoding:";
            // 
            // CHARACTERSETBODY
            // 
            this.CHARACTERSETBODY.FormattingEnabled = true;
            this.CHARACTERSETBODY.Location = new System.Drawing.Point(136, 126);
            this.CHARACTERSETBODY.Name = "CHARACTERSETBODY";
            this.CHARACTERSETBODY.Size = new System.Drawing.Size(98, 24);
            this.CHARACTERSETBODY.TabIndex = 28;
            // 
            // CHARACTERSETBODY_LABEL
            // 
            this.CHARACTERSETBODY_LABEL.AutoSize = true;
            this.CHARACTERSETBODY_LABEL.Location = new System.Drawing.Point(17, 129);
            this.CHARACTERSETBODY_LABEL.Name = "CHARACTERSETBODY_LABEL";
            this.CHARACTERSETBODY_LABEL.Size = new System.Drawing.Size(102, 16);
            this.CHARACTERSETBODY_LABEL.TabIndex = 27;
            this.CHARACTERSETBODY_LABEL.Text = "Body encoding:";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.IDOVERRIDE);
            this.groupBox9.Controls.Add(this.label21);
            this.groupBox9.Controls.Add(this.OPERATOR_LABEL);
            this.groupBox9.Controls.Add(this.OPERATOR);
            this.groupBox9.Controls.Add(this.PHONENUMBER_LABEL);
            this.groupBox9.Controls.Add(this.PHONENUMBER);
            this.groupBox9.Location = new System.Drawing.Point(12, 226);
            this.groupBox9.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox9.Size = new System.Drawing.Size(582, 114);
            this.groupBox9.TabIndex = 2;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Identification";
            // 
            // IDOVERRIDE
            // 
            this.IDOVERRIDE.AutoSize = true;
            this.IDOVERRIDE.Location = new System.Drawing.Point(287, 60);
            this.IDOVERRIDE.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.IDOVERRIDE.Name = "IDOVERRIDE";
            this.IDOVERRIDE.Size = new System.Drawing.Size(96, 20);
            this.IDOVERRIDE.TabIndex = 6;
            this.IDOVERRIDE.Text = "overridable";
            this.IDOVERRIDE.UseVisualStyleBackColor = true;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(15, 19);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(490, 32);
            this.label21.TabIndex = 10;
            this.label21.Text = "Please specify the telephone number assigned to this connection and the service \r\nprovider name. (The service provider name is used in the routing configuration.)";
            // 
            // OPERATOR_LABEL
            // 
            this.OPERATOR_LABEL.Location = new System.Drawing.Point(2, 83);
            this.OPERATOR_LABEL.Name = "OPERATOR_LABEL";
            this.OPERATOR_LABEL.Size = new System.Drawing.Size(147, 20);
            this.OPERATOR_LABEL.TabIndex = 9;
            this.OPERATOR_LABEL.Text = "Service provider name:";
            this.OPERATOR_LABEL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // OPERATOR
            // 
            this.OPERATOR.Location = new System.Drawing.Point(163, 83);
            this.OPERATOR.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.OPERATOR.Name = "OPERATOR";
            this.OPERATOR.Size = new System.Drawing.Size(108, 22);
            this.OPERATOR.TabIndex = 5;
            // 
            // PHONENUMBER_LABEL
            // 
            this.PHONENUMBER_LABEL.Location = new System.Drawing.Point(0, 63);
            this.PHONENUMBER_LABEL.Name = "PHONENUMBER_LABEL";
            this.PHONENUMBER_LABEL.Size = new System.Drawing.Size(128, 17);
            this.PHONENUMBER_LABEL.TabIndex = 7;
            this.PHONENUMBER_LABEL.Text = "Telephone number:";
            this.PHONENUMBER_LABEL.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // PHONENUMBER
            // 
            this.PHONENUMBER.Location = new System.Drawing.Point(163, 58);
            this.PHONENUMBER.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.PHONENUMBER.Name = "PHONENUMBER";
            this.PHONENUMBER.Size = new System.Drawing.Size(108, 22);
            this.PHONENUMBER.TabIndex = 4;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.SMTPSSL);
            this.groupBox7.Controls.Add(this.label15);
            this.groupBox7.Controls.Add(this.SMTPAUTH);
            this.groupBox7.Controls.Add(this.PASSWORDSMTP);
            this.groupBox7.Controls.Add(this.USERNAMESMTP);
            this.groupBox7.Controls.Add(this.PASSWORDSMTP_LABEL);
            this.groupBox7.Controls.Add(this.USERNAMESMTP_LABEL);
            this.groupBox7.Location = new System.Drawing.Point(12, 5);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(331, 216);
            this.groupBox7.TabIndex = 1;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Optional SMTP Settings";
            // 
            // SMTPSSL
            // 
            this.SMTPSSL.AutoSize = true;
            this.SMTPSSL.Location = new System.Drawing.Point(16, 172);
            this.SMTPSSL.Name = "SMTPSSL";
            this.SMTPSSL.Size = new System.Drawing.Size(278, 20);
            this.SMTPSSL.TabIndex = 14;
            this.SMTPSSL.Text = "My SMTP server requires SSL connection.";
            this.SMTPSSL.UseVisualStyleBackColor = true;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(13, 24);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(266, 48);
            this.label15.TabIndex = 13;
            this.label15.Text = "Some SMTP servers require authentication \r\nfor security reasons. You can specify your \r\nSMTP username and password.";
            // 
            // SMTPAUTH
            // 
            this.SMTPAUTH.AutoSize = true;
            this.SMTPAUTH.Location = new System.Drawing.Point(16, 84);
            this.SMTPAUTH.Name = "SMTPAUTH";
            this.SMTPAUTH.Size = new System.Drawing.Size(267, 20);
            this.SMTPAUTH.TabIndex = 12;
            this.SMTPAUTH.Text = "My SMTP server requires authentication.";
            this.SMTPAUTH.UseVisualStyleBackColor = true;
            // 
            // PASSWORDSMTP
            // 
            this.PASSWORDSMTP.Location = new System.Drawing.Point(146, 141);
            this.PASSWORDSMTP.Name = "PASSWORDSMTP";
            this.PASSWORDSMTP.PasswordChar = '*';
            this.PASSWORDSMTP.Size = new System.Drawing.Size(126, 22);
            this.PASSWORDSMTP.TabIndex = 11;
            // 
            // USERNAMESMTP
            // 
            this.USERNAMESMTP.Location = new System.Drawing.Point(146, 113);
            this.USERNAMESMTP.Name = "USERNAMESMTP";
            this.USERNAMESMTP.Size = new System.Drawing.Size(126, 22);
            this.USERNAMESMTP.TabIndex = 10;
            // 
            // PASSWORDSMTP_LABEL
            // 
            this.PASSWORDSMTP_LABEL.AutoSize = true;
            this.PASSWORDSMTP_LABEL.Location = new System.Drawing.Point(13, 141);
            this.PASSWORDSMTP_LABEL.Name = "PASSWORDSMTP_LABEL";
            this.PASSWORDSMTP_LABEL.Size = new System.Drawing.Size(112, 16);
            this.PASSWORDSMTP_LABEL.TabIndex = 9;
            this.PASSWORDSMTP_LABEL.Text = "SMTP Password:";
            // 
            // USERNAMESMTP_LABEL
            // 
            this.USERNAMESMTP_LABEL.AutoSize = true;
            this.USERNAMESMTP_LABEL.Location = new System.Drawing.Point(13, 116);
            this.USERNAMESMTP_LABEL.Name = "USERNAMESMTP_LABEL";
            this.USERNAMESMTP_LABEL.Size = new System.Drawing.Size(115, 16);
            this.USERNAMESMTP_LABEL.TabIndex = 8;
            this.USERNAMESMTP_LABEL.Text = "SMTP Username:";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.groupBox4);
            this.tabPage3.Controls.Add(this.groupBox3);
            this.tabPage3.Location = new System.Drawing.Point(4, 25);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(609, 356);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Logging";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.ZipRotatedFiles);
            this.groupBox4.Controls.Add(this.LOGDIRECTORY);
            this.groupBox4.Controls.Add(this.LOGDIRECTORY_LABEL);
            this.groupBox4.Controls.Add(this.LOGHISTORYCOUNT);
            this.groupBox4.Controls.Add(this.LOGMAXFILESIZE_LABEL);
            this.groupBox4.Controls.Add(this.LOGHISTORYCOUNT_LABEL);
            this.groupBox4.Controls.Add(this.label11);
            this.groupBox4.Controls.Add(this.LOGMAXFILESIZE);
            this.groupBox4.Controls.Add(this.label10);
            this.groupBox4.Location = new System.Drawing.Point(12, 151);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox4.Size = new System.Drawing.Size(582, 189);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Log file settings";
            // 
            // ZipRotatedFiles
            // 
            this.ZipRotatedFiles.AutoSize = true;
            this.ZipRotatedFiles.Location = new System.Drawing.Point(235, 161);
            this.ZipRotatedFiles.Name = "ZipRotatedFiles";
            this.ZipRotatedFiles.Size = new System.Drawing.Size(206, 20);
            this.ZipRotatedFiles.TabIndex = 34;
            this.ZipRotatedFiles.Text = "Compress rotated files with zip";
            this.ZipRotatedFiles.UseVisualStyleBackColor = true;
            // 
            // LOGDIRECTORY
            // 
            this.LOGDIRECTORY.Location = new System.Drawing.Point(109, 82);
            this.LOGDIRECTORY.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LOGDIRECTORY.Name = "LOGDIRECTORY";
            this.LOGDIRECTORY.ReadOnly = true;
            this.LOGDIRECTORY.Size = new System.Drawing.Size(456, 22);
            this.LOGDIRECTORY.TabIndex = 25;
            // 
            // LOGDIRECTORY_LABEL
            // 
            this.LOGDIRECTORY_LABEL.AutoSize = true;
            this.LOGDIRECTORY_LABEL.Location = new System.Drawing.Point(12, 85);
            this.LOGDIRECTORY_LABEL.Name = "LOGDIRECTORY_LABEL";
            this.LOGDIRECTORY_LABEL.Size = new System.Drawing.Size(89, 16);
            this.LOGDIRECTORY_LABEL.TabIndex = 6;
            this.LOGDIRECTORY_LABEL.Text = "Log directory:";
            // 
            // LOGHISTORYCOUNT
            // 
            this.LOGHISTORYCOUNT.Location = new System.Drawing.Point(164, 159);
            this.LOGHISTORYCOUNT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LOGHISTORYCOUNT.Name = "LOGHISTORYCOUNT";
            this.LOGHISTORYCOUNT.Size = new System.Drawing.Size(33, 22);
            this.LOGHISTORYCOUNT.TabIndex = 4;
            // 
            // LOGMAXFILESIZE_LABEL
            // 
            this.LOGMAXFILESIZE_LABEL.AutoSize = true;
            this.LOGMAXFILESIZE_LABEL.Location = new System.Drawing.Point(12, 131);
            this.LOGMAXFILESIZE_LABEL.Name = "LOGMAXFILESIZE_LABEL";
            this.LOGMAXFILESIZE_LABEL.Size = new System.Drawing.Size(137, 16);
            this.LOGMAXFILESIZE_LABEL.TabIndex = 4;
            this.LOGMAXFILESIZE_LABEL.Text = "Maximum log file size:";
            // 
            // LOGHISTORYCOUNT_LABEL
            // 
            this.LOGHISTORYCOUNT_LABEL.AutoSize = true;
            this.LOGHISTORYCOUNT_LABEL.Location = new System.Drawing.Point(12, 162);
            this.LOGHISTORYCOUNT_LABEL.Name = "LOGHISTORYCOUNT_LABEL";
            this.LOGHISTORYCOUNT_LABEL.Size = new System.Drawing.Size(145, 16);
            this.LOGHISTORYCOUNT_LABEL.TabIndex = 3;
            this.LOGHISTORYCOUNT_LABEL.Text = "Number of rotated files:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(232, 131);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(24, 16);
            this.label11.TabIndex = 2;
            this.label11.Text = "kB";
            // 
            // LOGMAXFILESIZE
            // 
            this.LOGMAXFILESIZE.Location = new System.Drawing.Point(164, 128);
            this.LOGMAXFILESIZE.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LOGMAXFILESIZE.Name = "LOGMAXFILESIZE";
            this.LOGMAXFILESIZE.Size = new System.Drawing.Size(63, 22);
            this.LOGMAXFILESIZE.TabIndex = 3;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(12, 34);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(432, 32);
            this.label10.TabIndex = 0;
            this.label10.Text = "Log rotation saves disk space. Please specify the maximum size for the \r\nlog files and the number of rotated files.";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.LOGMESSAGES);
            this.groupBox3.Controls.Add(this.LOGCOMMUNICATION);
            this.groupBox3.Location = new System.Drawing.Point(12, 5);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox3.Size = new System.Drawing.Size(582, 142);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Logging";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 30);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(504, 32);
            this.label9.TabIndex = 2;
            this.label9.Text = "A detailed communication log can be maintained for this connection. Please specify \r\nthe logging options. Enabling this feature helps in resolving problems.\r\n";
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(15, 79);
            this.LOGMESSAGES.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.Size = new System.Drawing.Size(384, 20);
            this.LOGMESSAGES.TabIndex = 1;
            this.LOGMESSAGES.Text = "Log sent and received messages in human readable format.";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(15, 103);
            this.LOGCOMMUNICATION.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.Size = new System.Drawing.Size(201, 20);
            this.LOGCOMMUNICATION.TabIndex = 2;
            this.LOGCOMMUNICATION.Text = "Log low level communication.";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // ozDrvSMTP_ConfigForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(632, 430);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOk);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(238)));
            this.Name = "ozDrvSMTP_ConfigForm";
            this.Text = "ozDrvSMTP_ConfigForm";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private CheckBox AUTOCONNECT;
        private Button bCancel;
        private Button bOk;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private GroupBox groupBox4;
        private TextBox LOGDIRECTORY;
        private Label LOGDIRECTORY_LABEL;
        private TextBox LOGHISTORYCOUNT;
        private Label LOGMAXFILESIZE_LABEL;
        private Label LOGHISTORYCOUNT_LABEL;
        private Label label11;
        private TextBox LOGMAXFILESIZE;
        private Label label10;
        private GroupBox groupBox3;
        private Label label9;
        private CheckBox LOGMESSAGES;
        private CheckBox LOGCOMMUNICATION;
        private GroupBox groupBox5;
        private Label label6;
        private Label SMTPSERVER_LABEL;
        private TextBox SMTPSERVER;
        private GroupBox groupBox1;
        private Label MAILBODY_LABEL;
        private TextBox MAILBODY;
        private Label MAILSUBJECT_LABEL;
        private TextBox MAILSUBJECT;
        private Label MAILTO_LABEL;
        private TextBox MAILTO;
        private Label MAILFROM_LABEL;
        private TextBox MAILFROM;
        private Label label2;
        private GroupBox groupBox7;
        private CheckBox SMTPSSL;
        private Label label15;
        private CheckBox SMTPAUTH;
        private TextBox PASSWORDSMTP;
        private TextBox USERNAMESMTP;
        private Label PASSWORDSMTP_LABEL;
        private Label USERNAMESMTP_LABEL;
        private GroupBox groupBox8;
        private ComboBox CHARACTERSETSUBJECT;
        private Label CHARACTERSETSUBJECT_LABEL;
        private ComboBox CHARACTERSETBODY;
        private Label CHARACTERSETBODY_LABEL;
        private TextBox SMTPPORT;
        private Label SMTPPORT_LABEL;
        private GroupBox groupBox9;
        private CheckBox IDOVERRIDE;
        private Label label21;
        private Label OPERATOR_LABEL;
        private TextBox OPERATOR;
        private Label PHONENUMBER_LABEL;
        private TextBox PHONENUMBER;
        private Label label13;
        private CheckBox ZipRotatedFiles;
    }
}
