/*
 * Holds the configuration classes for SMS clients. OzConf_P_SMSNetworkClient extends the
 * keep-alive config and, during initialization, creates a keep-alive timer with 30-second pings
 * for new items and forces connection keeping on every time. OzConf_P_SMS is a plain protocol
 * config with no settings of its own. OzConf_C_SMSClient is the connection config: its telephone
 * number, sender-override flag, startup flag and protocol sub-config are exposed on the form, and
 * InitLoadedOrCreated2 fills in missing values after creation or loading.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("SMS network protocol config")]
    [DataContract(Name = "OzConf_P_SMSNetworkClient", Namespace = "Ozeki")]
    [KnownType(typeof(OzConf_SmppClientCharset))]
    public class OzConf_P_SMSNetworkClient : OzConf_P_KeepAlive
    {
        #region All fields

        /// <summary>
        /// String constants for tab-page and group-box names; their values match labels such as
        /// "General", "Advanced" and "SMS".
        /// </summary>
        public const string TABPAGE_GENERAL = "General";
        public const string TABPAGE_ADVANCED = "Advanced";
        public const string TABPAGE_SMS = "SMS";
        public const string GROUPBOX_COMMUNICATION_LINK_MANAGEMENT = "Connection";
        public const string GROUPBOX_GENERAL = "General";
        public const string GROUPBOX_IDENTIFICATION = "Identification";
        public const string GROUPBOX_SENDING_AND_RECEIVING = "Sending and receiving";
        public const string GROUPBOX_TIMEOUT_HANDLING = "Timeout handling";
        public const string GROUPBOX_OPERATOR_SPECIFIC_SETTINGS = "Operator-specific settings";
        public const string GROUPBOX_DELIVERY_REPORTS = "Delivery reports";

        #endregion


        public OzConf_P_SMSNetworkClient()
        {
        }

        public OzConf_P_SMSNetworkClient(string name) : base(name)
        {
        }

        /// <summary>
        /// The base initialization runs first, so the keep-alive defaults are applied on top of
        /// whatever the base has set up.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            initKeepAlive(createAction);
        }

        /// <summary>
        /// A new config gets a fresh timer with pings every 30 seconds. A loaded config relies on
        /// TimerConfig having been deserialized, because KeepConnectionEnabled is set to true for
        /// both created and loaded configs, overriding any saved value.
        /// </summary>
        void initKeepAlive(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                this.TimerConfig = new OzConf_KeepAliveTimer();
                this.TimerConfig.KeepalivePingsEnabled = true;
                this.TimerConfig.KeepAlivePeriod_Sec = 30;
            }
            this.TimerConfig.KeepConnectionEnabled = true;
        }
    }

    /// <summary>
    /// Has no settings of its own. KnownType registers OzConf_SmppClientCharset so that instances
    /// of that type can be serialized where this contract is expected.
    /// </summary>
    [OzA_NiceTypeName("SMS client config")]
    [DataContract(Name = "OzConf_P_SMS", Namespace = "Ozeki")]
    [KnownType(typeof(OzConf_SmppClientCharset))]
    public class OzConf_P_SMS : OzConf_P
    {
        public OzConf_P_SMS()
        {
        }

        public OzConf_P_SMS(string name)
            : base(name)
        {
        }
    }

    #region SmppClientOld

    [OzA_NiceTypeName("SMS client config")]
    [DataContract(Name = "OzConf_C_SMSClient", Namespace = "Ozeki")]
    public class OzConf_C_SMSClient : OzConf_C
    {
        [DataMember]
        [OzA_Form("Protocol", GroupBox = "Character encoding", TabPage = "SMS")]
        public virtual OzConf_P_SMS Protocol { get; set; }

        /// <summary>
        /// Backing field used so the setter can raise a change notification for TelephoneNumber.
        /// </summary>
        string _telephoneNumber;
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("TelephoneNumber", Label = "Telephone number", TabPage = "General", GroupBox = "Telephone number", Description = "Specify the telephone number of this connection.", Popup = "Please put the phone number in international format. Start with a plus sign and country code. e.g.: +447700900123.")]
        public virtual string TelephoneNumber
        {
            get { return _telephoneNumber; }
            set { this._telephoneNumber = value; this.CallOnPropertyChanged("TelephoneNumber"); }
        }

        [DataMember]

        [OzA_Form("Overridable", TabPage = "General", GroupBox = "Telephone number", Popup = "If you uncheck this the configured phone number will be set as the sender ID in all cases.If this checkbox is checked your users/applicatoins can set a custom sender ID on a per message basis.")]
        public virtual bool Overridable { get; set; }

        [DataMember]
        [OzA_Form("ConnectOnStartup",
                 Type = typeof(OzGPC_CheckBox),
                  Description = "You can configure a default connection state for this device.",
                 Popup = "If you enable this option this connection will go into connected state automatically, when the system is started.",
                 Label = "",
                 After = "Connect on startup",
                 LabelPosition = OzA.LabelPosition.After,
                 GroupBox = "Startup",
                  TabPage = "Advanced",
                  GroupBoxHidden = true)]
        public override bool ConnectOnStartup { get; set; }

        /// <summary>
        /// Sealed, so all derived configs get these defaults. A missing protocol config and an
        /// empty phone number are filled in on both creation and load, and setting the number
        /// through the property also raises its change notification. Overridable is reset only for
        /// newly created configs, so a loaded value stays.
        /// </summary>
        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (Protocol == null)
            {
                Protocol = new OzConf_P_SMS();
            }

            if (string.IsNullOrEmpty(TelephoneNumber))
            {
                TelephoneNumber = "+0000000";
            }

            if (createAction == OzCreateAction.Created)
            {
                this.Overridable = false;
            }
        }
    }
    #endregion
}
