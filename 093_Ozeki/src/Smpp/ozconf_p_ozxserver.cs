/*
 * Holds the server-side settings of this protocol: two logging switches shown as checkboxes on the
 * Advanced tab, in the order given by the Order values 1001 and 1002.
 */
using Ozeki;
using System;
using System.Runtime.Serialization;

namespace Ozeki.Smpp
{
    [Serializable]
    [DataContract(Name = "OzConf_P_OZXServer", Namespace = "Ozeki")]
    public class OzConf_P_OZXServer : OzConf_P_KeepAlive
    {
        public OzConf_P_OZXServer() : base("OZX Server") 
        {            
        }

        [OzA_Form("CanLogComm", Label = "", TabPage = "Advanced", GroupBox = "Log level", GroupBoxHidden = true, Type = typeof(OzGPC_CheckBox), Order = 1001, After = "Log communication at SMPP protocol layer.")]
        [DataMember] 
        public override bool CanLogCommunication { get; set; } 

        [OzA_Form("CanLogMsgs", Label = "", TabPage = "Advanced", GroupBox = "Log level", GroupBoxHidden = true, Type = typeof(OzGPC_CheckBox), Order = 1002, After = "Log SMPP delivery events.")]
        [DataMember]
        public bool CanLogMessages { get; set; }
    }
}
