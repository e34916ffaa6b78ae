namespace Ozeki
{
    /// <summary>
    /// The Security app's HTTPS page: the system's certificate bindings and the search for the
    /// binding of an IP-port pair.
    /// </summary>
    public class Page_Https : OzGPC_NavigationPanelWithIcons
    {
        public Page_Https()
        {
            MenuWidth = "250px";

            AddNode("Bindings", new OzGPC_SSLBindings());
            AddNode("Find binding", new OzGPC_SslBindingByEndPoint());
        }
    }

    /// <summary>
    /// The Security app's signing page: certificates of an own authority, RSA signatures and
    /// their verification.
    /// </summary>
    public class Page_Sign : OzGPC_NavigationPanelWithIcons
    {
        public Page_Sign()
        {
            MenuWidth = "250px";

            AddNode("Certificates", new Page_DigitalSignatures());
            AddNode("Sign", new OzGPC_RSASign());
            AddNode("Verify", new OzGPC_RSAVerify());
        }
    }

    /// <summary>
    /// The Security app's encryption page: text and files encrypted with RSA and AES, and RSA keys
    /// read from PEM.
    /// </summary>
    public class Page_Encryption : OzGPC_NavigationPanelWithIcons
    {
        public Page_Encryption()
        {
            MenuWidth = "250px";

            AddNode("Text", new OzGPC_RSAEncryptAES());
            AddNode("File", new OzGPC_RSA_AES_FileEncrypt());
            AddNode("PEM", new OzGPC_RSAKeyFromPEM());
        }
    }

    /// <summary>
    /// Generates the SHA-256 hash of a text, as Page_MD5 does the MD5 hash.
    /// </summary>
    [OzA_Description("Generate SHA hash")]
    public class Page_SHA : OzGPC_List
    {
        private OzGPC_TextArea _text;
        private OzGPC_Label _hash;
        private OzGPC_Button _generate;

        public Page_SHA()
        {
            CSS.Box.Flex = "1";
            CSSUpdate();

            _generate = new OzGPC_Button("Generate SHA-256 Hash");
            _generate.JS.OnClick += Generate_OnClick;

            _text = new OzGPC_TextArea();
            _text.CSS.Box.Width = "540px";
            _text.CSS.Box.Height = "204px";
            _text.CSSUpdate();

            _hash = new OzGPC_Label();

            Add(new OzGPC_SectionTitle("Generate SHA-256 Hash", "SHA-256 is a cryptographic hash function of the SHA-2 family producing a 256-bit hash value. It is used to verify data integrity."));
            Add(new OzGPC_Label("Please enter the text"));
            Add(_text);
            Add(_generate);
            Add(new OzGPC_Label("SHA-256 Checksum"));
            Add(_hash);
        }

        private void Generate_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _hash.Text = CyneTraStrings.sha256(_text.Value);
            _hash.Refresh();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                if (_generate != null)
                {
                    if (_generate.JS != null)
                        _generate.JS.OnClick -= Generate_OnClick;
                    _generate.Dispose();
                    _generate = null;
                }
                base.Dispose();
            }
        }
    }

    /// <summary>
    /// The Security app's toolbar: one icon for each page that CreatePages adds under File, and
    /// About.
    /// </summary>
    public class OzGPC_ToolbarForSecurity : OzGPC_Toolbar
    {
        public OzGPC_ToolbarForSecurity(OzApp app)
        {
            string prefix = "/" + app.AppName;
            AddIcon("Home", new OzGPC_ToolbarButton(OzAppSecurity.Desktop_icon, "Certs"), false, false, prefix, OzTargetPage._self);
            AddSeparator(false);
            AddIcon(OzAppSecurity.PageName_HTTPS, new OzGPC_ToolbarButton("Lock_www_toolbar.svg", "HTTPS"), false, false, prefix, OzTargetPage._self);
            AddIcon(OzAppSecurity.PageName_Sign, new OzGPC_ToolbarButton("Signature_toolbar.svg", "Sign"), false, false, prefix, OzTargetPage._self);
            AddIcon(OzAppSecurity.PageName_Hash, new OzGPC_ToolbarButton("Axe_toolbar.svg", "Hash"), false, false, prefix, OzTargetPage._self);
            AddIcon(OzAppSecurity.PageName_Crypt, new OzGPC_ToolbarButton("IOIOI_top_menu.svg", "Crypt"), false, false, prefix, OzTargetPage._self);
            AddSeparator(false);
            AddIcon("About", new OzGPC_ToolbarButton("OzekiLogo_top_menu.svg", "About"), false, false, prefix, OzTargetPage._self);
        }
    }
}
