/*
 * Builds a Windows Forms settings dialog with four tabs: General, Connection, Advanced and
 * Logging. The tabs hold inputs for the MM7 post and receive URLs, identifiers, HTTP and proxy
 * credentials, a client certificate, a timeout override, custom XML header tags and logging
 * options. An autoconnect check box and OK and Cancel buttons sit below the tabs. The constructor
 * builds every control through InitializeComponent.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace evreVia
{
    public class EvreViaConfigForm : Form
    {
        /// <summary>
        /// Not assigned in InitializeComponent, so it stays null there and Dispose skips it.
        /// </summary>
        private IContainer components;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private Label VASPID_LABEL;
        private TextBox VASPID;
        private Label VASID_LABEL;
        private TextBox VASID;
        private GroupBox groupBox1;
        private Label MM7SubmitURL_LABEL;
        private TextBox MM7SubmitURL;
        private Label label2;
        private TabPage tabPage2;
        private GroupBox groupBox9;
        private Label label21;
        private Label OPERATOR_LABEL;
        private TextBox OPERATOR;
        private Label PHONENUMBER_LABEL;
        private TextBox PHONENUMBER;
        private TabPage tabPage3;
        private GroupBox groupBox4;
        /// <summary>
        /// Set read-only in InitializeComponent, so the log directory is shown but cannot be typed.
        /// </summary>
        private TextBox LOGDIRECTORY;
        private Label LOGDIRECTORY_LABEL;
        private TextBox LOGHISTORYCOUNT;
        private Label LOGMAXFILESIZE_LABEL;
        private Label LOGHISTORYCOUNT_LABEL;
        private Label label11;
        /// <summary>
        /// Read as kilobytes, going by the "kB" label placed beside it.
        /// </summary>
        private TextBox LOGMAXFILESIZE;
        private GroupBox groupBox3;
        private Label label9;
        private CheckBox LOGMESSAGES;
        private CheckBox LOGCOMMUNICATION;
        private CheckBox AUTOCONNECT;
        private Button bCancel;
        private Button bOk;
        private CheckBox IDOVERRIDE;
        private Label MM7ListenerUrl_LABEL;
        private TextBox MM7ListenerUrl;
        private TabPage tabPage4;
        private GroupBox groupBox5;
        private TextBox PROXYPASSWORD;
        private Label PROXYUSER_LABEL;
        private TextBox PROXYUSER;
        private Label PROXYPASSWORD_LABEL;
        /// <summary>
        /// Starts with the text "None", and InitializeComponent adds no list items to it.
        /// </summary>
        private ComboBox HTTPAUTHORIZATIONMETHOD;
        private TextBox PasswordHTTP;
        private Label HTTPAUTHORIZATIONMETHOD_LABEL;
        private TextBox HTTPUserName;
        private Label HTTPUserName_LABEL;
        private Label PasswordHTTP_LABEL;
        private TextBox PROXY;
        private GroupBox groupBox6;
        private Label PROXY_LABEL;
        private Label PASSWORDCERT_LABEL;
        private TextBox PASSWORDCERT;
        private Label CERTFILE_LABEL;
        private TextBox CERTFILE;
        private CheckBox USECERT;
        private Label PROXYPORT_LABEL;
        private TextBox PROXYPORT;
        private GroupBox groupBox2;
        private CheckBox useSimpleNumberFormat;
        private TextBox LinkedID;
        private TextBox ServiceCode;
        private Label ServiceCode_LABEL;
        private Label LinkedID_LABEL;
        private GroupBox groupBox7;
        private ComboBox MMSVersion;
        private Label MMSVersion_LABEL;
        private ComboBox MM7schema;
        private Label MM7schema_LABEL;
        private Label label15;
        private GroupBox groupBox8;
        private TextBox CUSTOMXML;
        private Label CUSTOMXML_LABEL;
        private CheckBox ZipRotatedFiles;
        private GroupBox groupBox10;
        private Label label1;
        /// <summary>
        /// Holds seconds as plain text next to a "sec." label, and nothing in this class parses it.
        /// </summary>
        private TextBox tOverrideTimeoutInterval;
        private CheckBox tOverrideTimeout;

        public EvreViaConfigForm()
        {
            // Every control field is null until this call assigns it.
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit Dispose, not during finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended on each container while children are added, then resumed.
        /// AutoScaleMode None with a pixel font keeps the fixed coordinates unscaled.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.groupBox2 = new GroupBox();
            this.useSimpleNumberFormat = new CheckBox();
            this.LinkedID = new TextBox();
            this.ServiceCode = new TextBox();
            this.ServiceCode_LABEL = new Label();
            this.LinkedID_LABEL = new Label();
            this.groupBox7 = new GroupBox();
            this.MMSVersion = new ComboBox();
            this.MMSVersion_LABEL = new Label();
            this.MM7schema = new ComboBox();
            this.MM7schema_LABEL = new Label();
            this.label15 = new Label();
            this.groupBox1 = new GroupBox();
            this.MM7ListenerUrl_LABEL = new Label();
            this.MM7ListenerUrl = new TextBox();
            this.VASPID_LABEL = new Label();
            this.VASPID = new TextBox();
            this.VASID_LABEL = new Label();
            this.VASID = new TextBox();
            this.MM7SubmitURL_LABEL = new Label();
            this.MM7SubmitURL = new TextBox();
            this.label2 = new Label();
            this.tabPage4 = new TabPage();
            this.groupBox10 = new GroupBox();
            this.label1 = new Label();
            this.tOverrideTimeoutInterval = new TextBox();
            this.tOverrideTimeout = new CheckBox();
            this.groupBox6 = new GroupBox();
            this.PASSWORDCERT_LABEL = new Label();
            this.PASSWORDCERT = new TextBox();
            this.CERTFILE_LABEL = new Label();
            this.CERTFILE = new TextBox();
            this.USECERT = new CheckBox();
            this.groupBox5 = new GroupBox();
            this.PROXYPORT_LABEL = new Label();
            this.PROXYPORT = new TextBox();
            this.PROXY_LABEL = new Label();
            this.PROXY = new TextBox();
            this.PROXYPASSWORD = new TextBox();
            this.PROXYUSER_LABEL = new Label();
            this.PROXYUSER = new TextBox();
            this.PROXYPASSWORD_LABEL = new Label();
            this.HTTPAUTHORIZATIONMETHOD = new ComboBox();
            this.PasswordHTTP = new TextBox();
            this.HTTPAUTHORIZATIONMETHOD_LABEL = new Label();
            this.HTTPUserName = new TextBox();
            this.HTTPUserName_LABEL = new Label();
            this.PasswordHTTP_LABEL = new Label();
            this.tabPage2 = new TabPage();
            this.groupBox8 = new GroupBox();
            this.CUSTOMXML = new TextBox();
            this.CUSTOMXML_LABEL = new Label();
            this.groupBox9 = new GroupBox();
            this.IDOVERRIDE = new CheckBox();
            this.label21 = new Label();
            this.OPERATOR_LABEL = new Label();
            this.OPERATOR = new TextBox();
            this.PHONENUMBER_LABEL = new Label();
            this.PHONENUMBER = new TextBox();
            this.tabPage3 = new TabPage();
            this.groupBox4 = new GroupBox();
            this.ZipRotatedFiles = new CheckBox();
            this.LOGDIRECTORY = new TextBox();
            this.LOGDIRECTORY_LABEL = new Label();
            this.LOGHISTORYCOUNT = new TextBox();
            this.LOGMAXFILESIZE_LABEL = new Label();
            this.LOGHISTORYCOUNT_LABEL = new Label();
            this.label11 = new Label();
            this.LOGMAXFILESIZE = new TextBox();
            this.groupBox3 = new GroupBox();
            this.label9 = new Label();
            this.LOGMESSAGES = new CheckBox();
            this.LOGCOMMUNICATION = new CheckBox();
            this.AUTOCONNECT = new CheckBox();
            this.bCancel = new Button();
            this.bOk = new Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new Point(1, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(605, 316);
            this.tabControl1.TabIndex = 0x25;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.groupBox7);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new Point(4, 0x19);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(597, 287);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.useSimpleNumberFormat);
            this.groupBox2.Controls.Add(this.LinkedID);
            this.groupBox2.Controls.Add(this.ServiceCode);
            this.groupBox2.Controls.Add(this.ServiceCode_LABEL);
            this.groupBox2.Controls.Add(this.LinkedID_LABEL);
            this.groupBox2.Location = new Point(344, 0x93);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(0xef, 0x7b);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Protocol parameters";
            // 
            // useSimpleNumberFormat
            // 
            this.useSimpleNumberFormat.AutoSize = true;
            this.useSimpleNumberFormat.Location = new Point(0x10, 0x55);
            this.useSimpleNumberFormat.Name = "useSimpleNumberFormat";
            this.useSimpleNumberFormat.Size = new Size(0xc6, 0x14);
            this.useSimpleNumberFormat.TabIndex = 0x16;
            this.useSimpleNumberFormat.Text = "Simple phone number format";
            this.useSimpleNumberFormat.UseVisualStyleBackColor = true;
            // 
            // LinkedID
            // 
            this.LinkedID.Location = new Point(0x70, 0x38);
            this.LinkedID.Margin = new Padding(3, 2, 3, 2);
            this.LinkedID.Name = "LinkedID";
            this.LinkedID.Size = new Size(0x71, 0x16);
            this.LinkedID.TabIndex = 0x15;
            // 
            // ServiceCode
            // 
            this.ServiceCode.Location = new Point(0x70, 0x1a);
            this.ServiceCode.Margin = new Padding(3, 2, 3, 2);
            this.ServiceCode.Name = "ServiceCode";
            this.ServiceCode.Size = new Size(0x71, 0x16);
            this.ServiceCode.TabIndex = 20;
            // 
            // ServiceCode_LABEL
            // 
            this.ServiceCode_LABEL.Location = new Point(5, 0x1a);
            this.ServiceCode_LABEL.Name = "ServiceCode_LABEL";
            this.ServiceCode_LABEL.Size = new Size(0x61, 20);
            this.ServiceCode_LABEL.TabIndex = 0x13;
            this.ServiceCode_LABEL.Text = "Service code:";
            this.ServiceCode_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // LinkedID_LABEL
            // 
            this.LinkedID_LABEL.Location = new Point(20, 0x38);
            this.LinkedID_LABEL.Name = "LinkedID_LABEL";
            this.LinkedID_LABEL.Size = new Size(0x52, 20);
            this.LinkedID_LABEL.TabIndex = 0x11;
            this.LinkedID_LABEL.Text = "Linked ID:";
            this.LinkedID_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.MMSVersion);
            this.groupBox7.Controls.Add(this.MMSVersion_LABEL);
            this.groupBox7.Controls.Add(this.MM7schema);
            this.groupBox7.Controls.Add(this.MM7schema_LABEL);
            this.groupBox7.Controls.Add(this.label15);
            this.groupBox7.Location = new Point(12, 0x93);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new Size(0x140, 0x7b);
            this.groupBox7.TabIndex = 4;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Protocol version";
            // 
            // MMSVersion
            // 
            this.MMSVersion.FormattingEnabled = true;
            this.MMSVersion.Location = new Point(0x8a, 0x31);
            this.MMSVersion.Name = "MMSVersion";
            this.MMSVersion.Size = new Size(0xac, 0x18);
            this.MMSVersion.TabIndex = 20;
            // 
            // MMSVersion_LABEL
            // 
            this.MMSVersion_LABEL.Location = new Point(3, 0x34);
            this.MMSVersion_LABEL.Name = "MMSVersion_LABEL";
            this.MMSVersion_LABEL.Size = new Size(129, 20);
            this.MMSVersion_LABEL.TabIndex = 0x13;
            this.MMSVersion_LABEL.Text = "3GPP MMS version:";
            this.MMSVersion_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // MM7schema
            // 
            this.MM7schema.FormattingEnabled = true;
            this.MM7schema.Location = new Point(0x8a, 0x4f);
            this.MM7schema.Name = "MM7schema";
            this.MM7schema.Size = new Size(0xac, 0x18);
            this.MM7schema.TabIndex = 0x12;
            // 
            // MM7schema_LABEL
            // 
            this.MM7schema_LABEL.Location = new Point(0, 0x52);
            this.MM7schema_LABEL.Name = "MM7schema_LABEL";
            this.MM7schema_LABEL.Size = new Size(0x84, 20);
            this.MM7schema_LABEL.TabIndex = 0x11;
            this.MM7schema_LABEL.Text = "MM7 schema:";
            this.MM7schema_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new Point(13, 0x15);
            this.label15.Name = "label15";
            this.label15.Size = new Size(0x10c, 0x10);
            this.label15.TabIndex = 13;
            this.label15.Text = "Please specify the MM7 version information.";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.MM7ListenerUrl_LABEL);
            this.groupBox1.Controls.Add(this.MM7ListenerUrl);
            this.groupBox1.Controls.Add(this.VASPID_LABEL);
            this.groupBox1.Controls.Add(this.VASPID);
            this.groupBox1.Controls.Add(this.VASID_LABEL);
            this.groupBox1.Controls.Add(this.VASID);
            this.groupBox1.Controls.Add(this.MM7SubmitURL_LABEL);
            this.groupBox1.Controls.Add(this.MM7SubmitURL);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new Point(12, 5);
            this.groupBox1.Margin = new Padding(3, 2, 3, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new Padding(3, 2, 3, 2);
            this.groupBox1.Size = new Size(0x23b, 0x89);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "URL parameters";
            // 
            // MM7ListenerUrl_LABEL
            // 
            this.MM7ListenerUrl_LABEL.Location = new Point(14, 0x55);
            this.MM7ListenerUrl_LABEL.Name = "MM7ListenerUrl_LABEL";
            this.MM7ListenerUrl_LABEL.Size = new Size(0x84, 20);
            this.MM7ListenerUrl_LABEL.TabIndex = 0x17;
            this.MM7ListenerUrl_LABEL.Text = "MMS Receive URL:";
            this.MM7ListenerUrl_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // MM7ListenerUrl
            // 
            this.MM7ListenerUrl.Location = new Point(0x98, 0x52);
            this.MM7ListenerUrl.Margin = new Padding(3, 2, 3, 2);
            this.MM7ListenerUrl.Name = "MM7ListenerUrl";
            this.MM7ListenerUrl.Size = new Size(0x195, 0x16);
            this.MM7ListenerUrl.TabIndex = 0x16;
            // 
            // VASPID_LABEL
            // 
            this.VASPID_LABEL.Location = new Point(0x14c, 0x70);
            this.VASPID_LABEL.Name = "VASPID_LABEL";
            this.VASPID_LABEL.Size = new Size(0x48, 0x12);
            this.VASPID_LABEL.TabIndex = 0x13;
            this.VASPID_LABEL.Text = "VAS PID:";
            this.VASPID_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // VASPID
            // 
            this.VASPID.Location = new Point(410, 0x6d);
            this.VASPID.Name = "VASPID";
            this.VASPID.Size = new Size(0x93, 0x16);
            this.VASPID.TabIndex = 0x12;
            // 
            // VASID_LABEL
            // 
            this.VASID_LABEL.Location = new Point(14, 0x70);
            this.VASID_LABEL.Name = "VASID_LABEL";
            this.VASID_LABEL.Size = new Size(0x86, 0x12);
            this.VASID_LABEL.TabIndex = 9;
            this.VASID_LABEL.Text = "VAS ID:";
            this.VASID_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // VASID
            // 
            this.VASID.Location = new Point(0x98, 0x6d);
            this.VASID.Margin = new Padding(3, 2, 3, 2);
            this.VASID.Name = "VASID";
            this.VASID.Size = new Size(0x9f, 0x16);
            this.VASID.TabIndex = 5;
            // 
            // MM7SubmitURL_LABEL
            // 
            this.MM7SubmitURL_LABEL.Location = new Point(14, 0x3b);
            this.MM7SubmitURL_LABEL.Name = "MM7SubmitURL_LABEL";
            this.MM7SubmitURL_LABEL.Size = new Size(0x84, 20);
            this.MM7SubmitURL_LABEL.TabIndex = 9;
            this.MM7SubmitURL_LABEL.Text = "MMS Post URL:";
            this.MM7SubmitURL_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // MM7SubmitURL
            // 
            this.MM7SubmitURL.Location = new Point(0x98, 0x38);
            this.MM7SubmitURL.Margin = new Padding(3, 2, 3, 2);
            this.MM7SubmitURL.Name = "MM7SubmitURL";
            this.MM7SubmitURL.Size = new Size(0x195, 0x16);
            this.MM7SubmitURL.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.Location = new Point(13, 0x11);
            this.label2.Name = "label2";
            this.label2.Size = new Size(544, 0x20);
            this.label2.TabIndex = 3;
            this.label2.Text = "Please specify the connection parameters for the MM7 submission of the MMS messages. \r\nThese parameters are provided by your service provider";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.groupBox10);
            this.tabPage4.Controls.Add(this.groupBox6);
            this.tabPage4.Controls.Add(this.groupBox5);
            this.tabPage4.Location = new Point(4, 0x16);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new Padding(3);
            this.tabPage4.Size = new Size(597, 290);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Connection";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.label1);
            this.groupBox10.Controls.Add(this.tOverrideTimeoutInterval);
            this.groupBox10.Controls.Add(this.tOverrideTimeout);
            this.groupBox10.Location = new Point(347, 0x9c);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new Size(0xec, 0x72);
            this.groupBox10.TabIndex = 6;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "Timeout";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0xc1, 0x33);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x21, 0x10);
            this.label1.TabIndex = 2;
            this.label1.Text = "sec.";
            // 
            // tOverrideTimeoutInterval
            // 
            this.tOverrideTimeoutInterval.Location = new Point(0x8d, 0x30);
            this.tOverrideTimeoutInterval.Name = "tOverrideTimeoutInterval";
            this.tOverrideTimeoutInterval.Size = new Size(46, 0x16);
            this.tOverrideTimeoutInterval.TabIndex = 1;
            // 
            // tOverrideTimeout
            // 
            this.tOverrideTimeout.AutoSize = true;
            this.tOverrideTimeout.Location = new Point(6, 50);
            this.tOverrideTimeout.Name = "tOverrideTimeout";
            this.tOverrideTimeout.Size = new Size(0x8b, 0x14);
            this.tOverrideTimeout.TabIndex = 0;
            this.tOverrideTimeout.Text = "Override timeout to";
            this.tOverrideTimeout.UseVisualStyleBackColor = true;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.PASSWORDCERT_LABEL);
            this.groupBox6.Controls.Add(this.PASSWORDCERT);
            this.groupBox6.Controls.Add(this.CERTFILE_LABEL);
            this.groupBox6.Controls.Add(this.CERTFILE);
            this.groupBox6.Controls.Add(this.USECERT);
            this.groupBox6.Location = new Point(12, 0x9c);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new Size(0x146, 0x72);
            this.groupBox6.TabIndex = 5;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Client certificate";
            // 
            // PASSWORDCERT_LABEL
            // 
            this.PASSWORDCERT_LABEL.Location = new Point(11, 80);
            this.PASSWORDCERT_LABEL.Name = "PASSWORDCERT_LABEL";
            this.PASSWORDCERT_LABEL.Size = new Size(0x87, 0x12);
            this.PASSWORDCERT_LABEL.TabIndex = 0x1a;
            this.PASSWORDCERT_LABEL.Text = "Password:";
            this.PASSWORDCERT_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // PASSWORDCERT
            // 
            this.PASSWORDCERT.Location = new Point(0x98, 0x4d);
            this.PASSWORDCERT.Name = "PASSWORDCERT";
            this.PASSWORDCERT.Size = new Size(0xa0, 0x16);
            this.PASSWORDCERT.TabIndex = 0x19;
            // 
            // CERTFILE_LABEL
            // 
            this.CERTFILE_LABEL.Location = new Point(8, 0x35);
            this.CERTFILE_LABEL.Name = "CERTFILE_LABEL";
            this.CERTFILE_LABEL.Size = new Size(0x8a, 20);
            this.CERTFILE_LABEL.TabIndex = 0x18;
            this.CERTFILE_LABEL.Text = "X509 Certificate file:";
            this.CERTFILE_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // CERTFILE
            // 
            this.CERTFILE.Location = new Point(0x98, 50);
            this.CERTFILE.Margin = new Padding(3, 2, 3, 2);
            this.CERTFILE.Name = "CERTFILE";
            this.CERTFILE.Size = new Size(160, 0x16);
            this.CERTFILE.TabIndex = 0x17;
            // 
            // USECERT
            // 
            this.USECERT.AutoSize = true;
            this.USECERT.Location = new Point(14, 0x1a);
            this.USECERT.Name = "USECERT";
            this.USECERT.Size = new Size(0x12a, 0x14);
            this.USECERT.TabIndex = 0x16;
            this.USECERT.Text = "Use client certificate for HTTPS authentication";
            this.USECERT.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.PROXYPORT_LABEL);
            this.groupBox5.Controls.Add(this.PROXYPORT);
            this.groupBox5.Controls.Add(this.PROXY_LABEL);
            this.groupBox5.Controls.Add(this.PROXY);
            this.groupBox5.Controls.Add(this.PROXYPASSWORD);
            this.groupBox5.Controls.Add(this.PROXYUSER_LABEL);
            this.groupBox5.Controls.Add(this.PROXYUSER);
            this.groupBox5.Controls.Add(this.PROXYPASSWORD_LABEL);
            this.groupBox5.Controls.Add(this.HTTPAUTHORIZATIONMETHOD);
            this.groupBox5.Controls.Add(this.PasswordHTTP);
            this.groupBox5.Controls.Add(this.HTTPAUTHORIZATIONMETHOD_LABEL);
            this.groupBox5.Controls.Add(this.HTTPUserName);
            this.groupBox5.Controls.Add(this.HTTPUserName_LABEL);
            this.groupBox5.Controls.Add(this.PasswordHTTP_LABEL);
            this.groupBox5.Location = new Point(12, 5);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new Size(0x23b, 0x91);
            this.groupBox5.TabIndex = 4;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "HTTP authentication";
            // 
            // PROXYPORT_LABEL
            // 
            this.PROXYPORT_LABEL.Location = new Point(0x115, 0x34);
            this.PROXYPORT_LABEL.Name = "PROXYPORT_LABEL";
            this.PROXYPORT_LABEL.Size = new Size(0x7c, 0x17);
            this.PROXYPORT_LABEL.TabIndex = 0x1a;
            this.PROXYPORT_LABEL.Text = "Proxy port:";
            this.PROXYPORT_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // PROXYPORT
            // 
            this.PROXYPORT.Location = new Point(0x198, 0x31);
            this.PROXYPORT.Margin = new Padding(3, 2, 3, 2);
            this.PROXYPORT.Name = "PROXYPORT";
            this.PROXYPORT.Size = new Size(0x98, 0x16);
            this.PROXYPORT.TabIndex = 0x19;
            // 
            // PROXY_LABEL
            // 
            this.PROXY_LABEL.Location = new Point(0x115, 0x17);
            this.PROXY_LABEL.Name = "PROXY_LABEL";
            this.PROXY_LABEL.Size = new Size(0x7c, 20);
            this.PROXY_LABEL.TabIndex = 0x18;
            this.PROXY_LABEL.Text = "Proxy host:";
            this.PROXY_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // PROXY
            // 
            this.PROXY.Location = new Point(0x198, 20);
            this.PROXY.Margin = new Padding(3, 2, 3, 2);
            this.PROXY.Name = "PROXY";
            this.PROXY.Size = new Size(0x98, 0x16);
            this.PROXY.TabIndex = 0x16;
            // 
            // PROXYPASSWORD
            // 
            this.PROXYPASSWORD.Location = new Point(0x198, 0x69);
            this.PROXYPASSWORD.Margin = new Padding(3, 2, 3, 2);
            this.PROXYPASSWORD.Name = "PROXYPASSWORD";
            this.PROXYPASSWORD.Size = new Size(0x98, 0x16);
            this.PROXYPASSWORD.TabIndex = 14;
            // 
            // PROXYUSER_LABEL
            // 
            this.PROXYUSER_LABEL.Location = new Point(0x115, 0x4d);
            this.PROXYUSER_LABEL.Name = "PROXYUSER_LABEL";
            this.PROXYUSER_LABEL.Size = new Size(0x7c, 20);
            this.PROXYUSER_LABEL.TabIndex = 13;
            this.PROXYUSER_LABEL.Text = "Proxy username:";
            this.PROXYUSER_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // PROXYUSER
            // 
            this.PROXYUSER.Location = new Point(0x198, 0x4d);
            this.PROXYUSER.Margin = new Padding(3, 2, 3, 2);
            this.PROXYUSER.Name = "PROXYUSER";
            this.PROXYUSER.Size = new Size(0x98, 0x16);
            this.PROXYUSER.TabIndex = 12;
            // 
            // PROXYPASSWORD_LABEL
            // 
            this.PROXYPASSWORD_LABEL.Location = new Point(0x115, 0x69);
            this.PROXYPASSWORD_LABEL.Name = "PROXYPASSWORD_LABEL";
            this.PROXYPASSWORD_LABEL.Size = new Size(0x7c, 20);
            this.PROXYPASSWORD_LABEL.TabIndex = 15;
            this.PROXYPASSWORD_LABEL.Text = "Proxy password:";
            this.PROXYPASSWORD_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // HTTPAUTHORIZATIONMETHOD
            // 
            this.HTTPAUTHORIZATIONMETHOD.FormattingEnabled = true;
            this.HTTPAUTHORIZATIONMETHOD.Location = new Point(0x98, 20);
            this.HTTPAUTHORIZATIONMETHOD.Margin = new Padding(3, 2, 3, 2);
            this.HTTPAUTHORIZATIONMETHOD.Name = "HTTPAUTHORIZATIONMETHOD";
            this.HTTPAUTHORIZATIONMETHOD.Size = new Size(0x6b, 0x18);
            this.HTTPAUTHORIZATIONMETHOD.TabIndex = 8;
            this.HTTPAUTHORIZATIONMETHOD.Text = "None";
            // 
            // PasswordHTTP
            // 
            this.PasswordHTTP.Location = new Point(0x98, 0x4d);
            this.PasswordHTTP.Margin = new Padding(3, 2, 3, 2);
            this.PasswordHTTP.Name = "PasswordHTTP";
            this.PasswordHTTP.Size = new Size(0x6b, 0x16);
            this.PasswordHTTP.TabIndex = 10;
            // 
            // HTTPAUTHORIZATIONMETHOD_LABEL
            // 
            this.HTTPAUTHORIZATIONMETHOD_LABEL.Location = new Point(11, 0x17);
            this.HTTPAUTHORIZATIONMETHOD_LABEL.Name = "HTTPAUTHORIZATIONMETHOD_LABEL";
            this.HTTPAUTHORIZATIONMETHOD_LABEL.Size = new Size(0x87, 0x15);
            this.HTTPAUTHORIZATIONMETHOD_LABEL.TabIndex = 9;
            this.HTTPAUTHORIZATIONMETHOD_LABEL.Text = "HTTP auth method:";
            this.HTTPAUTHORIZATIONMETHOD_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // HTTPUserName
            // 
            this.HTTPUserName.Location = new Point(0x98, 0x31);
            this.HTTPUserName.Margin = new Padding(3, 2, 3, 2);
            this.HTTPUserName.Name = "HTTPUserName";
            this.HTTPUserName.Size = new Size(0x6b, 0x16);
            this.HTTPUserName.TabIndex = 9;
            // 
            // HTTPUserName_LABEL
            // 
            this.HTTPUserName_LABEL.Location = new Point(8, 0x31);
            this.HTTPUserName_LABEL.Name = "HTTPUserName_LABEL";
            this.HTTPUserName_LABEL.Size = new Size(0x8a, 20);
            this.HTTPUserName_LABEL.TabIndex = 10;
            this.HTTPUserName_LABEL.Text = "HTTP username:";
            this.HTTPUserName_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // PasswordHTTP_LABEL
            // 
            this.PasswordHTTP_LABEL.Location = new Point(8, 0x4d);
            this.PasswordHTTP_LABEL.Name = "PasswordHTTP_LABEL";
            this.PasswordHTTP_LABEL.Size = new Size(0x8a, 20);
            this.PasswordHTTP_LABEL.TabIndex = 11;
            this.PasswordHTTP_LABEL.Text = "HTTP password:";
            this.PasswordHTTP_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox8);
            this.tabPage2.Controls.Add(this.groupBox9);
            this.tabPage2.Location = new Point(4, 0x19);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(597, 287);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Advanced";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.CUSTOMXML);
            this.groupBox8.Controls.Add(this.CUSTOMXML_LABEL);
            this.groupBox8.Location = new Point(12, 0x95);
            this.groupBox8.Margin = new Padding(3, 2, 3, 2);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Padding = new Padding(3, 2, 3, 2);
            this.groupBox8.Size = new Size(0x23b, 0x79);
            this.groupBox8.TabIndex = 3;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Custom header content";
            // 
            // CUSTOMXML
            // 
            this.CUSTOMXML.Location = new Point(0xf5, 0x13);
            this.CUSTOMXML.Margin = new Padding(3, 2, 3, 2);
            this.CUSTOMXML.Multiline = true;
            this.CUSTOMXML.Name = "CUSTOMXML";
            this.CUSTOMXML.Size = new Size(0x13b, 0x57);
            this.CUSTOMXML.TabIndex = 12;
            // 
            // CUSTOMXML_LABEL
            // 
            this.CUSTOMXML_LABEL.Location = new Point(6, 0x13);
            this.CUSTOMXML_LABEL.Name = "CUSTOMXML_LABEL";
            this.CUSTOMXML_LABEL.Size = new Size(0xe9, 0x5c);
            this.CUSTOMXML_LABEL.TabIndex = 11;
            this.CUSTOMXML_LABEL.Text = "You can add the following XML tags to the XML header of the sent data:";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.IDOVERRIDE);
            this.groupBox9.Controls.Add(this.label21);
            this.groupBox9.Controls.Add(this.OPERATOR_LABEL);
            this.groupBox9.Controls.Add(this.OPERATOR);
            this.groupBox9.Controls.Add(this.PHONENUMBER_LABEL);
            this.groupBox9.Controls.Add(this.PHONENUMBER);
            this.groupBox9.Location = new Point(12, 5);
            this.groupBox9.Margin = new Padding(3, 2, 3, 2);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Padding = new Padding(3, 2, 3, 2);
            this.groupBox9.Size = new Size(0x23b, 140);
            this.groupBox9.TabIndex = 2;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Identification";
            // 
            // IDOVERRIDE
            // 
            this.IDOVERRIDE.AutoSize = true;
            this.IDOVERRIDE.Location = new Point(0x134, 0x3f);
            this.IDOVERRIDE.Name = "IDOVERRIDE";
            this.IDOVERRIDE.Size = new Size(0xd2, 0x14);
            this.IDOVERRIDE.TabIndex = 11;
            this.IDOVERRIDE.Text = "Allow sender address override";
            this.IDOVERRIDE.UseVisualStyleBackColor = true;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new Point(7, 0x11);
            this.label21.Name = "label21";
            this.label21.Size = new Size(0x1e4, 0x20);
            this.label21.TabIndex = 10;
            this.label21.Text = "Please specify the sender ID and the service provider name associated with this \r\nconnection. The sender ID can be a telephone number or an e-mail address. ";
            // 
            // OPERATOR_LABEL
            // 
            this.OPERATOR_LABEL.Location = new Point(10, 0x5d);
            this.OPERATOR_LABEL.Name = "OPERATOR_LABEL";
            this.OPERATOR_LABEL.Size = new Size(0x8a, 20);
            this.OPERATOR_LABEL.TabIndex = 9;
            this.OPERATOR_LABEL.Text = "Provider name:";
            this.OPERATOR_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // OPERATOR
            // 
            this.OPERATOR.Location = new Point(0x9a, 0x5d);
            this.OPERATOR.Margin = new Padding(3, 2, 3, 2);
            this.OPERATOR.Name = "OPERATOR";
            this.OPERATOR.Size = new Size(0x88, 0x16);
            this.OPERATOR.TabIndex = 5;
            // 
            // PHONENUMBER_LABEL
            // 
            this.PHONENUMBER_LABEL.Location = new Point(7, 0x40);
            this.PHONENUMBER_LABEL.Name = "PHONENUMBER_LABEL";
            this.PHONENUMBER_LABEL.Size = new Size(0x8d, 20);
            this.PHONENUMBER_LABEL.TabIndex = 7;
            this.PHONENUMBER_LABEL.Text = "Sender ID:";
            this.PHONENUMBER_LABEL.TextAlign = ContentAlignment.TopRight;
            // 
            // PHONENUMBER
            // 
            this.PHONENUMBER.Location = new Point(0x9a, 0x40);
            this.PHONENUMBER.Margin = new Padding(3, 2, 3, 2);
            this.PHONENUMBER.Name = "PHONENUMBER";
            this.PHONENUMBER.Size = new Size(0x88, 0x16);
            this.PHONENUMBER.TabIndex = 4;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.groupBox4);
            this.tabPage3.Controls.Add(this.groupBox3);
            this.tabPage3.Location = new Point(4, 0x19);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new Padding(3);
            this.tabPage3.Size = new Size(597, 287);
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
            this.groupBox4.Location = new Point(12, 140);
            this.groupBox4.Margin = new Padding(3, 2, 3, 2);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new Padding(3, 2, 3, 2);
            this.groupBox4.Size = new Size(0x23b, 130);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Log file settings";
            // 
            // ZipRotatedFiles
            // 
            this.ZipRotatedFiles.AutoSize = true;
            this.ZipRotatedFiles.Location = new Point(0xf8, 0x54);
            this.ZipRotatedFiles.Name = "ZipRotatedFiles";
            this.ZipRotatedFiles.Size = new Size(0xce, 0x14);
            this.ZipRotatedFiles.TabIndex = 0x22;
            this.ZipRotatedFiles.Text = "Compress rotated files with zip";
            this.ZipRotatedFiles.UseVisualStyleBackColor = true;
            // 
            // LOGDIRECTORY
            // 
            this.LOGDIRECTORY.Location = new Point(0x73, 0x1a);
            this.LOGDIRECTORY.Margin = new Padding(3, 2, 3, 2);
            this.LOGDIRECTORY.Name = "LOGDIRECTORY";
            this.LOGDIRECTORY.ReadOnly = true;
            this.LOGDIRECTORY.Size = new Size(0x1b3, 0x16);
            this.LOGDIRECTORY.TabIndex = 0x19;
            // 
            // LOGDIRECTORY_LABEL
            // 
            this.LOGDIRECTORY_LABEL.AutoSize = true;
            this.LOGDIRECTORY_LABEL.Location = new Point(15, 0x1d);
            this.LOGDIRECTORY_LABEL.Name = "LOGDIRECTORY_LABEL";
            this.LOGDIRECTORY_LABEL.Size = new Size(0x59, 0x10);
            this.LOGDIRECTORY_LABEL.TabIndex = 6;
            this.LOGDIRECTORY_LABEL.Text = "Log directory:";
            // 
            // LOGHISTORYCOUNT
            // 
            this.LOGHISTORYCOUNT.Location = new Point(0xb0, 0x52);
            this.LOGHISTORYCOUNT.Margin = new Padding(3, 2, 3, 2);
            this.LOGHISTORYCOUNT.Name = "LOGHISTORYCOUNT";
            this.LOGHISTORYCOUNT.Size = new Size(0x21, 0x16);
            this.LOGHISTORYCOUNT.TabIndex = 4;
            // 
            // LOGMAXFILESIZE_LABEL
            // 
            this.LOGMAXFILESIZE_LABEL.AutoSize = true;
            this.LOGMAXFILESIZE_LABEL.Location = new Point(15, 0x3b);
            this.LOGMAXFILESIZE_LABEL.Name = "LOGMAXFILESIZE_LABEL";
            this.LOGMAXFILESIZE_LABEL.Size = new Size(137, 0x10);
            this.LOGMAXFILESIZE_LABEL.TabIndex = 4;
            this.LOGMAXFILESIZE_LABEL.Text = "Maximum log file size:";
            // 
            // LOGHISTORYCOUNT_LABEL
            // 
            this.LOGHISTORYCOUNT_LABEL.AutoSize = true;
            this.LOGHISTORYCOUNT_LABEL.Location = new Point(15, 0x55);
            this.LOGHISTORYCOUNT_LABEL.Name = "LOGHISTORYCOUNT_LABEL";
            this.LOGHISTORYCOUNT_LABEL.Size = new Size(145, 0x10);
            this.LOGHISTORYCOUNT_LABEL.TabIndex = 3;
            this.LOGHISTORYCOUNT_LABEL.Text = "Number of rotated files:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(0xf5, 0x3b);
            this.label11.Name = "label11";
            this.label11.Size = new Size(24, 0x10);
            this.label11.TabIndex = 2;
            this.label11.Text = "kB";
            // 
            // LOGMAXFILESIZE
            // 
            this.LOGMAXFILESIZE.Location = new Point(0xb0, 0x38);
            this.LOGMAXFILESIZE.Margin = new Padding(3, 2, 3, 2);
            this.LOGMAXFILESIZE.Name = "LOGMAXFILESIZE";
            this.LOGMAXFILESIZE.Size = new Size(0x3f, 0x16);
            this.LOGMAXFILESIZE.TabIndex = 3;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.LOGMESSAGES);
            this.groupBox3.Controls.Add(this.LOGCOMMUNICATION);
            this.groupBox3.Location = new Point(12, 5);
            this.groupBox3.Margin = new Padding(3, 2, 3, 2);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new Padding(3, 2, 3, 2);
            this.groupBox3.Size = new Size(0x23b, 0x83);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Logging";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(12, 0x1c);
            this.label9.Name = "label9";
            this.label9.Size = new Size(0x1f8, 0x20);
            this.label9.TabIndex = 2;
            this.label9.Text = "A detailed communication log can be maintained for this connection. Please specify \r\nthe logging options. Enabling this feature helps in resolving problems.\r\n";
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new Point(15, 0x44);
            this.LOGMESSAGES.Margin = new Padding(3, 2, 3, 2);
            this.LOGMESSAGES.Name = "LOGMESSAGES";
            this.LOGMESSAGES.Size = new Size(0x180, 0x14);
            this.LOGMESSAGES.TabIndex = 1;
            this.LOGMESSAGES.Text = "Log sent and received messages in human readable format.";
            this.LOGMESSAGES.UseVisualStyleBackColor = true;
            // 
            // LOGCOMMUNICATION
            // 
            this.LOGCOMMUNICATION.AutoSize = true;
            this.LOGCOMMUNICATION.Location = new Point(15, 0x5f);
            this.LOGCOMMUNICATION.Margin = new Padding(3, 2, 3, 2);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.Size = new Size(0xc9, 0x14);
            this.LOGCOMMUNICATION.TabIndex = 2;
            this.LOGCOMMUNICATION.Text = "Log low level communication.";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new Point(12, 0x143);
            this.AUTOCONNECT.Margin = new Padding(3, 2, 3, 2);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.Size = new Size(0xde, 0x14);
            this.AUTOCONNECT.TabIndex = 0x22;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new Point(0x211, 0x141);
            this.bCancel.Margin = new Padding(3, 2, 3, 2);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(0x49, 0x1b);
            this.bCancel.TabIndex = 0x24;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new Point(0x1c6, 0x141);
            this.bOk.Margin = new Padding(3, 2, 3, 2);
            this.bOk.Name = "bOk";
            this.bOk.Size = new Size(0x45, 0x1b);
            this.bOk.TabIndex = 0x23;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // EvreViaConfigForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(0x264, 0x167);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOk);
            this.Font = new Font("Microsoft Sans Serif", 13f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.Name = "EvreViaConfigForm";
            this.Text = "evreVia_ConfigForm";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
