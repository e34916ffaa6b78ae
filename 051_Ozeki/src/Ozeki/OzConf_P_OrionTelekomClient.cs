using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ozConnectionAPI;
using CyneTra;

namespace Ozeki
{
    /// <summary>
    /// Orion Telekom client provider configuration class
    /// </summary>
    [DataContract(Name = "OzConf_P_OrionTelekomClient", Namespace = "Ozeki")]
    class OzConf_P_OrionTelekomClient : OzConf_P
    {
        #region Form attributes

        /// <summary>
        /// This is the form order shared by the HTTPS client and proxy groups, so they are shown
        /// together on the advanced tab.
        /// </summary>
        private const int ORDER_ADVANCED_TAB = 800;

        #endregion

        #region Data members

        /// <summary>
        /// Log communication on HTTP and on HTTPS protocol layer. User name and password are overwritten before writing to the log.
        /// </summary>
        [DataMember, OzA_Form("CanLogCommunication", Label = "", LabelPosition = OzA.LabelPosition.Above, Order = 1001,
         After = "Log communication at HTTP protocol layer", TabPage = "Advanced", GroupBox = "Log level", GroupBoxHidden = true)]
        public override bool CanLogCommunication { get; set; }

        /// <summary>
        /// Phone number to add as sender number if message does not have a phone number.
        /// </summary>
        [DataMember]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Indicates whether message sender number is overridden by configured sender phone number.
        /// </summary>
        [DataMember]
        public bool Overridable { get; set; }

        /// <summary>
        /// Username for Orion Telekom SMS express API.
        /// </summary>
        [DataMember, OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Username", Label = "Username", Description = "Please provide your Orion Telekom SMS express API credentials.",
            TabPage = "General", GroupBox = "Credentials")]
        public string Username { get; set; }

        /// <summary>
        /// Password for Orion Telekom SMS express API.
        /// </summary>
        [DataMember, OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Password", Label = "Password", Type = typeof(OzGPC_PasswordBoxSimple),
            TabPage = "General", GroupBox = "Credentials")]
        public string Password { get; set; }

        /// <summary>
        /// If set, it means that client should have to explicitly request delivery report about message.
        /// </summary>
        [DataMember]
        public bool RequestDeliveryReport { get; set; }

        /// <summary>
        /// Configuration of HTTPS client (in advanced).
        /// </summary>
        [DataMember, OzA_Form("HttpsClient", Order = ORDER_ADVANCED_TAB)]
        public OzConf_HttpsClient HttpsClient { get; set; }

        /// <summary>
        /// Configuration of HTTP(S) client proxy settings (in advanced).
        /// </summary>
        [DataMember, OzA_Form("Proxy", Order = ORDER_ADVANCED_TAB)]
        public OzConf_Proxy Proxy { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public OzConf_P_OrionTelekomClient() : base("Orion Telekom client")
        {

        }

        /// <summary>
        /// After configuration model is loaded or created
        /// </summary>
        /// <param name="createAction">create action</param>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // Defaults are set only for a newly created model; a loaded model keeps the values
            // that were stored with it.
            if (createAction == OzCreateAction.Created)
            {
                // This is the sender used when Overridable is false. The send code reads it every
                // time, so it must never be null.
                this.PhoneNumber = "+0000000";
                // Empty credentials still fail the NotEmpty validators, so the user has to enter
                // real values before the configuration is accepted.
                this.Username = "";
                this.Password = "";
                // New connections ask for delivery reports by default. The send request adds the
                // "dr" field only while this stays true.
                this.RequestDeliveryReport = true;
                // These are created here so that the send code can pass Proxy and HttpsClient into
                // every request without checking them for null.
                this.HttpsClient = new OzConf_HttpsClient();
                this.Proxy = new OzConf_Proxy();
            }
        }

        #endregion
    }
}
