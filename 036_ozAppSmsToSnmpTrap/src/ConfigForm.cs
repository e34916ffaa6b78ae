using System.Windows.Forms;

namespace ozAppSmsToSnmpTrap
{
  public class ConfigForm : Form
  {
    #region Variables
    
    /// <summary>
    /// Designer component container; Dispose releases it only when it is non-null.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private Button bCancel;
    private Button bOk;
    private TabControl tabControl1;
    private TabPage tabGeneral;
    private GroupBox groupBox1;
    private Label label8;
    private TextBox tbCommunityName;
    private Label tbCommunityName_LABEL;
    private ComboBox cbSnmpProtocolVersion;
    private Label cbSnmpProtocolVersion_LABEL;
    private TextBox tbSnmpTrapPort;
    private TextBox tbSnmpTrapHost;
    private Label tbSnmpTrapPort_LABEL;
    private Label tbSnmpTrapHost_LABEL;
    private TabPage tabSnmpQuery;
    /// <summary>
    /// Its label says this OID applies only to v1 traps.
    /// </summary>
    private TextBox tbTrapOid;
    private Label tbTrapOid_LABEL;
    /// <summary>
    /// Each checkbox sits beside the OID box on its row: 1 with tbSenderOid, 2 with tbDataOid, 3
    /// with tbOtherOid and the multiline tbOtherText below.
    /// </summary>
    private CheckBox chbSendSms2;
    private CheckBox chbSendSms1;
    private TextBox tbSenderOid;
    private CheckBox chbSendSms3;
    private TextBox tbOtherText;
    private TextBox tbOtherOid;
    private TextBox tbDataOid;
    private TextBox tbGtc;
    private Label tbGtc_LABEL;
    private TextBox tbStc;
    private Label tbStc_LABEL;

    #endregion

    #region Konstruktory

    public ConfigForm()
    {
      // Every control field stays null until this runs.
      InitializeComponent();
    }

    #endregion

    #region Funkcje
    
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      // Managed resources are released only on explicit disposal, not from a finalizer.
      if( disposing && (components != null) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.bCancel = new System.Windows.Forms.Button();
      this.bOk = new System.Windows.Forms.Button();
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabGeneral = new System.Windows.Forms.TabPage();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.tbStc = new System.Windows.Forms.TextBox();
      this.tbStc_LABEL = new System.Windows.Forms.Label();
      this.tbGtc = new System.Windows.Forms.TextBox();
      this.tbGtc_LABEL = new System.Windows.Forms.Label();
      this.label8 = new System.Windows.Forms.Label();
      this.tbCommunityName = new System.Windows.Forms.TextBox();
      this.tbCommunityName_LABEL = new System.Windows.Forms.Label();
      this.cbSnmpProtocolVersion = new System.Windows.Forms.ComboBox();
      this.cbSnmpProtocolVersion_LABEL = new System.Windows.Forms.Label();
      this.tbSnmpTrapPort = new System.Windows.Forms.TextBox();
      this.tbSnmpTrapHost = new System.Windows.Forms.TextBox();
      this.tbSnmpTrapPort_LABEL = new System.Windows.Forms.Label();
      this.tbSnmpTrapHost_LABEL = new System.Windows.Forms.Label();
      this.tabSnmpQuery = new System.Windows.Forms.TabPage();
      this.tbOtherOid = new System.Windows.Forms.TextBox();
      this.tbDataOid = new System.Windows.Forms.TextBox();
      this.tbTrapOid = new System.Windows.Forms.TextBox();
      this.tbTrapOid_LABEL = new System.Windows.Forms.Label();
      this.chbSendSms2 = new System.Windows.Forms.CheckBox();
      this.chbSendSms1 = new System.Windows.Forms.CheckBox();
      this.tbSenderOid = new System.Windows.Forms.TextBox();
      this.chbSendSms3 = new System.Windows.Forms.CheckBox();
      this.tbOtherText = new System.Windows.Forms.TextBox();
      this.tabControl1.SuspendLayout();
      this.tabGeneral.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.tabSnmpQuery.SuspendLayout();
      this.SuspendLayout();
      // 
      // bCancel
      // 
      this.bCancel.Location = new System.Drawing.Point(427, 322);
      this.bCancel.Margin = new System.Windows.Forms.Padding(4);
      this.bCancel.Name = "bCancel";
      this.bCancel.Size = new System.Drawing.Size(99, 34);
      this.bCancel.TabIndex = 7;
      this.bCancel.Text = "Cancel";
      this.bCancel.UseVisualStyleBackColor = true;
      // 
      // bOk
      // 
      this.bOk.Location = new System.Drawing.Point(320, 322);
      this.bOk.Margin = new System.Windows.Forms.Padding(4);
      this.bOk.Name = "bOk";
      this.bOk.Size = new System.Drawing.Size(99, 34);
      this.bOk.TabIndex = 6;
      this.bOk.Text = "Ok";
      this.bOk.UseVisualStyleBackColor = true;
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add(this.tabGeneral);
      this.tabControl1.Controls.Add(this.tabSnmpQuery);
      this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 238);
      this.tabControl1.Location = new System.Drawing.Point(7, 5);
      this.tabControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new System.Drawing.Size(530, 309);
      this.tabControl1.TabIndex = 5;
      // 
      // tabGeneral
      // 
      this.tabGeneral.Controls.Add(this.groupBox1);
      this.tabGeneral.Location = new System.Drawing.Point(4, 25);
      this.tabGeneral.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tabGeneral.Name = "tabGeneral";
      this.tabGeneral.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tabGeneral.Size = new System.Drawing.Size(522, 280);
      this.tabGeneral.TabIndex = 0;
      this.tabGeneral.Text = "General";
      this.tabGeneral.UseVisualStyleBackColor = true;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.tbStc);
      this.groupBox1.Controls.Add(this.tbStc_LABEL);
      this.groupBox1.Controls.Add(this.tbGtc);
      this.groupBox1.Controls.Add(this.tbGtc_LABEL);
      this.groupBox1.Controls.Add(this.label8);
      this.groupBox1.Controls.Add(this.tbCommunityName);
      this.groupBox1.Controls.Add(this.tbCommunityName_LABEL);
      this.groupBox1.Controls.Add(this.cbSnmpProtocolVersion);
      this.groupBox1.Controls.Add(this.cbSnmpProtocolVersion_LABEL);
      this.groupBox1.Controls.Add(this.tbSnmpTrapPort);
      this.groupBox1.Controls.Add(this.tbSnmpTrapHost);
      this.groupBox1.Controls.Add(this.tbSnmpTrapPort_LABEL);
      this.groupBox1.Controls.Add(this.tbSnmpTrapHost_LABEL);
      this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 238);
      this.groupBox1.Location = new System.Drawing.Point(7, 4);
      this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
      this.groupBox1.Size = new System.Drawing.Size(508, 265);
      this.groupBox1.TabIndex = 0;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "SNMP Agent";
      // 
      // tbStc
      // 
      this.tbStc.Location = new System.Drawing.Point(228, 195);
      this.tbStc.Margin = new System.Windows.Forms.Padding(4);
      this.tbStc.Name = "tbStc";
      this.tbStc.Size = new System.Drawing.Size(148, 22);
      this.tbStc.TabIndex = 16;
      this.tbStc.Text = "0";
      // 
      // tbStc_LABEL
      // 
      this.tbStc_LABEL.AutoSize = true;
      this.tbStc_LABEL.Location = new System.Drawing.Point(17, 199);
      this.tbStc_LABEL.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.tbStc_LABEL.Name = "tbStc_LABEL";
      this.tbStc_LABEL.Size = new System.Drawing.Size(127, 16);
      this.tbStc_LABEL.TabIndex = 15;
      this.tbStc_LABEL.Text = "Specific Trap Code:";
      // 
      // tbGtc
      // 
      this.tbGtc.Location = new System.Drawing.Point(226, 160);
      this.tbGtc.Margin = new System.Windows.Forms.Padding(4);
      this.tbGtc.Name = "tbGtc";
      this.tbGtc.Size = new System.Drawing.Size(149, 22);
      this.tbGtc.TabIndex = 14;
      this.tbGtc.Text = "0";
      // 
      // tbGtc_LABEL
      // 
      this.tbGtc_LABEL.AutoSize = true;
      this.tbGtc_LABEL.Location = new System.Drawing.Point(17, 164);
      this.tbGtc_LABEL.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.tbGtc_LABEL.Name = "tbGtc_LABEL";
      this.tbGtc_LABEL.Size = new System.Drawing.Size(126, 16);
      this.tbGtc_LABEL.TabIndex = 13;
      this.tbGtc_LABEL.Text = "Generic Trap Code:";
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new System.Drawing.Point(16, 22);
      this.label8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(347, 16);
      this.label8.TabIndex = 12;
      this.label8.Text = "Please specify the parameters for the SNMP trap service.";
      // 
      // tbCommunityName
      // 
      this.tbCommunityName.Location = new System.Drawing.Point(226, 229);
      this.tbCommunityName.Margin = new System.Windows.Forms.Padding(4);
      this.tbCommunityName.Name = "tbCommunityName";
      this.tbCommunityName.Size = new System.Drawing.Size(149, 22);
      this.tbCommunityName.TabIndex = 5;
      this.tbCommunityName.Text = "public";
      // 
      // tbCommunityName_LABEL
      // 
      this.tbCommunityName_LABEL.AutoSize = true;
      this.tbCommunityName_LABEL.Location = new System.Drawing.Point(17, 233);
      this.tbCommunityName_LABEL.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.tbCommunityName_LABEL.Name = "tbCommunityName_LABEL";
      this.tbCommunityName_LABEL.Size = new System.Drawing.Size(114, 16);
      this.tbCommunityName_LABEL.TabIndex = 11;
      this.tbCommunityName_LABEL.Text = "Community name:";
      // 
      // cbSnmpProtocolVersion
      // 
      this.cbSnmpProtocolVersion.FormattingEnabled = true;
      this.cbSnmpProtocolVersion.Items.AddRange(new object[] {
            "v1",
            "v2c"});
      this.cbSnmpProtocolVersion.Location = new System.Drawing.Point(226, 124);
      this.cbSnmpProtocolVersion.Margin = new System.Windows.Forms.Padding(4);
      this.cbSnmpProtocolVersion.Name = "cbSnmpProtocolVersion";
      this.cbSnmpProtocolVersion.Size = new System.Drawing.Size(149, 24);
      this.cbSnmpProtocolVersion.TabIndex = 4;
      this.cbSnmpProtocolVersion.Text = "v1";
      // 
      // cbSnmpProtocolVersion_LABEL
      // 
      this.cbSnmpProtocolVersion_LABEL.AutoSize = true;
      this.cbSnmpProtocolVersion_LABEL.Location = new System.Drawing.Point(17, 127);
      this.cbSnmpProtocolVersion_LABEL.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.cbSnmpProtocolVersion_LABEL.Name = "cbSnmpProtocolVersion_LABEL";
      this.cbSnmpProtocolVersion_LABEL.Size = new System.Drawing.Size(149, 16);
      this.cbSnmpProtocolVersion_LABEL.TabIndex = 9;
      this.cbSnmpProtocolVersion_LABEL.Text = "SNMP protocol version:";
      // 
      // tbSnmpTrapPort
      // 
      this.tbSnmpTrapPort.Location = new System.Drawing.Point(226, 89);
      this.tbSnmpTrapPort.Margin = new System.Windows.Forms.Padding(4);
      this.tbSnmpTrapPort.Name = "tbSnmpTrapPort";
      this.tbSnmpTrapPort.Size = new System.Drawing.Size(149, 22);
      this.tbSnmpTrapPort.TabIndex = 1;
      this.tbSnmpTrapPort.Text = "162";
      // 
      // tbSnmpTrapHost
      // 
      this.tbSnmpTrapHost.Location = new System.Drawing.Point(226, 55);
      this.tbSnmpTrapHost.Margin = new System.Windows.Forms.Padding(4);
      this.tbSnmpTrapHost.Name = "tbSnmpTrapHost";
      this.tbSnmpTrapHost.Size = new System.Drawing.Size(149, 22);
      this.tbSnmpTrapHost.TabIndex = 0;
      this.tbSnmpTrapHost.Text = "127.0.0.1";
      // 
      // tbSnmpTrapPort_LABEL
      // 
      this.tbSnmpTrapPort_LABEL.AutoSize = true;
      this.tbSnmpTrapPort_LABEL.Location = new System.Drawing.Point(17, 93);
      this.tbSnmpTrapPort_LABEL.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.tbSnmpTrapPort_LABEL.Name = "tbSnmpTrapPort_LABEL";
      this.tbSnmpTrapPort_LABEL.Size = new System.Drawing.Size(149, 16);
      this.tbSnmpTrapPort_LABEL.TabIndex = 6;
      this.tbSnmpTrapPort_LABEL.Text = "SNMP trap service port:";
      // 
      // tbSnmpTrapHost_LABEL
      // 
      this.tbSnmpTrapHost_LABEL.AutoSize = true;
      this.tbSnmpTrapHost_LABEL.Location = new System.Drawing.Point(17, 58);
      this.tbSnmpTrapHost_LABEL.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.tbSnmpTrapHost_LABEL.Name = "tbSnmpTrapHost_LABEL";
      this.tbSnmpTrapHost_LABEL.Size = new System.Drawing.Size(151, 16);
      this.tbSnmpTrapHost_LABEL.TabIndex = 5;
      this.tbSnmpTrapHost_LABEL.Text = "SNMP trap service host:";
      // 
      // tabSnmpQuery
      // 
      this.tabSnmpQuery.Controls.Add(this.tbOtherOid);
      this.tabSnmpQuery.Controls.Add(this.tbDataOid);
      this.tabSnmpQuery.Controls.Add(this.tbTrapOid);
      this.tabSnmpQuery.Controls.Add(this.tbTrapOid_LABEL);
      this.tabSnmpQuery.Controls.Add(this.chbSendSms2);
      this.tabSnmpQuery.Controls.Add(this.chbSendSms1);
      this.tabSnmpQuery.Controls.Add(this.tbSenderOid);
      this.tabSnmpQuery.Controls.Add(this.chbSendSms3);
      this.tabSnmpQuery.Controls.Add(this.tbOtherText);
      this.tabSnmpQuery.Location = new System.Drawing.Point(4, 25);
      this.tabSnmpQuery.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tabSnmpQuery.Name = "tabSnmpQuery";
      this.tabSnmpQuery.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.tabSnmpQuery.Size = new System.Drawing.Size(522, 280);
      this.tabSnmpQuery.TabIndex = 1;
      this.tabSnmpQuery.Text = "SMS to SNMP trap";
      this.tabSnmpQuery.UseVisualStyleBackColor = true;
      // 
      // tbOtherOid
      // 
      this.tbOtherOid.Location = new System.Drawing.Point(287, 117);
      this.tbOtherOid.Margin = new System.Windows.Forms.Padding(4);
      this.tbOtherOid.Name = "tbOtherOid";
      this.tbOtherOid.Size = new System.Drawing.Size(220, 22);
      this.tbOtherOid.TabIndex = 21;
      // 
      // tbDataOid
      // 
      this.tbDataOid.Location = new System.Drawing.Point(287, 82);
      this.tbDataOid.Margin = new System.Windows.Forms.Padding(4);
      this.tbDataOid.Name = "tbDataOid";
      this.tbDataOid.Size = new System.Drawing.Size(220, 22);
      this.tbDataOid.TabIndex = 20;
      // 
      // tbTrapOid
      // 
      this.tbTrapOid.Location = new System.Drawing.Point(287, 14);
      this.tbTrapOid.Margin = new System.Windows.Forms.Padding(4);
      this.tbTrapOid.Name = "tbTrapOid";
      this.tbTrapOid.Size = new System.Drawing.Size(220, 22);
      this.tbTrapOid.TabIndex = 19;
      // 
      // tbTrapOid_LABEL
      // 
      this.tbTrapOid_LABEL.AutoSize = true;
      this.tbTrapOid_LABEL.Location = new System.Drawing.Point(21, 17);
      this.tbTrapOid_LABEL.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.tbTrapOid_LABEL.Name = "tbTrapOid_LABEL";
      this.tbTrapOid_LABEL.Size = new System.Drawing.Size(129, 16);
      this.tbTrapOid_LABEL.TabIndex = 18;
      this.tbTrapOid_LABEL.Text = "Trap OID (only in v1)";
      // 
      // chbSendSms2
      // 
      this.chbSendSms2.AutoSize = true;
      this.chbSendSms2.Location = new System.Drawing.Point(25, 85);
      this.chbSendSms2.Margin = new System.Windows.Forms.Padding(4);
      this.chbSendSms2.Name = "chbSendSms2";
      this.chbSendSms2.Size = new System.Drawing.Size(175, 20);
      this.chbSendSms2.TabIndex = 12;
      this.chbSendSms2.Text = "Send SMS data with OID:";
      this.chbSendSms2.UseVisualStyleBackColor = true;
      // 
      // chbSendSms1
      // 
      this.chbSendSms1.AutoSize = true;
      this.chbSendSms1.Location = new System.Drawing.Point(25, 50);
      this.chbSendSms1.Margin = new System.Windows.Forms.Padding(4);
      this.chbSendSms1.Name = "chbSendSms1";
      this.chbSendSms1.Size = new System.Drawing.Size(190, 20);
      this.chbSendSms1.TabIndex = 9;
      this.chbSendSms1.Text = "Send SMS sender with OID:";
      this.chbSendSms1.UseVisualStyleBackColor = true;
      // 
      // tbSenderOid
      // 
      this.tbSenderOid.Location = new System.Drawing.Point(287, 48);
      this.tbSenderOid.Margin = new System.Windows.Forms.Padding(4);
      this.tbSenderOid.Name = "tbSenderOid";
      this.tbSenderOid.Size = new System.Drawing.Size(220, 22);
      this.tbSenderOid.TabIndex = 11;
      // 
      // chbSendSms3
      // 
      this.chbSendSms3.AutoSize = true;
      this.chbSendSms3.Location = new System.Drawing.Point(25, 119);
      this.chbSendSms3.Margin = new System.Windows.Forms.Padding(4);
      this.chbSendSms3.Name = "chbSendSms3";
      this.chbSendSms3.Size = new System.Drawing.Size(146, 20);
      this.chbSendSms3.TabIndex = 16;
      this.chbSendSms3.Text = "Send other with OID:";
      this.chbSendSms3.UseVisualStyleBackColor = true;
      // 
      // tbOtherText
      // 
      this.tbOtherText.Location = new System.Drawing.Point(24, 147);
      this.tbOtherText.Margin = new System.Windows.Forms.Padding(4);
      this.tbOtherText.Multiline = true;
      this.tbOtherText.Name = "tbOtherText";
      this.tbOtherText.Size = new System.Drawing.Size(483, 115);
      this.tbOtherText.TabIndex = 0;
      // 
      // ConfigForm
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.ClientSize = new System.Drawing.Size(545, 362);
      this.Controls.Add(this.bCancel);
      this.Controls.Add(this.bOk);
      this.Controls.Add(this.tabControl1);
      this.Margin = new System.Windows.Forms.Padding(4);
      this.Name = "ConfigForm";
      this.Text = "ConfigForm";
      this.tabControl1.ResumeLayout(false);
      this.tabGeneral.ResumeLayout(false);
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.tabSnmpQuery.ResumeLayout(false);
      this.tabSnmpQuery.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion
    #endregion
  }
}
