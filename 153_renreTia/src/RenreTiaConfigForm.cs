/*
 * A Windows Forms dialog that lays out connection settings on three tabs: HTTP settings (provider
 * and callback URLs, account, key, GET or POST), Advanced (HTTP authentication, proxy, client
 * certificate) and Logging (message and low-level logging, directory, size limit, rotation count,
 * zip). An auto-connect checkbox and OK and Cancel buttons sit below the tabs. The class builds
 * its controls in the constructor and releases them on dispose.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace renreTia
{
	/// <summary>
	/// Each control field stays null until the constructor has run InitializeComponent.
	/// </summary>
	public class RenreTiaConfigForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.GroupBox groupBox4;
		/// <summary>
		/// The log directory box is read-only, so users cannot type a path into it.
		/// </summary>
		private System.Windows.Forms.TextBox LOGDIRECTORY;
		private System.Windows.Forms.Label LOGDIRECTORY_LABEL;
		private System.Windows.Forms.TextBox LOGHISTORYCOUNT;
		private System.Windows.Forms.Label LOGMAXFILESIZE_LABEL;
		private System.Windows.Forms.Label LOGHISTORYCOUNT_LABEL;
		private System.Windows.Forms.Label label11;
		/// <summary>
		/// The maximum size is entered in kB, as the label11 text beside it shows; it is a plain
		/// text box with no numeric check here.
		/// </summary>
		private System.Windows.Forms.TextBox LOGMAXFILESIZE;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.CheckBox LOGMESSAGES;
		private System.Windows.Forms.CheckBox LOGCOMMUNICATION;
		private System.Windows.Forms.CheckBox AUTOCONNECT;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.Button bOk;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox cbCert;
		private System.Windows.Forms.Label tbCertPass_LABEL;
		private System.Windows.Forms.Label tbCertFile_LABEL;
		private System.Windows.Forms.TextBox tbCertPass;
		private System.Windows.Forms.TextBox tbCertFile;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.TextBox tbAuthUsername;
		private System.Windows.Forms.Label tbAuthUsername_LABEL;
		private System.Windows.Forms.Label cbAuthMethod_LABEL;
		private System.Windows.Forms.CheckBox cbAuth;
		private GroupBox groupBox5;
		private TextBox textBox1;
		private TextBox textBox2;
		private Label label7;
		private Label label8;
		private CheckBox checkBox1;
        private Label tbAuthPassword_LABEL;
		/// <summary>
		/// InitializeComponent never assigns this, so it stays null and Dispose relies on its null
		/// check.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.TextBox thProxyPassword;
        private System.Windows.Forms.Label thProxyPassword_LABEL;
        private System.Windows.Forms.TextBox tbProxyUsername;
        private System.Windows.Forms.TextBox tbProxyHost;
        private System.Windows.Forms.Label tbProxyUsername_LABEL;
        private System.Windows.Forms.Label tbProxyHost_LABEL;
        private System.Windows.Forms.CheckBox cbProxy;
        /// <summary>
        /// The combo box starts with the text "None" and gets no items here.
        /// </summary>
        private System.Windows.Forms.ComboBox cbAuthMethod;
        private System.Windows.Forms.TextBox tbAuthPassword;
        private CheckBox ZipRotatedFiles;
        private GroupBox groupBox1;
        private Label tbProviderUrl_LABEL;
        private Label tbCallbackUrl_LABEL;
        private Label tbAccount_LABEL;
        private Label tbKey_LABEL;
        private TextBox tbProviderUrl;
        private TextBox tbCallbackUrl;
        private TextBox tbAccount;
        private TextBox tbKey;
        /// <summary>
        /// Each radio button's Tag holds "Get" or "Post", which differs in case from its display
        /// text.
        /// </summary>
        private RadioButton rbGet;
        private RadioButton rbPost;
        private GroupBox GBREQUESTMETHOD;

		#region Constructors

		/// <summary>
		/// InitializeComponent must run first, or every control field stays null.
		/// </summary>
		public RenreTiaConfigForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		#endregion

		#region Disposer

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit Dispose call, not from the
			// finalizer.
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// The base call always runs, so the form's own controls and window handle are released
			// either way.
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.GBREQUESTMETHOD = new System.Windows.Forms.GroupBox();
            this.rbPost = new System.Windows.Forms.RadioButton();
            this.rbGet = new System.Windows.Forms.RadioButton();
            this.tbKey = new System.Windows.Forms.TextBox();
            this.tbAccount = new System.Windows.Forms.TextBox();
            this.tbCallbackUrl = new System.Windows.Forms.TextBox();
            this.tbProviderUrl = new System.Windows.Forms.TextBox();
            this.tbKey_LABEL = new System.Windows.Forms.Label();
            this.tbAccount_LABEL = new System.Windows.Forms.Label();
            this.tbCallbackUrl_LABEL = new System.Windows.Forms.Label();
            this.tbProviderUrl_LABEL = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.thProxyPassword = new System.Windows.Forms.TextBox();
            this.thProxyPassword_LABEL = new System.Windows.Forms.Label();
            this.tbProxyUsername = new System.Windows.Forms.TextBox();
            this.tbProxyHost = new System.Windows.Forms.TextBox();
            this.tbProxyUsername_LABEL = new System.Windows.Forms.Label();
            this.tbProxyHost_LABEL = new System.Windows.Forms.Label();
            this.cbProxy = new System.Windows.Forms.CheckBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.cbAuthMethod = new System.Windows.Forms.ComboBox();
            this.tbAuthPassword = new System.Windows.Forms.TextBox();
            this.tbAuthPassword_LABEL = new System.Windows.Forms.Label();
            this.tbAuthUsername = new System.Windows.Forms.TextBox();
            this.tbAuthUsername_LABEL = new System.Windows.Forms.Label();
            this.cbAuthMethod_LABEL = new System.Windows.Forms.Label();
            this.cbAuth = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tbCertPass = new System.Windows.Forms.TextBox();
            this.tbCertFile = new System.Windows.Forms.TextBox();
            this.tbCertPass_LABEL = new System.Windows.Forms.Label();
            this.tbCertFile_LABEL = new System.Windows.Forms.Label();
            this.cbCert = new System.Windows.Forms.CheckBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.ZipRotatedFiles = new System.Windows.Forms.CheckBox();
            this.LOGDIRECTORY = new System.Windows.Forms.TextBox();
            this.LOGDIRECTORY_LABEL = new System.Windows.Forms.Label();
            this.LOGHISTORYCOUNT = new System.Windows.Forms.TextBox();
            this.LOGMAXFILESIZE_LABEL = new System.Windows.Forms.Label();
            this.LOGHISTORYCOUNT_LABEL = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.LOGMAXFILESIZE = new System.Windows.Forms.TextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.LOGMESSAGES = new System.Windows.Forms.CheckBox();
            this.LOGCOMMUNICATION = new System.Windows.Forms.CheckBox();
            this.AUTOCONNECT = new System.Windows.Forms.CheckBox();
            this.bCancel = new System.Windows.Forms.Button();
            this.bOk = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.GBREQUESTMETHOD.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(635, 366);
            this.tabControl.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPage1.Size = new System.Drawing.Size(627, 337);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "HTTP settings";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.GBREQUESTMETHOD);
            this.groupBox1.Controls.Add(this.tbKey);
            this.groupBox1.Controls.Add(this.tbAccount);
            this.groupBox1.Controls.Add(this.tbCallbackUrl);
            this.groupBox1.Controls.Add(this.tbProviderUrl);
            this.groupBox1.Controls.Add(this.tbKey_LABEL);
            this.groupBox1.Controls.Add(this.tbAccount_LABEL);
            this.groupBox1.Controls.Add(this.tbCallbackUrl_LABEL);
            this.groupBox1.Controls.Add(this.tbProviderUrl_LABEL);
            this.groupBox1.Location = new System.Drawing.Point(12, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(600, 317);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "General";
            // 
            // GBREQUESTMETHOD
            // 
            this.GBREQUESTMETHOD.Controls.Add(this.rbPost);
            this.GBREQUESTMETHOD.Controls.Add(this.rbGet);
            this.GBREQUESTMETHOD.Location = new System.Drawing.Point(81, 170);
            this.GBREQUESTMETHOD.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.GBREQUESTMETHOD.Name = "GBREQUESTMETHOD";
            this.GBREQUESTMETHOD.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.GBREQUESTMETHOD.Size = new System.Drawing.Size(165, 92);
            this.GBREQUESTMETHOD.TabIndex = 19;
            this.GBREQUESTMETHOD.TabStop = false;
            this.GBREQUESTMETHOD.Text = "HTTP Request method";
            // 
            // rbPost
            // 
            this.rbPost.AutoSize = true;
            this.rbPost.Location = new System.Drawing.Point(8, 51);
            this.rbPost.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.rbPost.Name = "rbPost";
            this.rbPost.Size = new System.Drawing.Size(63, 20);
            this.rbPost.TabIndex = 3;
            this.rbPost.TabStop = true;
            this.rbPost.Tag = "Post";
            this.rbPost.Text = "POST";
            this.rbPost.UseVisualStyleBackColor = true;
            // 
            // rbGet
            // 
            this.rbGet.AutoSize = true;
            this.rbGet.Location = new System.Drawing.Point(8, 23);
            this.rbGet.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.rbGet.Name = "rbGet";
            this.rbGet.Size = new System.Drawing.Size(54, 20);
            this.rbGet.TabIndex = 2;
            this.rbGet.TabStop = true;
            this.rbGet.Tag = "Get";
            this.rbGet.Text = "GET";
            this.rbGet.UseVisualStyleBackColor = true;
            // 
            // tbKey
            // 
            this.tbKey.Location = new System.Drawing.Point(81, 140);
            this.tbKey.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbKey.Name = "tbKey";
            this.tbKey.Size = new System.Drawing.Size(362, 22);
            this.tbKey.TabIndex = 18;
            // 
            // tbAccount
            // 
            this.tbAccount.Location = new System.Drawing.Point(81, 110);
            this.tbAccount.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbAccount.Name = "tbAccount";
            this.tbAccount.Size = new System.Drawing.Size(362, 22);
            this.tbAccount.TabIndex = 17;
            // 
            // tbCallbackUrl
            // 
            this.tbCallbackUrl.Location = new System.Drawing.Point(81, 78);
            this.tbCallbackUrl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbCallbackUrl.Name = "tbCallbackUrl";
            this.tbCallbackUrl.Size = new System.Drawing.Size(362, 22);
            this.tbCallbackUrl.TabIndex = 16;
            this.tbCallbackUrl.Text = "http://+:8080/EggCallback/";
            // 
            // tbProviderUrl
            // 
            this.tbProviderUrl.Location = new System.Drawing.Point(81, 46);
            this.tbProviderUrl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbProviderUrl.Name = "tbProviderUrl";
            this.tbProviderUrl.Size = new System.Drawing.Size(362, 22);
            this.tbProviderUrl.TabIndex = 15;
            this.tbProviderUrl.Text = "http://www.egg.ph/api/client.php";
            // 
            // tbKey_LABEL
            // 
            this.tbKey_LABEL.AutoSize = true;
            this.tbKey_LABEL.Location = new System.Drawing.Point(13, 145);
            this.tbKey_LABEL.Name = "tbKey_LABEL";
            this.tbKey_LABEL.Size = new System.Drawing.Size(34, 16);
            this.tbKey_LABEL.TabIndex = 14;
            this.tbKey_LABEL.Text = "Key:";
            // 
            // tbAccount_LABEL
            // 
            this.tbAccount_LABEL.AutoSize = true;
            this.tbAccount_LABEL.Location = new System.Drawing.Point(13, 113);
            this.tbAccount_LABEL.Name = "tbAccount_LABEL";
            this.tbAccount_LABEL.Size = new System.Drawing.Size(59, 16);
            this.tbAccount_LABEL.TabIndex = 13;
            this.tbAccount_LABEL.Text = "Account:";
            // 
            // tbCallbackUrl_LABEL
            // 
            this.tbCallbackUrl_LABEL.AutoSize = true;
            this.tbCallbackUrl_LABEL.Location = new System.Drawing.Point(13, 81);
            this.tbCallbackUrl_LABEL.Name = "tbCallbackUrl_LABEL";
            this.tbCallbackUrl_LABEL.Size = new System.Drawing.Size(64, 16);
            this.tbCallbackUrl_LABEL.TabIndex = 12;
            this.tbCallbackUrl_LABEL.Text = "Callback:";
            // 
            // tbProviderUrl_LABEL
            // 
            this.tbProviderUrl_LABEL.AutoSize = true;
            this.tbProviderUrl_LABEL.Location = new System.Drawing.Point(13, 49);
            this.tbProviderUrl_LABEL.Name = "tbProviderUrl_LABEL";
            this.tbProviderUrl_LABEL.Size = new System.Drawing.Size(62, 16);
            this.tbProviderUrl_LABEL.TabIndex = 11;
            this.tbProviderUrl_LABEL.Text = "Provider:";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.groupBox7);
            this.tabPage3.Controls.Add(this.groupBox6);
            this.tabPage3.Controls.Add(this.groupBox2);
            this.tabPage3.Location = new System.Drawing.Point(4, 25);
            this.tabPage3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPage3.Size = new System.Drawing.Size(627, 337);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Advanced";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.thProxyPassword);
            this.groupBox7.Controls.Add(this.thProxyPassword_LABEL);
            this.groupBox7.Controls.Add(this.tbProxyUsername);
            this.groupBox7.Controls.Add(this.tbProxyHost);
            this.groupBox7.Controls.Add(this.tbProxyUsername_LABEL);
            this.groupBox7.Controls.Add(this.tbProxyHost_LABEL);
            this.groupBox7.Controls.Add(this.cbProxy);
            this.groupBox7.Location = new System.Drawing.Point(12, 97);
            this.groupBox7.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox7.Size = new System.Drawing.Size(600, 98);
            this.groupBox7.TabIndex = 2;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "HTTP proxy";
            // 
            // thProxyPassword
            // 
            this.thProxyPassword.Location = new System.Drawing.Point(414, 54);
            this.thProxyPassword.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.thProxyPassword.Name = "thProxyPassword";
            this.thProxyPassword.Size = new System.Drawing.Size(167, 22);
            this.thProxyPassword.TabIndex = 7;
            // 
            // thProxyPassword_LABEL
            // 
            this.thProxyPassword_LABEL.AutoSize = true;
            this.thProxyPassword_LABEL.Location = new System.Drawing.Point(301, 58);
            this.thProxyPassword_LABEL.Name = "thProxyPassword_LABEL";
            this.thProxyPassword_LABEL.Size = new System.Drawing.Size(107, 16);
            this.thProxyPassword_LABEL.TabIndex = 5;
            this.thProxyPassword_LABEL.Text = "Proxy password:";
            // 
            // tbProxyUsername
            // 
            this.tbProxyUsername.Location = new System.Drawing.Point(122, 54);
            this.tbProxyUsername.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbProxyUsername.Name = "tbProxyUsername";
            this.tbProxyUsername.Size = new System.Drawing.Size(167, 22);
            this.tbProxyUsername.TabIndex = 4;
            // 
            // tbProxyHost
            // 
            this.tbProxyHost.Location = new System.Drawing.Point(244, 24);
            this.tbProxyHost.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbProxyHost.Name = "tbProxyHost";
            this.tbProxyHost.Size = new System.Drawing.Size(305, 22);
            this.tbProxyHost.TabIndex = 3;
            // 
            // tbProxyUsername_LABEL
            // 
            this.tbProxyUsername_LABEL.AutoSize = true;
            this.tbProxyUsername_LABEL.Location = new System.Drawing.Point(8, 55);
            this.tbProxyUsername_LABEL.Name = "tbProxyUsername_LABEL";
            this.tbProxyUsername_LABEL.Size = new System.Drawing.Size(108, 16);
            this.tbProxyUsername_LABEL.TabIndex = 2;
            this.tbProxyUsername_LABEL.Text = "Proxy username:";
            // 
            // tbProxyHost_LABEL
            // 
            this.tbProxyHost_LABEL.AutoSize = true;
            this.tbProxyHost_LABEL.Location = new System.Drawing.Point(165, 27);
            this.tbProxyHost_LABEL.Name = "tbProxyHost_LABEL";
            this.tbProxyHost_LABEL.Size = new System.Drawing.Size(73, 16);
            this.tbProxyHost_LABEL.TabIndex = 1;
            this.tbProxyHost_LABEL.Text = "Proxy host:";
            // 
            // cbProxy
            // 
            this.cbProxy.AutoSize = true;
            this.cbProxy.Location = new System.Drawing.Point(11, 23);
            this.cbProxy.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cbProxy.Name = "cbProxy";
            this.cbProxy.Size = new System.Drawing.Size(128, 20);
            this.cbProxy.TabIndex = 0;
            this.cbProxy.Text = "Use HTTP proxy";
            this.cbProxy.UseVisualStyleBackColor = true;
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.cbAuthMethod);
            this.groupBox6.Controls.Add(this.tbAuthPassword);
            this.groupBox6.Controls.Add(this.tbAuthPassword_LABEL);
            this.groupBox6.Controls.Add(this.tbAuthUsername);
            this.groupBox6.Controls.Add(this.tbAuthUsername_LABEL);
            this.groupBox6.Controls.Add(this.cbAuthMethod_LABEL);
            this.groupBox6.Controls.Add(this.cbAuth);
            this.groupBox6.Location = new System.Drawing.Point(12, 5);
            this.groupBox6.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox6.Size = new System.Drawing.Size(600, 84);
            this.groupBox6.TabIndex = 1;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "HTTP authentication";
            // 
            // cbAuthMethod
            // 
            this.cbAuthMethod.FormattingEnabled = true;
            this.cbAuthMethod.Location = new System.Drawing.Point(341, 21);
            this.cbAuthMethod.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cbAuthMethod.Name = "cbAuthMethod";
            this.cbAuthMethod.Size = new System.Drawing.Size(167, 24);
            this.cbAuthMethod.TabIndex = 8;
            this.cbAuthMethod.Text = "None";
            // 
            // tbAuthPassword
            // 
            this.tbAuthPassword.Location = new System.Drawing.Point(414, 53);
            this.tbAuthPassword.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbAuthPassword.Name = "tbAuthPassword";
            this.tbAuthPassword.Size = new System.Drawing.Size(167, 22);
            this.tbAuthPassword.TabIndex = 7;
            // 
            // tbAuthPassword_LABEL
            // 
            this.tbAuthPassword_LABEL.AutoSize = true;
            this.tbAuthPassword_LABEL.Location = new System.Drawing.Point(298, 55);
            this.tbAuthPassword_LABEL.Name = "tbAuthPassword_LABEL";
            this.tbAuthPassword_LABEL.Size = new System.Drawing.Size(110, 16);
            this.tbAuthPassword_LABEL.TabIndex = 5;
            this.tbAuthPassword_LABEL.Text = "HTTP password:";
            // 
            // tbAuthUsername
            // 
            this.tbAuthUsername.Location = new System.Drawing.Point(125, 52);
            this.tbAuthUsername.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbAuthUsername.Name = "tbAuthUsername";
            this.tbAuthUsername.Size = new System.Drawing.Size(167, 22);
            this.tbAuthUsername.TabIndex = 4;
            // 
            // tbAuthUsername_LABEL
            // 
            this.tbAuthUsername_LABEL.AutoSize = true;
            this.tbAuthUsername_LABEL.Location = new System.Drawing.Point(8, 55);
            this.tbAuthUsername_LABEL.Name = "tbAuthUsername_LABEL";
            this.tbAuthUsername_LABEL.Size = new System.Drawing.Size(111, 16);
            this.tbAuthUsername_LABEL.TabIndex = 2;
            this.tbAuthUsername_LABEL.Text = "HTTP username:";
            // 
            // cbAuthMethod_LABEL
            // 
            this.cbAuthMethod_LABEL.AutoSize = true;
            this.cbAuthMethod_LABEL.Location = new System.Drawing.Point(211, 24);
            this.cbAuthMethod_LABEL.Name = "cbAuthMethod_LABEL";
            this.cbAuthMethod_LABEL.Size = new System.Drawing.Size(124, 16);
            this.cbAuthMethod_LABEL.TabIndex = 1;
            this.cbAuthMethod_LABEL.Text = "HTTP auth method:";
            // 
            // cbAuth
            // 
            this.cbAuth.AutoSize = true;
            this.cbAuth.Location = new System.Drawing.Point(11, 23);
            this.cbAuth.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cbAuth.Name = "cbAuth";
            this.cbAuth.Size = new System.Drawing.Size(177, 20);
            this.cbAuth.TabIndex = 0;
            this.cbAuth.Text = "Use HTTP authentication";
            this.cbAuth.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tbCertPass);
            this.groupBox2.Controls.Add(this.tbCertFile);
            this.groupBox2.Controls.Add(this.tbCertPass_LABEL);
            this.groupBox2.Controls.Add(this.tbCertFile_LABEL);
            this.groupBox2.Controls.Add(this.cbCert);
            this.groupBox2.Location = new System.Drawing.Point(12, 203);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox2.Size = new System.Drawing.Size(600, 119);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Client certificate";
            // 
            // tbCertPass
            // 
            this.tbCertPass.Location = new System.Drawing.Point(168, 84);
            this.tbCertPass.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbCertPass.Name = "tbCertPass";
            this.tbCertPass.Size = new System.Drawing.Size(319, 22);
            this.tbCertPass.TabIndex = 4;
            // 
            // tbCertFile
            // 
            this.tbCertFile.Location = new System.Drawing.Point(168, 52);
            this.tbCertFile.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tbCertFile.Name = "tbCertFile";
            this.tbCertFile.Size = new System.Drawing.Size(319, 22);
            this.tbCertFile.TabIndex = 3;
            // 
            // tbCertPass_LABEL
            // 
            this.tbCertPass_LABEL.AutoSize = true;
            this.tbCertPass_LABEL.Location = new System.Drawing.Point(8, 87);
            this.tbCertPass_LABEL.Name = "tbCertPass_LABEL";
            this.tbCertPass_LABEL.Size = new System.Drawing.Size(97, 16);
            this.tbCertPass_LABEL.TabIndex = 2;
            this.tbCertPass_LABEL.Text = "Cert password:";
            // 
            // tbCertFile_LABEL
            // 
            this.tbCertFile_LABEL.AutoSize = true;
            this.tbCertFile_LABEL.Location = new System.Drawing.Point(8, 55);
            this.tbCertFile_LABEL.Name = "tbCertFile_LABEL";
            this.tbCertFile_LABEL.Size = new System.Drawing.Size(122, 16);
            this.tbCertFile_LABEL.TabIndex = 1;
            this.tbCertFile_LABEL.Text = "X509 Certificate file:";
            // 
            // cbCert
            // 
            this.cbCert.AutoSize = true;
            this.cbCert.Location = new System.Drawing.Point(11, 23);
            this.cbCert.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cbCert.Name = "cbCert";
            this.cbCert.Size = new System.Drawing.Size(298, 20);
            this.cbCert.TabIndex = 0;
            this.cbCert.Text = "Use client certificate for HTTPS authentication";
            this.cbCert.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox4);
            this.tabPage2.Controls.Add(this.groupBox3);
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPage2.Size = new System.Drawing.Size(627, 337);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Logging";
            this.tabPage2.UseVisualStyleBackColor = true;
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
            this.groupBox4.Location = new System.Drawing.Point(12, 171);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox4.Size = new System.Drawing.Size(600, 151);
            this.groupBox4.TabIndex = 5;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Log file settings";
            // 
            // ZipRotatedFiles
            // 
            this.ZipRotatedFiles.AutoSize = true;
            this.ZipRotatedFiles.Location = new System.Drawing.Point(268, 101);
            this.ZipRotatedFiles.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.ZipRotatedFiles.Name = "ZipRotatedFiles";
            this.ZipRotatedFiles.Size = new System.Drawing.Size(206, 20);
            this.ZipRotatedFiles.TabIndex = 34;
            this.ZipRotatedFiles.Text = "Compress rotated files with zip";
            this.ZipRotatedFiles.UseVisualStyleBackColor = true;
            // 
            // LOGDIRECTORY
            // 
            this.LOGDIRECTORY.Location = new System.Drawing.Point(142, 33);
            this.LOGDIRECTORY.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LOGDIRECTORY.Name = "LOGDIRECTORY";
            this.LOGDIRECTORY.ReadOnly = true;
            this.LOGDIRECTORY.Size = new System.Drawing.Size(441, 22);
            this.LOGDIRECTORY.TabIndex = 25;
            // 
            // LOGDIRECTORY_LABEL
            // 
            this.LOGDIRECTORY_LABEL.AutoSize = true;
            this.LOGDIRECTORY_LABEL.Location = new System.Drawing.Point(19, 36);
            this.LOGDIRECTORY_LABEL.Name = "LOGDIRECTORY_LABEL";
            this.LOGDIRECTORY_LABEL.Size = new System.Drawing.Size(89, 16);
            this.LOGDIRECTORY_LABEL.TabIndex = 6;
            this.LOGDIRECTORY_LABEL.Text = "Log directory:";
            // 
            // LOGHISTORYCOUNT
            // 
            this.LOGHISTORYCOUNT.Location = new System.Drawing.Point(177, 99);
            this.LOGHISTORYCOUNT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LOGHISTORYCOUNT.Name = "LOGHISTORYCOUNT";
            this.LOGHISTORYCOUNT.Size = new System.Drawing.Size(42, 22);
            this.LOGHISTORYCOUNT.TabIndex = 4;
            // 
            // LOGMAXFILESIZE_LABEL
            // 
            this.LOGMAXFILESIZE_LABEL.AutoSize = true;
            this.LOGMAXFILESIZE_LABEL.Location = new System.Drawing.Point(19, 73);
            this.LOGMAXFILESIZE_LABEL.Name = "LOGMAXFILESIZE_LABEL";
            this.LOGMAXFILESIZE_LABEL.Size = new System.Drawing.Size(137, 16);
            this.LOGMAXFILESIZE_LABEL.TabIndex = 4;
            this.LOGMAXFILESIZE_LABEL.Text = "Maximum log file size:";
            // 
            // LOGHISTORYCOUNT_LABEL
            // 
            this.LOGHISTORYCOUNT_LABEL.AutoSize = true;
            this.LOGHISTORYCOUNT_LABEL.Location = new System.Drawing.Point(19, 105);
            this.LOGHISTORYCOUNT_LABEL.Name = "LOGHISTORYCOUNT_LABEL";
            this.LOGHISTORYCOUNT_LABEL.Size = new System.Drawing.Size(145, 16);
            this.LOGHISTORYCOUNT_LABEL.TabIndex = 3;
            this.LOGHISTORYCOUNT_LABEL.Text = "Number of rotated files:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(265, 73);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(24, 16);
            this.label11.TabIndex = 2;
            this.label11.Text = "kB";
            // 
            // LOGMAXFILESIZE
            // 
            this.LOGMAXFILESIZE.Location = new System.Drawing.Point(177, 70);
            this.LOGMAXFILESIZE.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LOGMAXFILESIZE.Name = "LOGMAXFILESIZE";
            this.LOGMAXFILESIZE.Size = new System.Drawing.Size(82, 22);
            this.LOGMAXFILESIZE.TabIndex = 3;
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
            this.groupBox3.Size = new System.Drawing.Size(600, 162);
            this.groupBox3.TabIndex = 4;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Logging";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(16, 34);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(509, 32);
            this.label9.TabIndex = 2;
            this.label9.Text = "A detailed communication log can be maintained for this connection.\r\nPlease speci" +
    "fy the logging options. Enabling this feature helps in resolving problems.\r\n";
            // 
            // LOGMESSAGES
            // 
            this.LOGMESSAGES.AutoSize = true;
            this.LOGMESSAGES.Location = new System.Drawing.Point(19, 84);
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
            this.LOGCOMMUNICATION.Location = new System.Drawing.Point(19, 117);
            this.LOGCOMMUNICATION.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LOGCOMMUNICATION.Name = "LOGCOMMUNICATION";
            this.LOGCOMMUNICATION.Size = new System.Drawing.Size(201, 20);
            this.LOGCOMMUNICATION.TabIndex = 2;
            this.LOGCOMMUNICATION.Text = "Log low level communication.";
            this.LOGCOMMUNICATION.UseVisualStyleBackColor = true;
            // 
            // AUTOCONNECT
            // 
            this.AUTOCONNECT.AutoSize = true;
            this.AUTOCONNECT.Location = new System.Drawing.Point(4, 368);
            this.AUTOCONNECT.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.AUTOCONNECT.Name = "AUTOCONNECT";
            this.AUTOCONNECT.Size = new System.Drawing.Size(222, 20);
            this.AUTOCONNECT.TabIndex = 37;
            this.AUTOCONNECT.Text = "Connect automatically on startup.";
            this.AUTOCONNECT.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(533, 368);
            this.bCancel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(98, 34);
            this.bCancel.TabIndex = 39;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(436, 368);
            this.bOk.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(91, 34);
            this.bOk.TabIndex = 38;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.textBox1);
            this.groupBox5.Controls.Add(this.textBox2);
            this.groupBox5.Controls.Add(this.label7);
            this.groupBox5.Controls.Add(this.label8);
            this.groupBox5.Controls.Add(this.checkBox1);
            this.groupBox5.Location = new System.Drawing.Point(8, 6);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(516, 100);
            this.groupBox5.TabIndex = 0;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Client certificate";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(126, 68);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(241, 20);
            this.textBox1.TabIndex = 4;
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(126, 42);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(241, 20);
            this.textBox2.TabIndex = 3;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 71);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(77, 13);
            this.label7.TabIndex = 2;
            this.label7.Text = "Cert password:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 45);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(101, 13);
            this.label8.TabIndex = 1;
            this.label8.Text = "X509 Certificate file:";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(9, 19);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(246, 17);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Use client certificate for HTTPS authentication";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // RenreTiaConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 411);
            this.Controls.Add(this.AUTOCONNECT);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.tabControl);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 238);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "RenreTiaConfigForm";
            this.Text = "renreTia_ConfigForm";
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.GBREQUESTMETHOD.ResumeLayout(false);
            this.GBREQUESTMETHOD.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

	}
}
