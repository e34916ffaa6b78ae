/*
 * Defines a fixed-size settings dialog with OK and Cancel buttons over two tabs: one takes a
 * database connection type, a connection string and a date format, the other an SQL script file
 * path and three character replacement pairs. The constructor builds all controls through
 * InitializeComponent and fills several fields with editable defaults.
 */
using System.Windows.Forms;
namespace zalreTix {
    public class Form1 : Form {
        public Form1() {
            InitializeComponent();
        }
        /// <summary>
        /// Disposes the components container only on explicit disposal; the null check matters
        /// because nothing here assigns it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Layout is suspended on each container before children are added and resumed at the end,
        /// so positions are worked out once.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.bCancel = new System.Windows.Forms.Button();
            this.bOK = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.DateFormatString = new System.Windows.Forms.TextBox();
            this.DateFormatString_LABEL = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.DBConnectionType = new System.Windows.Forms.ComboBox();
            this.DBConnectionType_LABEL = new System.Windows.Forms.Label();
            this.DBConnectionString = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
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
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.SQLScriptFile_LABEL = new System.Windows.Forms.Label();
            this.SQLScriptFile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.SQLDATETIMEFORMAT = new System.Windows.Forms.TextBox();
            this.SQLDATETIMEFORMAT_LABEL = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.DATABASEPROVIDERTYPE = new System.Windows.Forms.ComboBox();
            this.DATABASEPROVIDERTYPE_LABEL = new System.Windows.Forms.Label();
            this.DATABASECONNECTIONSTRING = new System.Windows.Forms.TextBox();
            this.DATABASECONNECTIONSTRING_LABEL = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(462, 308);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(90, 26);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // bOK
            // 
            this.bOK.Location = new System.Drawing.Point(361, 308);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(93, 26);
            this.bOK.TabIndex = 3;
            this.bOK.Text = "Ok";
            this.bOK.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(5, 1);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(586, 301);
            this.tabControl1.TabIndex = 7;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox8);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(578, 272);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Connection information";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.label3);
            this.groupBox8.Controls.Add(this.DateFormatString);
            this.groupBox8.Controls.Add(this.DateFormatString_LABEL);
            this.groupBox8.Location = new System.Drawing.Point(9, 170);
            this.groupBox8.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox8.Size = new System.Drawing.Size(556, 95);
            this.groupBox8.TabIndex = 7;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Date format";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(502, 32);
            this.label3.TabIndex = 8;
            this.label3.Text = "Please specify the date format to be used in the SQL statements. \r\nFormating info" +
    "rmation is available at https://help.example/index.php?owpn=2227";
            // 
            // DateFormatString
            // 
            this.DateFormatString.Location = new System.Drawing.Point(142, 62);
            this.DateFormatString.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DateFormatString.Name = "DateFormatString";
            this.DateFormatString.Size = new System.Drawing.Size(187, 22);
            this.DateFormatString.TabIndex = 4;
            this.DateFormatString.Text = "yyyy-MM-dd HH:mm:ss";
            // 
            // DateFormatString_LABEL
            // 
            this.DateFormatString_LABEL.AutoSize = true;
            this.DateFormatString_LABEL.Location = new System.Drawing.Point(11, 64);
            this.DateFormatString_LABEL.Name = "DateFormatString_LABEL";
            this.DateFormatString_LABEL.Size = new System.Drawing.Size(115, 16);
            this.DateFormatString_LABEL.TabIndex = 3;
            this.DateFormatString_LABEL.Text = "Date format string:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.DBConnectionType);
            this.groupBox1.Controls.Add(this.DBConnectionType_LABEL);
            this.groupBox1.Controls.Add(this.DBConnectionString);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Location = new System.Drawing.Point(9, 2);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Size = new System.Drawing.Size(556, 166);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Connection";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(11, 17);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(489, 32);
            this.label5.TabIndex = 7;
            this.label5.Text = "Please specify the database connection string to connect to your databse. Check \r" +
    "\nthe following URL for examples: https://help.example/index.php?owpn=2171";
            // 
            // DBConnectionType
            // 
            this.DBConnectionType.FormattingEnabled = true;
            this.DBConnectionType.Items.AddRange(new object[] {
            "OleDB",
            "ODBC",
            "SQLServer",
            "Oracle"});
            this.DBConnectionType.Location = new System.Drawing.Point(163, 61);
            this.DBConnectionType.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DBConnectionType.Name = "DBConnectionType";
            this.DBConnectionType.Size = new System.Drawing.Size(161, 24);
            this.DBConnectionType.TabIndex = 6;
            this.DBConnectionType.Text = "OleDB";
            // 
            // DBConnectionType_LABEL
            // 
            this.DBConnectionType_LABEL.AutoSize = true;
            this.DBConnectionType_LABEL.Location = new System.Drawing.Point(12, 61);
            this.DBConnectionType_LABEL.Name = "DBConnectionType_LABEL";
            this.DBConnectionType_LABEL.Size = new System.Drawing.Size(142, 16);
            this.DBConnectionType_LABEL.TabIndex = 5;
            this.DBConnectionType_LABEL.Text = "Connection string type:";
            // 
            // DBConnectionString
            // 
            this.DBConnectionString.Location = new System.Drawing.Point(14, 104);
            this.DBConnectionString.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DBConnectionString.Multiline = true;
            this.DBConnectionString.Name = "DBConnectionString";
            this.DBConnectionString.Size = new System.Drawing.Size(528, 52);
            this.DBConnectionString.TabIndex = 4;
            this.DBConnectionString.Text = "Provider=SQLNCLI;Server=YourServer;Database=YourDatabase;UID=YourUsername;PWD=Yo" +
    "urPassword;";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 84);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(113, 16);
            this.label7.TabIndex = 3;
            this.label7.Text = "Connection string:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox3);
            this.tabPage2.Controls.Add(this.groupBox2);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(578, 275);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Autoreply script";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACETO3_LABEL);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACEFROM3_LABEL);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACETO3);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACEFROM3);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACETO2);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACETO2_LABEL);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACEFROM2);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACEFROM2_LABEL);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACETO1_LABEL);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACETO1);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACEFROM1);
            this.groupBox3.Controls.Add(this.SQLVALUEREPLACEFROM1_LABEL);
            this.groupBox3.Controls.Add(this.label15);
            this.groupBox3.Location = new System.Drawing.Point(6, 123);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(562, 136);
            this.groupBox3.TabIndex = 8;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Prepare incoming messages";
            // 
            // SQLVALUEREPLACETO3_LABEL
            // 
            this.SQLVALUEREPLACETO3_LABEL.AutoSize = true;
            this.SQLVALUEREPLACETO3_LABEL.Location = new System.Drawing.Point(193, 108);
            this.SQLVALUEREPLACETO3_LABEL.Name = "SQLVALUEREPLACETO3_LABEL";
            this.SQLVALUEREPLACETO3_LABEL.Size = new System.Drawing.Size(33, 16);
            this.SQLVALUEREPLACETO3_LABEL.TabIndex = 39;
            this.SQLVALUEREPLACETO3_LABEL.Text = "with:";
            // 
            // SQLVALUEREPLACEFROM3_LABEL
            // 
            this.SQLVALUEREPLACEFROM3_LABEL.AutoSize = true;
            this.SQLVALUEREPLACEFROM3_LABEL.Location = new System.Drawing.Point(12, 108);
            this.SQLVALUEREPLACEFROM3_LABEL.Name = "SQLVALUEREPLACEFROM3_LABEL";
            this.SQLVALUEREPLACEFROM3_LABEL.Size = new System.Drawing.Size(122, 16);
            this.SQLVALUEREPLACEFROM3_LABEL.TabIndex = 38;
            this.SQLVALUEREPLACEFROM3_LABEL.Text = "Replace character:";
            // 
            // SQLVALUEREPLACETO3
            // 
            this.SQLVALUEREPLACETO3.Location = new System.Drawing.Point(235, 105);
            this.SQLVALUEREPLACETO3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACETO3.Name = "SQLVALUEREPLACETO3";
            this.SQLVALUEREPLACETO3.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACETO3.TabIndex = 37;
            this.SQLVALUEREPLACETO3.Text = "\\\\";
            // 
            // SQLVALUEREPLACEFROM3
            // 
            this.SQLVALUEREPLACEFROM3.Location = new System.Drawing.Point(146, 105);
            this.SQLVALUEREPLACEFROM3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACEFROM3.Name = "SQLVALUEREPLACEFROM3";
            this.SQLVALUEREPLACEFROM3.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACEFROM3.TabIndex = 36;
            this.SQLVALUEREPLACEFROM3.Text = "\\";
            // 
            // SQLVALUEREPLACETO2
            // 
            this.SQLVALUEREPLACETO2.Location = new System.Drawing.Point(235, 73);
            this.SQLVALUEREPLACETO2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACETO2.Name = "SQLVALUEREPLACETO2";
            this.SQLVALUEREPLACETO2.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACETO2.TabIndex = 35;
            this.SQLVALUEREPLACETO2.Text = "\"\"";
            // 
            // SQLVALUEREPLACETO2_LABEL
            // 
            this.SQLVALUEREPLACETO2_LABEL.AutoSize = true;
            this.SQLVALUEREPLACETO2_LABEL.Location = new System.Drawing.Point(193, 78);
            this.SQLVALUEREPLACETO2_LABEL.Name = "SQLVALUEREPLACETO2_LABEL";
            this.SQLVALUEREPLACETO2_LABEL.Size = new System.Drawing.Size(33, 16);
            this.SQLVALUEREPLACETO2_LABEL.TabIndex = 34;
            this.SQLVALUEREPLACETO2_LABEL.Text = "with:";
            // 
            // SQLVALUEREPLACEFROM2
            // 
            this.SQLVALUEREPLACEFROM2.Location = new System.Drawing.Point(146, 75);
            this.SQLVALUEREPLACEFROM2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACEFROM2.Name = "SQLVALUEREPLACEFROM2";
            this.SQLVALUEREPLACEFROM2.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACEFROM2.TabIndex = 33;
            this.SQLVALUEREPLACEFROM2.Text = "\"";
            // 
            // SQLVALUEREPLACEFROM2_LABEL
            // 
            this.SQLVALUEREPLACEFROM2_LABEL.AutoSize = true;
            this.SQLVALUEREPLACEFROM2_LABEL.Location = new System.Drawing.Point(12, 78);
            this.SQLVALUEREPLACEFROM2_LABEL.Name = "SQLVALUEREPLACEFROM2_LABEL";
            this.SQLVALUEREPLACEFROM2_LABEL.Size = new System.Drawing.Size(122, 16);
            this.SQLVALUEREPLACEFROM2_LABEL.TabIndex = 32;
            this.SQLVALUEREPLACEFROM2_LABEL.Text = "Replace character:";
            // 
            // SQLVALUEREPLACETO1_LABEL
            // 
            this.SQLVALUEREPLACETO1_LABEL.AutoSize = true;
            this.SQLVALUEREPLACETO1_LABEL.Location = new System.Drawing.Point(193, 50);
            this.SQLVALUEREPLACETO1_LABEL.Name = "SQLVALUEREPLACETO1_LABEL";
            this.SQLVALUEREPLACETO1_LABEL.Size = new System.Drawing.Size(33, 16);
            this.SQLVALUEREPLACETO1_LABEL.TabIndex = 31;
            this.SQLVALUEREPLACETO1_LABEL.Text = "with:";
            // 
            // SQLVALUEREPLACETO1
            // 
            this.SQLVALUEREPLACETO1.Location = new System.Drawing.Point(235, 47);
            this.SQLVALUEREPLACETO1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACETO1.Name = "SQLVALUEREPLACETO1";
            this.SQLVALUEREPLACETO1.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACETO1.TabIndex = 30;
            this.SQLVALUEREPLACETO1.Text = "\'\'";
            // 
            // SQLVALUEREPLACEFROM1
            // 
            this.SQLVALUEREPLACEFROM1.Location = new System.Drawing.Point(146, 47);
            this.SQLVALUEREPLACEFROM1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLVALUEREPLACEFROM1.Name = "SQLVALUEREPLACEFROM1";
            this.SQLVALUEREPLACEFROM1.Size = new System.Drawing.Size(41, 22);
            this.SQLVALUEREPLACEFROM1.TabIndex = 29;
            this.SQLVALUEREPLACEFROM1.Text = "\'";
            // 
            // SQLVALUEREPLACEFROM1_LABEL
            // 
            this.SQLVALUEREPLACEFROM1_LABEL.AutoSize = true;
            this.SQLVALUEREPLACEFROM1_LABEL.Location = new System.Drawing.Point(12, 50);
            this.SQLVALUEREPLACEFROM1_LABEL.Name = "SQLVALUEREPLACEFROM1_LABEL";
            this.SQLVALUEREPLACEFROM1_LABEL.Size = new System.Drawing.Size(122, 16);
            this.SQLVALUEREPLACEFROM1_LABEL.TabIndex = 28;
            this.SQLVALUEREPLACEFROM1_LABEL.Text = "Replace character:";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(5, 22);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(365, 16);
            this.label15.TabIndex = 27;
            this.label15.Text = "Sepcify the replacement rules used to prepare the SQL data.";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.SQLScriptFile_LABEL);
            this.groupBox2.Controls.Add(this.SQLScriptFile);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(6, 5);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(562, 112);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Autoreply SQL script";
            // 
            // SQLScriptFile_LABEL
            // 
            this.SQLScriptFile_LABEL.AutoSize = true;
            this.SQLScriptFile_LABEL.Location = new System.Drawing.Point(5, 52);
            this.SQLScriptFile_LABEL.Name = "SQLScriptFile_LABEL";
            this.SQLScriptFile_LABEL.Size = new System.Drawing.Size(92, 16);
            this.SQLScriptFile_LABEL.TabIndex = 2;
            this.SQLScriptFile_LABEL.Text = "SQL script file:";
            // 
            // SQLScriptFile
            // 
            this.SQLScriptFile.Location = new System.Drawing.Point(8, 74);
            this.SQLScriptFile.Name = "SQLScriptFile";
            this.SQLScriptFile.Size = new System.Drawing.Size(515, 22);
            this.SQLScriptFile.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(516, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "The following file contains the SQL script to be executed when a message is recei" +
    "ved. \r\n";
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(11, 18);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(452, 34);
            this.label26.TabIndex = 8;
            this.label26.Text = "Please specify the date format string used to create the date value for \r\nthe SQL" +
    " statements.";
            // 
            // SQLDATETIMEFORMAT
            // 
            this.SQLDATETIMEFORMAT.Location = new System.Drawing.Point(142, 65);
            this.SQLDATETIMEFORMAT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SQLDATETIMEFORMAT.Name = "SQLDATETIMEFORMAT";
            this.SQLDATETIMEFORMAT.Size = new System.Drawing.Size(187, 20);
            this.SQLDATETIMEFORMAT.TabIndex = 4;
            // 
            // SQLDATETIMEFORMAT_LABEL
            // 
            this.SQLDATETIMEFORMAT_LABEL.AutoSize = true;
            this.SQLDATETIMEFORMAT_LABEL.Location = new System.Drawing.Point(11, 70);
            this.SQLDATETIMEFORMAT_LABEL.Name = "SQLDATETIMEFORMAT_LABEL";
            this.SQLDATETIMEFORMAT_LABEL.Size = new System.Drawing.Size(125, 17);
            this.SQLDATETIMEFORMAT_LABEL.TabIndex = 3;
            this.SQLDATETIMEFORMAT_LABEL.Text = "Date format string:";
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(11, 20);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(537, 68);
            this.label25.TabIndex = 7;
            this.label25.Text = resources.GetString("label25.Text");
            // 
            // DATABASEPROVIDERTYPE
            // 
            this.DATABASEPROVIDERTYPE.FormattingEnabled = true;
            this.DATABASEPROVIDERTYPE.Location = new System.Drawing.Point(170, 100);
            this.DATABASEPROVIDERTYPE.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DATABASEPROVIDERTYPE.Name = "DATABASEPROVIDERTYPE";
            this.DATABASEPROVIDERTYPE.Size = new System.Drawing.Size(161, 21);
            this.DATABASEPROVIDERTYPE.TabIndex = 6;
            // 
            // DATABASEPROVIDERTYPE_LABEL
            // 
            this.DATABASEPROVIDERTYPE_LABEL.AutoSize = true;
            this.DATABASEPROVIDERTYPE_LABEL.Location = new System.Drawing.Point(11, 103);
            this.DATABASEPROVIDERTYPE_LABEL.Name = "DATABASEPROVIDERTYPE_LABEL";
            this.DATABASEPROVIDERTYPE_LABEL.Size = new System.Drawing.Size(153, 17);
            this.DATABASEPROVIDERTYPE_LABEL.TabIndex = 5;
            this.DATABASEPROVIDERTYPE_LABEL.Text = "Connection string type:";
            // 
            // DATABASECONNECTIONSTRING
            // 
            this.DATABASECONNECTIONSTRING.Location = new System.Drawing.Point(13, 149);
            this.DATABASECONNECTIONSTRING.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DATABASECONNECTIONSTRING.Multiline = true;
            this.DATABASECONNECTIONSTRING.Name = "DATABASECONNECTIONSTRING";
            this.DATABASECONNECTIONSTRING.Size = new System.Drawing.Size(577, 77);
            this.DATABASECONNECTIONSTRING.TabIndex = 4;
            // 
            // DATABASECONNECTIONSTRING_LABEL
            // 
            this.DATABASECONNECTIONSTRING_LABEL.AutoSize = true;
            this.DATABASECONNECTIONSTRING_LABEL.Location = new System.Drawing.Point(11, 129);
            this.DATABASECONNECTIONSTRING_LABEL.Name = "DATABASECONNECTIONSTRING_LABEL";
            this.DATABASECONNECTIONSTRING_LABEL.Size = new System.Drawing.Size(122, 17);
            this.DATABASECONNECTIONSTRING_LABEL.TabIndex = 3;
            this.DATABASECONNECTIONSTRING_LABEL.Text = "Connection string:";
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(598, 340);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOK);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Name = "Form1";
            this.Text = "Database connection";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }
        private System.ComponentModel.IContainer components;
        private Button bCancel;
        private Button bOK;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private GroupBox groupBox8;
        private Label label3;
        private TextBox DateFormatString;
        private Label DateFormatString_LABEL;
        private GroupBox groupBox1;
        private Label label5;
        private ComboBox DBConnectionType;
        private Label DBConnectionType_LABEL;
        private TextBox DBConnectionString;
        private Label label7;
        private TabPage tabPage2;
        private GroupBox groupBox2;
        private Label SQLScriptFile_LABEL;
        private TextBox SQLScriptFile;
        private Label label1;
        private Label label26;
        private TextBox SQLDATETIMEFORMAT;
        private Label SQLDATETIMEFORMAT_LABEL;
        private Label label25;
        private ComboBox DATABASEPROVIDERTYPE;
        private Label DATABASEPROVIDERTYPE_LABEL;
        private TextBox DATABASECONNECTIONSTRING;
        private Label DATABASECONNECTIONSTRING_LABEL;
        /// <summary>
        /// Holds three replace/with pairs whose defaults double a single quote, a double quote and
        /// a backslash.
        /// </summary>
        private GroupBox groupBox3;
        private Label SQLVALUEREPLACETO3_LABEL;
        private Label SQLVALUEREPLACEFROM3_LABEL;
        private TextBox SQLVALUEREPLACETO3;
        private TextBox SQLVALUEREPLACEFROM3;
        private TextBox SQLVALUEREPLACETO2;
        private Label SQLVALUEREPLACETO2_LABEL;
        private TextBox SQLVALUEREPLACEFROM2;
        private Label SQLVALUEREPLACEFROM2_LABEL;
        private Label SQLVALUEREPLACETO1_LABEL;
        private TextBox SQLVALUEREPLACETO1;
        private TextBox SQLVALUEREPLACEFROM1;
        private Label SQLVALUEREPLACEFROM1_LABEL;
        private Label label15;
    }
}
