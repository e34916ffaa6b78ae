using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Base configuration of a connection (OzC): whether it connects when the program starts, what
    /// it logs, and how long its messages are kept.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_C", Namespace = "Ozeki")]
    public class OzConf_C : OzConf
    {
        private OzConf_Cleanup _cleanup;

        public OzConf_C()
            : this("Connection")
        {
        }

        public OzConf_C(string name)
            : base(name)
        {
            ConnectOnStartup = true;
        }

        [DataMember]
        [OzA_Form("ConnectOnStartup", Type = typeof(OzGPC_CheckBox), Label = "", After = "Connect on startup", GroupBox = GROUP_CONNECTION, TabPage = TAB_ADVANCED)]
        public virtual bool ConnectOnStartup { get; set; }

        [DataMember]
        [OzA_Form("CanLogMessagingEvents", Type = typeof(OzGPC_CheckBox), Label = "", After = "Log messaging events", GroupBox = "Logging", TabPage = TAB_ADVANCED)]
        public bool CanLogMessagingEvents { get; set; }

        [DataMember]
        [OzA_Form("CanLogMessageDetails", Type = typeof(OzGPC_CheckBox), Label = "", After = "Log message details", GroupBox = "Logging", TabPage = TAB_ADVANCED)]
        public bool CanLogMessageDetails { get; set; }

        /// <summary>
        /// Created on first use, so a configuration loaded without it still has the defaults.
        /// </summary>
        [DataMember]
        public OzConf_Cleanup Cleanup
        {
            get { return _cleanup ??= new OzConf_Cleanup(); }
            set { _cleanup = value; }
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            InitLoadedOrCreated2(createAction);
        }

        /// <summary>
        /// Runs when the configuration is created or loaded; subclasses fill in their defaults
        /// (createAction Created) or mend what a loaded one lacks.
        /// </summary>
        protected virtual void InitLoadedOrCreated2(OzCreateAction createAction)
        {
        }
    }
}
