/*
 * Protocol-layer configuration for SMTP e-mail delivery that carries one serialized flag. It
 * appears as a checkbox asking for a route that sends incoming SMS back to whoever last messaged
 * the recipient.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_C_EmailSmtpDelivery", Namespace = "Ozeki")]
    [Serializable]
    public class OzConf_C_EmailSmtpDelivery : OzConf_P
    {
        [DataMember]
        [OzA_Form("SetupInboundRoute", Label = "", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_CheckBox), Order = -8, GroupBox = "Incoming SMS to E-mail", After = "Setup a route for dialog.", Description = "Setup a message route, that will forward incoming messages to the sender who last sent a message to the recipient.", Popup = "This allows you to engage in a conversation.")]
        public bool SetupInboundRoute
        {
            get;
            set;
        }
    }
}
