/*
 * Extends the protocol configuration with a keepalive timer block. After the base initialisation,
 * a newly created configuration, or a loaded one whose TimerConfig came back null, receives a
 * fresh timer block with pings and reconnection switched off. This overrides the timer class's own
 * constructor defaults, which switch both on.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_KeepAlive", Namespace = "Ozeki")]
    public class OzConf_P_KeepAlive : OzConf_P, IOzConfKeepAlive
    {
        [OzA_Form("KeepAlive")]
        [DataMember]
        public virtual OzConf_KeepAliveTimer TimerConfig { get; set; }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            // A loaded configuration keeps its stored timer settings; only Created or a missing
            // block resets them, so a saved ReconnectPeriod_Sec of 60 survives a reload.
            if(createAction == OzCreateAction.Created || TimerConfig == null) {
                TimerConfig = new OzConf_KeepAliveTimer();
                TimerConfig.KeepConnectionEnabled = false;
                TimerConfig.KeepalivePingsEnabled = false;
            }
        }

        public OzConf_P_KeepAlive() : base() { }
        public OzConf_P_KeepAlive(string name) : base(name) { }
    }

    [OzA_NiceTypeName("Keepalive timer config")]
    [DataContract(Name = "OzConf_KeepAliveTimer", Namespace = "Ozeki")]
    public class OzConf_KeepAliveTimer
    {
        [OzA_Form("Use keepalive pings", TabPage = "Advanced", GroupBoxHidden = true, Description = "Keepalive packages can be used to generate some traffic to keep the network connection alive", GroupBox = "Keepalive", Type = typeof(OzGPC_CheckBox))]
        [DataMember]
        public bool KeepalivePingsEnabled { get; set; }

        [OzA_Form("Keepalive period", TabPage = "Advanced", GroupBoxHidden = true, InitParameters = new object[] { "KeepalivePeriod", 2, 2, 999 }, GroupBox = "Keepalive", Popup = "The time of inactivity that triggers a ping request", CSSStyle = "width: 60px;", After = "sec.")]
        [DataMember]
        public int KeepAlivePeriod_Sec { get; set; }
        
        [OzA_Form("Link management", TabPage = "Advanced", GroupBoxHidden = true, GroupBox = "Keepalive", Label = "Reconnect broken links", Description = "If you enable broken link reconnection, the system will periodically try to reestablish broken network connections.", Type = typeof(OzGPC_CheckBox))]
        [DataMember]
        public bool KeepConnectionEnabled { get; set; }
        
        [OzA_Form("Reconnect period", TabPage = "Advanced", GroupBoxHidden = true, GroupBox = "Keepalive", CSSStyle = "width: 60px;", After = "sec.", Popup = "If a connection link is broken, the system will try to reconnect after the number of seconds you specify here", InitParameters = new object[] { "ReconnectPeriod", 2, 2, 999 })]
        [DataMember]
        public int ReconnectPeriod_Sec { get; set; }

        /// <summary>
        /// Unlike the four properties above, these two fields carry no OzA_Form attribute but are
        /// still data members.
        /// </summary>
        [DataMember]
        public int DisconnectAfter_N_Unanswered;

        [DataMember]
        public bool ReconnectPeriodIncrement;

        /// <summary>
        /// Defaults: pings and reconnection on, 30 s ping period, 10 s reconnect period,
        /// DisconnectAfter_N_Unanswered 1 and ReconnectPeriodIncrement false. OzConf_P_KeepAlive
        /// then switches the two flags off for its own new block.
        /// </summary>
        public OzConf_KeepAliveTimer()
        {
            KeepalivePingsEnabled = true;
            KeepConnectionEnabled = true;
            DisconnectAfter_N_Unanswered = 1;
            KeepAlivePeriod_Sec = 30;
            ReconnectPeriod_Sec = 10;
        }
    }
}
