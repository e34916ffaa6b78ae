/*
 * Configuration for Lego connections. It holds the protocol config used to reach the brick, the
 * protocol stack config and the startup flag, all as data members so they survive saving and
 * loading. After creation or loading it fills in any missing parts, taking the protocol config
 * from the platform's Lego serial factory.
 */
using Ozeki;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConf_CLegoConn", Namespace = "Ozeki")]
    public class OzConf_C_LegoConn : OzConf_C_Chat
    {
        [OzA_List("Description")]
        public override string Description => SerialConfig.Name;

        [DataMember]
        [OzA_Form(
            "ConnectOnStartup",
            Type = typeof(OzGPC_CheckBox),
            Description = "You can configure a default connection state for this device.",
            Popup = "If you enable this option this connection will go into connected state automatically, when the system is started.",
            Label = "",
            After = "Connect on startup",
            LabelPosition = OzA.LabelPosition.After,
            GroupBox = "Startup",
            TabPage = "Advanced",
            GroupBoxHidden = true
        )]
        public override bool ConnectOnStartup { get; set; }

        [DataMember]
        [OzA_Form("SerialConfig", GroupBox = "Serial port", TabPage = "General")]
        public OzConf_P SerialConfig { get; set; }

        [DataMember]
        [OzA_Form(TabPage = "General")]
        public OzConfigOfProtocolStackLegoSerial ProtocolStackConfig { get; set; }

        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            // A freshly created config always gets new parts; a loaded one keeps its stored values
            // and only replaces those that are null.
            if (createAction == OzCreateAction.Created || ProtocolStackConfig == null)
            {
                ProtocolStackConfig = new OzConfigOfProtocolStackLegoSerial();
            }

            if (createAction == OzCreateAction.Created || SerialConfig == null)
            {
                CreateLegoConnConfig();
            }
        }

        private void CreateLegoConnConfig()
        {
            var legoSerialFactory = OzLegoSerialFactory.Instance;

            // Without a factory on this platform only a critical log entry is written, and
            // SerialConfig keeps its previous value.
            if (legoSerialFactory == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Critical, "Cannot create Lego serial config, because it is not implemented on the current platform.");
                return;
            }

            SerialConfig = legoSerialFactory.GetConfig();
        }
    }
}
