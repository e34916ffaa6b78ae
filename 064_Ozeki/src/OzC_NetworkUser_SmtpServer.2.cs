/*
 * Defines the SMTP user account, a network user whose name, password and SMTP service link are
 * serialized and shown in forms. The username is stored inside NameAtDomain, and a bare name gets
 * an @localhost domain. The password lives in a password power that is created on demand. The
 * linked SMTP service is looked up lazily from SmtpServiceID through the service manager and then
 * cached. Delivery-report callbacks are passed on to that service's report handler when both
 * exist.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzC_NetworkUser_SmtpServer ", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SMTP user")]
    [OzA_Icon("oz-smtp-user-typeicon.svg")]
    [OzA_Description(
        DescriptionTitle = "E-mail servers",
        Description = "This is an SMTP user account. This account can be used to provide SMTP service to a customer. In order to use this account, you must enable the SMTP service. The SMTP service is an email service. It allows e-mail clients, such as Mozilla Thunderbid or Microsoft Mail, to send e-mail messages to Ozeki. In Ozeki you can forward these messages to mobile networks as SMS or to other destinations.",
        Order = 77)]
    [OzA_FormHeader(DescriptionLabel = "This is an SMTP user account. This account can be used to provide SMTP service to a customer.")]
    [Serializable]
    public class OzC_NetworkUser_SmtpServer : OzC_NetworkUserBase, IOzSMSApplication, IOzMonitored, IOzConfigProvider
    {
        /// <summary>
        /// Only this ID carries the DataMember mark, so it is what survives serialization; the live
        /// service object is looked up again from it on first use.
        /// </summary>
        [DataMember]
        public string SmtpServiceID;

        /// <summary>
        /// Cache filled by findOrCreateSmtpService or the SmtpService setter; it stays null until
        /// one of them finds or receives a service.
        /// </summary>
        private OzSrv_Email_SMTP _smtpService;

        public override OzGPC GetStatusIndicatorLed()
        {
            return new OzGPC_ConnectionStatusIndicationLed(this);
        }

        /// <summary>
        /// Each of the four delivery-report callbacks reads SmtpService, which may run the lazy
        /// lookup. The report is dropped silently when no service is linked or the service has no
        /// report handler.
        /// </summary>
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            if (SmtpService == null)
            {
                return;
            }
            if (SmtpService.SMTPDeliveryReportHandler == null)
            {
                return;
            }
            SmtpService.SMTPDeliveryReportHandler.ProcessSubmitAccepted(task);
        }

        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            if (SmtpService == null)
            {
                return;
            }
            if (SmtpService.SMTPDeliveryReportHandler == null)
            {
                return;
            }
            SmtpService.SMTPDeliveryReportHandler.ProcessSubmitRejected(task);
        }

        public override void ProcessDelivered(OzMessageDeliveryTask task)
        {
            if (SmtpService == null)
            {
                return;
            }
            if (SmtpService.SMTPDeliveryReportHandler == null)
            {
                return;
            }
            SmtpService.SMTPDeliveryReportHandler.ProcessDelivered(task);
        }

        public override void ProcessUndelivered(OzMessageDeliveryTask task)
        {
            if (SmtpService == null)
            {
                return;
            }
            if (SmtpService.SMTPDeliveryReportHandler == null)
            {
                return;
            }
            SmtpService.SMTPDeliveryReportHandler.ProcessUndelivered(task);
        }

        public OzC_NetworkUser_SmtpServer()
        {
        }

        public OzC_NetworkUser_SmtpServer(string userName)
            : base(userName)
        {
        }

        [OzA_ComboOption]
        [OzA_Validator(
            typeof(OzValidator_ConnectionNameDuplication))]
        [OzA_Form(
            "NameAtDomain",
            Visibility = OzVisibility.Hidden)]
        public override string NameAtDomain
        {
            get
            {
                return base.NameAtDomain;
            }
            set
            {
                base.NameAtDomain = value;
                // Username is computed from NameAtDomain, so a change here must also notify
                // bindings of Username.
                this.CallOnPropertyChanged(nameof(Username));
            }
        }

        [OzA_List("Username", Order = -1)]
        [OzA_Form(
            "Username",
            Order = 0,
            Label = "Username",
            TabPage = "General",
            GroupBox = "Login information",
            Description = "Please provide a username and a password for the user. This information can be used to access the system through the network.",
            Type = typeof(OzGPC_TextBox))]
        [OzA_Details_ControlTable(nameof(Username), Section = "Connection")]
        public virtual string Username
        {
            get
            {
                // Username is not stored; it is extracted from NameAtDomain on every read.
                return CyneTraStrings.GetUsername(this.NameAtDomain);
            }
            set
            {
                // Null or empty input is ignored, so the current name stays in place.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // A value containing @ is taken as a full address; otherwise @localhost is
                // appended, so "user1" is stored as "user1@localhost".
                if (value.Contains("@"))
                {
                    this.NameAtDomain = value;
                }
                else
                {
                    this.NameAtDomain = value + "@localhost";
                }

                this.CallOnPropertyChanged(nameof(Username));
            }
        }

        [DataMember]
        private string _passwordHash
        {
            get
            {
                // The hash is kept in the power host's PowerData dictionary under the PasswordHash
                // key rather than in a field; when the key is absent, each read returns a new
                // random string.
                if (this.PowerHost.PowerData.TryGetValue("PasswordHash", out string s))
                {
                    return s;
                }
                return CyneTraStrings.RandomString();
            }
            set
            {
                // AddOrUpdate inserts the entry or overwrites an existing one with the new value.
                this.PowerHost.PowerData.AddOrUpdate("PasswordHash", value, (key, oldvalue) => value);
            }
        }

        [OzA_Form(
            "Password",
            GroupBox = "Login information",
            LabelPosition = OzA.LabelPosition.Before_middle_left,
            Type = typeof(OzGPC_PasswordBoxSimple),
            TabPage = "General",
            Label = "Password",
            Order = 1)]
        public virtual string Password
        {
            get
            {
                // Before powers exist there is no password power to ask, so the form gets an empty
                // string.
                if (!this.PowerHost.PowersCreated)
                {
                    return string.Empty;
                }
                // The getter yields the stored hash from the password power, not the plain
                // password.
                return this.PowerHost.GetPower<OzPowerPassword>().PasswordHash;
            }
            set
            {
                // Setting a password creates the password power first when powers have not been
                // created yet, then hands the value to SetPassword.
                if (!this.PowerHost.PowersCreated)
                {
                    this.PowerHost.CreatePower<OzPowerPassword>();
                }
                this.PowerHost.GetPower<OzPowerPassword>().SetPassword(value);
            }
        }

        public OzSrv_Email_SMTP SmtpService
        {
            get
            {
                return findOrCreateSmtpService();
            }
            set
            {
                setSmtpService(value);
            }
        }

        private OzSrv_Email_SMTP findOrCreateSmtpService()
        {
            // The cached service wins. Otherwise, with a non-empty ID, the service manager is
            // asked and its answer is cached; that answer is null when the ID is unknown or names
            // a service that is not SMTP. A null cache makes the next read try the lookup again.
            if (_smtpService != null)
            {
                return _smtpService;
            }
            if (string.IsNullOrEmpty(SmtpServiceID))
            {
                return null;
            }
            _smtpService = OzSrvManager.Instance[SmtpServiceID] as OzSrv_Email_SMTP;
            return _smtpService;
        }

        private void setSmtpService(OzSrv_Email_SMTP value)
        {
            _smtpService = value;
            // value must not be null because its ID is read. MasterUpdate runs only when the ID
            // actually changes, so binding to the same service again does no extra work.
            if (SmtpServiceID != value.ID)
            {
                SmtpServiceID = value.ID;
                OzConnectionManager.Instance.MasterUpdate(this, false);
            }
        }

        protected override void HandleClientConnected(OzP p)
        {
            // A connecting layer links this user to its owner only when that owner is an SMTP
            // service; any other owner leaves the current link unchanged.
            if (p.Owner == null)
            {
                return;
            }
            OzSrv_Email_SMTP ozSrv_Email_SMTP = p.Owner as OzSrv_Email_SMTP;
            if (ozSrv_Email_SMTP == null)
            {
                return;
            }
            // Going through the property setter stores the ID as well and runs MasterUpdate when
            // the service changed.
            SmtpService = ozSrv_Email_SMTP;
        }

        protected override Type correspondingServiceType()
        {
            return typeof(OzSrv_Email_SMTP);
        }

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportOnly;
        }

        protected override bool IsMultiClientSupported()
        {
            return true;
        }

        protected override void CreateDefaultConfig()
        {
            base.CreateDefaultConfig();
            // Set after the base defaults so new SMTP users log messaging events whatever the base
            // default is.
            base.Config.CanLogMessagingEvents = true;
        }

        protected override void CreatePowers()
        {
            // Base powers come first, then the password and uninstall powers; the Password
            // property relies on the password power existing.
            base.CreatePowers();
            CreatePower(typeof(OzPowerPassword));
            CreatePower(typeof(OzPowerUninstall));
        }
    }
}
