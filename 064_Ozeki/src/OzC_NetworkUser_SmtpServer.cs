/*
 * Models one SMTP user account bound to an SMTP service. Username is derived from NameAtDomain,
 * and the password is kept by an OzPowerPassword power on PowerHost. The service is looked up
 * lazily from the persisted SmtpServiceID through OzSrvManager and then cached.
 * HandleClientConnected binds the account to whichever SMTP service owns a connecting protocol.
 * Delivery-report callbacks are handed to that service's SMTPDeliveryReportHandler, and are
 * dropped when either the service or the handler is missing.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Mac.Authentication;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("SMTP user")]
    [OzA_Icon("oz-smtp-user-typeicon.svg")]
    [OzA_Description(DescriptionTitle = "E-mail servers", Order = 77, Description = "This is an SMTP user account. This account can be used to provide SMTP service to a customer. In order to use this account, you must enable the SMTP service. The SMTP service is an email service. It allows e-mail clients, such as Mozilla Thunderbid or Microsoft Mail, to send e-mail messages to Ozeki. In Ozeki you can forward these messages to mobile networks as SMS or to other destinations.")]
    [DataContract(Name = "OzC_NetworkUser_SmtpServer ", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "This is an SMTP user account. This account can be used to provide SMTP service to a customer.")]
    public class OzC_NetworkUser_SmtpServer : OzC_NetworkUserBase, IOzSMSApplication, IOzMonitored, IOzConfigProvider
    {
        /// <summary>
        /// Persisted link to the owning service, resolved into _smtpService on first use by
        /// findOrCreateSmtpService and updated by setSmtpService.
        /// </summary>
        [DataMember] public string SmtpServiceID;
        #region Properties

        [OzA_ComboOption]
        [OzA_Validator(typeof (OzValidator_ConnectionNameDuplication))]
        [OzA_Form("NameAtDomain", Visibility = OzVisibility.Visible)]
        public override string NameAtDomain
        {
            get { return base.NameAtDomain; }
            // Username is computed from NameAtDomain, so any change here also raises a change for
            // "Username" to keep bound views current.
            set { base.NameAtDomain = value; CallOnPropertyChanged("Username"); }
        }

        [OzA_List("Username", Order = -1)]
        [OzA_Form("Username", Type = typeof (OzGPC_TextBox),
            GroupBox = "Login information", Description = "Please provide a username and a password for the user. This information can be used to access the system through the network.", Label = "Username", TabPage = "General", Order = 0)]
        [OzA_Details_ControlTable("Username", Section = "Connection")]
        public virtual string Username
        {
            // Username is not stored separately; it is always read back out of NameAtDomain.
            get { return CyneTraStrings.GetUsername(NameAtDomain); }
            set
            {
                // A null or empty value is ignored and the current NameAtDomain is kept.
                if (string.IsNullOrEmpty(value))
                    return;
                // A value without a domain gets "@localhost" appended. For example, "alice" is
                // stored as "alice@localhost", while "bob@host" is stored unchanged.
                if (value.Contains("@"))
                {
                    NameAtDomain = value;
                }
                else
                {
                    NameAtDomain = value + "@localhost";
                }
                CallOnPropertyChanged("Username");
            }
        }

        /// <summary>
        /// The persisted hash is stored in PowerHost.PowerData under the key "PasswordHash". When
        /// that key is absent, the getter returns a fresh CyneTraStrings.RandomString without
        /// storing it, so repeated reads differ until a value is set.
        /// </summary>
        [DataMember]
        private string _passwordHash
        {
            get
            {
                string s;
                if (PowerHost.PowerData.TryGetValue("PasswordHash", out s))
                    return s;
                return CyneTraStrings.RandomString();
            }
            set
            {
                PowerHost.PowerData.AddOrUpdate("PasswordHash", value, (key, oldvalue) => value);
            }
        }

        [OzA_Form("Password", GroupBox = "Login information",
            LabelPosition = OzA.LabelPosition.Auto, Type = typeof(OzGPC_PasswordBoxSimple), TabPage = "General", Label = "Password", Order = 1)]
        public virtual string Password
        {
            get
            {
                // Before powers exist there is no password to report, so the getter returns an
                // empty string. Once they exist it returns the stored hash, not the plain text.
                if (!PowerHost.PowersCreated)
                    return string.Empty;
                return PowerHost.GetPower<OzPowerPassword>().PasswordHash;
            }
            set
            {
                // Assigning a password can happen before CreatePowers runs, so the password power
                // is created on demand here.
                if (!PowerHost.PowersCreated)
                    PowerHost.CreatePower<OzPowerPassword>();
                PowerHost.GetPower<OzPowerPassword>().SetPassword(value);
            }
        }

        public OzSrv_Email_SMTP SmtpService
        {
            get { return findOrCreateSmtpService(); }
            set { setSmtpService(value); }
        }
        OzSrv_Email_SMTP _smtpService;
        /// <summary>
        /// Despite its name, this method never creates a service. It returns the cached instance,
        /// or null when no ID is set. A failed lookup leaves the cache null, so the next call tries
        /// the lookup again.
        /// </summary>
        OzSrv_Email_SMTP findOrCreateSmtpService()
        {
            if (_smtpService != null)
                return _smtpService;
            if (string.IsNullOrEmpty(SmtpServiceID))
                return null;
            _smtpService = OzSrvManager.Instance[SmtpServiceID] as OzSrv_Email_SMTP;
            return _smtpService;
        }
        /// <summary>
        /// The value must be non-null because its ID is read. The account re-registers itself in
        /// OzConnectionManager only when the service ID actually changes, which avoids repeated
        /// re-registration on every reconnect.
        /// </summary>
        void setSmtpService(OzSrv_Email_SMTP value)
        {
            _smtpService = value;
            if (SmtpServiceID != value.ID)
            {
                SmtpServiceID = value.ID;
               
                OzConnectionManager.Instance[ID] = this;
            }
        }


        #endregion

        #region State handling

        protected override void HandleClientConnected(OzP p)
        {
            // Only connections whose owning protocol is an OzSrv_Email_SMTP rebind this account;
            // others are ignored.
            if (p.Owner == null)
                return;
            var service = p.Owner as OzSrv_Email_SMTP;
            if (service == null)
                return;
            SmtpService = service;
        }
        protected override Type correspondingServiceType()
        {
            return typeof(OzSrv_Email_SMTP);
        }

        #endregion

        public OzC_NetworkUser_SmtpServer() { }

        public OzC_NetworkUser_SmtpServer(string userName)
            : base(userName)
        { }

        #region IOzMSMApplication Members

        /// <summary>
        /// Delivery reports are requested by the application rather than by the network, so the
        /// Process* callbacks below are where they arrive.
        /// </summary>
        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ByApplication;
        }

        /// <summary>
        /// Several concurrent SMTP clients may share this one account.
        /// </summary>
        protected override bool IsMultiClientSupported()
        {
            return true;
        }
        #endregion

        protected override void  CreateDefaultConfig()
        {
            base.CreateDefaultConfig();

            // Messaging-event logging is switched on after the base defaults are applied, so it
            // overrides whatever the base set.
            Config.CanLogMessagingEvents = true;
        }


        /// <summary>
        /// All four Process* methods follow one pattern: resolve the service, which may trigger the
        /// lazy lookup, then forward to its handler, skipping silently if either is null.
        /// </summary>
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            if (SmtpService == null)
                return;

            if (SmtpService.SMTPDeliveryReportHandler == null)
                return;
            SmtpService.SMTPDeliveryReportHandler.ProcessSubmitAccepted(task);
        }
        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            if (SmtpService == null)
                return;

            if (SmtpService.SMTPDeliveryReportHandler == null)
                return;

            SmtpService.SMTPDeliveryReportHandler.ProcessSubmitRejected(task);
        }
        public override void ProcessDelivered(OzMessageDeliveryTask task)
        {
            if (SmtpService == null)
                return;

            if (SmtpService.SMTPDeliveryReportHandler == null)
                return;

            SmtpService.SMTPDeliveryReportHandler.ProcessDelivered(task);
        }
        public override void ProcessUndelivered(OzMessageDeliveryTask task)
        {
            if (SmtpService == null)
                return;

            if (SmtpService.SMTPDeliveryReportHandler == null)
                return;
            SmtpService.SMTPDeliveryReportHandler.ProcessUndelivered(task);
        }


        #region Gui related
        public override OzGPC GetStatusIndicatorLed()
        {
            return new OzGPC_ConnectionStatusIndicationLed(this);
        }




        #endregion

        protected override void CreatePowers()
        {
            // Base powers come first, then the password power that Password and _passwordHash rely
            // on, and an uninstall power.
            base.CreatePowers();
            CreatePower(typeof(OzPowerPassword));

            CreatePower(typeof(OzPowerUninstall));

        }
    }
}
