using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// DataContract name and namespace set the serialized identity, so renaming the class leaves
    /// stored settings readable.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_Communication", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Communication settings")]
    [OzA_Icon("OzCommunicationConfig.svg")]
    [OzA_FormHeader(DescriptionLabel = "Set the default connection for e-mail, SMS and phone calls.")]
    [KnownType(typeof(OzConf_Communication))]
    public class OzConf_Communication : OzConf
    {
        /// <summary>
        /// Lookup key used by the default connection combo boxes.
        /// </summary>
        public const string ConfigName = "Communication settings";
        private OzC_SMSClient _defaultSMSConnection = null;
        private OzC_EmailClient _defaultEmailConnection = null;
#if VOIP_PHONE
        private OzC_TelephoneVoIP _defaultPhoneConnection = null;
#endif

        protected override string GetCaption()
        {
            return "Communication";
        }

        #region Serializable

        /// <summary>
        /// Only the IDs are serialized; the connection objects are resolved again from them in
        /// OnDeserialized.
        /// </summary>
        [DataMember]
        public string DefaultEmailConnection_ID { get; set; }

        [DataMember]
        public string DefaultSMSConnection_ID { get; set; }

        [DataMember]
        public string DefaultPhoneConnection_ID { get; set; }

        #endregion Serializable

        public OzConf_Communication() : this("")
        {
        }

        public OzConf_Communication(string name) : base(name)
        {
        }

        /// <summary>
        /// Returns the first connection whose type is assignable to the given type, or null
        /// when there is none.
        /// </summary>
        public OzC GetDefaultConnection(Type type)
        {
            return OzDefaultItemManagerList.GetDefaultItemManager<OzC>().Select().Where(x => type.IsAssignableFrom(x.GetType())).First();
        }

        public T GetDefaultConnection<T>() where T : OzC
        {
            Type type = typeof(T);
            return (T)GetDefaultConnection(type);
        }

        #region Form

        [OzA_Form("SMS connection", Type = typeof(OzGPC_DefaultSMSConnectionCombo), Description =
    "Please select the default connection for sending text messages. In the following box you can select from the existing SMS connections.", TabPage = "SMS", GroupBox = "SMS settings")]
        public OzC_SMSClient DefaultSMSConnection
        {
            get
            {
                // When nothing is set, falls back to the first matching connection. The cached
                // result is kept without setting the ID.
                if (_defaultSMSConnection == null)
                {
                    _defaultSMSConnection = GetDefaultConnection<OzC_SMSClient>();
                }
                return _defaultSMSConnection;
            }
            // Setting the connection also stores its ID, so the choice survives serialization; a
            // null value throws here.
            set
            {
                this._defaultSMSConnection = value;
                this.DefaultSMSConnection_ID = this._defaultSMSConnection.ID;
            }
        }

        [OzA_Form("Email connection", Type = typeof(OzGPC_DefaultEmailConnectionCombo), Description =
"Please select the default connection for sending E-mail messages. In the following box you can select from the existing email connections.", TabPage = "Email", GroupBox = "Email settings")]
        public OzC_EmailClient DefaultEmailConnection
        {
            get
            {

                if (_defaultEmailConnection == null)
                {
                    _defaultEmailConnection = GetDefaultConnection<OzC_EmailClient>();
                }
                return _defaultEmailConnection;
            }
            set
            {
                this._defaultEmailConnection = value;
                this.DefaultEmailConnection_ID = this._defaultEmailConnection.ID;
            }
        }

#if VOIP_PHONE
        [OzA_Form("Phone connection", Type = typeof(OzGPC_DefaultPhoneConnectionCombo), Description =
            "Please select the default connection for making phone calls. In the following box you can select from the existing telephone connections.", TabPage = "Phone calls", GroupBox = "Phone settings")]
        public OzC_TelephoneVoIP DefaultPhoneConnection
        {
            get
            {
                if (_defaultPhoneConnection == null)
                {
                    _defaultPhoneConnection = GetDefaultConnection<OzC_TelephoneVoIP>();
                }
                return _defaultPhoneConnection;
            }
            set
            {
                this._defaultPhoneConnection = value;
                this.DefaultPhoneConnection_ID = _defaultPhoneConnection.ID;
            }
        }

#endif
        #endregion Form

        /// <summary>
        /// Rebuilds the connections from their stored IDs. An ID whose connection is missing or has
        /// the wrong type leaves the cached connection null.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();

            if (!String.IsNullOrEmpty(DefaultEmailConnection_ID))
            {
                _defaultEmailConnection = OzConnectionManager.Instance[DefaultEmailConnection_ID] as OzC_EmailClient;
            }

#if VOIP_PHONE
            if (!String.IsNullOrEmpty(DefaultPhoneConnection_ID))
            {
                _defaultPhoneConnection = OzConnectionManager.Instance[DefaultPhoneConnection_ID] as OzC_TelephoneVoIP;
            }
#endif

            if (!String.IsNullOrEmpty(DefaultSMSConnection_ID))
            {
                _defaultSMSConnection = OzConnectionManager.Instance[DefaultSMSConnection_ID] as OzC_SMSClient;
            }
        }
    }
}
