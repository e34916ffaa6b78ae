/*
 * Configuration for chat connections. It adds one persisted, form-editable setting: the recipient
 * that OzC_Chat fills into outgoing messages that have no ToAddress. The form attribute places it
 * on the Advanced tab at order 93.
 */
using System;

using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Form("CChatConfig", TabPage = "General")]
    [DataContract(Name = "OzConf_CChat", Namespace = "Ozeki")]
    public class OzConf_C_Chat:OzConf_C
    {
        

        [DataMember]
        [OzA_Form("ToAddressOutgoing", Type = typeof(OzGPC_TextBox), Label = "To", LabelPosition = OzA.LabelPosition.Above, Description = "Specify the recipient address for outgoing messages.", GroupBoxHidden = true, GroupBox = "To address (outgoing)", TabPage = "Advanced", Order = 93, Popup = "This is useful if you wish to forward your message as an SMS or E-mail. You can put a phone number or an e-mail address here.")]
        public virtual string ToAddressOutgoing
        {
            get;
            set;
        }
    }
}
