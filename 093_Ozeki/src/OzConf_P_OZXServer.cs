/*
 * Config for the server-side OZX protocol layer, adding two log switches, for communication and
 * for delivery events, shown as checkboxes in the Advanced tab.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConf_P_OZXServer", Namespace = "Ozeki")]
    public class OzConf_P_OZXServer : OzConf_P_KeepAlive
    {
        public OzConf_P_OZXServer()
            : base("OZX Server")
        {
        }

        /// <summary>
        /// Order 1001 and 1002 keep the two checkboxes together at the end of the form.
        /// </summary>
        [DataMember]
        [OzA_Form("CanLogComm", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001, GroupBox = "Log level", TabPage = "Advanced", GroupBoxHidden = true, After = "Log communication at SMPP protocol layer.")]
        public override bool CanLogCommunication { get; set; }

        [DataMember]
        [OzA_Form("CanLogMsgs", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1002, GroupBox = "Log level", TabPage = "Advanced", GroupBoxHidden = true, After = "Log SMPP delivery events.")]
        public bool CanLogMessages { get; set; }
    }
}
