/*
 * Holds the settings for an outgoing connection of this protocol: login name, password, phone
 * number and logging switches. These are stored through data-contract serialization and shown on a
 * form via the OzA_Form attributes. On creation the strings are set empty and a keepalive timer is
 * built that pings every 30 seconds. On both creation and load, keeping the connection open is
 * switched on.
 */
using Ozeki;
using System;
using System.Runtime.Serialization;

namespace Ozeki.Smpp
{
    [DataContract(Name = "OzConf_P_OZXClient", Namespace = "Ozeki")]
    public class OzConf_P_OZXClient : OzConf_P_KeepAlive
    {        
        [OzA_Form("Username", Label = "Username", TabPage = "General", GroupBox = "Connect to server", Type = typeof(OzGPC_TextBox), InitParameters = new object[] { "", "", "Username" }, After = "(System ID)")]        
        [DataMember]
        public string Username { get; set; }
        
        [OzA_Form("Password", Label = "Password", TabPage = "General", GroupBox = "Connect to server", Type = typeof(OzGPC_PasswordBoxSimple), Below = "(To use SSL/TLS click on the Advanced tab)", InitParameters = new object[] { "Password" })]
        [OzA_Details_ControlTable(Section = "Connection", Label = "SSL", Type = typeof(OzGPC_CheckboxIndication))] 
        [DataMember]
        public string Password { get; set; }

        [DataMember]
        [OzA_Form("PhoneNumber", Label = "Phone number", TabPage = "General", GroupBox = "Identification", Popup = "Please enter the ESME number or number range")]
        public string PhoneNumber { get; set; }

        [DataMember]
        public override bool CanLogCommunication { get; set; }

        [DataMember]
        public bool CanLogMessages { get; set; }

        public OzConf_P_OZXClient() : base("OZX client")
        {
        }

        /// <summary>
        /// Base initialization runs first, and defaults are written only for newly created
        /// settings, so loaded values are kept.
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

            initKeepAlive(createAction);            
        }

        private void initKeepAlive(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                this.TimerConfig = new OzConf_KeepAliveTimer();
                this.TimerConfig.KeepalivePingsEnabled = true;
                this.TimerConfig.KeepAlivePeriod_Sec = 30;
            }

            // Set on every call, so a loaded configuration that has this flag off comes back with
            // it on.
            this.TimerConfig.KeepConnectionEnabled = true;
        }

        /// <summary>
        /// Example: Username "abc" gives "SMPP Client:abc;".
        /// </summary>
        public string Name { get { return "SMPP Client:" + this.Username + ";"; } }
    }
}
