using Ozeki.DB.Config;


namespace Ozeki
{
    /// <summary>
    /// This feature represents the e-mail application.
    /// It installs site map items, it describes e-mail application configuration page (<see cref="OzGPC_TypeSelector_SrvEmail"/>), and registers e-mail services types (<see cref="OzSrv_Email_SMTP"/>, <see cref="OzSrv_Email_POP3"/>).
    /// </summary>
    [OzA_NiceTypeName("E-mail Server")]
    public class OzFeatureEmailServer : OzFeature
    {
        /// <summary>
        /// The singleton instance of this feature.
        /// </summary>
        public static OzFeatureEmailServer Instance
        {
            // Double-checked locking: the outer check skips the lock once the instance exists, and
            // the inner check stops two threads that both passed the first check from each
            // creating one.
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }
                    _instance = new OzFeatureEmailServer();
                    return _instance;
                }
            }
        }

        private OzFeatureEmailServer()
        {
        }

        private static OzFeatureEmailServer _instance;
        private static readonly object _sync = new object();

        protected override void DoInitialize()
        {
        }

        protected override void DoStart()
        {
        }

        protected override void DoStop()
        {
        }

        protected override void DoAddSitemapNodes()
        {
        }

        /// <summary>
        /// Registers the e-mail service types and the e-mail server user types.
        /// </summary>
        protected override void DoRegisterTypes()
        {
            //The authentication provider for network user is installed in order to support for example SMTP authentication.
            OzAuthenticationProviderNetworkUser.InstallIfNotInstalled();

            //Register e-mail service types.
            OzTypeSelector_Reg<OzSrv>.RegisterType(typeof(OzSrv_Email));
            // The selector type must be attached before the concrete services are registered under
            // OzSrv_Email, so the configuration page can list them.
            OzEntityDescription.Create(typeof(OzSrv_Email)).TypeSelector = typeof(OzGPC_TypeSelector_SrvEmail);
            OzTypeSelector_Reg<OzSrv_Email>.RegisterType(typeof(OzSrv_Email_SMTP));
            OzTypeSelector_Reg<OzSrv_Email>.RegisterType(typeof(OzSrv_Email_POP3));
            OzTypeSelector_Reg<OzSrv_Email>.RegisterType(typeof(OzSrv_Email_Imap));

            //Register concrete server user types. These types are available when authenticating the e-mail client.
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_NetworkUser_SmtpServer));
            // The user types follow the same SMTP, POP3, IMAP set as the services above. Each
            // service added there needs its user type here.
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_NetworkUser_Pop3Server));
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_NetworkUser_ImapServer));
        }

        protected override OzFeature[] DoGetDependencies()
        {
            // Email, authentication and server features must be present before this one, since the
            // registered types build on them.
            return new OzFeature[] { OzFeatureEmail.Instance, OzFeatureAuthentication.Instance, OzFeatureServers.Instance };
        }
    }
}
