/*
 * Config for the OZX protocol layer on the client side. It holds the login details, a phone number
 * and log flags, and sets up keep-alive behavior on creation.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_OZXClient", Namespace = "Ozeki")]
    public class OzConf_P_OZXClient : OzConf_P_KeepAlive
    {
        /// <summary>
        /// The base receives the display name "OZX client".
        /// </summary>
        public OzConf_P_OZXClient()
            : base("OZX client")
        {
        }

        [DataMember]
        [OzA_Form("Username", Type = typeof(OzGPC_TextBox), InitParameters = new object[] { "", "", "Username" }, Label = "Username", TabPage = "General", After = "(System ID)", GroupBox = "Connect to server")]
        public string Username { get; set; }

        [DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), InitParameters = new object[] { "Password" }, Label = "Password", TabPage = "General", GroupBox = "Connect to server", Below = "(To use SSL/TLS click on the Advanced tab)")]
        [OzA_Details_ControlTable(Section = "Connection", Label = "SSL", Type = typeof(OzGPC_CheckboxIndication))]
        public string Password { get; set; }

        [DataMember]
        [OzA_Form("PhoneNumber", Label = "Phone number", GroupBox = "Identification", TabPage = "General", Popup = "Please enter the ESME number or number range")]
        public string PhoneNumber { get; set; }

        [DataMember]
        public override bool CanLogCommunication { get; set; }

        [DataMember]
        public bool CanLogMessages { get; set; }

        /// <summary>
        /// Only a newly created config gets empty login strings; a loaded one keeps its stored
        /// values. Keep-alive setup runs in both cases, after the base initialization.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            if (createAction == OzCreateAction.Created)
            {
                this.Username = string.Empty;
                this.Password = string.Empty;
                this.PhoneNumber = string.Empty;
            }
            this.initKeepAlive(createAction);
        }

        /// <summary>
        /// On creation, a fresh timer sends pings every 30 seconds. Keeping the connection is then
        /// switched on for both new and loaded configs, so on a load TimerConfig must already be
        /// non-null.
        /// </summary>
        private void initKeepAlive(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                this.TimerConfig = new OzConf_KeepAliveTimer();
                this.TimerConfig.KeepalivePingsEnabled = true;
                this.TimerConfig.KeepAlivePeriod_Sec = 30;
            }
            this.TimerConfig.KeepConnectionEnabled = true;
        }

        /// <summary>
        /// For example, user name "u1" gives "SMPP Client:u1;".
        /// </summary>
        public string Name
        {
            get
            {
                return "SMPP Client:" + this.Username + ";";
            }
        }
    }
}
