/*
 * Configures the Android SMS protocol layer: the username and password shown in the phone app,
 * plus the keep-alive timer inherited from the base. A freshly created config gets a default
 * timer, while a loaded one keeps its stored values.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzConf_P_AndroidSMS")]
    class OzConf_P_AndroidSMS : OzConf_P_KeepAlive
    {
        public OzConf_P_AndroidSMS()
            : this("TCP Android SMS client")
        {
        }

        protected OzConf_P_AndroidSMS(string name)
            : base(name)
        {
        }

        [OzA_Form("SmsServerUsername", Label = "Username", Description = "Please enter the username and password. You can find this information in the Ozeki SMS Client app on your Android phone.", TabPage = "General", GroupBox = "Authentication")]
        [DataMember]
        public virtual string SmsServerUsername { get; set; }

        [OzA_Form("SmsServerPassword", Label = "Password", Type = typeof(OzGPC_PasswordBoxSimple), TabPage = "General", GroupBox = "Authentication")]
        [DataMember]
        public virtual string SmsServerPassword { get; set; }

        /// <summary>
        /// Overridden only to attach a visible form entry; the value is still stored by the base
        /// property.
        /// </summary>
        [OzA_Form("TimerConfig", Visibility = OzVisibility.Visible)]
        public override OzConf_KeepAliveTimer TimerConfig { get { return base.TimerConfig; } set { base.TimerConfig = value; } }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);

            // Defaults apply only on creation, so a loaded config is never overwritten: pings and
            // connection keeping are enabled, with a 30 second keep-alive period and a 10 second
            // reconnect period.
            if (createAction == OzCreateAction.Created)
            {
                TimerConfig = new OzConf_KeepAliveTimer();
                TimerConfig.KeepalivePingsEnabled = true;
                TimerConfig.KeepConnectionEnabled = true;
                TimerConfig.KeepAlivePeriod_Sec = 30;
                TimerConfig.ReconnectPeriod_Sec = 10;
            }
        }
    }
}
