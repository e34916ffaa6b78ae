/*
 * Sets up the security app's configuration, labeling and hash pages. Two classes expose one lazily
 * created shared instance each, guarded by double-checked locking. The config manager passes three
 * names to MakePersistent and, when config encryption is enabled, first sets a security key.
 * Page_Hash links the MD5 and SHA pages, and Page_MD5 builds a text tab and a file tab whose
 * buttons write a checksum into a label. Page_MD5's Dispose unhooks both click handlers before
 * disposing the buttons, then calls base.Dispose.
 */
using System;

namespace Ozeki
{
	/// <summary>Configuration manager for the security settings.</summary>
	[OzA_NiceTypeName("Security settings", Plural = "Settings")]
	[OzA_Icon("OzSystemConfig_icon.svg")]
	[OzA_Description("Configure your security details")]
	public class OzSecurityConfigManager : OzItemManager<OzConf>
	{
		/// <summary>
		/// Holds the single shared manager; it stays null until Instance is first read, and _sync
		/// guards its creation.
		/// </summary>
		private static OzSecurityConfigManager _instance = null;
		private static readonly object _sync = new object();
		/// <summary>Current instance of the configuration manager</summary>
		public static OzSecurityConfigManager Instance
		{
			get
			{
				// The outer check skips the lock once the instance exists; the inner check under
				// the lock means two threads racing on the first read still construct only one
				// manager.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzSecurityConfigManager();
						}
					}
				}
				return _instance;
			}
		}
		/// <summary>Protected constructor. Use the Instance property to get the instance.</summary>
		protected OzSecurityConfigManager()
		{
			Name = "Config";
			ID = "System";
			// The security key is set only when OzFeatureEncryption.EncryptConfigDirectory is
			// true; it comes from ZaltaVel.PasswordFromHardwareID and is set before MakePersistent
			// is called.
			if (OzFeatureEncryption.EncryptConfigDirectory)
            {
				SetSecurityKey(ZaltaVel.PasswordFromHardwareID);
			}			
			MakePersistent(new string[] { "Config", "CertManager", "cmsetting_" });
		}
	}

	/// <summary>
	/// Labeling data of the Ozeki Security product.
	/// </summary>
	[System.Runtime.Serialization.DataContract(Name = "OzAppLabeling_Security", Namespace = "Ozeki")]
	public class OzAppLabeling_Security : OzAppLabeling
	{
		/// <summary>
		/// Shared labeling instance, created on first read of Instance in the same way as the
		/// config manager's.
		/// </summary>
		private static OzAppLabeling_Security _instance = null;
		private static readonly object _sync = new object();
		/// <summary>
		/// The name of the brand that produced the product.
		/// </summary>
		public override string BrandName { get { return "OZEKI"; } }
		/// <summary>
		/// Full name of the product. e.g. 'SMS Gateway'.
		/// </summary>
		public override string ProductName { get { return "Security"; } }
		/// <summary>
		/// The type of the app
		/// </summary>
		public override Type AppType { get { return typeof(OzAppSecurity); } }
		/// <summary>
		/// The website of the product. e.g. 'www.myisp.com'.
		/// </summary>
		public override string Website { get { return "www.securityapp.example"; } }
		/// <summary>
		/// The e-mail address of the support.
		/// </summary>
		public override string Email { get { return "info@securityapp.example"; } }
		/// <summary>
		/// A short description of the product.
		/// </summary>
		public override string ProductDescription { get { return "The Ozeki Security App allows you to generate SSL certificates and to manage your system's SSL bindings. It also provides other useful security related services such as text encryption and hash generation. Hash generation is great for verifing data integrity."; } }
		/// <summary>
		/// The main icon of the app (higher quality)
		/// </summary>
		public override string Icon { get { return "OzAppCertManager_desktop.svg"; } }

		/// <summary>
		/// Current label instance. Singleton design pattern.
		/// </summary>
		public static OzAppLabeling_Security Instance
		{
			get
			{
				// Same double-checked locking as the config manager: the lock is taken only while
				// no instance exists yet.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzAppLabeling_Security();
						}
					}
				}
				return _instance;
			}
		}
	}

	/// <summary>
	/// Navigation panel whose menu links the MD5 and SHA hash pages.
	/// </summary>
	public class Page_Hash : OzGPC_NavigationPanelWithIcons
    {
        public Page_Hash()
        {
            MenuWidth = "250px";

            // Each node pairs a menu label with a newly constructed page, so both pages are built
            // when this panel is built.
            AddNode("MD5", new Page_MD5());
            AddNode("SHA", new Page_SHA());
        }
    }

    [OzA_Description("Generate MD5 hash")]
    public class Page_MD5 : OzGPC_List
    {
        private OzMD5 _md5;

        private OzGPC_SectionTitle _title;

        private OzGPC_TextArea _textEncrypt;
        private OzGPC_Label _textDecrypt;

        private OzGPC_TextBox _fileEncrypt;
        private OzGPC_Label _fileDecrypt;

        private OzGPC_Button _encryptHashText;
        private OzGPC_Button _encryptHashFile;
		
        public Page_MD5()
        {
            // Flex "1" lets the page grow to fill its flex container; CSSUpdate is called after
            // the CSS change.
            this.CSS.Box.Flex = "1";
            CSSUpdate();
            _title = new OzGPC_SectionTitle("Generate MD5 Hash", "The\u00A0MD5 algorithm\u00A0is a widely used\u00A0hash function\u00A0producing a 128-bit\u00A0hash value. \r\n            Although MD5 was initially designed to be used as a\u00A0cryptographic hash function, it has been found to suffer from extensive vulnerabilities. \r\n            It can still be used as a\u00A0checksum\u00A0to verify\u00A0data integrity, but only against unintentional corruption.");

            OzGPC_TabControl tControl = new OzGPC_TabControl(TabPosition.Top);
            _md5 = new OzMD5();

            // TextMD5Hash and FileMD5Hash assign the fields that the click handlers and Dispose
            // later use, so both must run before any click or disposal.
            tControl.AddTab(new OzGPC_TabItem("Text", TextMD5Hash()));
            tControl.AddTab(new OzGPC_TabItem("File", FileMD5Hash()));

            Add(_title);
            Add(tControl);
        }

        /// <summary>
        /// Builds the text tab top to bottom in Add order: prompt, input area, button, caption,
        /// then the empty result label.
        /// </summary>
        private OzGPC_List TextMD5Hash()
        {
            _encryptHashText = new OzGPC_Button("Generate MD5 Hash");
            // The click arrives as an Ajax update, and MD5HashText_OnClick fills _textDecrypt with
            // the hash.
            _encryptHashText.JS.OnClick += MD5HashText_OnClick;

            _textEncrypt = new OzGPC_TextArea();
            _textEncrypt.CSS.Box.Width = "540px";
            _textEncrypt.CSS.Box.Height = "204px";
            _textEncrypt.CSSUpdate();

            _textDecrypt = new OzGPC_Label();

            OzGPC_List textMD5List = new OzGPC_List();
            textMD5List.Add(new OzGPC_Label("Please enter the text"));
            textMD5List.Add(_textEncrypt);
            textMD5List.Add(_encryptHashText);
            textMD5List.Add(new OzGPC_Label("MD5 Checksum"));
            textMD5List.Add(_textDecrypt);

            return textMD5List;
        }

        /// <summary>
        /// Builds the file tab; the user types a file path as text, and the path is read by
        /// OzMD5.CalculateMD5HashOfAFile where this code runs.
        /// </summary>
        private OzGPC_List FileMD5Hash()
        {
            _encryptHashFile = new OzGPC_Button("Generate MD5 Hash");
            _encryptHashFile.JS.OnClick += MD5HashFile_OnClick;

            _fileEncrypt = new OzGPC_TextBox();
            _fileEncrypt.CSS.Box.Width = "510px";

            _fileEncrypt.CSSUpdate();

            _fileDecrypt = new OzGPC_Label();

            OzGPC_List textMD5List = new OzGPC_List();
            textMD5List.Add(new OzGPC_Label("Please enter the full path of the file"));
            textMD5List.Add(_fileEncrypt);
            textMD5List.Add(_encryptHashFile);
            textMD5List.Add(new OzGPC_Label("MD5 Checksum"));
            textMD5List.Add(_fileDecrypt);

            return textMD5List;
        }

        private void MD5HashText_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Hashes the text area's current value with the static OzMD5.CalculateMD5, then calls
            // Refresh so the label with its new text is redrawn.
            _textDecrypt.Text = OzMD5.CalculateMD5(_textEncrypt.Value);
            _textDecrypt.Refresh();
        }

        private void MD5HashFile_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Passes the typed path to the file hash method and shows its return value in the same
            // way.
            _fileDecrypt.Text = OzMD5.CalculateMD5HashOfAFile(_fileEncrypt.Value);
            _fileDecrypt.Refresh();
        }

        public override void Dispose()
        {
            // The check before and after taking SYNC lets repeated or concurrent calls return
            // early once IsDisposed is true.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                // Each control is disposed and then set to null, so any later pass skips it.
                if (_title != null)
                {
                    _title.Dispose();
                    _title = null;
                }

                if (_textEncrypt != null)
                {
                    _textEncrypt.Dispose();
                    _textEncrypt = null;
                }
                if (_textDecrypt != null)
                {
                    _textDecrypt.Dispose();
                    _textDecrypt = null;
                }

                if (_fileEncrypt != null)
                {
                    _fileEncrypt.Dispose();
                    _fileEncrypt = null;
                }
                if (_fileDecrypt != null)
                {
                    _fileDecrypt.Dispose();
                    _fileDecrypt = null;
                }

                if (_encryptHashText != null)
                {
                    // Removes this page's handler from the button's click event before disposing
                    // the button; the JS check avoids touching a missing event holder.
                    if (_encryptHashText.JS != null)
                    {
                        _encryptHashText.JS.OnClick -= MD5HashText_OnClick;
                    }

                    _encryptHashText.Dispose();
                    _encryptHashText = null;
                }
                if (_encryptHashFile != null)
                {
                    if (_encryptHashFile.JS != null)
                    {
                        _encryptHashFile.JS.OnClick -= MD5HashFile_OnClick;
                    }

                    _encryptHashFile.Dispose();
                    _encryptHashFile = null;
                }
                // The base class is disposed last, still inside the lock, after all of this page's
                // own controls are released.
                base.Dispose();
            }
        }
    }
}
