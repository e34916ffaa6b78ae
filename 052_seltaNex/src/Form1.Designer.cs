namespace seltaNex
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.CheckBox CANSQLLOG;
        private System.Windows.Forms.ComboBox DBPROVIDERTYPE;
        private System.Windows.Forms.TextBox DBCONNECTIONSTRING;
        private System.Windows.Forms.Label DBPROVIDERTYPE_LABEL;
        private System.Windows.Forms.Label DBCONNECTIONSTRING_LABEL;
        private System.Windows.Forms.TabPage tabPage7;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabControl tabControl3;
        private System.Windows.Forms.TabPage tabPage8;
        private System.Windows.Forms.TextBox SQLLOGRECEIVED;
        private System.Windows.Forms.TabPage tabPage9;
        private System.Windows.Forms.TextBox SQLLOGOUTBOX;
        private System.Windows.Forms.TabPage tabPage10;
        private System.Windows.Forms.TextBox SQLLOGSENT;
        private System.Windows.Forms.TabPage tabPage11;
        private System.Windows.Forms.TextBox SQLLOGDELIVERED;
        private System.Windows.Forms.TabPage tabPage12;
        private System.Windows.Forms.TextBox SQLLOGFAILED;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.CheckBox CBLOGREPORTINGQUERIES;
        private System.Windows.Forms.GroupBox groupBox14;
        private System.Windows.Forms.Label SQLVALUEREPLACETO3_LABEL;
        private System.Windows.Forms.Label SQLVALUEREPLACEFROM3_LABEL;
        private System.Windows.Forms.TextBox SQLVALUEREPLACETO3;
        private System.Windows.Forms.TextBox SQLVALUEREPLACEFROM3;
        private System.Windows.Forms.TextBox SQLVALUEREPLACETO2;
        private System.Windows.Forms.Label SQLVALUEREPLACETO2_LABEL;
        private System.Windows.Forms.TextBox SQLVALUEREPLACEFROM2;
        private System.Windows.Forms.Label SQLVALUEREPLACEFROM2_LABEL;
        private System.Windows.Forms.Label SQLVALUEREPLACETO1_LABEL;
        private System.Windows.Forms.TextBox SQLVALUEREPLACETO1;
        private System.Windows.Forms.TextBox SQLVALUEREPLACEFROM1;
        private System.Windows.Forms.Label SQLVALUEREPLACEFROM1_LABEL;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.GroupBox groupBox13;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.TextBox SQLDATETIMEFORMAT;
        private System.Windows.Forms.Label SQLDATETIMEFORMAT_LABEL;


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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.CANSQLLOG = new System.Windows.Forms.CheckBox();
            this.DBPROVIDERTYPE = new System.Windows.Forms.ComboBox();
            this.DBCONNECTIONSTRING = new System.Windows.Forms.TextBox();
            this.DBPROVIDERTYPE_LABEL = new System.Windows.Forms.Label();
            this.DBCONNECTIONSTRING_LABEL = new System.Windows.Forms.Label();
            this.tabPage7 = new System.Windows.Forms.TabPage();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.label21 = new System.Windows.Forms.Label();
            this.CBLOGREPORTINGQUERIES = new System.Windows.Forms.CheckBox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.SQLVALUEREPLACETO3_LABEL = new System.Windows.Forms.Label();
            this.SQLVALUEREPLACEFROM3_LABEL = new System.Windows.Forms.Label();
            this.SQLVALUEREPLACETO3 = new System.Windows.Forms.TextBox();
            this.SQLVALUEREPLACEFROM3 = new System.Windows.Forms.TextBox();
            this.SQLVALUEREPLACETO2 = new System.Windows.Forms.TextBox();
            this.SQLVALUEREPLACETO2_LABEL = new System.Windows.Forms.Label();
            this.SQLVALUEREPLACEFROM2 = new System.Windows.Forms.TextBox();
            this.SQLVALUEREPLACEFROM2_LABEL = new System.Windows.Forms.Label();
            this.SQLVALUEREPLACETO1_LABEL = new System.Windows.Forms.Label();
            this.SQLVALUEREPLACETO1 = new System.Windows.Forms.TextBox();
            this.SQLVALUEREPLACEFROM1 = new System.Windows.Forms.TextBox();
            this.SQLVALUEREPLACEFROM1_LABEL = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.groupBox13 = new System.Windows.Forms.GroupBox();
            this.label20 = new System.Windows.Forms.Label();
            this.SQLDATETIMEFORMAT = new System.Windows.Forms.TextBox();
            this.SQLDATETIMEFORMAT_LABEL = new System.Windows.Forms.Label();
            this.tabControl3 = new System.Windows.Forms.TabControl();
            this.tabPage8 = new System.Windows.Forms.TabPage();
            this.SQLLOGRECEIVED = new System.Windows.Forms.TextBox();
            this.tabPage9 = new System.Windows.Forms.TabPage();
            this.SQLLOGOUTBOX = new System.Windows.Forms.TextBox();
            this.tabPage10 = new System.Windows.Forms.TabPage();
            this.SQLLOGSENT = new System.Windows.Forms.TextBox();
            this.tabPage11 = new System.Windows.Forms.TabPage();
            this.SQLLOGDELIVERED = new System.Windows.Forms.TextBox();
            this.tabPage12 = new System.Windows.Forms.TabPage();
            this.SQLLOGFAILED = new System.Windows.Forms.TextBox();
            this.tabControl2.SuspendLayout();
            this.tabPage6.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.tabPage7.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox14.SuspendLayout();
            this.groupBox13.SuspendLayout();
            this.tabControl3.SuspendLayout();
            this.tabPage8.SuspendLayout();
            this.tabPage9.SuspendLayout();
            this.tabPage10.SuspendLayout();
            this.tabPage11.SuspendLayout();
            this.tabPage12.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl2
            // 
            this.tabControl2.Controls.Add(this.tabPage6);
            this.tabControl2.Controls.Add(this.tabPage7);
            this.tabControl2.Controls.Add(this.tabPage1);
            this.tabControl2.Location = new System.Drawing.Point(5, 4);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(604, 354);
            this.tabControl2.TabIndex = 6;
            // 
            // tabPage6
            // 
            this.tabPage6.Controls.Add(this.groupBox11);
            this.tabPage6.Location = new System.Drawing.Point(4, 25);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage6.Size = new System.Drawing.Size(596, 325);
            this.tabPage6.TabIndex = 0;
            this.tabPage6.Text = "Database settings";
            this.tabPage6.UseVisualStyleBackColor = true;
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.CANSQLLOG);
            this.groupBox11.Controls.Add(this.DBPROVIDERTYPE);
            this.groupBox11.Controls.Add(this.DBCONNECTIONSTRING);
            this.groupBox11.Controls.Add(this.DBPROVIDERTYPE_LABEL);
            this.groupBox11.Controls.Add(this.DBCONNECTIONSTRING_LABEL);
            this.groupBox11.Location = new System.Drawing.Point(6, 5);
            this.groupBox11.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox11.Size = new System.Drawing.Size(584, 205);
            this.groupBox11.TabIndex = 1;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "Database connection";
            // 
            // CANSQLLOG
            // 
            this.CANSQLLOG.AutoSize = true;
            this.CANSQLLOG.Location = new System.Drawing.Point(10, 24);
            this.CANSQLLOG.Name = "CANSQLLOG";
            this.CANSQLLOG.Size = new System.Drawing.Size(167, 21);
            this.CANSQLLOG.TabIndex = 7;
            this.CANSQLLOG.Text = "Enable SQL reporting";
            this.CANSQLLOG.UseVisualStyleBackColor = true;
            // 
            // DBPROVIDERTYPE
            // 
            this.DBPROVIDERTYPE.FormattingEnabled = true;
            this.DBPROVIDERTYPE.Location = new System.Drawing.Point(189, 49);
            this.DBPROVIDERTYPE.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DBPROVIDERTYPE.Name = "DBPROVIDERTYPE";
            this.DBPROVIDERTYPE.Size = new System.Drawing.Size(161, 24);
            this.DBPROVIDERTYPE.TabIndex = 6;
            // 
            // DBCONNECTIONSTRING
            // 
            this.DBCONNECTIONSTRING.Location = new System.Drawing.Point(9, 94);
            this.DBCONNECTIONSTRING.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DBCONNECTIONSTRING.Multiline = true;
            this.DBCONNECTIONSTRING.Name = "DBCONNECTIONSTRING";
            this.DBCONNECTIONSTRING.Size = new System.Drawing.Size(563, 41);
            this.DBCONNECTIONSTRING.TabIndex = 4;
            // 
            // DBPROVIDERTYPE_LABEL
            // 
            this.DBPROVIDERTYPE_LABEL.AutoSize = true;
            this.DBPROVIDERTYPE_LABEL.Location = new System.Drawing.Point(6, 52);
            this.DBPROVIDERTYPE_LABEL.Name = "DBPROVIDERTYPE_LABEL";
            this.DBPROVIDERTYPE_LABEL.Size = new System.Drawing.Size(177, 17);
            this.DBPROVIDERTYPE_LABEL.TabIndex = 5;
            this.DBPROVIDERTYPE_LABEL.Text = "Database connection type:";
            // 
            // DBCONNECTIONSTRING_LABEL
            // 
            this.DBCONNECTIONSTRING_LABEL.AutoSize = true;
            this.DBCONNECTIONSTRING_LABEL.Location = new System.Drawing.Point(6, 75);
            this.DBCONNECTIONSTRING_LABEL.Name = "DBCONNECTIONSTRING_LABEL";
            this.DBCONNECTIONSTRING_LABEL.Size = new System.Drawing.Size(185, 17);
            this.DBCONNECTIONSTRING_LABEL.TabIndex = 3;
            this.DBCONNECTIONSTRING_LABEL.Text = "Database connection string:";
            // 
            // tabPage7
            // 
            this.tabPage7.Controls.Add(this.tabControl3);
            this.tabPage7.Location = new System.Drawing.Point(4, 25);
            this.tabPage7.Name = "tabPage7";
            this.tabPage7.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage7.Size = new System.Drawing.Size(596, 325);
            this.tabPage7.TabIndex = 1;
            this.tabPage7.Text = "SQL Templates";
            this.tabPage7.UseVisualStyleBackColor = true;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox10);
            this.tabPage1.Controls.Add(this.groupBox14);
            this.tabPage1.Controls.Add(this.groupBox13);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(604, 325);
            this.tabPage1.TabIndex = 2;
            this.tabPage1.Text = "Advanced";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.label21);
            this.groupBox10.Controls.Add(this.CBLOGREPORTINGQUERIES);
            this.groupBox10.Location = new System.Drawing.Point(11, 11);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(274, 160);
            this.groupBox10.TabIndex = 15;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "Logging";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(12, 28);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(254, 85);
            this.label21.TabIndex = 9;
            this.label21.Text = "If you enable this option, the SQL \r\ncommands executed during reporting\r\nwill be" +
    " written into the event log file. \r\nThe eventlog file is stored in the Ozeki \r" +
    "\nLogs directory.";
            // 
            // CBLOGREPORTINGQUERIES
            // 
            this.CBLOGREPORTINGQUERIES.AutoSize = true;
            this.CBLOGREPORTINGQUERIES.Location = new System.Drawing.Point(14, 125);
            this.CBLOGREPORTINGQUERIES.Name = "CBLOGREPORTINGQUERIES";
            this.CBLOGREPORTINGQUERIES.Size = new System.Drawing.Size(243, 21);
            this.CBLOGREPORTINGQUERIES.TabIndex = 8;
            this.CBLOGREPORTINGQUERIES.Text = "Log SQL commands into eventlog";
            this.CBLOGREPORTINGQUERIES.UseVisualStyleBackColor = true;
            // 
            // groupBox14
            // 
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACETO3_LABEL);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACEFROM3_LABEL);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACETO3);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACEFROM3);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACETO2);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACETO2_LABEL);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACEFROM2);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACEFROM2_LABEL);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACETO1_LABEL);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACETO1);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACEFROM1);
            this.groupBox14.Controls.Add(this.SQLVALUEREPLACEFROM1_LABEL);
            this.groupBox14.Controls.Add(this.label15);
            this.groupBox14.Location = new System.Drawing.Point(296, 11);
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.Size = new System.Drawing.Size(300, 160);
            this.groupBox14.TabIndex = 14;
            this.groupBox14.TabStop = false;
            this.groupBox14.Text = "Special characters";
            // 
            // SQLVALUEREPLACETO3_LABEL
            // 
            this.SQLVALUEREPLACETO3_LABEL.AutoSize = true;
            this.SQLVALUEREPLACETO3_LABEL.Location = new System.Drawing.Point(189, 129);
            this.SQLVALUEREPLACETO3_LABEL.Name = "SQLVALUEREPLACETO3_LABEL";
            this.SQLVALUEREPLACETO3_LABEL.Size = new System.Drawing.Size(36, 17);
            this.SQLVALUEREPLACETO3_LABEL.TabIndex = 39;
            this.SQLVALUEREPLACETO3_LABEL.Text = "with:";
            // 
            // SQLVALUEREPLACEFROM3_LABEL
            // 
            this.SQLVALUEREPLACEFROM3_LABEL.AutoSize = true;
            this.SQLVALUEREPLACEFROM3_LABEL.Location = new System.Drawing.Point(8, 129);
            this.SQLVALUEREPLACEFROM3_LABEL.Name = "SQLVALUEREPLACEFROM3_LABEL";
            this.SQLVALUEREPLACEFROM3_LABEL.Size = new System.Drawing.Size(128, 17);
            this.SQLVALUEREPLACEFROM3_LABEL.TabIndex = 38;
            this.SQLVALUEREPLACEFROM3_LABEL.Text = "Replace character:";
            // 
            // SQLVALUEREPLACETO3
            // 
            this.SQLVALUEREPLACETO3.Location = new System.Drawing.Point(231, 126);
            this.SQLVALUEREPLACETO3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACETO3.Name = "SQLVALUEREPLACETO3";
            this.SQLVALUEREPLACETO3.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACETO3.TabIndex = 37;
            // 
            // SQLVALUEREPLACEFROM3
            // 
            this.SQLVALUEREPLACEFROM3.Location = new System.Drawing.Point(142, 126);
            this.SQLVALUEREPLACEFROM3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACEFROM3.Name = "SQLVALUEREPLACEFROM3";
            this.SQLVALUEREPLACEFROM3.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACEFROM3.TabIndex = 36;
            // 
            // SQLVALUEREPLACETO2
            // 
            this.SQLVALUEREPLACETO2.Location = new System.Drawing.Point(231, 94);
            this.SQLVALUEREPLACETO2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACETO2.Name = "SQLVALUEREPLACETO2";
            this.SQLVALUEREPLACETO2.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACETO2.TabIndex = 35;
            // 
            // SQLVALUEREPLACETO2_LABEL
            // 
            this.SQLVALUEREPLACETO2_LABEL.AutoSize = true;
            this.SQLVALUEREPLACETO2_LABEL.Location = new System.Drawing.Point(189, 99);
            this.SQLVALUEREPLACETO2_LABEL.Name = "SQLVALUEREPLACETO2_LABEL";
            this.SQLVALUEREPLACETO2_LABEL.Size = new System.Drawing.Size(36, 17);
            this.SQLVALUEREPLACETO2_LABEL.TabIndex = 34;
            this.SQLVALUEREPLACETO2_LABEL.Text = "with:";
            // 
            // SQLVALUEREPLACEFROM2
            // 
            this.SQLVALUEREPLACEFROM2.Location = new System.Drawing.Point(142, 96);
            this.SQLVALUEREPLACEFROM2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACEFROM2.Name = "SQLVALUEREPLACEFROM2";
            this.SQLVALUEREPLACEFROM2.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACEFROM2.TabIndex = 33;
            // 
            // SQLVALUEREPLACEFROM2_LABEL
            // 
            this.SQLVALUEREPLACEFROM2_LABEL.AutoSize = true;
            this.SQLVALUEREPLACEFROM2_LABEL.Location = new System.Drawing.Point(8, 99);
            this.SQLVALUEREPLACEFROM2_LABEL.Name = "SQLVALUEREPLACEFROM2_LABEL";
            this.SQLVALUEREPLACEFROM2_LABEL.Size = new System.Drawing.Size(128, 17);
            this.SQLVALUEREPLACEFROM2_LABEL.TabIndex = 32;
            this.SQLVALUEREPLACEFROM2_LABEL.Text = "Replace character:";
            // 
            // SQLVALUEREPLACETO1_LABEL
            // 
            this.SQLVALUEREPLACETO1_LABEL.AutoSize = true;
            this.SQLVALUEREPLACETO1_LABEL.Location = new System.Drawing.Point(189, 71);
            this.SQLVALUEREPLACETO1_LABEL.Name = "SQLVALUEREPLACETO1_LABEL";
            this.SQLVALUEREPLACETO1_LABEL.Size = new System.Drawing.Size(36, 17);
            this.SQLVALUEREPLACETO1_LABEL.TabIndex = 31;
            this.SQLVALUEREPLACETO1_LABEL.Text = "with:";
            // 
            // SQLVALUEREPLACETO1
            // 
            this.SQLVALUEREPLACETO1.Location = new System.Drawing.Point(231, 68);
            this.SQLVALUEREPLACETO1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACETO1.Name = "SQLVALUEREPLACETO1";
            this.SQLVALUEREPLACETO1.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACETO1.TabIndex = 30;
            // 
            // SQLVALUEREPLACEFROM1
            // 
            this.SQLVALUEREPLACEFROM1.Location = new System.Drawing.Point(142, 68);
            this.SQLVALUEREPLACEFROM1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACEFROM1.Name = "SQLVALUEREPLACEFROM1";
            this.SQLVALUEREPLACEFROM1.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACEFROM1.TabIndex = 29;
            // 
            // SQLVALUEREPLACEFROM1_LABEL
            // 
            this.SQLVALUEREPLACEFROM1_LABEL.AutoSize = true;
            this.SQLVALUEREPLACEFROM1_LABEL.Location = new System.Drawing.Point(8, 71);
            this.SQLVALUEREPLACEFROM1_LABEL.Name = "SQLVALUEREPLACEFROM1_LABEL";
            this.SQLVALUEREPLACEFROM1_LABEL.Size = new System.Drawing.Size(128, 17);
            this.SQLVALUEREPLACEFROM1_LABEL.TabIndex = 28;
            this.SQLVALUEREPLACEFROM1_LABEL.Text = "Replace character:";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(8, 21);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(282, 34);
            this.label15.TabIndex = 27;
            this.label15.Text = "Prior to insert, prepare the message text to \r\nhandle special characters.";
            // 
            // groupBox13
            // 
            this.groupBox13.Controls.Add(this.label20);
            this.groupBox13.Controls.Add(this.SQLDATETIMEFORMAT);
            this.groupBox13.Controls.Add(this.SQLDATETIMEFORMAT_LABEL);
            this.groupBox13.Location = new System.Drawing.Point(11, 176);
            this.groupBox13.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox13.Name = "groupBox13";
            this.groupBox13.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox13.Size = new System.Drawing.Size(585, 100);
            this.groupBox13.TabIndex = 13;
            this.groupBox13.TabStop = false;
            this.groupBox13.Text = "Date format";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(11, 23);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(443, 34);
            this.label20.TabIndex = 5;
            this.label20.Text = "The timestamp values are formatted according to the specification on\r\nthe followi" +
    "ng URL: http://docs.sms-gateway.example/index.php?owpn=2227";
            // 
            // SQLDATETIMEFORMAT
            // 
            this.SQLDATETIMEFORMAT.Location = new System.Drawing.Point(144, 68);
            this.SQLDATETIMEFORMAT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLDATETIMEFORMAT.Name = "SQLDATETIMEFORMAT";
            this.SQLDATETIMEFORMAT.Size = new System.Drawing.Size(243, 22);
            this.SQLDATETIMEFORMAT.TabIndex = 4;
            // 
            // SQLDATETIMEFORMAT_LABEL
            // 
            this.SQLDATETIMEFORMAT_LABEL.AutoSize = true;
            this.SQLDATETIMEFORMAT_LABEL.Location = new System.Drawing.Point(13, 67);
            this.SQLDATETIMEFORMAT_LABEL.Name = "SQLDATETIMEFORMAT_LABEL";
            this.SQLDATETIMEFORMAT_LABEL.Size = new System.Drawing.Size(125, 17);
            this.SQLDATETIMEFORMAT_LABEL.TabIndex = 3;
            this.SQLDATETIMEFORMAT_LABEL.Text = "Date format string:";
            // 
            // tabControl3
            // 
            this.tabControl3.Controls.Add(this.tabPage8);
            this.tabControl3.Controls.Add(this.tabPage9);
            this.tabControl3.Controls.Add(this.tabPage10);
            this.tabControl3.Controls.Add(this.tabPage11);
            this.tabControl3.Controls.Add(this.tabPage12);
            this.tabControl3.Location = new System.Drawing.Point(6, 80);
            this.tabControl3.Name = "tabControl3";
            this.tabControl3.SelectedIndex = 0;
            this.tabControl3.Size = new System.Drawing.Size(585, 218);
            this.tabControl3.TabIndex = 3;
            // 
            // tabPage8
            // 
            this.tabPage8.Controls.Add(this.SQLLOGRECEIVED);
            this.tabPage8.Location = new System.Drawing.Point(4, 25);
            this.tabPage8.Name = "tabPage8";
            this.tabPage8.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage8.Size = new System.Drawing.Size(577, 189);
            this.tabPage8.TabIndex = 0;
            this.tabPage8.Text = "Received";
            this.tabPage8.UseVisualStyleBackColor = true;
            // 
            // SQLLOGRECEIVED
            // 
            this.SQLLOGRECEIVED.Location = new System.Drawing.Point(5, 6);
            this.SQLLOGRECEIVED.Multiline = true;
            this.SQLLOGRECEIVED.Name = "SQLLOGRECEIVED";
            this.SQLLOGRECEIVED.Size = new System.Drawing.Size(566, 124);
            this.SQLLOGRECEIVED.TabIndex = 3;
            // 
            // tabPage9
            // 
            this.tabPage9.Controls.Add(this.SQLLOGOUTBOX);
            this.tabPage9.Location = new System.Drawing.Point(4, 25);
            this.tabPage9.Name = "tabPage9";
            this.tabPage9.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage9.Size = new System.Drawing.Size(612, 136);
            this.tabPage9.TabIndex = 1;
            this.tabPage9.Text = "Accepted for delivery";
            this.tabPage9.UseVisualStyleBackColor = true;
            // 
            // SQLLOGOUTBOX
            // 
            this.SQLLOGOUTBOX.Location = new System.Drawing.Point(5, 6);
            this.SQLLOGOUTBOX.Multiline = true;
            this.SQLLOGOUTBOX.Name = "SQLLOGOUTBOX";
            this.SQLLOGOUTBOX.Size = new System.Drawing.Size(590, 116);
            this.SQLLOGOUTBOX.TabIndex = 9;
            // 
            // tabPage10
            // 
            this.tabPage10.Controls.Add(this.SQLLOGSENT);
            this.tabPage10.Location = new System.Drawing.Point(4, 25);
            this.tabPage10.Name = "tabPage10";
            this.tabPage10.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage10.Size = new System.Drawing.Size(612, 136);
            this.tabPage10.TabIndex = 2;
            this.tabPage10.Text = "Delivered to network";
            this.tabPage10.UseVisualStyleBackColor = true;
            // 
            // SQLLOGSENT
            // 
            this.SQLLOGSENT.Location = new System.Drawing.Point(6, 6);
            this.SQLLOGSENT.Multiline = true;
            this.SQLLOGSENT.Name = "SQLLOGSENT";
            this.SQLLOGSENT.Size = new System.Drawing.Size(590, 116);
            this.SQLLOGSENT.TabIndex = 5;
            // 
            // tabPage11
            // 
            this.tabPage11.Controls.Add(this.SQLLOGDELIVERED);
            this.tabPage11.Location = new System.Drawing.Point(4, 25);
            this.tabPage11.Name = "tabPage11";
            this.tabPage11.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage11.Size = new System.Drawing.Size(612, 136);
            this.tabPage11.TabIndex = 3;
            this.tabPage11.Text = "Delivered to handset";
            this.tabPage11.UseVisualStyleBackColor = true;
            // 
            // SQLLOGDELIVERED
            // 
            this.SQLLOGDELIVERED.Location = new System.Drawing.Point(5, 6);
            this.SQLLOGDELIVERED.Multiline = true;
            this.SQLLOGDELIVERED.Name = "SQLLOGDELIVERED";
            this.SQLLOGDELIVERED.Size = new System.Drawing.Size(590, 116);
            this.SQLLOGDELIVERED.TabIndex = 7;
            // 
            // tabPage12
            // 
            this.tabPage12.Controls.Add(this.SQLLOGFAILED);
            this.tabPage12.Location = new System.Drawing.Point(4, 25);
            this.tabPage12.Name = "tabPage12";
            this.tabPage12.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage12.Size = new System.Drawing.Size(577, 189);
            this.tabPage12.TabIndex = 4;
            this.tabPage12.Text = "Delivery error";
            this.tabPage12.UseVisualStyleBackColor = true;
            // 
            // SQLLOGFAILED
            // 
            this.SQLLOGFAILED.Location = new System.Drawing.Point(5, 6);
            this.SQLLOGFAILED.Multiline = true;
            this.SQLLOGFAILED.Name = "SQLLOGFAILED";
            this.SQLLOGFAILED.Size = new System.Drawing.Size(590, 116);
            this.SQLLOGFAILED.TabIndex = 8;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(652, 394);
            this.Controls.Add(this.tabControl2);
            this.Name = "Form1";
            this.Text = "Form1";
            this.tabControl2.ResumeLayout(false);
            this.tabPage6.ResumeLayout(false);
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.tabPage7.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.groupBox14.ResumeLayout(false);
            this.groupBox14.PerformLayout();
            this.groupBox13.ResumeLayout(false);
            this.groupBox13.PerformLayout();
            this.tabControl3.ResumeLayout(false);
            this.tabPage8.ResumeLayout(false);
            this.tabPage8.PerformLayout();
            this.tabPage9.ResumeLayout(false);
            this.tabPage9.PerformLayout();
            this.tabPage10.ResumeLayout(false);
            this.tabPage10.PerformLayout();
            this.tabPage11.ResumeLayout(false);
            this.tabPage11.PerformLayout();
            this.tabPage12.ResumeLayout(false);
            this.tabPage12.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
