/*
 * Holds the default recipient name and e-mail, and the switch that lets a message's own recipient
 * replace them. The same object also drives where delivery reports are sent.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [DataContract(Name = "OzConf_EmailClient_AddressTo", Namespace = "Ozeki")]
    public class OzConf_EmailClient_AddressTo : OzManagedItem
    {
        [DataMember]
        [OzA_Form("EmailToName",
            Label = "To name",
            Type = typeof(OzGPC_TextBox),
            GroupBox = "To",
            TabPage = "Advanced",
            Order = -8,
            Description = "Please provide the default recipient address")]
        public virtual string ToName { get; set; }

        [DataMember]
        [OzA_Form("EmailToAddress",
            Label = "To e-mail",
            Type = typeof(OzGPC_TextBox),
            Order = -7,
            GroupBox = "To",
            TabPage = "Advanced",
            Popup =
                "If the message, that is sent through this connection, does not contain a recipient address, it will be sent to the e-mail address provided here.")]
        public virtual string ToEmail { get; set; }

        [DataMember]
        [OzA_Form("ToEmailOverride",
            Label = "",
            Type = typeof(OzGPC_CheckBox),
            GroupBox = "To",
            TabPage = "Advanced",
            After = "Use recipient address in message",
            Popup =
                "If this checkbox is enabled, the recipient address in the message will be used instead of the value provided here. If there is no recipient address in the message the values provided above will be used.")]
        public virtual bool ToEmailOverride { get; set; }
        
        /// <summary>
        /// Override starts on, so the message's recipient wins by default and ToEmail is only a
        /// fallback.
        /// </summary>
        public OzConf_EmailClient_AddressTo()
        {
            ToEmailOverride = true;
        }
    }
}
