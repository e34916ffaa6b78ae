/*
 * Models a PBX extension whose phone number is stored as the item's Name and which reports its
 * connection state to the base class through CallOnConnected and CallOnDisconnected. The sealed
 * PerformInitLoadedOrCreated first sets that state from InnerExtension, then calls
 * PerformInitLoadedOrCreated2 for subclasses. After that, registration and unregistration events
 * set the state.
 */
using System;
using Ozeki.VoIP;
using Ozeki.Common;

namespace Ozeki.PBX
{
    /// <summary>
    /// Represents an extension in a PBX system.
    /// </summary>
    [OzA_NiceTypeName("Extension")]
    [OzA_Icon("OzTelephone.png")]
    [OzA_Description("You can setup extensions to initiate and receive calls in your phone system.", DescriptionTitle = "Extensions")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your PBX extension.")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_PbxExtension", Namespace = "Ozeki.PBX")]
    public class OzC_PbxExtension : OzC, IOzPbxExtension, IOzPbxExtensionRegistered
    {
        /// <summary>
        /// The same string is the form field name on ExtensionID and the property name that
        /// OzConstraint_LockExtensionNumber compares against.
        /// </summary>
        public const string PropNamePhoneNumber = "ExtensionPhoneNumber";

        /// <summary>
        /// Gets the type of the item.
        /// </summary>
        /// <value>The type of the item.</value>
        public string Type
        {
            // Reads the OzA_NiceTypeName attribute of the runtime type, so for this class the
            // value is "Extension".
            get { return OzA_NiceTypeName.Get(this.GetType()).Name; }
        }

        public override string CreateName(Type t)
        {
            // The argument t is ignored; new extensions are named with the next phone number that
            // OzPbxExtensionManager generates.
            return OzPbxExtensionManager.CreateNextPhoneNumber();
        }

        #region PRECREATED POWERS

        protected override void CreatePowers()
        {
            base.CreatePowers();
            // The event log and uninstall powers are added after the base powers.
            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerUninstall));
        }

        #endregion //PRECREATED POWERS

        #region HANDLERS

        protected override bool IsLogToFile()
        {
            return true;
        }

        #endregion //HANDLERS



        #region NEW

        public OzC_PbxExtension()
        {
        }

        public OzC_PbxExtension(string phoneNumber)
        {
            // The ExtensionID setter already writes Name, so both assignments store phoneNumber in
            // Name.
            ExtensionID = phoneNumber;
            Name = phoneNumber;
        }

        #endregion //NEW

        #region PROPERTIES

        /// <summary>
        /// The name property of the database connection is used as the unique identifier.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Validator(typeof(OzValidator_ExtensionNameOrPhoneNumber))]
        [OzA_Details_ControlTable("Phone number", Section = "Connection", Order = 3)]
        [OzA_Form("ExtensionPhoneNumber", Label = "Phone number", Description = "Please provide the phone number to use to call this extension.", Popup = "This is the extension phone number. For example if you use 4 digit extension numbers, this can be 1234. This is the phone number you will have to dial to reach this extension from a desktop phone.", TabPage = "General", GroupBox = "Connection", Order = 0)]
        public virtual string ExtensionID
        {
            // ExtensionID is an alias for Name, so the serialized member and the phone number form
            // field both read and write Name.
            get { return this.Name; }
            set { this.Name = value; }
        }

        [OzA_Form(Visibility = OzVisibility.Hidden)]
        public override string NameAtDomain
        {
            get
            {
                return base.NameAtDomain;
            }

            set
            {
                base.NameAtDomain = value;
            }
        }

        /// <summary>
        /// Shows if this connection is active or not.
        /// </summary>
        [OzA_Details_ControlTable("Availability", Section = "Connection", Type = typeof(OzGPC_ConnectionStatusIndicationLed), Order = 4)]
        public IOzConnectionManagement ConnectionStatusIndicationLed
        {
            // Returns this object, so the details table's status LED shows this extension's own
            // connection state.
            get { return this; }
        }

        protected void MatchID(string name)
        {
            // A name containing "@" is used as the ID unchanged; otherwise "@localhost" is
            // appended, so "1000" becomes "1000@localhost".
            if (name.Contains("@"))
                ID = name;
            else
                ID = name + "@localhost";
        }

        #endregion //PROPERTIES

        protected override void CreateDefaultConfig()
        {
            // ExtensionConfig casts this object back with "as", so it gives null if Config is
            // later replaced by another type.
            Config = new OzConf_C_PbxExtension();
        }

        public OzConf_C_PbxExtension ExtensionConfig { get { return Config as OzConf_C_PbxExtension; } }

        public override OzConnectionMode ConnectionMode
        {
            get
            {
                // In External mode, setConnectionState sets the state from InnerExtension during
                // init.
                return OzConnectionMode.External;
            }
        }

        public virtual bool IsAuthenticationRequired()
        {
            return false;
        }




        #region REGISTRATION STATE /// @cond NoDocumentation

        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // The state is set before the subclass hook runs, so overrides of
            // PerformInitLoadedOrCreated2 see it already set.
            setConnectionState();
            PerformInitLoadedOrCreated2(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        private void setConnectionState()
        {
            // Internal-mode subclasses skip this step; their state comes from PerformConnect and
            // PerformDisconnect instead.
            if (ConnectionMode == OzConnectionMode.Internal) return;
            // A non-null InnerExtension at load or creation marks the extension connected; null
            // marks it disconnected.
            if (InnerExtension != null) CallOnConnected();
            else CallOnDisconnected();
        }

        #endregion

        public virtual IExtensionBase InnerExtension { get; set; }

        public virtual void OnMessageReceived(VoIP.Message message)
        {
            // The message is logged at Debug level only.
            OzLogger.Log(LogSource, LogLevel.Debug, "Mesage received: " + message);
        }

        public virtual void HandleExtensionRegistered()
        {
            // A registration event marks the extension connected, and HandleExtensionUnregistered
            // marks it disconnected.
            CallOnConnected();
        }

        public virtual void HandleExtensionUnregistered()
        {
            CallOnDisconnected();
        }
    }
}
