/*
 * Defines the MCP service user account, which is tied to the OzSrv_Mcp service type. Username is
 * derived from NameAtDomain and written back into it. The password and the API key live in powers
 * created by CreatePowers, and the password hash is persisted through PowerHost.PowerData. On
 * first creation, base initialization runs and then a random password is set through the Password
 * setter, which creates OzPowerPassword on demand if powers do not exist yet. ApiPrefix builds
 * display URLs from the first OzSrv_Mcp that the service manager returns.
 */
using Ozeki.UI;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Unicode;

namespace Ozeki
{
    [OzA_NiceTypeName("MCP user")]
    [OzA_Icon("TypeIcon_McpUser.svg")]
    [OzA_Description(Description =
        "This is an MCP user account." +
        "The MCP (Model Context Protocol) server exposes an interface that enables external MCP clients to establish a connection with your system and perform SMS send/receive operations.",
        DescriptionTitle = "Network users", Order = 4)]
    [OzA_FormHeader(DescriptionTitle = "MCP user",
        DescriptionLabel = "Please provide the configuration settings for the MCP service user account.")]
    [DataContract(Name = "OzC_McpUser", Namespace = "Ozeki")]
    class OzC_McpUser : OzC_ServiceUser, IOzSMSApplication, IOzMonitored, IOzConfigProvider, IOzUpdateNotification, IOzHelp
    {
        //IMPL/ OzC_ServiceUser ///////////////////////////////////////////////

        protected override Type correspondingServiceType()
        {
            // Links this user type to the MCP server service.
            return typeof(OzSrv_Mcp);
        }

        public OzConf_C_McpUser ConfigOfImpl => Config as OzConf_C_McpUser;

        protected override void CreateDefaultConfig()
        {
            // New users start with the CleanupAfter policy and a one-hour validity time.
            var config = new OzConf_C_McpUser();
            config.Cleanup.CleanupPolicy = OzCleanupModeType.CleanupAfter;
            config.Cleanup.ValidityTime = TimeSpan.FromHours(1);

            Config = config;
        }

        [OzA_ComboOption]
        [OzA_Validator(typeof(OzValidator_ConnectionNameDuplication))]
        [OzA_Form("NameAtDomain", Visibility = OzVisibility.Hidden)]
        public override string NameAtDomain
        {
            get => base.NameAtDomain;
            set
            {
                // Username is computed from NameAtDomain, so a change here also raises a change
                // notification for Username.
                base.NameAtDomain = value;
                CallOnPropertyChanged(nameof(Username));
            }
        }

        [OzA_List("Username", Order = -1)]
        [OzA_Form("Username", Label = @"Username",
            Description = "Please provide a username and a password for the user. This information can be used to access the system through the network.",
            TabPage = "General", GroupBox = @"Login information", Order = 0)]
        [OzA_Details_ControlTable("Username", Section = "Connection")]
        public string Username
        {
            // The name part of NameAtDomain, extracted by CyneTraStrings.GetUsername.
            get => CyneTraStrings.GetUsername(NameAtDomain);
            set
            {
                // Null or empty input is ignored, and the current NameAtDomain stays unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // A value that already holds a domain is stored as given, for example "bob@host".
                // The NameAtDomain setter then notifies Username.
                if (value.Contains("@"))
                {
                    NameAtDomain = value;
                    return;
                }

                // A plain name gets "@localhost" appended, so "bob" is stored as "bob@localhost".
                NameAtDomain = value + @"@localhost";
                CallOnPropertyChanged(nameof(Username));
            }
        }

        [OzA_Form("ApiKeyOptions", Type = typeof(OzGPC_ApiKeyGenerator), Label = "API key",
            LabelPosition = OzA.LabelPosition.Above, Description =
                "To turn on API key authentication, please generate an API key and save it somewhere safe and accessible. For security reasons, <b>you will not be able to view it again after leaving this configuration page</b>. " +
                "If you lose this key, you will need to generate a new one.",
            TabPage = @"Advanced", GroupBox = @"API key", GroupBoxHidden = true, CSSStyle = "width: 350px;")]
        public OzC_McpUser ApiKeyGenerator
        {
            // Returns this user to the API key generator form control; assignments are ignored.
            get => this;
            set
            {
            }
        }


        public override OzConnectionMode ConnectionMode => OzConnectionMode.Internal;


        //IMPL/ OzC_HttpUser //////////////////////////////////////////////////

        [DataMember]
        private string _passwordHash
        {
            // When PowerData has no "PasswordHash" entry, a new random string is returned on each
            // read and is not stored.
            get => PowerHost.PowerData.TryGetValue("PasswordHash", out var s) ? s : CyneTraStrings.RandomString();
            // AddOrUpdate inserts the entry or replaces any existing value.
            set => PowerHost.PowerData.AddOrUpdate("PasswordHash", value, (_, _) => value);
        }

        [OzA_Form("Password", Label = @"Password", LabelPosition = OzA.LabelPosition.Before,
            Type = typeof(OzGPC_PasswordBoxSimple), TabPage = "General", GroupBox = @"Login information", Order = 1)]
        public string Password
        {
            get
            {
                // No OzPowerPassword exists before powers are created, so the form shows an empty
                // password.
                if (!PowerHost.PowersCreated)
                {
                    return string.Empty;
                }

                // The getter returns the stored hash from OzPowerPassword, never the plain
                // password.
                return PowerHost.GetPower<OzPowerPassword>().PasswordHash;
            }
            set
            {
                // Setting a password before powers exist creates OzPowerPassword first, so that
                // SetPassword has a target.
                if (!PowerHost.PowersCreated)
                {
                    PowerHost.CreatePower<OzPowerPassword>();
                }

                PowerHost.GetPower<OzPowerPassword>().SetPassword(value);
            }
        }

        [OzA_Details_ControlTable("ApiPrefix", Label = "", Section = "API prefix", Type = typeof(OzGPC_HtmlRaw))]
        public string ApiPrefix
        {
            get
            {
                // Takes the first OzSrv_Mcp instance. Without one there is no server address, and
                // the result is an empty string.
                OzSrv_Mcp? srv = OzSrvManager.Instance.Select().Where(x => x is OzSrv_Mcp).Query().OfType<OzSrv_Mcp>().FirstOrDefault();
                if (srv == null)
                {
                    return string.Empty;
                }

                var httpsEnabled = srv.Conf_WebServer.HttpsPortEnabled;
                var httpEnabled = srv.Conf_WebServer.HttpPortEnabled;
                var port = srv.Conf_WebServer.Port;
                var httpPort = srv.Conf_WebServer.HttpPort;

                var sbFullUrl = new StringBuilder();
                if (httpsEnabled)
                {
                    sbFullUrl.Append($@"https://{OzFeatureMyComputer.Instance.IPAddress}:{port}/mcp{"<br>"}");
                }

                if (httpEnabled)
                {
                    sbFullUrl.Append($@"http://{OzFeatureMyComputer.Instance.IPAddress}:{httpPort}/mcp");
                }

                return sbFullUrl.ToString();
            }
        }


        //IMPL/ IOzHelp ///////////////////////////////////////////////////////

        public override OzGPC GetHelpGPC()
        {
            // The help panel receives this user so it can read the user's OzPowerApiKey.
            return new OzGPC_Mcp_Help(this);
        }


        //IMPL/ OzManagedItemWithName /////////////////////////////////////////

        protected override void CreatePowers()
        {
            // Base powers are created first, then the MCP-specific ones. These include
            // OzPowerPassword, which Password uses, and OzPowerApiKey, which the help panel reads.
            base.CreatePowers();

            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerMessaging_MPM));
            CreatePower(typeof(OzPowerMessaging_Odometer));
            CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            CreatePower(typeof(OzPowerPassword));
            CreatePower(typeof(OzPowerApiKey));
            CreatePower(typeof(OzPowerUninstall));
        }


        public OzC_McpUser()
        {
        }

        public OzC_McpUser(string name)
            : this()
        {
            Name = name;
        }

        //IMPL/ OzDisposeable /////////////////////////////////////////////////

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // Base initialization runs first. Only a newly created user, not a loaded one, gets a
            // random initial password, and it passes through the Password setter.
            base.PerformInitLoadedOrCreated(createAction);

            if (createAction == OzCreateAction.Created)
            {
                Password = CyneTraStrings.RandomString();
            }
        }
    }
}
